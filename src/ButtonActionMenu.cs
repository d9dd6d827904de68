using UnityEngine;

/// <summary>
/// A small menu of the actions an actionable offers.
/// </summary>
public class ButtonActionMenu : MonoBehaviour
{
    public void InitializeButtonActionMenu(GameMan gameMan, ClActionable actionable, Vector2 position)
    {
    }
}
