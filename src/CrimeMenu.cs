using System;

/// <summary>
/// The list of a player's offenses.
/// </summary>
public class CrimeMenu : ListMenu
{
    [NonSerialized]
    public ShPlayer player;

    public override void Refill(params object[] args)
    {
        Clear(content);
        foreach (ShOffense offense in player.offenses)
        {
            AddRow(new CrimeInfo(gameMan, content, offense));
        }
    }
}
