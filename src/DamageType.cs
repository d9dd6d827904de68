using System;

/// <summary>
/// How a kind of damage acts on a player: the chance that a hit knocks the player down.
/// </summary>
[Serializable]
public class DamageType
{
    public float fallChance;
}
