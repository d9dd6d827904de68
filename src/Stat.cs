/// <summary>
/// These are the indices of the player stats in ShPlayer.stats.
/// </summary>
public static class Stat
{
    public const byte Fun = 0x00, Hygiene = 0x01, Health = 0x02, Addiction = 0x03;
}
