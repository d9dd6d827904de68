/// <summary>
/// Three door state byte codes; Open is zero, so a default byte reads as Open.
/// </summary>
public static class DoorState
{
    public const byte
        Open = 0x00, Locked = 0x01, Bombing = 0x02;
}
