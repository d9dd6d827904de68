// Stand-in for Unity's Object: the base of engine objects, with destroyed-is-null equality, Destroy, Instantiate and Find.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine;

public class Object
{
	private static int lastInstanceID;

	private int instanceID;
	private string objectName;
	internal bool isDestroyed;
	// Set while OnDisable / OnDestroy run for a Destroy, so nothing restarts it.
	internal bool destroying;

	public Object()
	{
		instanceID = Interlocked.Increment(ref lastInstanceID);
	}

	public string name
	{
		get { return GetName(); }
		set { SetName(value); }
	}

	internal virtual string GetName()
	{
		return objectName;
	}

	internal virtual void SetName(string value)
	{
		objectName = value;
	}

	public int GetInstanceID()
	{
		return instanceID;
	}

	// True for a real object that has not been destroyed.
	public static implicit operator bool(Object exists)
	{
		return (object)exists != null && !exists.isDestroyed;
	}

	// A destroyed object equals null, as in Unity.
	public static bool operator ==(Object x, Object y)
	{
		if ((object)x == null) return (object)y == null || y.isDestroyed;
		if ((object)y == null) return x.isDestroyed;
		return ReferenceEquals(x, y);
	}

	public static bool operator !=(Object x, Object y)
	{
		return !(x == y);
	}

	public override bool Equals(object other)
	{
		if (other != null && !(other is Object)) return false;
		return this == (Object)other;
	}

	public override int GetHashCode()
	{
		return instanceID;
	}

	public override string ToString()
	{
		return name + " (" + GetType().FullName + ")";
	}

	internal Object CloneShallow()
	{
		Object copy = (Object)MemberwiseClone();
		copy.instanceID = Interlocked.Increment(ref lastInstanceID);
		copy.isDestroyed = false;
		return copy;
	}

	// Destroyed at the end of the frame, or once t seconds of game time have passed.
	public static void Destroy(Object obj, float t = 0f)
	{
		Engine.QueueDestroy(obj, t);
	}

	public static void DestroyImmediate(Object obj)
	{
		Engine.DestroyNow(obj);
	}

	public static void DontDestroyOnLoad(Object target)
	{
	}

	public static T Instantiate<T>(T original) where T : Object
	{
		return (T)ObjectCloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
	}

	public static T Instantiate<T>(T original, Transform parent) where T : Object
	{
		return (T)ObjectCloner.Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);
	}

	public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
	{
		return (T)ObjectCloner.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
	}

	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
	{
		return (T)ObjectCloner.Clone(original, null, true, true, position, rotation);
	}

	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
	{
		return (T)ObjectCloner.Clone(original, parent, true, true, position, rotation);
	}

	// Components (or GameObjects) of active scene objects, in creation order; never prefabs.
	public static T[] FindObjectsOfType<T>() where T : Object
	{
		List<T> found = new List<T>();
		foreach (GameObject go in Engine.gameObjects)
		{
			if (go.isDestroyed || !go.activeInHierarchy || !go.isInScene) continue;
			if (go is T) found.Add((T)(Object)go);
			foreach (Component c in go.components)
			{
				if (c is T && !c.isDestroyed) found.Add((T)(Object)c);
			}
		}
		return found.ToArray();
	}

	public static T FindObjectOfType<T>() where T : Object
	{
		T[] found = FindObjectsOfType<T>();
		return found.Length > 0 ? found[0] : null;
	}
}
