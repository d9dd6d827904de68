using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The NPCs spawned on the waypoints, a citizen, a criminal and a police officer by SpawnType, the
/// cars they drive, their pocket money and a buyer of illegal consumables.
/// </summary>
public static partial class Scene
{
    public const short NpcIndex = 90;

    static partial void AddNpcs(GameMan gameMan, List<ShEntity> prefabs, Transform outdoors)
    {
        ShPlayer[] npcs = new ShPlayer[3];
        for (int i = 0; i < npcs.Length; i++)
        {
            npcs[i] = Player(prefabs, ((SpawnType)i).ToString(), (short)(NpcIndex + i), gameMan.skinPrefabs[0].GetComponent<ShPlayer>().wearableOptions);
            npcs[i].inventory.initialItems.Add(new ShInventoryItem(gameMan.money, 200));
        }
        foreach (WaypointGroup group in new[] { gameMan.playerWaypoints, gameMan.vehicleWaypoints })
        {
            group.gameMan = gameMan;
            group.npcs = npcs;
        }
        ShVehicle car = (ShVehicle)prefabs.Find(e => e.index == CarIndex);
        gameMan.vehicleWaypoints.vehicles = new ShVehicle[] { car, car, (ShVehicle)prefabs.Find(e => e.index == PoliceCarIndex) };
        gameMan.buyerTypes = new BuyerType[] { gameMan.buyerTypes[0], new BuyerType(typeof(ShConsumable), "Got anything to smoke?") };
    }
}
