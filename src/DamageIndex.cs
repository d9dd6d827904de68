/// <summary>
/// Five damage sources, with Null as the zero default value.
/// </summary>
public enum DamageIndex
{
    Null,
    Melee,
    Gun,
    Explosion,
    Collision
}
