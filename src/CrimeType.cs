using System;

/// <summary>
/// A crime's record: its name, fine, jail time, how long an offense lasts, how soon it can count
/// again, whether it is serious and who must see it.
/// </summary>
[Serializable]
public class CrimeType
{
    public byte index;
    public string crimeName;
    public int fine;
    public float jailtime;
    public float timeLimit;
    public float repeatDelay;
    public bool serious;
    public CrimeWitness witness;

    public CrimeType(byte index, string crimeName, int fine, float jailtime, float timeLimit, float repeatDelay, bool serious, CrimeWitness witness)
    {
        this.index = index;
        this.crimeName = crimeName;
        this.fine = fine;
        this.jailtime = jailtime;
        this.timeLimit = timeLimit;
        this.repeatDelay = repeatDelay;
        this.serious = serious;
        this.witness = witness;
    }
}
