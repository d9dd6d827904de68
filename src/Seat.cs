/// <summary>
/// Seat byte codes; only the driver seat, zero, is named.
/// </summary>
public static class Seat
{
    public const byte Driver = 0x00;
}
