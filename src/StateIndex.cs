/// <summary>
/// Consecutive integer state codes from Null at zero to Wait at 0x0D, covering stopping, fleeing,
/// driving, attacking, robbing and waiting.
/// </summary>
public static class StateIndex
{
    public const int
        Null = 0x00,
        Unstuck = 0x01,
        PullOver = 0x02,
        Freeze = 0x03,
        Flee = 0x04,
        Arrested = 0x05,
        Waypoint = 0x06,
        Stop = 0x07,
        Drive = 0x08,
        Attack = 0x09,
        ChaseAttack = 0x0A,
        Rob = 0x0B,
        ChaseRob = 0x0C,
        Wait = 0x0D;
}
