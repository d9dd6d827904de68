/// <summary>
/// Three witness levels, None, Police or Any, valued zero to two.
/// </summary>
public enum CrimeWitness
{
    None,
    Police,
    Any
}
