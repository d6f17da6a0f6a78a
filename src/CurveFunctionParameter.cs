using UnityEngine;

//----------------------------------------------------------------------
[CreateAssetMenu(fileName = "new CurveFunctionParameter", menuName = "Selrenia/CurveFunctionParameter")]
public class CurveFunctionParameter : ScriptableObject {

	//----------------------------------------------------------------------
	public float GetValue(float f)
	{
		// Returns the curve value at f; outside the keyed range Unity applies the curve's wrap
		// mode.
		return m_curve.Evaluate(f);
	}

	//----------------------------------------------------------------------
	[SerializeField]
	private AnimationCurve m_curve;
}
