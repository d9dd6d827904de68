/// <summary>
/// Three spawn roles, citizen, criminal or police, valued zero to two.
/// </summary>
public enum SpawnType
{
    Citizen,
    Criminal,
    Police
}
