// Stand-in for the Unity engine (UnityEngine.UI.CanvasScaler, GraphicRaycaster): settings kept as fields; no scaling pass and no pointer raycasts.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	[DisallowMultipleComponent]
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] protected float m_MatchWidthOrHeight = 0;

		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
	}

	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster { }
}
