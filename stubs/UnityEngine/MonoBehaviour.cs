// Stand-in for Unity's MonoBehaviour: a script component that gets lifecycle messages and runs coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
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
            if (routine == null)
            {
                Debug.LogError("StartCoroutine was given a null routine.");
                return null;
            }
            if (isDestroyed || destroying || (object)gameObject == null || !gameObject.isLive)
            {
                string objectName = (object)gameObject != null ? gameObject.name : "";
                Debug.LogError("Coroutine couldn't be started because the the game object '" + objectName + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) Coroutines.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.routine == routine) Coroutines.Stop(c);
            }
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
