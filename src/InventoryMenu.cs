/*
 * Builds the inventory menu's rows from the local player's inventories and sends the two trade
 * packets. Refill empties all three lists, shows the trade buttons only in Trade mode, then passes
 * each inventory to AddRows with the ButtonType for its place. In Equipment mode, AddRows
 * overrides that type for each equipable. menuType must be set before Refill runs, since it picks
 * both the lists and the types. The amount panel is a separate prompt: AmountPanel binds one
 * action to its button, and that action can read the typed number through GetCurrentAmount.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

/// <summary>
/// The inventory menu in one of its MenuType modes: my items, and the other inventory or both
/// trade offers, each row with the ButtonType that says what can be done with it.
/// </summary>
public class InventoryMenu : ListMenu
{
    public Transform otherContent;
    public Transform tradeContent;
    public GameObject tradeButtons;
    public GameObject amountPanel;
    public InputField amountField;
    public Button amountButton;

    [NonSerialized]
    public MenuType menuType;

    /// <summary>
    /// My items' ButtonType in each MenuType; bound and unbound equipables differ in Equipment.
    /// </summary>
    private static readonly ButtonType[] myTypes = { ButtonType.Mine, ButtonType.Equipped, ButtonType.Sellable, ButtonType.Mine, ButtonType.Mine, ButtonType.Equipped };

    public override void Refill(params object[] args)
    {
        ShPlayer player = gameMan.clNetMan.myPlayer;
        Clear(content);
        Clear(otherContent);
        Clear(tradeContent);
        tradeButtons.SetActive(menuType == MenuType.Trade);
        // myTypes is indexed by the numeric value of menuType, so its order must follow the
        // declaration order of MenuType.
        AddRows(player.inventory.myItems, content, myTypes[(int)menuType]);
        // In Trade, my own offer gets its own list, and the other list shows only the other
        // entity's offer, not its whole inventory.
        if (menuType == MenuType.Trade)
        {
            AddRows(player.inventory.tradeItems, tradeContent, ButtonType.Others);
            AddRows(player.otherEntity.inventory.tradeItems, otherContent, ButtonType.Disabled);
        }
        else if (menuType != MenuType.Equipment && menuType != MenuType.Searched)
        {
            // Equipment and Searched show no second list; every other mode lists the other
            // entity's own items, as Buyable in Shopping and as Others otherwise.
            AddRows(player.otherEntity.inventory.myItems, otherContent, menuType == MenuType.Shopping ? ButtonType.Buyable : ButtonType.Others);
        }
    }

    private void AddRows(Dictionary<short, ShInventoryItem> items, Transform parent, ButtonType type)
    {
        ShPlayer player = gameMan.clNetMan.myPlayer;
        foreach (ShInventoryItem invItem in items.Values)
        {
            ButtonType rowType = type;
            if (menuType == MenuType.Equipment && invItem.item is ShEquipable)
            {
                // In Equipment mode, an equipable row is Equipped when any entry of the player's
                // equipable array has the same item index, else Unequipped, whatever type the
                // caller passed; other items keep the caller's type.
                rowType = Array.Exists(player.clPlayer.equipable, e => e.index == invItem.item.index) ? ButtonType.Equipped : ButtonType.Unequipped;
            }
            // The last argument is true only for the other inventory in Shopping, since no other
            // call passes Buyable.
            AddRow(new ItemInfo(gameMan, parent, invItem, rowType, player, type == ButtonType.Buyable));
        }
    }

    public void AmountPanel(UnityAction onAmount)
    {
        // Emptied so an earlier entry is not reused; GetCurrentAmount returns 0 until a number is
        // typed.
        amountField.text = "";
        // Listeners from earlier prompts are dropped, so a click runs only the latest action.
        amountButton.onClick.RemoveAllListeners();
        amountButton.onClick.AddListener(onAmount);
        amountPanel.SetActive(true);
    }

    public int GetCurrentAmount()
    {
        int amount;
        // A failed parse leaves amount at 0, so empty, non-numeric or out-of-int-range text gives
        // 0; a leading minus is accepted, so "-5" gives -5.
        int.TryParse(amountField.text, out amount);
        return amount;
    }

    public void DestroyAmountPanel()
    {
        amountPanel.SetActive(false);
    }

    public void FinalizeTrade()
    {
        // Both trade packets carry nothing but their packet id.
        gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.FinalizeTrade);
    }

    public void ConfirmTrade()
    {
        gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.ConfirmTrade);
    }
}
