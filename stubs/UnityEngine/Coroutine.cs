// Stand-in for Unity's Coroutine: a running routine of a MonoBehaviour, which another coroutine can wait for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class Coroutine : YieldInstruction
{
	internal readonly MonoBehaviour owner;
	internal readonly IEnumerator routine;
	internal bool done;

	// What it waits for (one of the Coroutines.Wait* kinds) and when it may resume.
	internal int wait;
	internal double resumeAt;
	internal int readyFrame;
	internal long readyFixedStep;

	// The coroutine it waits to end, and those waiting for this one to end.
	internal Coroutine waitingOn;
	internal List<Coroutine> waiters;
	// A child started from a yielded IEnumerator: it stops along with this one.
	internal Coroutine nestedChild;

	internal Coroutine(MonoBehaviour owner, IEnumerator routine)
	{
		this.owner = owner;
		this.routine = routine;
	}
}
