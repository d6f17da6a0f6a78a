// Stand-in for the Unity engine's Instantiate: deep clone of a GameObject hierarchy (or of another Object), serialized fields copied, inner references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		private const int kMaxDepth = 10;
		private static readonly Assembly s_engineAssembly = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool bWorldSpace, bool bHasPose, Vector3 position, Quaternion rotation)
		{
			if (ReferenceEquals(original, null))
				throw new ArgumentException("The Object you want to instantiate is null.");

			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
				return CloneAsset(original);
			if (go == null)
				go = comp.m_gameObject;

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneStructure(go, map);
			foreach (KeyValuePair<Object, Object> kv in new List<KeyValuePair<Object, Object>>(map))
			{
				Component src = kv.Key as Component;
				if (src != null && !(src is Transform))
					CopyComponentFields(src, (Component)kv.Value, map);
			}

			clone.name = go.name + "(Clone)";
			Transform ct = clone.m_transform;
			Transform ot = go.m_transform;
			if (parent != null)
			{
				ct.Detach();
				ct.Attach(parent, -1);
				if (bWorldSpace)
				{
					ct.rotation = ot.rotation;
					ct.position = ot.position;
				}
			}
			if (bHasPose)
			{
				ct.rotation = rotation;
				ct.position = position;
			}

			EngineLoop.ActivateClone(clone);
			return comp != null ? map[comp] : clone;
		}

		// Builds the clone hierarchy with bare components: no message runs until every field is in place.
		private static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.name, true);
			dst.m_activeSelf = src.m_activeSelf;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.m_bDontDestroyOnLoad = false;
			map[src] = dst;

			foreach (Component c in src.m_components)
			{
				Component d = EngineLoop.CreateComponent(dst, c.GetType());
				dst.m_components.Add(d);
				map[c] = d;
				Transform srcT = c as Transform;
				if (srcT != null)
				{
					Transform dstT = (Transform)d;
					dst.m_transform = dstT;
					dstT.m_localRotation = srcT.m_localRotation;
					dstT.m_localScale = srcT.m_localScale;
					dstT.m_localPosition = srcT.m_localPosition;
					if (srcT is RectTransform)
						CopyAllFields(srcT, dstT, typeof(RectTransform), map, 0);
					dstT.Attach(null, -1);
				}
				Behaviour b = c as Behaviour;
				if (b != null)
					((Behaviour)d).m_enabled = b.m_enabled;
				MonoBehaviour mb = d as MonoBehaviour;
				if (mb != null)
					EngineLoop.RegisterBehaviour(mb);
			}

			foreach (Transform child in src.m_transform.m_children)
			{
				GameObject childClone = CloneStructure(child.m_gameObject, map);
				childClone.m_transform.Detach();
				childClone.m_transform.Attach(dst.m_transform, -1);
			}
			return dst;
		}

		private static void CopyComponentFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				CopyDeclaredFields(src, dst, t, map, 0);
		}

		// Assets (ScriptableObject, Material, Mesh, …): a new instance with the fields copied.
		private static Object CloneAsset(Object original)
		{
			Type type = original.GetType();
			Object copy = (Object)NewInstance(type);
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				CopyDeclaredFields(original, copy, t, map, 0);
			copy.NewInstanceID();
			copy.m_bDestroyed = false;
			copy.name = original.name + "(Clone)";
			return copy;
		}

		private static void CopyAllFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
		{
			CopyDeclaredFields(src, dst, type, map, depth);
		}

		// Engine fields are engine state: all are copied, listeners excepted. Game fields follow Unity's serialization rules.
		private static void CopyDeclaredFields(object src, object dst, Type t, Dictionary<Object, Object> map, int depth)
		{
			bool bEngine = t.Assembly == s_engineAssembly;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (bEngine ? IsListenerField(f.FieldType) : !IsUnitySerialized(f))
					continue;
				f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
			}
		}

		private static bool IsListenerField(Type t)
		{
			if (typeof(Delegate).IsAssignableFrom(t))
				return true;
			Type element = ElementType(t);
			return element != null && typeof(Delegate).IsAssignableFrom(element);
		}

		private static Type ElementType(Type t)
		{
			if (t.IsArray)
				return t.GetElementType();
			if (t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t))
				return t.GetGenericArguments()[0];
			return null;
		}

		internal static bool IsUnitySerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(f.FieldType, true);
		}

		// Unity serializes primitives, strings, enums, Object references, engine value types, [Serializable] types,
		// and one level of array or List<T> of those.
		private static bool IsSerializableType(Type t, bool bAllowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return bAllowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return bAllowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object))
				return false;
			if (t.Assembly == s_engineAssembly)
				return true;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null value stays null in the clone in this stub, whereas Unity's serializer gives
			// a null field of a [Serializable] class, array or List<T> a new empty instance.
			if (value == null)
				return null;
			Object obj = value as Object;
			if (!ReferenceEquals(obj, null))
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			// Past kMaxDepth, the clone shares the original's nested instance in this stub, while
			// Unity's serializer stops at that depth of nested classes and copies nothing deeper.
			if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate || depth > kMaxDepth)
				return value;

			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
					return array.Clone();
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list)
					copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
				return Activator.CreateInstance(type, value);

			bool bEngine = type.Assembly == s_engineAssembly;
			if (type.IsValueType)
			{
				if (bEngine || !type.IsDefined(typeof(SerializableAttribute), false))
					return value;
				object boxed = value;
				object result = RuntimeHelpers.GetUninitializedObject(type);
				for (Type t = type; t != null && t != typeof(ValueType); t = t.BaseType)
					CopyDeclaredFields(boxed, result, t, map, depth);
				return result;
			}
			if (!bEngine && !type.IsDefined(typeof(SerializableAttribute), false))
				return value;

			object instance = NewInstance(type);
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				CopyDeclaredFields(value, instance, t, map, depth);
			return instance;
		}

		internal static object NewInstance(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return RuntimeHelpers.GetUninitializedObject(type);
		}
	}
}
