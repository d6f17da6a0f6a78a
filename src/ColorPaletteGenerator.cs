/*
 * Builds a set of colors from one source color in HSV space. Output slot i uses its own ColorDiff,
 * which sets a hue range, saturation limits and a brightness shift. When useMetric is set, the
 * whole set is regenerated until a SelreniaTools differentiation metric reaches m_minimumMetric,
 * with a cap of 100 attempts.
 */
using UnityEngine;

public class ColorPaletteGenerator : ScriptableObject {

    [System.Serializable]
	public struct ColorDiff
	{
		[SerializeField]	public float hueOffsetLeft;
		[SerializeField]	public float hueOffsetRight;

		[SerializeField]	public float negSaturationLimit;
		[SerializeField]	public float posSaturationLimit;
		[SerializeField]	public float mainSaturationOffet;
		[SerializeField]	public float secundarySaturationOffset;

		[SerializeField]	public float brightnessOffset;
	};

	public ColorDiff[] colorDiffs
	{
		get {
			return m_colorDiffs;
		}
	}

	public float minimumMetric
	{
		get { return m_minimumMetric; }
	}

	/// <summary>
	/// The defaults create five entries, so Generate can fill up to five colors. A larger
	/// colorCount indexes past m_colorDiffs and throws.
	/// </summary>
	public ColorPaletteGenerator()
	{
		m_colorDiffs = new ColorDiff[5];

		for(int i = 0; i < m_colorDiffs.Length; ++i)
		{
			m_colorDiffs[i].hueOffsetLeft  	= 0.0f;
			m_colorDiffs[i].hueOffsetRight 	= 0.0f;
											
			m_colorDiffs[i].negSaturationLimit  	= 0.8f;
			m_colorDiffs[i].posSaturationLimit  	= 1.0f;
			m_colorDiffs[i].mainSaturationOffet 	= 0.0f;
			m_colorDiffs[i].secundarySaturationOffset = 0.0f;
										
			m_colorDiffs[i].brightnessOffset  	= 0.0f;
		}

		m_minimumMetric = 1.0f;
	}

	public Color[] Generate(int colorCount, Color sourceColor, bool useMetric = false)
	{
		float baseH, baseS, baseV;
		Color.RGBToHSV(sourceColor, out baseH, out baseS, out baseV);

		Color[] colors = new Color[colorCount];

		int generationCounter = 0;

		do
		{
			for(int i = 0; i < colors.Length; ++i)
			{
				float hInterFactor = Random.Range(0f, 1f);
				// The hue is a random blend between the left and right offsets, and the loops
				// below wrap it back into [0, 1]. For example, base 0.9 with a blended offset of
				// 0.3 gives 1.2, which wraps to 0.2.
				float h = baseH + m_colorDiffs[i].hueOffsetLeft*(1.0f-hInterFactor) + m_colorDiffs[i].hueOffsetRight*hInterFactor;
				for(;h < 0;h++);
				for(;h > 1;h--);

				float s = baseS + m_colorDiffs[i].mainSaturationOffet;

				// The main saturation offset is tried first. If it leaves the limits, the
				// secondary offset is applied and clamped instead. For example, base 0.5 plus main
				// offset 0.1 gives 0.6, which is below the 0.8 limit, so 0.5 plus a secondary
				// offset of 0 is clamped to 0.8.
				if(s < m_colorDiffs[i].negSaturationLimit || s > m_colorDiffs[i].posSaturationLimit)
				{
					s = Mathf.Clamp(baseS + m_colorDiffs[i].secundarySaturationOffset, m_colorDiffs[i].negSaturationLimit, m_colorDiffs[i].posSaturationLimit);
				}

				float v = Mathf.Clamp01(baseV + m_colorDiffs[i].brightnessOffset);

				colors[i] = Color.HSVToRGB(h, s, v);
			}

			++generationCounter;
		}
		while(useMetric == true && (SelreniaTools.GetColorDifferentiationMetric(colors) < m_minimumMetric && generationCounter < 100));

		// A count of 100 means the loop reached its attempt cap; the last generated set is
		// returned either way.
		if(generationCounter == 100)
		{
			Debug.LogError("Generator metric is either too high or the colors are not different enough.");
		}

		return colors;
	}

	[SerializeField]
	private ColorDiff[] m_colorDiffs;

	[Range(0f, 5.0f)]
	[SerializeField]
	private float m_minimumMetric;
}
