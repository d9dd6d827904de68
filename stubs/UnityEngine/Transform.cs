// Stand-in for Unity's Transform: a node with local and world position, rotation and scale, parent and ordered children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
	private Quaternion m_LocalRotation = Quaternion.identity;
	private Transform m_Parent;
	internal readonly List<Transform> children = new List<Transform>();

	internal Transform()
	{
	}

	public Vector3 localPosition { get; set; }

	public Quaternion localRotation
	{
		get { return m_LocalRotation; }
		set { m_LocalRotation = Quaternion.Normalize(value); }
	}

	public Vector3 localScale { get; set; } = Vector3.one;

	public Vector3 position
	{
		get { return (object)m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
		set { localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
	}

	public Quaternion rotation
	{
		get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
		set { localRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
	}

	// Exact for uniform scales.
	public Vector3 lossyScale
	{
		get { return (object)m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); }
	}

	public Vector3 eulerAngles
	{
		get { return rotation.eulerAngles; }
		set { rotation = Quaternion.Euler(value); }
	}

	public Vector3 localEulerAngles
	{
		get { return m_LocalRotation.eulerAngles; }
		set { localRotation = Quaternion.Euler(value); }
	}

	public Vector3 forward
	{
		get { return rotation * Vector3.forward; }
	}

	public Vector3 right
	{
		get { return rotation * Vector3.right; }
	}

	public Vector3 up
	{
		get { return rotation * Vector3.up; }
	}

	public Transform parent
	{
		get { return m_Parent; }
		set { SetParent(value, true); }
	}

	public Transform root
	{
		get
		{
			Transform t = this;
			while ((object)t.m_Parent != null) t = t.m_Parent;
			return t;
		}
	}

	public int childCount
	{
		get { return children.Count; }
	}

	public Transform GetChild(int index)
	{
		return children[index];
	}

	public void SetParent(Transform parent)
	{
		SetParent(parent, true);
	}

	// With worldPositionStays the world position, rotation and scale are kept; else the local values are.
	public void SetParent(Transform parent, bool worldPositionStays)
	{
		if (!SetParentRaw(parent, worldPositionStays)) return;
		Lifecycle.RefreshHierarchy(gameObject);
	}

	// Reparents without lifecycle messages; false if nothing changed or the move is not allowed.
	internal bool SetParentRaw(Transform parent, bool worldPositionStays)
	{
		if (ReferenceEquals(parent, m_Parent)) return false;
		if ((object)parent != null && parent.IsChildOf(this))
		{
			Debug.LogError("Can't make " + name + " a child of its own descendant " + parent.name + ".");
			return false;
		}
		Vector3 worldPosition = position;
		Quaternion worldRotation = rotation;
		Vector3 worldScale = lossyScale;
		if ((object)m_Parent != null) m_Parent.children.Remove(this);
		m_Parent = parent;
		if ((object)parent != null) parent.children.Add(this);
		if (worldPositionStays)
		{
			position = worldPosition;
			rotation = worldRotation;
			localScale = (object)parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
		}
		return true;
	}

	// Removes this transform from its parent's children when it is destroyed.
	internal void DetachForDestroy()
	{
		if ((object)m_Parent != null) m_Parent.children.Remove(this);
		m_Parent = null;
	}

	public bool IsChildOf(Transform parent)
	{
		for (Transform t = this; (object)t != null; t = t.m_Parent)
		{
			if (ReferenceEquals(t, parent)) return true;
		}
		return false;
	}

	public int GetSiblingIndex()
	{
		// A root always reports 0 here, and SetSiblingIndex ignores roots. In Unity, root
		// transforms keep an order among the scene's root objects.
		return (object)m_Parent == null ? 0 : m_Parent.children.IndexOf(this);
	}

	public void SetSiblingIndex(int index)
	{
		if ((object)m_Parent == null) return;
		List<Transform> siblings = m_Parent.children;
		siblings.Remove(this);
		if (index < 0) index = 0;
		if (index > siblings.Count) index = siblings.Count;
		siblings.Insert(index, this);
	}

	public void SetAsFirstSibling()
	{
		SetSiblingIndex(0);
	}

	public void SetAsLastSibling()
	{
		if ((object)m_Parent != null) SetSiblingIndex(m_Parent.children.Count);
	}

	// The children at the time of the call, in sibling order.
	public IEnumerator GetEnumerator()
	{
		// Iterates over a copy of the list, so reparenting children inside the loop still visits
		// every original child. Unity's enumerator reads the live list by index, so the same loop
		// can skip children.
		return children.ToArray().GetEnumerator();
	}

	// A direct child by name, or a path of names separated by '/'.
	public Transform Find(string n)
	{
		Transform current = this;
		foreach (string part in n.Split('/'))
		{
			Transform next = null;
			foreach (Transform child in current.children)
			{
				if (child.name == part)
				{
					next = child;
					break;
				}
			}
			if ((object)next == null) return null;
			current = next;
		}
		return current;
	}

	public void Rotate(Vector3 eulers)
	{
		localRotation = m_LocalRotation * Quaternion.Euler(eulers);
	}

	public void Translate(Vector3 translation)
	{
		position += rotation * translation;
	}

	public Vector3 TransformPoint(Vector3 point)
	{
		Vector3 p = localPosition + m_LocalRotation * Vector3.Scale(localScale, point);
		return (object)m_Parent == null ? p : m_Parent.TransformPoint(p);
	}

	public Vector3 InverseTransformPoint(Vector3 point)
	{
		Vector3 p = (object)m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
		p = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
		return Divide(p, localScale);
	}

	public Vector3 InverseTransformDirection(Vector3 direction)
	{
		return Quaternion.Inverse(rotation) * direction;
	}

	private static Vector3 Divide(Vector3 a, Vector3 b)
	{
		return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
	}
}
