using System;

/// <summary>
/// The wearables a player can start with in one slot.
/// </summary>
[Serializable]
public class WearableOptions
{
    public ShWearable[] options;
}
