/*
 * Scatters a random number of background particle effects over this object's RectTransform area,
 * and each one re-emits at its own random interval. Awake clones the effect asset once per slot
 * and schedules each clone. Update then emits every slot whose time has passed, moves it to a
 * random point in the area, and schedules it again.
 */
using UnityEngine;
using System;

public class TreasureHuntBkgFx : MonoBehaviour
{
	// Members.
	[lwMinMaxVector(0.5f, 10.0f, false)]
	public Vector2	m_fxDelay;
	[lwMinMaxVector(0, 10, true)]
	public UnityEngine.Vector2 m_particlesCount;

	private BkgFx[]	m_FxArray = null; 	//!< Array of FX.
	private RectTransform m_FxArea;		//!< Area where to emit particles.
	private float	m_fTime;			//!< Time for loop.

	// Methods.
	void Awake()
	{
		if (m_particlesCount.y > 0)
		{
			m_FxArea = gameObject.GetComponent<RectTransform>();
			// Integer Random.Range excludes its upper bound, so x=2, y=5 gives 2, 3 or 4 effects;
			// a count of 0 leaves an empty array and Update emits nothing.
			int particlesCount = UnityEngine.Random.Range((int)m_particlesCount.x, (int)m_particlesCount.y);
			m_FxArray = new BkgFx[particlesCount];
			ParticlePlayground.PlaygroundParticlesC particles = lwAssetHolder.GetArrayAssetElement<ParticlePlayground.PlaygroundParticlesC>("TreasureHunt", 1);
			for (int i = 0; i < particlesCount; ++i)
			{
				m_FxArray[i].m_particle = Instantiate(particles);
				lwTools.SetParent(m_FxArray[i].m_particle.transform, transform);
				SetNextEmitTime(i);
			}

		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if (m_FxArray != null)
		{
			float fCurTime = Time.time;
			for (int i = 0; i < m_FxArray.Length; ++i)
			{
				if (m_FxArray[i].m_fTimer < fCurTime)
				{
					EmitFx(i);
					SetNextEmitTime(i);
				}
			}
		}
	}


	//! Gen next fx time.
	private void SetNextEmitTime(int nFxId)
	{
		m_FxArray[nFxId].m_fTimer = Time.time + UnityEngine.Random.Range(m_fxDelay.x, m_fxDelay.y);
	}

	//! Emit fx.
	private void EmitFx(int nFxId)
	{
		// The random range is centred on the local origin, so a 200-wide area gives x between -100
		// and 100.
		Vector2 fxPosition = new Vector2(UnityEngine.Random.Range(0, m_FxArea.sizeDelta.x) - m_FxArea.sizeDelta.x / 2, UnityEngine.Random.Range(0, m_FxArea.sizeDelta.y) - m_FxArea.sizeDelta.y / 2);
		m_FxArray[nFxId].m_particle.gameObject.transform.localPosition = fxPosition;
		m_FxArray[nFxId].m_particle.Emit(true);
	}


	// Subclasses.
	//! Bkg fx properties.
	internal struct BkgFx
	{
		public ParticlePlayground.PlaygroundParticlesC m_particle;
		public float	m_fTimer;
	}
}
