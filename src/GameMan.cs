/*
 * Holds the scene-wide settings and references that both network sides use, and starts one side.
 * Awake derives isClient from isServer; Start then launches the matching network manager and goes
 * through the entities placed under each space: the server registers them, while the client
 * deletes its copies and waits for the server to send them. The rest are lookups into its arrays,
 * such as crimes by code, random spawns and briefcases, and SetMission, which spawns a mission and
 * moves its players around it.
 */
using UnityEngine;
using System;

/// <summary>
/// The game's root: which side this program runs, its settings, the scene's spaces, spawns and
/// special items, and the crime records.
/// </summary>
public class GameMan : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector; isClient is always its opposite.
    /// </summary>
    public bool isServer;
    [NonSerialized]
    public bool isClient;

    /// <summary>
    /// Sent with every Register and Login request.
    /// </summary>
    public string version = "1.0";
    public int serverPort = 6000;
    public string masterAddress = "127.0.0.1";
    public int masterPort = 5555;
    public string singleplayerArgument = "-singleplayer";
    public float voteTime = 20f;

    public EntityMan entityMan;
    public SvNetMan svNetMan;
    public ClNetMan clNetMan;
    public UIMan UI;
    public MainCamera mainCamera;
    public KeyInput[] defaultMap;
    public Shader outlineShader;

    public GameObject[] skinPrefabs;
    public Transform[] spaces;
    public Transform[] spawnPoints;
    public GameObject[] briefcases;
    public string[] names;
    public BuyerType[] buyerTypes;
    public DamageType[] damageTypes;
    public Mission[] missions;
    [NonSerialized]
    public Mission currentMission;

    public ShWeapon hands;
    public ShEquipable handcuffs;
    public ShEquipable arrested;
    public ShEquipable restrained;
    public ShEquipable surrender;
    public ShItem money;
    public ShItem toolkit;
    public ShItem lockpick;
    public ShItem bomb;
    /// <summary>
    /// The empty wearable of each slot, indexed by WearableType.
    /// </summary>
    public ShWearable[] nullWearable;
    public ShJail jail;

    public WaypointGroup playerWaypoints;
    public WaypointGroup vehicleWaypoints;
    public WaypointGroup prisonWaypoints;

    /// <summary>
    /// Indexed by CrimeIndex code.
    /// </summary>
    public CrimeType[] crimes =
    {
        new CrimeType(CrimeIndex.Null, "None", 0, 0f, 0f, 0f, false, CrimeWitness.None),
        new CrimeType(CrimeIndex.Obstruction, "Obstruction", 100, 30f, 300f, 30f, false, CrimeWitness.Police),
        new CrimeType(CrimeIndex.Intoxication, "Intoxication", 150, 60f, 300f, 60f, false, CrimeWitness.Police),
        new CrimeType(CrimeIndex.Intimidation, "Intimidation", 200, 60f, 300f, 30f, false, CrimeWitness.Any),
        new CrimeType(CrimeIndex.DUI, "Driving Under Influence", 300, 90f, 600f, 60f, false, CrimeWitness.Police),
        new CrimeType(CrimeIndex.IllegalContraband, "Illegal Contraband", 400, 120f, 600f, 60f, false, CrimeWitness.Police),
        new CrimeType(CrimeIndex.GrandTheftAuto, "Grand Theft Auto", 800, 180f, 900f, 60f, true, CrimeWitness.Any),
        new CrimeType(CrimeIndex.Robbery, "Robbery", 600, 150f, 900f, 60f, true, CrimeWitness.Any),
        new CrimeType(CrimeIndex.Assault, "Assault", 500, 120f, 600f, 10f, true, CrimeWitness.Any),
        new CrimeType(CrimeIndex.PrisonBreak, "Prison Break", 1000, 300f, 1200f, 60f, true, CrimeWitness.Police),
        new CrimeType(CrimeIndex.ArmedAssault, "Armed Assault", 900, 240f, 900f, 10f, true, CrimeWitness.Any),
        new CrimeType(CrimeIndex.Demolition, "Demolition", 1200, 300f, 1200f, 60f, true, CrimeWitness.None),
        new CrimeType(CrimeIndex.GrandLarceny, "Grand Larceny", 300, 60f, 600f, 30f, false, CrimeWitness.Any),
        new CrimeType(CrimeIndex.Murder, "Murder", 2000, 600f, 1800f, 0f, true, CrimeWitness.Any)
    };

    void Awake()
    {
        // Runs in Awake so that isClient is set before any Start reads it.
        isClient = !isServer;
    }

    /// <summary>
    /// The server registers the world entities its spaces hold; a client removes its copies, as the
    /// server sends them.
    /// </summary>
    void Start()
    {
        if (isServer)
        {
            svNetMan.StartServerNetwork();
        }
        else
        {
            clNetMan.StartClientNetwork();
        }
        // Runs after the network has started, since the server registers each entity with
        // svNetMan.
        foreach (Transform space in spaces)
        {
            foreach (ShEntity entity in space.GetComponentsInChildren<ShEntity>())
            {
                if (isServer)
                {
                    svNetMan.AddExistingEntity(entity);
                }
                else
                {
                    // DestroyImmediate removes them at once instead of at the end of the frame.
                    DestroyImmediate(entity.gameObject);
                }
            }
        }
    }

    public CrimeType GetCrime(byte crimeIndex)
    {
        // The byte indexes the crimes array directly, so the array order must match the CrimeIndex
        // values, and a byte past its end throws.
        return crimes[crimeIndex];
    }

    public Transform GetRandomSpawn()
    {
        // Random.Range with int bounds excludes the upper one, so the index runs from 0 to
        // Length-1; an empty array throws.
        return spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
    }

    public GameObject GetRandomBriefcase()
    {
        return briefcases[UnityEngine.Random.Range(0, briefcases.Length)];
    }

    public void SetTimescale(float timescale)
    {
        // Scales all of Unity's game time, including the Time.time stamps ClNetMan puts on player
        // states.
        Time.timeScale = timescale;
    }

    /// <summary>
    /// Brings the mission's entity into the world at its location, and its players there.
    /// </summary>
    public void SetMission(byte missionIndex)
    {
        // missionIndex must be within the missions array; the mission entity is added under the
        // first space at the mission location's position and rotation.
        currentMission = missions[missionIndex];
        svNetMan.AddNewEntity(currentMission.missionPrefab, spaces[0], currentMission.location.position, currentMission.location.rotation, false, true);
        foreach (ShPlayer player in svNetMan.missionPlayers)
        {
            // Each player lands at a random offset of up to 20 units on x and z from the location,
            // at the same height and rotation; offsets of 5 and -12 place a player at the location
            // plus (5, 0, -12).
            player.svPlayer.PlaceHard(currentMission.location.position + new Vector3(UnityEngine.Random.Range(-20f, 20f), 0f, UnityEngine.Random.Range(-20f, 20f)), currentMission.location.rotation);
        }
    }
}
