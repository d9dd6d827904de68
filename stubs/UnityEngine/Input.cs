// Stand-in for Unity: Input, keyboard, mouse and axes fed by the host instead of a device.
//
// Host methods (not Unity's), for a console host or a test:
//   Input.Press(key)           the key goes down on the next frame (the frame after Time.frameCount
//                              at the call): GetKeyDown is true during that frame, GetKey from then
//                              until Input.Release(key), whose next frame has GetKeyUp true.
//   Input.Press(key, true)     one-shot: held for that one frame only; GetKeyUp is true the frame after.
//   Input.Release(key)         the key goes up on the next frame (a key released before its down
//                              frame came is still down for that one frame, as a one-shot).
//   Mouse buttons are KeyCode.Mouse0..Mouse6 (GetMouseButton(n) reads Mouse0 + n).
//   Input.SetAxis(name, value) GetAxis(name) answers value until set again (0 for unknown names).
//   Input.SetMousePosition(p)  mousePosition, in pixels from the bottom-left corner.
//   Input.Type(text)           inputString is text during the next frame (calls before it append).
//   Input.EndFrame()           clears the flags of the frame that just ran (down, up, one-shot,
//                              inputString). Optional: the flags are keyed to Time.frameCount, so
//                              they also expire by themselves when the next frame starts.
//   Input.ResetAll()           releases everything and clears axes, for a fresh test.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private class KeyState
        {
            public bool held;
            public bool oneShot;
            public int downFrame = int.MinValue;
            public int upFrame = int.MinValue;
        }

        private static readonly object gate = new object();
        private static readonly Dictionary<KeyCode, KeyState> keys = new Dictionary<KeyCode, KeyState>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static Vector3 m_MousePosition;
        private static string typed = "";
        private static int typedFrame = int.MinValue;

        private static int frame { get { return Time.frameCount; } }

        private static KeyState State(KeyCode key)
        {
            KeyState state;
            if (!keys.TryGetValue(key, out state))
            {
                state = new KeyState();
                keys.Add(key, state);
            }
            return state;
        }

        // A one-shot key lets go by itself after its frame.
        private static bool Held(KeyState state, int now)
        {
            if (!state.held || now < state.downFrame) return false;
            return !state.oneShot || now == state.downFrame;
        }

        public static Vector3 mousePosition { get { lock (gate) { return m_MousePosition; } } }

        public static string inputString { get { lock (gate) { return typedFrame == frame ? typed : ""; } } }

        public static bool anyKeyDown
        {
            get
            {
                lock (gate)
                {
                    int now = frame;
                    foreach (KeyState state in keys.Values)
                    {
                        if (state.downFrame == now) return true;
                    }
                    return false;
                }
            }
        }

        public static bool GetKey(KeyCode key)
        {
            lock (gate)
            {
                KeyState state;
                return keys.TryGetValue(key, out state) && Held(state, frame);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (gate)
            {
                KeyState state;
                return keys.TryGetValue(key, out state) && state.downFrame == frame;
            }
        }

        public static bool GetKeyUp(KeyCode key)
        {
            lock (gate)
            {
                KeyState state;
                if (!keys.TryGetValue(key, out state)) return false;
                int now = frame;
                if (state.upFrame == now) return true;
                return state.held && state.oneShot && now == state.downFrame + 1;
            }
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            lock (gate)
            {
                float value;
                return axisName != null && axes.TryGetValue(axisName, out value) ? value : 0f;
            }
        }

        // Host: the key goes down on the next frame; oneShot lets it go after that frame.
        public static void Press(KeyCode key, bool oneShot = false)
        {
            lock (gate)
            {
                int now = frame;
                KeyState state = State(key);
                if (Held(state, now) || (state.held && now < state.downFrame)) return;
                state.held = true;
                state.oneShot = oneShot;
                state.downFrame = now + 1;
            }
        }

        // Host: the key goes up on the next frame.
        public static void Release(KeyCode key)
        {
            lock (gate)
            {
                KeyState state;
                if (!keys.TryGetValue(key, out state) || !state.held) return;
                int now = frame;
                if (now < state.downFrame)
                {
                    // Released before its frame came: it is still seen down for that one frame.
                    state.oneShot = true;
                    return;
                }
                bool wasDown = Held(state, now);
                state.held = false;
                if (wasDown) state.upFrame = now + 1;
            }
        }

        public static void SetAxis(string axisName, float value)
        {
            lock (gate)
            {
                axes[axisName] = value;
            }
        }

        public static void SetMousePosition(Vector3 position)
        {
            lock (gate)
            {
                m_MousePosition = position;
            }
        }

        public static void Type(string text)
        {
            lock (gate)
            {
                int next = frame + 1;
                if (typedFrame != next)
                {
                    typed = "";
                    typedFrame = next;
                }
                typed += text ?? "";
            }
        }

        // Host: ends the frame that just ran: its down and up flags and typed text are cleared and
        // its one-shot keys let go.
        public static void EndFrame()
        {
            lock (gate)
            {
                int now = frame;
                foreach (KeyState state in keys.Values)
                {
                    if (state.held && state.oneShot && state.downFrame <= now)
                    {
                        state.held = false;
                        state.upFrame = now + 1;
                    }
                    if (state.downFrame == now) state.downFrame = now - 1;
                    if (state.upFrame == now) state.upFrame = int.MinValue;
                }
                if (typedFrame <= now) typed = "";
            }
        }

        public static void ResetAll()
        {
            lock (gate)
            {
                keys.Clear();
                axes.Clear();
                typed = "";
                typedFrame = int.MinValue;
                m_MousePosition = Vector3.zero;
            }
        }
    }
}
