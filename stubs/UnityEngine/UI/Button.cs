// Stand-in for Unity: UnityEngine.UI.Button, an interactable flag and a click event that a host can invoke.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Button : Behaviour
{
	public class ButtonClickedEvent : UnityEvent
	{
	}

	[field: SerializeField] public bool interactable { get; set; } = true;
	public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
}
