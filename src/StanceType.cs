using UnityEngine;

/// <summary>
/// One player stance: its capsule height, head offset, input factor, whether the player can act in
/// it and whether a player may choose it.
/// </summary>
public class StanceType
{
    public int index;
    public float capsuleHeight;
    public Vector3 offset;
    public float input;
    public bool functional;
    public bool setable;

    public StanceType(int index, float capsuleHeight, Vector3 offset, float input, bool functional, bool setable)
    {
        this.index = index;
        this.capsuleHeight = capsuleHeight;
        this.offset = offset;
        this.input = input;
        this.functional = functional;
        this.setable = setable;
    }
}
