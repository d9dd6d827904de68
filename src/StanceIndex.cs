/// <summary>
/// Byte stance codes from standing at zero through recovering at four, with no gaps.
/// </summary>
public static class StanceIndex
{
    public const byte Stand = 0x00, Crouch = 0x01, Sit = 0x02, Ragdoll = 0x03, Recovering = 0x04;
}
