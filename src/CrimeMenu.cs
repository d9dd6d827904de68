using System;

/// <summary>
/// The list of a player's offenses.
/// </summary>
public class CrimeMenu : ListMenu
{
    [NonSerialized]
    public ShPlayer player;
}
