/*
 * A settings-menu row for one screen mode that shows its width, height and whether it is
 * fullscreen. The row that matches the current screen size and mode is disabled. Choosing a row
 * applies its mode and starts the settings menu's delayed refill.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClResolutionButton : ClButton
{
    public Text widthLabel;
    public Text heightLabel;
    public Text fullscreenLabel;

    private ResolutionInfo resolutionInfo;

    public override void Initialize(ButtonInfo buttonInfo)
    {
        base.Initialize(buttonInfo);
        resolutionInfo = (ResolutionInfo)buttonInfo;

        widthLabel.text = resolutionInfo.width.ToString();
        heightLabel.text = resolutionInfo.height.ToString();

        if (resolutionInfo.fullscreen)
        {
            fullscreenLabel.text = "Fullscreen";
        }
        else
        {
            fullscreenLabel.text = "Windowed";
        }

        // The row is disabled only when the width, height and fullscreen flag all match the
        // current screen.
        if (resolutionInfo.width == Screen.width && resolutionInfo.height == Screen.height && resolutionInfo.fullscreen == Screen.fullScreen)
        {
            button.interactable = false;
        }
    }

    public void SetResolutionAction()
    {
        Screen.SetResolution(resolutionInfo.width, resolutionInfo.height, resolutionInfo.fullscreen);
        // Screen.SetResolution takes effect at the end of the frame, and the refill runs as a
        // coroutine on this button.
        StartCoroutine(((SettingsMenu)resolutionInfo.gameMan.UI.currentMenu).DelayedRefill());
    }
}
