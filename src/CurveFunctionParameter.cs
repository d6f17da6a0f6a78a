/*
 * Wraps an AnimationCurve in an asset so that other code can sample it through GetValue.
 */
using UnityEngine;

//----------------------------------------------------------------------
[CreateAssetMenu(fileName = "new CurveFunctionParameter", menuName = "Selrenia/CurveFunctionParameter")]
public class CurveFunctionParameter : ScriptableObject {

	//----------------------------------------------------------------------
	// Index into the "CurveFunctions" asset array (3 and 4 are read by number, GridShapeView:505-506).
	public enum Type
	{
		TypeCircleIn2 = 0,
	}

	//----------------------------------------------------------------------
	public float GetValue(float f)
	{
		// Inputs outside the curve's key range follow the curve's own wrap modes.
		return m_curve.Evaluate(f);
	}

	//----------------------------------------------------------------------
	[SerializeField]
	private AnimationCurve m_curve;
}
