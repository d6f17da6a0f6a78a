// Stand-in for Particle Playground (ParticlePlayground): plain fields; emission is a switch, no particle is ever simulated, so none is alive.
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
	public enum MANIPULATORTYPEC
	{
		None,
		Attractor,
	}

	[System.Serializable]
	public class ManipulatorObjectC
	{
		public MANIPULATORTYPEC type;
		public float strength;
	}

	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class PlaygroundParticlesC : MonoBehaviour
	{
		public Gradient lifetimeColor = new Gradient();
		public List<ManipulatorObjectC> manipulators = new List<ManipulatorObjectC>();
		public bool emit = true;

		public ParticleSystemRenderer particleSystemRenderer2
		{
			get { return GetComponent<ParticleSystemRenderer>(); }
		}

		public void Emit(bool setEmission)
		{
			emit = setEmission;
		}

		public bool IsAlive()
		{
			return false;
		}
	}
}
