using UnityEngine;

/// <summary>
/// What a list-menu row is built from: the game and the content Transform the row goes under.
/// </summary>
public class ButtonInfo
{
    public GameMan gameMan;
    public Transform parent;

    public ButtonInfo(GameMan gameMan, Transform parent)
    {
        this.gameMan = gameMan;
        this.parent = parent;
    }
}
