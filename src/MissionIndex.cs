/// <summary>
/// Byte mission codes, holding a single entry: BattleRoyale at zero.
/// </summary>
public static class MissionIndex
{
    public const byte
        BattleRoyale = 0x00;
}
