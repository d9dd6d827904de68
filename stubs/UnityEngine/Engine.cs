// Stand-in for Unity's player loop (not a Unity API): steps frames, runs the loop, destroys objects, makes prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine;

public static class Engine
{
	// Every GameObject and script since the last Reset, in creation order.
	internal static readonly List<GameObject> gameObjects = new List<GameObject>();
	internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

	// Above zero while Instantiate builds a clone: no messages until it is complete.
	internal static int lifecycleSuppressed;
	internal static long fixedStepCount;

	private static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
	private static bool stepping;

	// Slack for comparing accumulated clocks.
	private const double TimeSlack = 1e-5;

	// One frame of deltaTime unscaled seconds, without sleeping: fixed steps (FixedUpdate, physics,
	// WaitForFixedUpdate), Start, Update, coroutines, LateUpdate, WaitForEndOfFrame, then pending Destroys.
	public static void Step(float deltaTime)
	{
		if (stepping) throw new InvalidOperationException("Engine.Step was called from inside a frame.");
		stepping = true;
		try
		{
			Time.frames++;
			Time.unscaledClock += deltaTime;
			Time.frameDelta = deltaTime * Time.timeScale;
			Time.gameTime += Time.frameDelta;

			while (Time.fixedGameTime + Time.fixedDeltaTime <= Time.gameTime + TimeSlack)
			{
				Time.fixedGameTime += Time.fixedDeltaTime;
				fixedStepCount++;
				Time.inFixedStep = true;
				try
				{
					RunStarts();
					CallAll(FixedUpdatePass);
					try
					{
						Physics.Simulate(Time.fixedDeltaTime);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
					Coroutines.Resume(Coroutines.WaitFixedUpdate);
				}
				finally
				{
					Time.inFixedStep = false;
				}
			}

			RunStarts();
			CallAll(UpdatePass);
			Coroutines.Resume(Coroutines.WaitFrame);
			CallAll(LateUpdatePass);
			Coroutines.ResumeAtEndOfFrame();
			ProcessDestroys();
		}
		finally
		{
			stepping = false;
		}
	}

	// Steps frames with the wall clock's elapsed time, sleeping to keep framesPerSecond, until Application.Quit.
	public static void Run(int framesPerSecond = 60)
	{
		double interval = 1.0 / framesPerSecond;
		Stopwatch clock = Stopwatch.StartNew();
		double last = -interval;
		while (!Application.isQuitting)
		{
			double start = clock.Elapsed.TotalSeconds;
			Step((float)(start - last));
			last = start;
			double wait = interval - (clock.Elapsed.TotalSeconds - start);
			if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
		}
	}

	// Destroys every scene object, forgets prefabs and pending work, resets the clocks, the keys and the quit flag.
	public static void Reset()
	{
		foreach (GameObject go in gameObjects.ToArray())
		{
			if (!go.isDestroyed && go.isInScene && (object)go.transform.parent == null) DestroyNow(go);
		}
		gameObjects.Clear();
		behaviours.Clear();
		pendingDestroys.Clear();
		Coroutines.Clear();
		Time.Reset();
		Input.Reset();
		fixedStepCount = 0;
		lifecycleSuppressed = 0;
		Application.isQuitting = false;
	}

	// Makes a root GameObject a prefab: it and everything under it are outside the scene (no messages,
	// no coroutines, not found), and Instantiate of it gives scene objects.
	public static void MakePrefab(GameObject go)
	{
		go.isPrefabRoot = true;
		Lifecycle.RefreshHierarchy(go);
	}

	// A new empty prefab root.
	public static GameObject CreatePrefab(string name)
	{
		GameObject go = new GameObject(name);
		go.isPrefabRoot = true;
		return go;
	}

	// True for a GameObject or component that is part of a prefab.
	public static bool IsPrefab(Object obj)
	{
		GameObject go = obj as GameObject;
		Component component = obj as Component;
		if ((object)component != null) go = component.gameObject;
		return go && go.transform.root.gameObject.isPrefabRoot;
	}

	private const int FixedUpdatePass = 0;
	private const int UpdatePass = 1;
	private const int LateUpdatePass = 2;

	// Start for enabled scripts that have not had it, before their first update.
	private static void RunStarts()
	{
		int count = behaviours.Count;
		for (int i = 0; i < count; i++)
		{
			MonoBehaviour behaviour = behaviours[i];
			if (behaviour.started || !behaviour.onEnableCalled || behaviour.isDestroyed) continue;
			behaviour.started = true;
			IEnumerator routine = Lifecycle.Call(behaviour, Lifecycle.MessagesFor(behaviour).Start) as IEnumerator;
			if (routine != null && behaviour.gameObject.isLive) behaviour.StartCoroutine(routine);
		}
	}

	private static void CallAll(int pass)
	{
		int count = behaviours.Count;
		for (int i = 0; i < count; i++)
		{
			MonoBehaviour behaviour = behaviours[i];
			if (!behaviour.started || !behaviour.onEnableCalled || behaviour.isDestroyed) continue;
			MessageTable messages = Lifecycle.MessagesFor(behaviour);
			switch (pass)
			{
				case FixedUpdatePass: Lifecycle.Call(behaviour, messages.FixedUpdate); break;
				case UpdatePass: Lifecycle.Call(behaviour, messages.Update); break;
				default: Lifecycle.Call(behaviour, messages.LateUpdate); break;
			}
		}
	}

	internal static void QueueDestroy(Object obj, float t)
	{
		if (!obj) return;
		if (IsPrefab(obj))
		{
			Debug.LogError("Destroying assets is not permitted to avoid data loss.");
			return;
		}
		pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + t));
	}

	// Destroys what is due, including what OnDestroy asks to destroy at once.
	private static void ProcessDestroys()
	{
		for (int round = 0; round < 100 && pendingDestroys.Count > 0; round++)
		{
			List<Object> due = new List<Object>();
			for (int i = 0; i < pendingDestroys.Count; i++)
			{
				if (pendingDestroys[i].Value <= Time.gameTime + TimeSlack)
				{
					due.Add(pendingDestroys[i].Key);
					pendingDestroys.RemoveAt(i);
					i--;
				}
			}
			if (due.Count == 0) break;
			foreach (Object obj in due) DestroyNow(obj);
		}
		gameObjects.RemoveAll(go => go.isDestroyed);
		behaviours.RemoveAll(b => b.isDestroyed);
	}

	internal static void DestroyNow(Object obj)
	{
		if (!obj || obj.destroying) return;
		if (IsPrefab(obj))
		{
			Debug.LogError("Destroying assets is not permitted to avoid data loss.");
			return;
		}
		GameObject go = obj as GameObject;
		Component component = obj as Component;
		if ((object)go != null) DestroyGameObject(go);
		else if ((object)component != null) DestroyComponent(component);
		else obj.isDestroyed = true;
	}

	// OnDisable for the whole hierarchy, then OnDestroy for scripts that had Awake, then detach.
	private static void DestroyGameObject(GameObject root)
	{
		List<GameObject> tree = Lifecycle.Subtree(root);
		foreach (GameObject go in tree)
		{
			go.destroying = true;
			foreach (Component c in go.components) c.destroying = true;
		}
		foreach (GameObject go in tree)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour != null) Disable(behaviour);
			}
		}
		foreach (GameObject go in tree)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour != null && behaviour.awoken) Lifecycle.Call(behaviour, Lifecycle.MessagesFor(behaviour).OnDestroy);
			}
		}
		root.transform.DetachForDestroy();
		foreach (GameObject go in tree)
		{
			foreach (Component c in go.components) c.isDestroyed = true;
			go.isDestroyed = true;
		}
	}

	private static void DestroyComponent(Component component)
	{
		if (component is Transform)
		{
			Debug.LogError("Can't destroy Transform component of '" + component.name + "'. Destroy the GameObject instead.");
			return;
		}
		component.destroying = true;
		MonoBehaviour behaviour = component as MonoBehaviour;
		if ((object)behaviour != null)
		{
			Disable(behaviour);
			if (behaviour.awoken) Lifecycle.Call(behaviour, Lifecycle.MessagesFor(behaviour).OnDestroy);
		}
		component.gameObject.components.Remove(component);
		component.isDestroyed = true;
	}

	// OnDisable if it had OnEnable, and its coroutines stopped.
	private static void Disable(MonoBehaviour behaviour)
	{
		if (behaviour.onEnableCalled)
		{
			behaviour.onEnableCalled = false;
			Lifecycle.Call(behaviour, Lifecycle.MessagesFor(behaviour).OnDisable);
		}
		Coroutines.StopAll(behaviour);
	}
}
