// Stand-in for Unity: UnityEngine.UI.InputField, an editable text with change and end-of-edit events a host can raise (listeners are not copied by Instantiate).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Behaviour
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";
        [SerializeField] private bool m_Interactable = true;
        [System.NonSerialized] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [System.NonSerialized] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        // Setting the text raises onValueChanged when it differs, as Unity does.
        public string text
        {
            get { return m_Text; }
            set
            {
                string next = value ?? "";
                if (next == m_Text) return;
                m_Text = next;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
    }
}
