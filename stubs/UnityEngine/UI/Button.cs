// Stand-in for Unity: UnityEngine.UI.Button, an interactable flag and a click event that a host can invoke (listeners are per instance, not copied by Instantiate).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private bool m_Interactable = true;
        [System.NonSerialized] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }
}
