// Stand-in for the Unity engine (UnityEngine.EventSystems event data): BaseEventData, PointerEventData.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		/// <summary>
		/// Ignores the event system, which Unity stores.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
			pointerId = -1;
			button = InputButton.Left;
		}
	}
}
