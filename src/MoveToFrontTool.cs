using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Add this component to your gameObject and the game object will be temporary placed into the
/// specified layer and sorting order / layer. Useful for having
/// a temporary "always on top" behavior for ui elements that can be moved and need to be above
/// everything temporarily.
/// </summary>
public class MoveToFrontTool : MonoBehaviour
{
	LayerMask					m_previousLayer;
	Canvas						m_canvas;
	GraphicRaycaster			m_raycaster;
	bool						m_bSetToFront;
	bool						m_bKillCanvas;

	public void SetToFront(bool bFront, string sLayer = "Menu")
	{
		// Only a real change does anything, so repeated calls keep the saved layer from being
		// overwritten.
		if (bFront != m_bSetToFront)
		{
			m_bSetToFront = bFront;

			if (m_bSetToFront)
			{
				SetToFront(sLayer);
			}
			else {
				SetToBack();
			}
		}
	}

	public static void SetToFrontBack(Transform t, bool bFront, string sLayer = "Menu")
	{
		if(t != null)
		{ 
			MoveToFrontTool tool = t.GetComponent<MoveToFrontTool>();

			// The component is added on first use, so any transform can be brought forward.
			if (tool == null) tool = t.gameObject.AddComponent<MoveToFrontTool>();

			if (tool != null)
			{
				tool.SetToFront(bFront, sLayer);
			}
		}
	}

	void SetToFront(string sLayer)
	{
		m_bKillCanvas = false;
		// The layer is saved so SetToBack can restore it.
		m_previousLayer = gameObject.layer;
		gameObject.layer = LayerMask.NameToLayer("UI");
		Canvas existingCanvas = GetComponent<Canvas>();
		GraphicRaycaster existingRaycaster = GetComponent<GraphicRaycaster>();
        SelreniaTools.SetSorting(gameObject, sLayer, 1, true);
		if (existingCanvas == null) m_canvas = GetComponent<Canvas>();
		if (existingRaycaster == null) m_raycaster = GetComponent<GraphicRaycaster>();
    }

	void SetToBack()
	{
		gameObject.layer = m_previousLayer;
		// Removal waits for the next Update rather than happening here.
		m_bKillCanvas = true;
	}

	void Update()
	{
		if (m_bKillCanvas)
		{
			m_bKillCanvas = false;
			// Only the canvas and raycaster kept in these fields are removed; they are the ones
			// added when the element was brought to front.
			if (m_raycaster != null)
			{
				Destroy(m_raycaster);
				m_raycaster = null;
			}

			if (m_canvas != null)
			{
				Destroy(m_canvas);
				m_canvas = null;
			}
		}
	}
}
