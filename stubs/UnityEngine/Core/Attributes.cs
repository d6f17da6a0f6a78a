// Stand-in for the Unity engine's script attributes (SerializeField, Header, RequireComponent, …) and FormerlySerializedAs; only RequireComponent and DisallowMultipleComponent change behaviour.
using System;

namespace UnityEngine
{
	// AttributeTargets.All: the game puts one on a property (lwWeightedLayoutElement).
	[AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
		public int order { get; set; }

		protected PropertyAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	// AddComponent adds the required components first.
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class AddComponentMenu : Attribute
	{
		private readonly string m_AddComponentMenu;
		private readonly int m_Ordering;

		public AddComponentMenu(string menuName) { m_AddComponentMenu = menuName; }
		public AddComponentMenu(string menuName, int order) { m_AddComponentMenu = menuName; m_Ordering = order; }

		public string componentMenu { get { return m_AddComponentMenu; } }
		public int componentOrder { get { return m_Ordering; } }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;

		public ContextMenu(string itemName) { menuItem = itemName; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		private readonly string m_oldName;

		public FormerlySerializedAsAttribute(string oldName) { m_oldName = oldName; }

		public string oldName { get { return m_oldName; } }
	}
}

// Namespaces the game imports without using anything from them; a namespace needs one type to exist.
namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Unity's SceneManager and Scene types are absent; only this internal class makes the
	/// namespace exist.
	/// </summary>
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Profiling
{
	/// <summary>
	/// Profiler and the other profiling types are absent here.
	/// </summary>
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Assertions
{
	/// <summary>
	/// Assert is absent here, so no assertion is checked or fails.
	/// </summary>
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Social and the other platform-service types are absent here.
	/// </summary>
	internal static class NamespacePlaceholder { }
}
