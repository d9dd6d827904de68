using UnityEngine;
using System;

/// <summary>
/// Shared side of an item, both lying in the world and held or worn by a player.
/// </summary>
public class ShItem : ShEntity
{
    public ClItem clItem;
    public SvItem svItem;

    public string itemName;
    public float weight;

    /// <summary>
    /// The holder of an equipped or worn copy; null for items in the world.
    /// </summary>
    [NonSerialized]
    public ShPlayer player;

    public override void Initialize()
    {
        base.Initialize();
    }

    public virtual void InitializeOnPlayer(ShPlayer player)
    {
        this.player = player;
        gameMan = player.gameMan;
        entityMan = player.entityMan;
    }

    /// <summary>
    /// The price of one item when count of them are held: scarce items cost up to twice the value,
    /// a stock of 100 or more costs the value itself, and markup adds half again.
    /// </summary>
    public int GetValue(int count, bool markup)
    {
        float price = value * (2f - Mathf.Clamp01(count / 100f));
        if (markup)
        {
            price *= 1.5f;
        }
        return Mathf.CeilToInt(price);
    }
}
