// Stand-in for the Unity engine (UnityEngine.Animator, AnimatorStateInfo, AnimatorControllerParameter, RuntimeAnimatorController, AnimationClip, StateMachineBehaviour): a parameter store; every state is over at once.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	public class AnimatorControllerParameter
	{
		public string name = "";
		public AnimatorControllerParameterType type;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;

		public int nameHash { get { return Animator.StringToHash(name); } }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	// The parameter list stands in for the editor-side controller asset that declares them.
	public class RuntimeAnimatorController : Object
	{
		AnimationClip[] m_clips = new AnimationClip[0];
		AnimatorControllerParameter[] m_parameters = new AnimatorControllerParameter[0];

		public AnimationClip[] animationClips { get { return m_clips; } set { m_clips = value ?? new AnimationClip[0]; } }
		public AnimatorControllerParameter[] parameters { get { return m_parameters; } set { m_parameters = value ?? new AnimatorControllerParameter[0]; } }
	}

	public struct AnimatorStateInfo
	{
		internal int m_Name;
		internal float m_NormalizedTime;

		public int shortNameHash { get { return m_Name; } }
		public float normalizedTime { get { return m_NormalizedTime; } }

		// By short name or by "Base Layer.State" path.
		public bool IsName(string name)
		{
			const string sBaseLayer = "Base Layer.";
			if (name != null && name.StartsWith(sBaseLayer, StringComparison.Ordinal)) name = name.Substring(sBaseLayer.Length);
			return m_Name != 0 && Animator.StringToHash(name) == m_Name;
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	// No animation runs: the current state of every layer reads as finished (normalizedTime 1, no transition).
	public class Animator : Behaviour
	{
		readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
		readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
		readonly Dictionary<int, int> m_layerStates = new Dictionary<int, int>();
		readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();
		RuntimeAnimatorController m_controller;

		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return true; } }
		/// <summary>
		/// Always 1 here. Unity reports the number of layers in the controller.
		/// </summary>
		public int layerCount { get { return 1; } }

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_controller; }
			set { m_controller = value; }
		}

		public AnimatorControllerParameter[] parameters
		{
			get
			{
				if (m_controller == null) return new AnimatorControllerParameter[0];
				return (AnimatorControllerParameter[])m_controller.parameters.Clone();
			}
		}

		public static int StringToHash(string name)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(name ?? "");
			uint crc = 0xFFFFFFFFu;
			for (int i = 0; i < bytes.Length; i++)
			{
				crc ^= bytes[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		AnimatorControllerParameter FindParameter(int id)
		{
			if (m_controller == null) return null;
			foreach (AnimatorControllerParameter p in m_controller.parameters)
				if (p != null && p.nameHash == id) return p;
			return null;
		}

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		/// <summary>
		/// Every id is stored, whether or not the controller declares it. Unity warns about a
		/// parameter the controller lacks and ignores it. The same holds for SetFloat and
		/// SetInteger.
		/// </summary>
		public void SetBool(int id, bool value) { m_bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id)
		{
			bool b;
			if (m_bools.TryGetValue(id, out b)) return b;
			AnimatorControllerParameter p = FindParameter(id);
			return p != null && p.defaultBool;
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		/// <summary>
		/// Triggers share the bool store, and no transition ever consumes them. A trigger therefore
		/// stays set until ResetTrigger or Rebind, whereas Unity clears it once a transition uses
		/// it.
		/// </summary>
		public void SetTrigger(int id) { m_bools[id] = true; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { m_bools[id] = false; }

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { m_floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id)
		{
			float f;
			if (m_floats.TryGetValue(id, out f)) return f;
			AnimatorControllerParameter p = FindParameter(id);
			return p != null ? p.defaultFloat : 0f;
		}

		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { m_ints[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id)
		{
			int n;
			if (m_ints.TryGetValue(id, out n)) return n;
			AnimatorControllerParameter p = FindParameter(id);
			return p != null ? p.defaultInt : 0;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			// The new state is current at once, and normalizedTime is ignored. A layer of -1 means
			// layer 0. In Unity the change shows only after the next animator update, and -1 picks
			// the first layer that has the state.
			m_layerStates[layer < 0 ? 0 : layer] = stateNameHash;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			int hash;
			m_layerStates.TryGetValue(layerIndex, out hash);
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_Name = hash;
			info.m_NormalizedTime = 1f;
			return info;
		}

		public bool IsInTransition(int layerIndex) { return false; }

		public void SetLayerWeight(int layerIndex, float weight) { m_layerWeights[layerIndex] = weight; }

		/// <summary>
		/// Always null in this stub. Unity returns a matching StateMachineBehaviour from the
		/// controller.
		/// </summary>
		public T GetBehaviour<T>() where T : StateMachineBehaviour { return null; }

		// Back to the controller's defaults.
		public void Rebind()
		{
			m_bools.Clear();
			m_floats.Clear();
			m_ints.Clear();
			m_layerStates.Clear();
		}

		/// <summary>
		/// Does nothing. Unity advances the animator by deltaTime.
		/// </summary>
		public void Update(float deltaTime) { }
	}
}
