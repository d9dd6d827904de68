/*
 * A controls-menu row that shows one key binding's function name and key. It offers actions to
 * remap the binding or reset it to the game's default map, and the button is disabled when the
 * binding is not editable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClControlButton : ClButton
{
    public Text functionLabel;
    public Text keyLabel;

    private ControlInfo controlInfo;

    public override void Initialize(ButtonInfo buttonInfo)
    {
        base.Initialize(buttonInfo);
        // The cast requires the row to be built with a ControlInfo; any other ButtonInfo type
        // throws InvalidCastException.
        controlInfo = (ControlInfo)buttonInfo;

        functionLabel.text = controlInfo.keyInput.functionName;
        keyLabel.text = controlInfo.keyInput.key.ToString();

        if (!controlInfo.keyInput.editable)
        {
            button.interactable = false;
        }
    }

    public void RemapAction()
    {
        ((ControlsMenu)buttonInfo.gameMan.UI.currentMenu).RemapPanel(controlInfo.keyInput);
    }

    public void SetDefaultAction()
    {
        // After the reset, the controls menu is refilled so the rows show the new key.
        controlInfo.keyInput.SetDefault(buttonInfo.gameMan.defaultMap);
        ((ControlsMenu)buttonInfo.gameMan.UI.currentMenu).Refill();
    }
}
