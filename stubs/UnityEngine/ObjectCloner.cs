// Stand-in for Unity's Instantiate: clones a GameObject hierarchy and copies serialized fields as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

internal static class ObjectCloner
{
	// Unity stops nesting serializable classes at this depth.
	private const int MaxDepth = 10;

	private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

	internal static Object Clone(Object original, Transform parent, bool instantiateInWorldSpace, bool hasPose, Vector3 position, Quaternion rotation)
	{
		if (!original) throw new ArgumentException("The Object you want to instantiate is null.");

		GameObject source = original as GameObject;
		Component sourceComponent = original as Component;
		if ((object)sourceComponent != null) source = sourceComponent.gameObject;
		if ((object)source == null)
		{
			// Materials, meshes and other assets: a plain copy.
			Object copy = original.CloneShallow();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
		GameObject clone;
		Engine.lifecycleSuppressed++;
		try
		{
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			clone = CreateHierarchy(source, map, pairs);
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				CopyFields(pair.Key, pair.Value, map);
			}
			clone.name = source.name + "(Clone)";

			Transform from = source.transform;
			Transform to = clone.transform;
			if (hasPose)
			{
				to.SetParentRaw(parent, false);
				to.position = position;
				to.rotation = rotation;
			}
			else if ((object)parent != null && !instantiateInWorldSpace)
			{
				to.SetParentRaw(parent, false);
			}
			else
			{
				to.position = from.position;
				to.rotation = from.rotation;
				to.localScale = from.lossyScale;
				to.SetParentRaw(parent, true);
			}
		}
		finally
		{
			Engine.lifecycleSuppressed--;
		}

		Lifecycle.RefreshHierarchy(clone);
		return map[original];
	}

	// New objects and new component instances (constructors and field initializers run), no fields copied yet.
	private static GameObject CreateHierarchy(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
	{
		GameObject go = new GameObject(source.name);
		go.layer = source.layer;
		go.tag = source.tag;
		go.activeSelf = source.activeSelf;
		map[source] = go;

		Transform from = source.transform;
		Transform to = go.transform;
		map[from] = to;
		to.localPosition = from.localPosition;
		to.localRotation = from.localRotation;
		to.localScale = from.localScale;

		foreach (Component component in source.components)
		{
			if (component is Transform || component.isDestroyed) continue;
			Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
			go.Attach(copy);
			map[component] = copy;
			pairs.Add(new KeyValuePair<Component, Component>(component, copy));
		}

		foreach (Transform child in from.children)
		{
			GameObject childCopy = CreateHierarchy(child.gameObject, map, pairs);
			childCopy.transform.SetParentRaw(to, false);
		}
		return go;
	}

	private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
	{
		foreach (FieldInfo field in SerializedFields(source.GetType()))
		{
			object copy;
			if (TryCopy(field.GetValue(source), field.FieldType, map, 0, out copy)) field.SetValue(target, copy);
		}
	}

	// The fields Unity serializes, declared on the type and its bases up to Component (or object).
	private static FieldInfo[] SerializedFields(Type type)
	{
		lock (fieldCache)
		{
			FieldInfo[] fields;
			if (fieldCache.TryGetValue(type, out fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(flags))
				{
					if (IsSerialized(field)) list.Add(field);
				}
			}
			fields = list.ToArray();
			fieldCache[type] = fields;
			return fields;
		}
	}

	private static bool IsSerialized(FieldInfo field)
	{
		if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
		if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) return false;
		return IsSerializableType(field.FieldType, true);
	}

	private static bool IsSerializableType(Type type, bool allowCollection)
	{
		if (type.IsPrimitive) return type != typeof(IntPtr) && type != typeof(UIntPtr);
		if (type.IsEnum || type == typeof(string)) return true;
		if (typeof(Object).IsAssignableFrom(type)) return true;
		if (type.IsArray)
		{
			return allowCollection && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
		}
		if (IsList(type))
		{
			return allowCollection && IsSerializableType(type.GetGenericArguments()[0], false);
		}
		if (IsEngineStruct(type)) return true;
		return IsCustomSerializable(type);
	}

	private static bool IsList(Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
	}

	// Vector3, Quaternion, Color, Rect and the other structs of this stand-in.
	private static bool IsEngineStruct(Type type)
	{
		return type.IsValueType && type.Assembly == typeof(Object).Assembly;
	}

	// A project class or struct marked [Serializable]; not the framework's collections, delegates or interfaces.
	private static bool IsCustomSerializable(Type type)
	{
		if (type.IsInterface || type.IsAbstract || type.ContainsGenericParameters) return false;
		if (!type.IsDefined(typeof(SerializableAttribute), false)) return false;
		if (typeof(Delegate).IsAssignableFrom(type)) return false;
		if (type.Assembly == typeof(object).Assembly) return false;
		if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System."))) return false;
		return true;
	}

	// The value the clone gets for a field of this declared type; false leaves the clone's own value.
	private static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
	{
		result = value;
		if (type.IsPrimitive || type.IsEnum || IsEngineStruct(type)) return true;
		if (type == typeof(string))
		{
			// Unity never serializes a null string.
			result = value ?? "";
			return true;
		}
		if (typeof(Object).IsAssignableFrom(type))
		{
			Object reference = value as Object;
			Object counterpart;
			if ((object)reference != null && map.TryGetValue(reference, out counterpart)) result = counterpart;
			return true;
		}
		if (type.IsArray)
		{
			Type elementType = type.GetElementType();
			Array source = value as Array;
			Array copy = Array.CreateInstance(elementType, source == null ? 0 : source.Length);
			for (int i = 0; i < copy.Length; i++)
			{
				object item;
				if (TryCopy(source.GetValue(i), elementType, map, depth, out item)) copy.SetValue(item, i);
			}
			result = copy;
			return true;
		}
		if (IsList(type))
		{
			Type elementType = type.GetGenericArguments()[0];
			IList copy = (IList)Activator.CreateInstance(type);
			IList source = value as IList;
			if (source != null)
			{
				foreach (object element in source)
				{
					object item;
					if (!TryCopy(element, elementType, map, depth, out item)) item = null;
					copy.Add(item);
				}
			}
			result = copy;
			return true;
		}

		// A [Serializable] class or struct: a new instance of the declared type, field by field.
		// Unity has no null for these, so a null one comes out as a fresh instance.
		if (depth >= MaxDepth) return false;
		object instance;
		// Like Unity's serializer, a class without a parameterless constructor is made without one.
		if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
		{
			instance = Activator.CreateInstance(type, true);
		}
		else
		{
			instance = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}
		object from = value ?? instance;
		foreach (FieldInfo field in SerializedFields(type))
		{
			object fieldCopy;
			if (TryCopy(field.GetValue(from), field.FieldType, map, depth + 1, out fieldCopy)) field.SetValue(instance, fieldCopy);
		}
		result = instance;
		return true;
	}
}
