using System;

/// <summary>
/// A weapon with a magazine: each use spends a burst, and reloading fills the magazine from the
/// holder's ammo items.
/// </summary>
public class ShGun : ShWeapon
{
    public int magazineSize = 10;

    [NonSerialized]
    public int ammo;

    public override void InitializeOnPlayer(ShPlayer player)
    {
        base.InitializeOnPlayer(player);
        ammo = 0;
    }

    public override bool CanUse()
    {
        return base.CanUse() && ammo >= burstSize;
    }

    public override void Use()
    {
        base.Use();
        ammo -= burstSize;
    }

    public bool CanReload()
    {
        return ammo < magazineSize && player.playerInventory.MyItemCount(ammoItem.index) > 0;
    }

    /// <summary>
    /// Moves as many ammo items as fit from the holder's inventory into the magazine. The server
    /// takes the items and tells the holder's client, which only fills its magazine.
    /// </summary>
    public void ReloadStart()
    {
        int loaded = Math.Min(magazineSize - ammo, player.playerInventory.MyItemCount(ammoItem.index));
        if (gameMan.isServer)
        {
            player.playerInventory.TransferItem(DeltaInv.RemoveFromMe, ammoItem.index, loaded, true);
        }
        ammo += loaded;
    }
}
