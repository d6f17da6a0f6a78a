/*
 * Holds neuron display tiers, each covering an inclusive skill range with grid size, offset, scale
 * and impulse timing limits, and GetLevel picks the tier for a given skill value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "new Neurons", menuName = "Selrenia/Menus/Neurons")]
public class NeuronsAsset : ScriptableObject
{
	[System.Serializable]
	public class Level
	{
		public int m_nRangeMin;
		public int m_nRangeMax = 1000;
		public int m_nSizeX = 6;
		public int m_nSizeY = 6;
		public float m_fRndOffsetMin = 25f;
		public float m_fRndOffsetMax = 80f;
		public float m_fScaleMin = 0.4f;
		public float m_fScaleMax = 1f;
		public float m_fImpulseDurationMin = 3f;
		public float m_fImpulseDurationMax = 5f;
		public float m_fImpulseDelayMin = 2f;
		public float m_fImpulseDelayMax = 4f;
		public int m_nImpulseNeighborMin = 1;
		public int m_nImpulseNeighborMax = 2;
		public float m_fImpulseNeighborCost = 0.3f;
		public float m_fLinkFadeOut = 0.5f;
	}
	
	[SerializeField] private Level[] m_levels;
	
	/// <summary>
	/// Scans the levels in array order and returns the first whose inclusive min-to-max range
	/// contains nSkill, so overlapping ranges resolve to the earlier entry. For example, skill 1000
	/// matches the default range 0 to 1000. A skill outside every range returns null.
	/// </summary>
	public Level GetLevel( int nSkill )
	{
		for( int n = 0; n < m_levels.Length; ++n )
		{
		    Level oLvl = m_levels[ n];
			if( oLvl.m_nRangeMin <= nSkill && nSkill <= oLvl.m_nRangeMax )
				return oLvl;
		}
		return null;
	}
}
