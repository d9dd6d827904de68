/// <summary>
/// Byte codes 0x00 to 0x0B naming inventory movements between me, other and trade.
/// </summary>
public static class DeltaInv
{
    public const byte
         Null = 0x00, AddToMe = 0x01, RemoveFromMe = 0x02, AddToOther = 0x03, RemoveFromOther = 0x04,
         MeToOther = 0x05, OtherToMe = 0x06, MeToTrade = 0x07, TradeToMe = 0x08,
         OtherToTrade = 0x09, TradeToOther = 0x0A, StealFromOther = 0x0B;
}
