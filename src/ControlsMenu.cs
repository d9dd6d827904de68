using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The list of key bindings.
/// </summary>
public class ControlsMenu : ListMenu
{
    public GameObject remapPanel;

    public override void Refill(params object[] args)
    {
        Clear(content);
        foreach (KeyInput keyInput in gameMan.UI.keyMap)
        {
            AddRow(new ControlInfo(gameMan, content, keyInput));
        }
    }

    /// <summary>
    /// Shows the panel until a key goes down, and binds that key.
    /// </summary>
    public void RemapPanel(KeyInput keyInput)
    {
        StartCoroutine(Remap(keyInput));
    }

    private IEnumerator Remap(KeyInput keyInput)
    {
        remapPanel.SetActive(true);
        KeyCode pressed = KeyCode.None;
        while (pressed == KeyCode.None)
        {
            yield return null;
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                if (Input.GetKeyDown(key))
                {
                    pressed = key;
                }
            }
        }
        keyInput.key = pressed;
        remapPanel.SetActive(false);
        Refill();
    }
}
