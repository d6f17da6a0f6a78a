// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase, KeyCode): no device; nothing is pressed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		private int m_FingerId;
		private Vector2 m_Position;
		private TouchPhase m_Phase;

		public int fingerId { get { return m_FingerId; } set { m_FingerId = value; } }
		public Vector2 position { get { return m_Position; } set { m_Position = value; } }
		public TouchPhase phase { get { return m_Phase; } set { m_Phase = value; } }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public sealed class Input
	{
		private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();

		internal static void EndFrame()
		{
			s_keysDown.Clear();
		}

		internal static void ResetState()
		{
			s_keysDown.Clear();
			multiTouchEnabled = true;
		}

		public static bool multiTouchEnabled { get; set; } = true;

		public static Vector3 mousePosition { get { return Vector3.zero; } }

		/// <summary>
		/// anyKey reads the same per-frame set as anyKeyDown, so the two always agree in this stub;
		/// in Unity, anyKey stays true while any key is held, and anyKeyDown is true only in the
		/// frame a key went down.
		/// </summary>
		public static bool anyKey { get { return s_keysDown.Count > 0; } }
		public static bool anyKeyDown { get { return s_keysDown.Count > 0; } }

		public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }

		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }

		public static int touchCount { get { return 0; } }

		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds.");
		}
	}
}
