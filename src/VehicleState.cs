/// <summary>
/// Byte vehicle states: Unlocked is zero, then Locked, then ForSale.
/// </summary>
public static class VehicleState
{
    public const byte
        Unlocked = 0x00, Locked = 0x01, ForSale = 0x02;
}
