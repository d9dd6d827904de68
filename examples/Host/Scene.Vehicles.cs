using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A car for sale and a police car outdoors, each with a driver's and a passenger's seat, and an
/// intersection's traffic lights.
/// </summary>
public static partial class Scene
{
    public const short CarIndex = 80, PoliceCarIndex = 81;

    static partial void AddVehicles(GameMan gameMan, List<ShEntity> prefabs, Transform outdoors)
    {
        Vehicle<ShVehicle, SvVehicle>(prefabs, "Car", CarIndex, outdoors, new Vector3(30f, 0f, 30f)).state = VehicleState.ForSale;
        Vehicle<ShEmergencyVehicle, SvEmergencyVehicle>(prefabs, "Police Car", PoliceCarIndex, outdoors, new Vector3(-30f, 0f, 30f));
        Intersection intersection = Point(outdoors, "Intersection", new Vector3(0f, 0f, 60f)).gameObject.AddComponent<Intersection>();
        Set(intersection, "lonFlares", new Light[] { Child(intersection.gameObject, "Longitude Flare").AddComponent<Light>() });
        Set(intersection, "latFlares", new Light[] { Child(intersection.gameObject, "Latitude Flare").AddComponent<Light>() });
        Set(intersection, "colorsRYG", new Color[] { Color.red, Color.yellow, Color.green });
        Set(intersection, "offsetsRYG", new float[] { 3f, 2f, 1f });
    }

    static Sh Vehicle<Sh, Sv>(List<ShEntity> prefabs, string name, short index, Transform space, Vector3 position) where Sh : ShVehicle where Sv : SvVehicle
    {
        Sh vehicle = Entity<Sh, Sv, ClVehicle>(prefabs, name, index);
        BoxCollider body = vehicle.gameObject.AddComponent<BoxCollider>();
        body.size = new Vector3(2f, 1.5f, 4f);
        body.center = new Vector3(0f, 0.75f, 0f);
        vehicle.positionRB = vehicle.gameObject.AddComponent<Rigidbody>();
        vehicle.seats = new Transform[] { Point(vehicle.transform, "Driver", new Vector3(-0.5f, 0.3f, 0f)), Point(vehicle.transform, "Passenger", new Vector3(0.5f, 0.3f, 0f)) };
        vehicle.value = 500;
        vehicle.clEntity.actions = Actions("TrueTest GetEntityValueAction", "TrueTest BuyAction");
        return Place(vehicle, space, position);
    }
}
