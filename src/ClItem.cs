/*
 * The client side of an item, used both as a world entity and as a component behind an inventory
 * row. InitializeButton attaches the row's ItemInfo and inventory menu, and ButtonTest and
 * EntityTest then tell the two uses apart. The other tests pick which actions a row offers, based
 * on its ButtonType and the trade lock. Give and take actions are routed by the menu type to a
 * server request that carries a transfer direction, the item index and an amount.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public abstract class ClItem : ClEntity
{

    public bool showInventory = true;

    [System.NonSerialized]
    public ItemInfo buttonInfo;
    [System.NonSerialized]
    public InventoryMenu inventoryMenu;

    /// <summary>
    /// View, Trade and Shopping menus give to the other side. Other menu types, Searching among
    /// them, have no give path, so the call does nothing.
    /// </summary>
    private void GiveAmount(int count)
    {
        switch (inventoryMenu.menuType)
        {
            case MenuType.View:
            ViewGiveCall(count);
            break;
            case MenuType.Trade:
            TradeGiveCall(count);
            break;
            case MenuType.Shopping:
            ShopGiveCall(count);
            break;
            default:
            break;
        }
    }

    /// <summary>
    /// Searching only allows taking, which is sent as a steal from the other party. Menu types that
    /// are not listed do nothing.
    /// </summary>
    private void TakeAmount(int count)
    {
        switch (inventoryMenu.menuType)
        {
            case MenuType.View:
            ViewTakeCall(count);
            break;
            case MenuType.Trade:
            TradeTakeCall(count);
            break;
            case MenuType.Searching:
            SearchTakeCall(count);
            break;
            case MenuType.Shopping:
            ShopTakeCall(count);
            break;
            default:
            break;
        }
    }

    public void InitializeButton(ItemInfo buttonInfo)
    {
        this.buttonInfo = buttonInfo;
        inventoryMenu = (InventoryMenu)buttonInfo.gameMan.UI.currentMenu;

        // The row's copy of the item has no visible mesh, so its renderer is removed.
        if (entity.meshRenderer)
        {
            Destroy(entity.meshRenderer);
        }
    }

    public bool ButtonTest()
    {
        return (buttonInfo != null);
    }

    public bool EntityTest()
    {
        return (buttonInfo == null);
    }

    public bool RemoveTest()
    {
        // Removing and taking are both blocked while the local player's trade is locked.
        return (ButtonTest() && buttonInfo.type == ButtonType.Equipped && !buttonInfo.myPlayer.lockedTrade);
    }

    public bool TakeTest()
    {
        return (ButtonTest() && buttonInfo.type == ButtonType.Others && !buttonInfo.myPlayer.lockedTrade);
    }

    public bool SellTest()
    {
        return (ButtonTest() && buttonInfo.type == ButtonType.Sellable);
    }

    public bool BuyTest()
    {
        return (ButtonTest() && buttonInfo.type == ButtonType.Buyable);
    }

    public void RemoveOneAction()
    {
        GiveAmount(1);
    }

    public void RemoveAllAction()
    {
        // Gives the row's full count.
        GiveAmount(buttonInfo.invItem.count);
    }

    public void RemoveXAction()
    {
        // Opens an amount panel whose confirm calls RemoveXButton. That method reads the entered
        // amount and then closes the panel.
        inventoryMenu.AmountPanel(new UnityAction(RemoveXButton));
    }

    private void RemoveXButton()
    {
        GiveAmount(inventoryMenu.GetCurrentAmount());
        inventoryMenu.DestroyAmountPanel();
    }

    public void TakeOneAction()
    {
        TakeAmount(1);
    }

    public void TakeAllAction()
    {
        TakeAmount(buttonInfo.invItem.count);
    }

    public void TakeXAction()
    {
        inventoryMenu.AmountPanel(new UnityAction(TakeXButton));
    }

    private void TakeXButton()
    {
        TakeAmount(inventoryMenu.GetCurrentAmount());
        inventoryMenu.DestroyAmountPanel();
    }

    public bool GetItemValueTest()
    {
        return (ButtonTest() && buttonInfo.type == ButtonType.Sellable);
    }

    /// <summary>
    /// A consumable in the player's own inventory is consumed from its row.
    /// </summary>
    public bool ConsumeTest()
    {
        return (ButtonTest() && inventoryMenu.menuType == MenuType.Equipment && entity is ShConsumable);
    }

    public void ConsumeAction()
    {
        // Consumption is requested by item index through the player.
        buttonInfo.myPlayer.Consume(entity.index);
    }

    public void GetItemValueAction()
    {
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.GetItemValue, entity.index);
    }

    public void ViewGiveCall(int amount)
    {
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.TransferView, DeltaInv.MeToOther, entity.index, amount);
    }

    public void TradeGiveCall(int amount)
    {
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.TransferTrade, DeltaInv.MeToTrade, entity.index, amount);
    }

    public void ShopGiveCall(int amount)
    {
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.TransferShop, DeltaInv.MeToOther, entity.index, amount);
    }

    public void ViewTakeCall(int amount)
    {
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.TransferView, DeltaInv.OtherToMe, entity.index, amount);
    }

    public void TradeTakeCall(int amount)
    {
        // Trade takes move items from the trade window to the player, while view and shop takes
        // move them from the other party.
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.TransferTrade, DeltaInv.TradeToMe, entity.index, amount);
    }

    public void SearchTakeCall(int amount)
    {
        // Searching sends a steal direction rather than a plain transfer.
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.TransferSearch, DeltaInv.StealFromOther, entity.index, amount);
    }

    public void ShopTakeCall(int amount)
    {
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.TransferShop, DeltaInv.OtherToMe, entity.index, amount);
    }
}
