// Stand-in for Unity's message lookup: the lifecycle methods of a script type, found by name as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

internal sealed class MessageTable
{
	private static readonly Dictionary<Type, MessageTable> tables = new Dictionary<Type, MessageTable>();

	public readonly MethodInfo Awake;
	public readonly MethodInfo OnEnable;
	public readonly MethodInfo Start;
	public readonly MethodInfo Update;
	public readonly MethodInfo FixedUpdate;
	public readonly MethodInfo LateUpdate;
	public readonly MethodInfo OnDisable;
	public readonly MethodInfo OnDestroy;

	private MessageTable(Type type)
	{
		Awake = Find(type, "Awake");
		OnEnable = Find(type, "OnEnable");
		Start = Find(type, "Start");
		Update = Find(type, "Update");
		FixedUpdate = Find(type, "FixedUpdate");
		LateUpdate = Find(type, "LateUpdate");
		OnDisable = Find(type, "OnDisable");
		OnDestroy = Find(type, "OnDestroy");
	}

	internal static MessageTable For(Type type)
	{
		lock (tables)
		{
			MessageTable table;
			if (!tables.TryGetValue(type, out table))
			{
				table = new MessageTable(type);
				tables[type] = table;
			}
			return table;
		}
	}

	// A parameterless instance method of that name, public or not, on the type or the nearest base class that has one.
	private static MethodInfo Find(Type type, string name)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
			if (method != null && !method.IsGenericMethodDefinition) return method;
		}
		return null;
	}
}
