// Stand-in for Unity's coroutine scheduler: steps routines and resumes them at the points of the frame they wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

internal static class Coroutines
{
	internal const int WaitNone = 0;
	internal const int WaitFrame = 1;
	internal const int WaitSeconds = 2;
	internal const int WaitRealtime = 3;
	internal const int WaitFixedUpdate = 4;
	internal const int WaitEndOfFrame = 5;
	internal const int WaitCoroutine = 6;

	// Slack for comparing accumulated clocks with wake-up times.
	private const double TimeSlack = 1e-5;

	// In start order; ended ones are dropped after each pass.
	private static readonly List<Coroutine> running = new List<Coroutine>();
	private static int endOfFramePassFrame = -1;

	internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
	{
		Coroutine c = new Coroutine(owner, routine);
		running.Add(c);
		owner.coroutines.Add(c);
		Advance(c);
		return c;
	}

	// Runs the routine up to its next wait, or to its end.
	private static void Advance(Coroutine c)
	{
		while (true)
		{
			if (c.done) return;
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				End(c);
				return;
			}
			if (c.done) return;
			if (!more)
			{
				End(c);
				return;
			}

			object yielded = c.routine.Current;
			c.nestedChild = null;
			Coroutine other = yielded as Coroutine;
			if (other != null)
			{
				if (other.done) continue;
				WaitFor(c, other);
				return;
			}
			IEnumerator nested = yielded as IEnumerator;
			if (nested != null)
			{
				Coroutine child = Start(c.owner, nested);
				if (c.done) return;
				if (child.done) continue;
				c.nestedChild = child;
				WaitFor(c, child);
				return;
			}

			if (yielded is WaitForSeconds)
			{
				c.wait = WaitSeconds;
				c.resumeAt = Time.timeAsDouble + ((WaitForSeconds)yielded).seconds;
				c.readyFrame = Time.frames + 1;
			}
			else if (yielded is WaitForSecondsRealtime)
			{
				c.wait = WaitRealtime;
				c.resumeAt = Time.unscaledClock + ((WaitForSecondsRealtime)yielded).waitTime;
				c.readyFrame = Time.frames + 1;
			}
			else if (yielded is WaitForFixedUpdate)
			{
				c.wait = WaitFixedUpdate;
				c.readyFixedStep = Engine.fixedStepCount + 1;
			}
			else if (yielded is WaitForEndOfFrame)
			{
				c.wait = WaitEndOfFrame;
				c.readyFrame = endOfFramePassFrame == Time.frames ? Time.frames + 1 : Time.frames;
			}
			else
			{
				// null and anything else: the next frame, after Update.
				c.wait = WaitFrame;
				c.readyFrame = Time.frames + 1;
			}
			return;
		}
	}

	private static void WaitFor(Coroutine c, Coroutine other)
	{
		c.wait = WaitCoroutine;
		c.waitingOn = other;
		if (other.waiters == null) other.waiters = new List<Coroutine>();
		other.waiters.Add(c);
	}

	// Marks it ended and resumes those that waited for it.
	private static void End(Coroutine c)
	{
		if (c.done) return;
		MarkDone(c);
		ResumeWaiters(c);
	}

	private static void MarkDone(Coroutine c)
	{
		c.done = true;
		c.owner.coroutines.Remove(c);
	}

	private static void ResumeWaiters(Coroutine c)
	{
		List<Coroutine> waiters = c.waiters;
		if (waiters == null) return;
		c.waiters = null;
		foreach (Coroutine w in waiters)
		{
			if (w.done || w.waitingOn != c) continue;
			w.waitingOn = null;
			w.wait = WaitNone;
			Advance(w);
		}
	}

	// Stops it and the child it started from a yielded IEnumerator; coroutines waiting for it resume.
	internal static void Stop(Coroutine c)
	{
		if (c.done) return;
		List<Coroutine> stopped = new List<Coroutine>();
		for (Coroutine x = c; x != null && !x.done; x = x.nestedChild)
		{
			MarkDone(x);
			stopped.Add(x);
		}
		foreach (Coroutine x in stopped) ResumeWaiters(x);
	}

	internal static void StopAll(MonoBehaviour owner)
	{
		Coroutine[] all = owner.coroutines.ToArray();
		foreach (Coroutine c in all) MarkDone(c);
		foreach (Coroutine c in all) ResumeWaiters(c);
	}

	internal static void ResumeAtEndOfFrame()
	{
		endOfFramePassFrame = Time.frames;
		Resume(WaitEndOfFrame);
	}

	// Resumes the coroutines waiting for this point of the frame (WaitFrame: every wait after Update).
	internal static void Resume(int pass)
	{
		int count = running.Count;
		for (int i = 0; i < count; i++)
		{
			Coroutine c = running[i];
			if (c.done || !IsReady(c, pass)) continue;
			c.wait = WaitNone;
			Advance(c);
		}
		running.RemoveAll(x => x.done);
	}

	private static bool IsReady(Coroutine c, int pass)
	{
		switch (pass)
		{
			case WaitFixedUpdate:
				return c.wait == WaitFixedUpdate && c.readyFixedStep <= Engine.fixedStepCount;
			case WaitEndOfFrame:
				return c.wait == WaitEndOfFrame && c.readyFrame <= Time.frames;
			default:
				if (c.readyFrame > Time.frames) return false;
				if (c.wait == WaitFrame) return true;
				if (c.wait == WaitSeconds) return Time.gameTime + TimeSlack >= c.resumeAt;
				if (c.wait == WaitRealtime) return Time.unscaledClock + TimeSlack >= c.resumeAt;
				return false;
		}
	}

	internal static void Clear()
	{
		foreach (Coroutine c in running) MarkDone(c);
		running.Clear();
		endOfFramePassFrame = -1;
	}
}
