// Stand-in for Unity: UnityEngine.UI.InputField, an editable text with change and end-of-edit events a host can raise.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class InputField : Behaviour
{
	public class SubmitEvent : UnityEvent<string>
	{
	}

	public class OnChangeEvent : UnityEvent<string>
	{
	}

	[SerializeField] private string m_Text = "";

	// Setting the text raises onValueChanged when it differs, as Unity does.
	public string text
	{
		get { return m_Text; }
		set
		{
			string next = value ?? "";
			if (next == m_Text) return;
			m_Text = next;
			onValueChanged.Invoke(m_Text);
		}
	}

	[field: SerializeField] public bool interactable { get; set; } = true;
	public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
	public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
}
