using UnityEngine;

/// <summary>
/// A crime-list row: one offense.
/// </summary>
public class CrimeInfo : ButtonInfo
{
    public ShOffense offense;

    public CrimeInfo(GameMan gameMan, Transform parent, ShOffense offense) : base(gameMan, parent)
    {
        this.offense = offense;
    }
}
