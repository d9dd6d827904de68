/// <summary>
/// Six hand grips: empty, surrender, arrested, or one of three weapon kinds.
/// </summary>
public enum Grip
{
    None,
    Surrender,
    Arrested,
    Pistol,
    Rifle,
    Shotgun
}
