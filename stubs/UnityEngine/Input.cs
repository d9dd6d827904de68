// Stand-in for Unity: Input, keys and mouse position fed by the host (Press, Release, SetMousePosition) instead of a device.
using System.Collections.Generic;

namespace UnityEngine;

public static class Input
{
	private class KeyState
	{
		public bool held;
		public bool oneShot;
		public int downFrame = int.MinValue;
	}

	private static readonly object gate = new object();
	private static readonly Dictionary<KeyCode, KeyState> keys = new Dictionary<KeyCode, KeyState>();
	private static Vector3 m_MousePosition;

	// A one-shot key lets go by itself after its frame.
	private static bool Held(KeyState state, int now)
	{
		if (!state.held || now < state.downFrame) return false;
		return !state.oneShot || now == state.downFrame;
	}

	// In pixels from the bottom-left corner.
	public static Vector3 mousePosition { get { lock (gate) { return m_MousePosition; } } }

	public static bool GetKey(KeyCode key)
	{
		lock (gate)
		{
			KeyState state;
			return keys.TryGetValue(key, out state) && Held(state, Time.frameCount);
		}
	}

	public static bool GetKeyDown(KeyCode key)
	{
		lock (gate)
		{
			KeyState state;
			return keys.TryGetValue(key, out state) && state.downFrame == Time.frameCount;
		}
	}

	// Host: the key goes down on the next frame (GetKeyDown true then) and is held until Release;
	// a oneShot key is held for that one frame only.
	public static void Press(KeyCode key, bool oneShot = false)
	{
		lock (gate)
		{
			int now = Time.frameCount;
			KeyState state;
			if (!keys.TryGetValue(key, out state))
			{
				state = new KeyState();
				keys.Add(key, state);
			}
			if (Held(state, now) || (state.held && now < state.downFrame)) return;
			state.held = true;
			state.oneShot = oneShot;
			state.downFrame = now + 1;
		}
	}

	// Host: lets the key go; one released before its down frame is still down for that one frame.
	public static void Release(KeyCode key)
	{
		lock (gate)
		{
			KeyState state;
			if (!keys.TryGetValue(key, out state) || !state.held) return;
			if (Time.frameCount < state.downFrame) state.oneShot = true;
			else state.held = false;
		}
	}

	// Lets go of every key, as the frames count from 0 again.
	internal static void Reset()
	{
		lock (gate)
		{
			keys.Clear();
		}
	}

	public static void SetMousePosition(Vector3 position)
	{
		lock (gate)
		{
			m_MousePosition = position;
		}
	}
}
