// Stand-in for Unity: UnityEngine.Events.UnityEvent<T0>, a list of one-argument listeners.
using System.Collections.Generic;

namespace UnityEngine.Events;

public class UnityEvent<T0>
{
	private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

	public void AddListener(UnityAction<T0> call)
	{
		if (call != null) listeners.Add(call);
	}

	public void RemoveListener(UnityAction<T0> call)
	{
		listeners.Remove(call);
	}

	public void RemoveAllListeners()
	{
		listeners.Clear();
	}

	// Calls the listeners in the order they were added.
	public void Invoke(T0 arg0)
	{
		foreach (UnityAction<T0> call in listeners.ToArray())
		{
			call(arg0);
		}
	}
}
