/*
 * Connects a KiviatDiagram to UI: each mesh callback hands the diagram's mesh to a MaskMeshUI, and
 * each value update rewrites a label and moves a marker image. Awake subscribes and creates one
 * marker per edge under this transform, only when a diagram is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KiviatDiagramUI : MonoBehaviour
{
    [SerializeField]
    private KiviatDiagram m_kiviat;

    [SerializeField]
    private MaskMeshUI m_kiviatBkg;
    [SerializeField]
    private MaskMeshUI m_kiviatBorder;
    [SerializeField]
    private MaskMeshUI m_innerLines;

    [SerializeField]
    private Image m_edgeImagePrefab;
    private Image[] m_edgeArray;

    public TextMeshProUGUI[] m_valueTexts;

    private void Awake()
    {
        if (m_kiviat != null)
        {
            m_kiviat.onUpdateMesh = (OnUpdateMesh);
            m_kiviat.onUpdateBorder = (OnUpdateBorder);
            m_kiviat.onUpdateInnerLines = (OnUpdateInnerLines);
            m_kiviat.onUpdateValue = (OnUpdateValue);
            // Opacity is baked into vertex colors when the diagram's Awake builds its mesh; set
            // after that, it recolors the mesh.
            m_kiviat.fOpacity = .7f;

            int nEdgeCount = m_kiviat.nEdgeCount;

            // One marker per edge, sized from the edge count at this moment.
            m_edgeArray = new Image[m_kiviat.nEdgeCount];
            for (int i = 0; i < nEdgeCount; i++)
            {
                m_edgeArray[i] = Instantiate(m_edgeImagePrefab);
                lwTools.SetParent(m_edgeArray[i].transform, transform, Vector3.zero, Vector3.one);
            }
        }
    }

    private void OnUpdateMesh(Mesh kiviatMesh)
    {
        if (m_kiviatBkg != null)
        {
            m_kiviatBkg.mesh = kiviatMesh;
        }
    }

    private void OnUpdateBorder(Mesh kiviatBorder)
    {
        if (m_kiviatBorder != null)
        {
            m_kiviatBorder.mesh = kiviatBorder;
        }
    }

    private void OnUpdateInnerLines(Mesh kiviatInnerLindes)
    {
        if (m_innerLines != null)
        {
            m_innerLines.mesh = kiviatInnerLindes;
        }
    }

    private void OnUpdateValue(int nValueId, float fValue, Vector2 vPos)
        {
            if (m_valueTexts != null && m_valueTexts.Length > nValueId)
            {
                // Shows five times the value with one decimal: 0.6 becomes "3.0"; edges beyond the
                // text array get no label.
                m_valueTexts[nValueId].text = (fValue * 5).ToString("F1");
            }

            // The position arrives unscaled, so it is multiplied by fSize to match the scale of
            // the diagram's mesh positions.
            m_edgeArray[nValueId].transform.localPosition = vPos * m_kiviat.fSize;

        }
    }
