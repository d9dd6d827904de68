// Stand-in for Unity's script lifecycle: sends Awake, OnEnable and OnDisable as objects and components change state.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

internal static class Lifecycle
{
	internal static MessageTable MessagesFor(MonoBehaviour behaviour)
	{
		if (behaviour.messages == null) behaviour.messages = MessageTable.For(behaviour.GetType());
		return behaviour.messages;
	}

	// Calls a message; an exception is logged and the caller goes on.
	internal static object Call(MonoBehaviour behaviour, MethodInfo method)
	{
		if (method == null) return null;
		try
		{
			return method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return null;
		}
	}

	// Brings one script to the state its object and flag ask for: Awake once when first live,
	// OnEnable / OnDisable on changes, coroutines stopped when the object leaves the live scene.
	internal static void Refresh(MonoBehaviour behaviour)
	{
		if (Engine.lifecycleSuppressed > 0 || behaviour.isDestroyed) return;
		GameObject go = behaviour.gameObject;
		if ((object)go == null) return;

		bool live = !behaviour.destroying && go.isLive;
		if (live && !behaviour.awoken)
		{
			behaviour.awoken = true;
			Call(behaviour, MessagesFor(behaviour).Awake);
			live = !behaviour.isDestroyed && !behaviour.destroying && go.isLive;
		}

		bool wantEnabled = live && behaviour.enabled;
		if (wantEnabled && !behaviour.onEnableCalled)
		{
			behaviour.onEnableCalled = true;
			Call(behaviour, MessagesFor(behaviour).OnEnable);
		}
		else if (!wantEnabled && behaviour.onEnableCalled)
		{
			behaviour.onEnableCalled = false;
			Call(behaviour, MessagesFor(behaviour).OnDisable);
		}

		if (!live && behaviour.coroutines.Count > 0) Coroutines.StopAll(behaviour);
	}

	// Refreshes every script of the object and its descendants, parents first.
	internal static void RefreshHierarchy(GameObject root)
	{
		if (Engine.lifecycleSuppressed > 0) return;
		foreach (GameObject go in Subtree(root))
		{
			if (go.isDestroyed) continue;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour != null) Refresh(behaviour);
			}
		}
	}

	// The object and all its descendants, parents before children, in sibling order.
	internal static List<GameObject> Subtree(GameObject root)
	{
		List<GameObject> result = new List<GameObject>();
		Collect(root.transform, result);
		return result;
	}

	private static void Collect(Transform t, List<GameObject> result)
	{
		result.Add(t.gameObject);
		foreach (Transform child in t.children)
		{
			Collect(child, result);
		}
	}
}
