/// <summary>
/// Two byte message codes: Info is zero and PlayerCount is one.
/// </summary>
public static class MasterPacket
{
    public const byte Info = 0x00, PlayerCount = 0x01;
}
