using UnityEngine;

/// <summary>
/// An inventory row: an item and its count, how it is shown, and the local player.
/// </summary>
public class ItemInfo : ButtonInfo
{
    public ShInventoryItem invItem;
    public ButtonType type;
    public ShPlayer myPlayer;
    public bool showValue;

    public ItemInfo(GameMan gameMan, Transform parent, ShInventoryItem invItem, ButtonType type, ShPlayer myPlayer, bool showValue) : base(gameMan, parent)
    {
        this.invItem = invItem;
        this.type = type;
        this.myPlayer = myPlayer;
        this.showValue = showValue;
    }
}
