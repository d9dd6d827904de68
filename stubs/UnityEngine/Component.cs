// Stand-in for Unity's Component: a part of a GameObject, forwarding name, tag and component lookups to it.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectInternal;

        public GameObject gameObject { get { return gameObjectInternal; } }

        public Transform transform { get { return gameObjectInternal.transform; } }

        internal override string GetName()
        {
            return (object)gameObjectInternal != null ? gameObjectInternal.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if ((object)gameObjectInternal != null) gameObjectInternal.name = value;
            else base.SetName(value);
        }

        public string tag
        {
            get { return gameObjectInternal.tag; }
            set { gameObjectInternal.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return gameObjectInternal.tag == tag;
        }

        public T GetComponent<T>()
        {
            return gameObjectInternal.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObjectInternal.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObjectInternal.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return gameObjectInternal.GetComponents(type);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObjectInternal.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObjectInternal.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return gameObjectInternal.GetComponentInParent<T>(includeInactive);
        }
    }
}
