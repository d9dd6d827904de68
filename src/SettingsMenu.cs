/*
 * Lists every screen resolution the display reports, first all windowed and then all fullscreen,
 * as ResolutionInfo rows.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The list of screen resolutions in both window modes.
/// </summary>
public class SettingsMenu : ListMenu
{
    public override void Refill(params object[] args)
    {
        Clear(content);
        foreach (bool fullscreen in new bool[] { false, true })
        {
            foreach (Resolution resolution in Screen.resolutions)
            {
                AddRow(new ResolutionInfo(gameMan, content, resolution.width, resolution.height, fullscreen));
            }
        }
    }

    public IEnumerator DelayedRefill()
    {
        // Skips one frame, then rebuilds the list.
        yield return null;
        Refill();
    }
}
