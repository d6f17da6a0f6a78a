// Stand-in for the Unity engine (UnityEngine.Random): a seedable Xorshift128 generator with Unity's range rules.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Holds only part of Unity's Random: state, insideUnitSphere, onUnitSphere and rotation are
	/// absent, so the generator state cannot be saved and restored.
	/// </summary>
	public static class Random
	{
		static uint s_x, s_y, s_z, s_w;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed)
		{
			s_x = (uint)seed;
			s_y = s_x * 1812433253u + 1u;
			s_z = s_y * 1812433253u + 1u;
			s_w = s_z * 1812433253u + 1u;
		}

		static uint NextUInt()
		{
			uint t = s_x ^ (s_x << 11);
			s_x = s_y;
			s_y = s_z;
			s_z = s_w;
			s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
			return s_w;
		}

		// A float in [0, 1], both ends included.
		static float NextFloat() { return (NextUInt() & 0x7FFFFFu) / 8388607f; }

		public static float value { get { return NextFloat(); } }

		// Both ends included.
		public static float Range(float min, float max)
		{
			float t = NextFloat();
			return min + (max - min) * t;
		}

		// min included, max excluded; min when they are equal; (max, min] when max < min.
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max)
			{
				uint span = (uint)((long)max - min);
				return (int)(min + (long)(NextUInt() % span));
			}
			uint back = (uint)((long)min - max);
			return (int)(min - (long)(NextUInt() % back));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = NextFloat() * 2f * Mathf.PI;
				float radius = (float)Math.Sqrt(NextFloat());
				return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
			}
		}

		public static Color ColorHSV()
		{
			return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
		}

		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
		{
			float h = Mathf.Lerp(hueMin, hueMax, NextFloat());
			float s = Mathf.Lerp(saturationMin, saturationMax, NextFloat());
			float v = Mathf.Lerp(valueMin, valueMax, NextFloat());
			Color c = Color.HSVToRGB(h, s, v, true);
			c.a = Mathf.Lerp(alphaMin, alphaMax, NextFloat());
			return c;
		}
	}
}
