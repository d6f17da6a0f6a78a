// Stand-in for the Unity engine (UnityEngine.UI.Slider): a value clamped to its range, with the value event; no fill or handle drawing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float m_MinValue = 0;
		[SerializeField] private float m_MaxValue = 1;
		[SerializeField] protected float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public float minValue { get { return m_MinValue; } set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); } } }
		public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); } } }

		public virtual float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			Set(m_Value, false);
		}

		private void Set(float input)
		{
			Set(input, true);
		}

		// The value is clamped to [minValue, maxValue]; a change raises onValueChanged.
		protected virtual void Set(float input, bool sendCallback)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == newValue)
				return;

			m_Value = newValue;
			if (sendCallback)
				m_OnValueChanged.Invoke(newValue);
		}
	}
}
