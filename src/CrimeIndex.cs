/// <summary>
/// Byte codes for crimes: Null is 0x00, then thirteen offenses follow with no gaps, up to Murder at
/// 0x0D.
/// </summary>
public static class CrimeIndex
{
    public const byte
        Null = 0x00,
        Obstruction = 0x01,
        Intoxication = 0x02,
        Intimidation = 0x03,
        DUI = 0x04,
        IllegalContraband = 0x05,
        GrandTheftAuto = 0x06,
        Robbery = 0x07,
        Assault = 0x08,
        PrisonBreak = 0x09,
        ArmedAssault = 0x0A,
        Demolition = 0x0B,
        GrandLarceny = 0x0C,
        Murder = 0x0D;
}
