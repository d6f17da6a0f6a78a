/*
 * Draws a Mesh through a CanvasRenderer inside a UI hierarchy. Init copies the source mesh and
 * sets UVs from vertex x and y divided by m_v2MeshSize. It can remap vertices from the 0-to-size
 * range onto the RectTransform's rect, then hands the copy and a material to the renderer. The
 * material is either the shared one or a per-instance copy made lazily by CheckMatCopy, and canvas
 * group alpha is written into it. Init can run at Start, on enable, or from callers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasRenderer))]
[AddComponentMenu("Scripts/SELRENIA/GUI/Mesh UI")]
[ExecuteInEditMode]
public class MeshUI : UIBehaviour
{
    [SerializeField]
    private Mesh m_mesh;
    [SerializeField]
    private Material m_material;
    [SerializeField]
    private Vector2 m_v2MeshSize = new Vector2(100, 100);
    [SerializeField] private bool m_bAdjustToRectTransform;
    [SerializeField] private bool m_bDuplicateMaterial;

    [SerializeField]
    private bool bInitAtStart = false;
    [SerializeField]
    private bool bInitOnEnabled = false;
    [SerializeField]
    private bool bShowInEditor = false;

    private CanvasRenderer m_canvasRenderer;
    /// <summary>
    /// Only the copy is modified and rendered; m_mesh stays untouched.
    /// </summary>
    private Mesh m_meshCopy;
    /// <summary>
    /// Holds either a new Material or the same reference as m_material, depending on
    /// m_bDuplicateMaterial when it was first filled.
    /// </summary>
    private Material m_matCopy;

    #region PROPERTIES
    public Material mat { get { return m_matCopy; } }
    #endregion

    #region PUBLIC METHODS
    /// <summary>
    /// A null mesh returns with no change. Passing a different material clears the copy, so
    /// CheckMatCopy rebuilds it from the new one.
    /// </summary>
    public void Init(CanvasRenderer canvasRenderer, Mesh mesh, Material material, bool bAdjust = false, float fMeshSizeX = 100, float fMeshSizeY = 100)
    {
        if (mesh == null)
            return;

        m_canvasRenderer = canvasRenderer;
        m_mesh = mesh;
        m_meshCopy = Instantiate(m_mesh);
        if (material != m_material)
            m_matCopy = null;
        m_material = material;
        m_bAdjustToRectTransform = bAdjust;
        m_v2MeshSize = new Vector2(fMeshSizeX, fMeshSizeY);

        Init();
    }

    public void Init()
    {
        if (m_canvasRenderer == null)
            m_canvasRenderer = GetComponent<CanvasRenderer>();

        if (m_mesh == null)
            return;

        // Created only when missing, so changing the source mesh requires SetMesh or the full
        // Init.
        if (m_meshCopy == null)
            m_meshCopy = Instantiate(m_mesh);

        UpdateUVs();

        if (m_bAdjustToRectTransform)
        {
            RectTransform rtRoot = m_canvasRenderer.GetComponent<RectTransform>();
            Rect rectRoot = rtRoot.rect;

            Vector3[] aVertices = m_mesh.vertices;
            int nVertexCount = aVertices.Length;
            for(int v = 0; v < nVertexCount; v++)
            {
                Vector3 vertex = aVertices[v];
                // Reads the source vertices, so repeated calls do not compound. With size 100 and
                // a rect from -50 to 50, x = 25 maps to -25. Mathf.Lerp clamps, so vertices
                // outside 0 to size land on the rect edges.
                vertex.x = Mathf.Lerp(rectRoot.xMin, rectRoot.xMax, vertex.x / m_v2MeshSize.x);
                vertex.y = Mathf.Lerp(rectRoot.yMin, rectRoot.yMax, vertex.y / m_v2MeshSize.y);
                aVertices[v] = vertex;
            }

            m_meshCopy.vertices = aVertices;
        }

        CheckMatCopy();
        Material matToApply = m_bDuplicateMaterial ? m_matCopy : m_material;

        // Set mesh to render
        m_canvasRenderer.SetMesh(m_meshCopy);
        // A single material slot is used.
        m_canvasRenderer.materialCount = 1;
        m_canvasRenderer.SetMaterial(matToApply, 0);
    }

    public Color[] GetColors()
    {
        // Returns the source mesh colors, not the colors SetColors wrote to the copy.
        return m_mesh.colors;
    }

    public void SetMesh(Mesh mesh)
    {
        m_mesh = mesh;
        // The renderer is not updated here; a later Init pushes the new copy.
        m_meshCopy = Instantiate(m_mesh);
    }

    public void SetColors(Color[] colors)
    {
        // Needs a prior Init so that both the copy and the renderer exist.
        m_meshCopy.colors = colors;
        m_canvasRenderer.SetMesh(m_meshCopy);
    }

    public void SetTexture(Texture2D tex)
    {
        CheckMatCopy();
        // When duplication is off, this is the shared material, so the texture changes for every
        // user of it.
        m_matCopy.mainTexture = tex;
    }

    public void UpdateUVs()
    {
        Vector3[] aVertices = m_mesh.vertices;
        int nVertexCount = aVertices.Length;
        Vector2[] aUVs = new Vector2[nVertexCount];
        for (int v = 0; v < nVertexCount; v++)
        {
            Vector3 pos = aVertices[v];
            // For example, vertex (50, 25) with size 100 x 100 gives UV (0.5, 0.25); UVs come from
            // the unremapped source positions.
            aUVs[v] = new Vector2(pos.x / m_v2MeshSize.x, pos.y / m_v2MeshSize.y);
        }

        m_meshCopy.uv = aUVs;
    }
    #endregion

    #region PRIVATE METHODS
    private void CheckMatCopy()
    {
        // Fills only once; toggling m_bDuplicateMaterial later does not replace an existing value.
        if (m_matCopy == null)
        {
            if (m_bDuplicateMaterial)
                m_matCopy = new Material(m_material);
            else
                m_matCopy = m_material;
        }
    }
    #endregion

    #region VIRTUAL METHODS
    protected override void Awake()
    {
        base.Awake();
        // Prepares the material early so canvas group changes before Init can still apply alpha.
        CheckMatCopy();
    }

    protected override void Start()
    {
        base.Start();
        if (bInitAtStart)
        {
            m_canvasRenderer = GetComponent<CanvasRenderer>();
            Init();
        }
    }

    protected override void OnCanvasGroupChanged()
    {
        base.OnCanvasGroupChanged();

        Material matToApply = m_bDuplicateMaterial ? m_matCopy : m_material;
        if (matToApply != null)
        {
            Color col = matToApply.color;
            // Alpha comes from the nearest CanvasGroup on this object or a parent. Without
            // duplication, it is written into the shared material.
            col.a = this.GetComponentInParent<CanvasGroup>().alpha;
            matToApply.color = col;

            if (m_canvasRenderer != null)
                m_canvasRenderer.SetMaterial(matToApply, 0);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if(bInitOnEnabled)
        {
            // The renderer is fetched again before each Init triggered here.
            m_canvasRenderer = GetComponent<CanvasRenderer>();
            Init();
        }
    }
    #endregion
}
