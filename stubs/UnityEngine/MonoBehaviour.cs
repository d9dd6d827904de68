// Stand-in for Unity's MonoBehaviour: a script component that gets lifecycle messages and runs coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
	// Lifecycle state, driven by Lifecycle and Engine.
	internal bool awoken;
	internal bool onEnableCalled;
	internal bool started;
	internal MessageTable messages;
	internal readonly List<Coroutine> coroutines = new List<Coroutine>();

	// Runs the routine at once up to its first yield; logs an error and starts nothing on an inactive object.
	public Coroutine StartCoroutine(IEnumerator routine)
	{
		if (isDestroyed || destroying || !gameObject.isLive)
		{
			Debug.LogError("Coroutine couldn't be started because the the game object '" + gameObject.name + "' is inactive!");
			return null;
		}
		return Coroutines.Start(this, routine);
	}

	public void StopCoroutine(Coroutine routine)
	{
		if (routine != null && routine.owner == this) Coroutines.Stop(routine);
	}

	public void StopAllCoroutines()
	{
		Coroutines.StopAll(this);
	}
}
