using UnityEngine;
using System;

/// <summary>
/// One key binding: the game function and the key that triggers it.
/// </summary>
[Serializable]
public class KeyInput
{
    public string functionName;
    public KeyCode key;
    public bool editable = true;

    public KeyInput(string functionName, KeyCode key, bool editable)
    {
        this.functionName = functionName;
        this.key = key;
        this.editable = editable;
    }

    /// <summary>
    /// Takes the key of the binding with the same function in the default map.
    /// </summary>
    public void SetDefault(KeyInput[] defaultMap)
    {
        foreach (KeyInput keyInput in defaultMap)
        {
            if (keyInput.functionName == functionName)
            {
                key = keyInput.key;
            }
        }
    }
}
