// Stand-in for Unity's GameObject: a named node holding a Transform and components, with an active flag.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class GameObject : Object
{
	internal readonly List<Component> components = new List<Component>();
	private readonly Transform m_Transform;
	// Set by Engine.MakePrefab on a root: the root and everything under it are an asset, outside the scene.
	internal bool isPrefabRoot;

	public GameObject() : this("New Game Object")
	{
	}

	public GameObject(string name)
	{
		this.name = name;
		m_Transform = new Transform();
		Attach(m_Transform);
		Engine.gameObjects.Add(this);
	}

	public Transform transform { get { return m_Transform; } }

	public int layer { get; set; }
	public string tag { get; set; } = "Untagged";

	public bool CompareTag(string tag)
	{
		return this.tag == tag;
	}

	public bool activeSelf { get; internal set; } = true;

	public bool activeInHierarchy
	{
		get
		{
			for (Transform t = m_Transform; (object)t != null; t = t.parent)
			{
				if (!t.gameObject.activeSelf) return false;
			}
			return true;
		}
	}

	// Part of the scene: not destroyed (nor being destroyed) and not under a prefab root.
	internal bool isInScene
	{
		get { return !isDestroyed && !destroying && !m_Transform.root.gameObject.isPrefabRoot; }
	}

	// Active in the scene: receives lifecycle messages and runs coroutines.
	internal bool isLive
	{
		get { return activeInHierarchy && isInScene; }
	}

	public void SetActive(bool value)
	{
		if (activeSelf == value) return;
		activeSelf = value;
		Lifecycle.RefreshHierarchy(this);
	}

	internal void Attach(Component component)
	{
		component.gameObject = this;
		components.Add(component);
		MonoBehaviour behaviour = component as MonoBehaviour;
		if ((object)behaviour != null) Engine.behaviours.Add(behaviour);
	}

	public T AddComponent<T>() where T : Component
	{
		return (T)AddComponent(typeof(T));
	}

	public Component AddComponent(Type componentType)
	{
		Component component = (Component)Activator.CreateInstance(componentType, true);
		Attach(component);
		MonoBehaviour behaviour = component as MonoBehaviour;
		if ((object)behaviour != null) Lifecycle.Refresh(behaviour);
		return component;
	}

	public T GetComponent<T>()
	{
		foreach (Component c in components)
		{
			if (c is T) return (T)(object)c;
		}
		return default(T);
	}

	public Component GetComponent(Type type)
	{
		foreach (Component c in components)
		{
			if (type.IsInstanceOfType(c)) return c;
		}
		return null;
	}

	public T[] GetComponents<T>()
	{
		List<T> found = new List<T>();
		foreach (Component c in components)
		{
			if (c is T) found.Add((T)(object)c);
		}
		return found.ToArray();
	}

	// This object first, then its children depth first; inactive objects only when asked.
	public T GetComponentInChildren<T>(bool includeInactive = false)
	{
		if (!includeInactive && !activeInHierarchy) return default(T);
		T own = GetComponent<T>();
		if (own != null) return own;
		foreach (Transform child in m_Transform.children)
		{
			T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
			if (found != null) return found;
		}
		return default(T);
	}

	public T[] GetComponentsInChildren<T>(bool includeInactive = false)
	{
		List<T> found = new List<T>();
		CollectInChildren(found, includeInactive);
		return found.ToArray();
	}

	private void CollectInChildren<T>(List<T> found, bool includeInactive)
	{
		if (!includeInactive && !activeInHierarchy) return;
		foreach (Component c in components)
		{
			if (c is T) found.Add((T)(object)c);
		}
		foreach (Transform child in m_Transform.children)
		{
			child.gameObject.CollectInChildren(found, includeInactive);
		}
	}

	// This object first, then its parents; inactive objects only when asked.
	public T GetComponentInParent<T>(bool includeInactive = false)
	{
		for (Transform t = m_Transform; (object)t != null; t = t.parent)
		{
			GameObject go = t.gameObject;
			if (!includeInactive && !go.activeInHierarchy) continue;
			T found = go.GetComponent<T>();
			if (found != null) return found;
		}
		return default(T);
	}
}
