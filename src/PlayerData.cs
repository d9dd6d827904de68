using System;
using UnityEngine;

/// <summary>
/// A player's saved state, written by SvPlayer.Save and read back at login.
/// </summary>
[Serializable]
public class PlayerData
{
    public string version;
    public string username;
    public string password;
    public short skinEntityIndex;
    public Vector3 position;
    public Quaternion rotation;
    public short currentPlaceID;
    public bool isPolice;
    public bool jailed;
    public float jailTimeLeft;
    public byte[] myItems;
    public byte[] wearables;
    public byte[] offenses;
    public short equipableIndex;
    public int bankBalance;
    public float health;
    public float[] stats;
    public float addictionRate;
    public long timestamp;
}
