using System;

/// <summary>
/// What an NPC buys: items of this type, and what it says when asked to trade. A null type buys
/// nothing.
/// </summary>
public class BuyerType
{
    public Type type;
    public string buyMessage;

    public BuyerType(Type type, string buyMessage)
    {
        this.type = type;
        this.buyMessage = buyMessage;
    }
}
