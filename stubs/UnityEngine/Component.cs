// Stand-in for Unity's Component: a part of a GameObject, forwarding name, tag and component lookups to it.
namespace UnityEngine;

public class Component : Object
{
	public GameObject gameObject { get; internal set; }
	public Transform transform { get { return gameObject.transform; } }

	internal override string GetName()
	{
		return (object)gameObject != null ? gameObject.name : base.GetName();
	}

	internal override void SetName(string value)
	{
		if ((object)gameObject != null) gameObject.name = value;
		else base.SetName(value);
	}

	public string tag
	{
		get { return gameObject.tag; }
		set { gameObject.tag = value; }
	}

	/// <summary>
	/// This is plain string equality, so an undefined tag just gives false, unlike Unity, which
	/// reports that the tag is not defined.
	/// </summary>
	public bool CompareTag(string tag)
	{
		return gameObject.tag == tag;
	}

	public T GetComponent<T>()
	{
		return gameObject.GetComponent<T>();
	}

	public T[] GetComponents<T>()
	{
		return gameObject.GetComponents<T>();
	}

	public T GetComponentInChildren<T>(bool includeInactive = false)
	{
		return gameObject.GetComponentInChildren<T>(includeInactive);
	}

	public T[] GetComponentsInChildren<T>(bool includeInactive = false)
	{
		return gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public T GetComponentInParent<T>(bool includeInactive = false)
	{
		return gameObject.GetComponentInParent<T>(includeInactive);
	}
}
