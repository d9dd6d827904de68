using UnityEngine;
using UnityEngine.Events;
using System;

/// <summary>
/// The inventory menu in one of its MenuType modes.
/// </summary>
public class InventoryMenu : ListMenu
{
    [NonSerialized]
    public MenuType menuType;

    public void AmountPanel(UnityAction onAmount)
    {
    }

    public int GetCurrentAmount()
    {
        return 0;
    }

    public void DestroyAmountPanel()
    {
    }
}
