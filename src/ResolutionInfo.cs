using UnityEngine;

/// <summary>
/// A settings row: one screen size in one window mode.
/// </summary>
public class ResolutionInfo : ButtonInfo
{
    public int width;
    public int height;
    public bool fullscreen;

    public ResolutionInfo(GameMan gameMan, Transform parent, int width, int height, bool fullscreen) : base(gameMan, parent)
    {
        this.width = width;
        this.height = height;
        this.fullscreen = fullscreen;
    }
}
