using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

/// <summary>
/// A graph of waypoints NPCs walk or drive on, and where they are spawned: npcs holds the NPC
/// prefabs and vehicles the cars they drive (none for walkers), each indexed by SpawnType.
/// </summary>
public class WaypointGroup : MonoBehaviour
{
    public Transform waypointT;
    public int layerMask = NavMesh.AllAreas;
    public float range = 50f;
    public GameMan gameMan;
    public ShPlayer[] npcs;
    public ShVehicle[] vehicles = new ShVehicle[0];
    public int sectorLimit = 2;

    /// <summary>
    /// Unless sector x, z already holds sectorLimit NPCs, spawns one on a random node of it: police
    /// by wantedChance, else a criminal by criminalChance, else a citizen.
    /// </summary>
    public void SpawnRandom(int x, int z, float wantedChance, float criminalChance)
    {
        int count = 0;
        foreach (ShEntity e in gameMan.svNetMan.entities)
        {
            if (e is ShPlayer && e.svEntity.randomSpawn && e.gameObject.activeSelf && InSector(e.GetPosition(), x, z))
            {
                count++;
            }
        }
        List<WaypointNode> nodes = new List<WaypointNode>();
        foreach (WaypointNode node in waypointT.GetComponentsInChildren<WaypointNode>())
        {
            if (InSector(node.t.position, x, z))
            {
                nodes.Add(node);
            }
        }
        if (count >= sectorLimit || nodes.Count == 0)
        {
            return;
        }

        WaypointNode spawnNode = nodes[Random.Range(0, nodes.Count)];
        SpawnType type = Random.value < wantedChance ? SpawnType.Police : Random.value < criminalChance ? SpawnType.Criminal : SpawnType.Citizen;
        ShVehicle vehicle = null;
        if (vehicles.Length > 0)
        {
            vehicle = (ShVehicle)Pooled(vehicles[(int)type]);
            vehicle.Spawn(spawnNode.t.position, spawnNode.t.rotation);
        }
        ((ShPlayer)Pooled(npcs[(int)type])).svPlayer.SpawnBot(spawnNode.t.position, spawnNode.t.rotation, spawnNode, vehicle, type);
    }

    bool InSector(Vector3 position, int x, int z)
    {
        int size = gameMan.svNetMan.sectorSize;
        return Mathf.FloorToInt(position.x / size) == x && Mathf.FloorToInt(position.z / size) == z;
    }

    /// <summary>
    /// A despawned random spawn of the prefab, or a new one; a car still holding its old driver is
    /// left until that driver is reused.
    /// </summary>
    ShEntity Pooled(ShEntity prefab)
    {
        foreach (ShEntity e in gameMan.svNetMan.entities)
        {
            ShVehicle vehicle = e as ShVehicle;
            if (e.index == prefab.index && e.svEntity.randomSpawn && !e.gameObject.activeSelf && !(vehicle && vehicle.GetDriver()))
            {
                return e;
            }
        }
        return gameMan.svNetMan.AddRandomSpawn(prefab.gameObject);
    }
}
