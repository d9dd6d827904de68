/// <summary>
/// Byte codes for two status effects: Intoxicated is zero, Flashed is one.
/// </summary>
public static class EffectIndex
{
    public const byte
        Intoxicated = 0x00, Flashed = 0x01;
}
