// Stand-in for Unity: UnityEngine.Events.UnityEvent, a list of parameterless listeners.
using System.Collections.Generic;

namespace UnityEngine.Events;

public class UnityEvent
{
	private readonly List<UnityAction> listeners = new List<UnityAction>();

	public void AddListener(UnityAction call)
	{
		if (call != null) listeners.Add(call);
	}

	public void RemoveListener(UnityAction call)
	{
		listeners.Remove(call);
	}

	public void RemoveAllListeners()
	{
		listeners.Clear();
	}

	// Calls the listeners in the order they were added.
	public void Invoke()
	{
		foreach (UnityAction call in listeners.ToArray())
		{
			call();
		}
	}
}
