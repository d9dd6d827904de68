using System;

/// <summary>
/// A vehicle with a siren.
/// </summary>
public class ShEmergencyVehicle : ShVehicle
{
    public SvEmergencyVehicle svEmergencyVehicle;

    [NonSerialized]
    public bool siren;
}
