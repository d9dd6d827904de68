// Stand-in for Unity: Animator, storing its parameters by name (no animation is played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [System.NonSerialized] private Dictionary<string, float> m_Floats;
        [System.NonSerialized] private Dictionary<string, int> m_Ints;
        [System.NonSerialized] private Dictionary<string, bool> m_Bools;

        private static T Get<T>(Dictionary<string, T> values, string name)
        {
            T value;
            return values != null && values.TryGetValue(name, out value) ? value : default(T);
        }

        private static void Set<T>(ref Dictionary<string, T> values, string name, T value)
        {
            if (values == null) values = new Dictionary<string, T>();
            values[name] = value;
        }

        public void SetFloat(string name, float value) { Set(ref m_Floats, name, value); }
        public float GetFloat(string name) { return Get(m_Floats, name); }
        public void SetInteger(string name, int value) { Set(ref m_Ints, name, value); }
        public int GetInteger(string name) { return Get(m_Ints, name); }
        public void SetBool(string name, bool value) { Set(ref m_Bools, name, value); }
        public bool GetBool(string name) { return Get(m_Bools, name); }
        // A trigger is a bool that stays set until ResetTrigger (nothing consumes it here).
        public void SetTrigger(string name) { Set(ref m_Bools, name, true); }
        public void ResetTrigger(string name) { Set(ref m_Bools, name, false); }
    }
}
