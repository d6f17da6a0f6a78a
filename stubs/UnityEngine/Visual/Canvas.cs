// Stand-in for the Unity engine (UnityEngine.Camera, Canvas, RenderMode, SortingLayer, CanvasGroup, CanvasRenderer, ICanvasRaycastFilter): plain state, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float depth { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;

		float m_aspect = -1f;
		public float aspect
		{
			get
			{
				if (m_aspect > 0f) return m_aspect;
				return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
			}
			set { m_aspect = value; }
		}

		// The first enabled camera in an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera cam in Object.FindObjectsOfType<Camera>())
					if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
				return null;
			}
		}

		/// <summary>
		/// Draws nothing. Unity renders the camera into its target.
		/// </summary>
		public void Render() { }
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		public float scaleFactor { get; set; } = 1f;

		public string sortingLayerName { get; set; } = "Default";

		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

		// There is no canvas update loop (layout runs when the UI asks for it), so nothing is pending.
		public static void ForceUpdateCanvases() { }
	}

	public struct SortingLayer
	{
		static readonly List<string> s_names = new List<string> { "Default" };

		// Layers are numbered in the order their names are first met; "Default" is 0.
		public static int NameToID(string name)
		{
			if (name == null) return 0;
			int i = s_names.IndexOf(name);
			// An unknown name becomes a new layer with the next index. In Unity, sorting layers
			// are fixed by the project settings.
			if (i < 0) { s_names.Add(name); i = s_names.Count - 1; }
			return i;
		}

		public static string IDToName(int id)
		{
			return id >= 0 && id < s_names.Count ? s_names[id] : "Default";
		}
	}

	public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }

		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
	}

	public sealed class CanvasRenderer : Component
	{
		Material[] m_materials = new Material[0];
		Mesh m_mesh;
		float m_alpha = 1f;

		public int materialCount
		{
			get { return m_materials.Length; }
			set { Array.Resize(ref m_materials, Math.Max(0, value)); }
		}

		public void SetMaterial(Material material, int index)
		{
			if (index >= m_materials.Length) Array.Resize(ref m_materials, index + 1);
			m_materials[index] = material;
		}

		public void SetMesh(Mesh mesh) { m_mesh = mesh; }
		public void SetAlpha(float alpha) { m_alpha = alpha; }
	}
}
