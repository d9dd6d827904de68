/*
 * Runs the shared clock and the day–night cycle. Awake gathers exterior lights and intersections,
 * sets the clock halfway through its 1440-unit cycle and starts AdvanceTime, a coroutine that
 * advances the static time after each fixed update. On instances that are not the server, each
 * step also moves cloud and ocean tiles to stay around the camera, rotates the sky, switches day
 * and night lighting, samples sky, fog and cloud colors from a texture, animates the water mesh
 * with Perlin noise and refreshes every intersection. ClUpdateTime resets the clock from a remote
 * value plus the measured network delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class World : MonoBehaviour
{
    [SerializeField]
    private float waterDepth;
    [SerializeField]
    private Mesh waterTile;
    [SerializeField]
    private float timeScale;
    [SerializeField]
    private float heightScale;
    private Vector3[] vertices;
    [SerializeField]
    private GameMan gameMan;
    public Transform worldT;
    [SerializeField]
    private Transform skyTransform;
    [SerializeField]
    private Transform cloudsT;
    [SerializeField]
    private Material cloudsMaterial;
    [SerializeField]
    private Transform oceanT;
    [SerializeField]
    private ParticleSystem starParticles;
    [SerializeField]
    private Light mainLight;
    private Intersection[] intersections;
    private float range;
    private float span;
    const float day = 1440;
    [NonSerialized]
    public bool dayTime;
    Vector3 rotateAround;
    Quaternion reference;
    public static float time;

    [SerializeField]
    private Material skyMat;
    private List<Light> exteriorLights = new List<Light>();

    public void ClUpdateTime(float timescale, float t, int timestamp)
    {
        gameMan.SetTimescale(timescale);
        byte _;
        // The delay comes back in milliseconds and is scaled to seconds, so 80 ms of transit sets
        // time to t + 0.08; the error byte is discarded.
        float delay = NetworkTransport.GetRemoteDelayTimeMS(gameMan.clNetMan.host, 1, timestamp, out _) * 0.001f;
        time = t + delay;
    }

    void Awake()
    {
        // Lights are collected only from children of spaces[0] that have no MonoBehaviour;
        // children carrying any script are skipped.
        foreach (Transform o in gameMan.spaces[0])
        {
            if (!o.GetComponent<MonoBehaviour>())
            {
                foreach (Light li in o.GetComponentsInChildren<Light>())
                    exteriorLights.Add(li);
            }
        }
        intersections = FindObjectsOfType<Intersection>();

        // The starting rotation and axis are kept so each step rotates the sky from the same base
        // instead of piling up rotations.
        reference = skyTransform.localRotation;
        rotateAround = skyTransform.up;
        range = RenderSettings.fogEndDistance;
        // span, twice the fog end distance, is the width of the square that clouds and ocean tiles
        // are kept inside.
        span = range * 2;

        time = 12 * 60;
        dayTime = true;
        // Called here so the lights match dayTime before the first step, since AdvanceTime only
        // calls it when dayTime flips.
        SetLights();
        // Mesh.vertices returns a copy, so edits to this array take effect only when it is
        // assigned back to the mesh.
        vertices = waterTile.vertices;

        StartCoroutine(AdvanceTime());
    }

    void SetLights()
    {
        if (dayTime)
        {
            foreach (Light l in exteriorLights) l.enabled = false;
            mainLight.enabled = true;
            starParticles.Stop();
        }
        else
        {
            foreach (Light l in exteriorLights) l.enabled = true;
            mainLight.enabled = false;
            starParticles.Play();
        }
    }

    IEnumerator AdvanceTime()
    {
        var cloudOffset = new Vector3(0, 0, -0.1f);

        while (true)
        {
            // Wraps at one day: 1439.99 plus 0.02 becomes 0.01.
            time = (time + Time.deltaTime) % day;
            if (!gameMan.isServer)
            {
                float normalized_time = time / day;
                float noise = Mathf.PerlinNoise(0, Time.time * 0.02f);

                // Fog starts between roughly 0 and 0.9 of the end distance, nearer when the noise
                // is high.
                RenderSettings.fogStartDistance = (0.9f - noise * 0.9f) * RenderSettings.fogEndDistance;
                worldT.position = gameMan.mainCamera.worldCameraT.position;
                // worldPos is the corner of a span-wide square centred on the camera.
                Vector3 worldPos = new Vector3(gameMan.mainCamera.worldCameraT.position.x - range,
                    0, gameMan.mainCamera.worldCameraT.position.z - range);
                float cloudScale = 1 + noise * 3;
                foreach (Transform c in cloudsT)
                {
                    c.localScale = new Vector3(cloudScale, 1, cloudScale);
                    c.Translate(cloudOffset);
                    Vector3 relToWorldPos = new Vector3(c.localPosition.x - worldPos.x,
                        0, c.localPosition.z - worldPos.z);
                    // Adding span before the second modulo maps negative offsets into [0, span):
                    // with span 200, an offset of -30 becomes 170, so a tile that leaves one side
                    // reappears on the other.
                    c.localPosition = new Vector3(worldPos.x + ((relToWorldPos.x % span + span) % span),
                        0, worldPos.z + ((relToWorldPos.z % span + span) % span));

                }
                foreach (Transform o in oceanT)
                {
                    var relTo = new Vector3(o.localPosition.x - worldPos.x,
                        0, o.localPosition.z - worldPos.z);
                    o.localPosition = new Vector3(worldPos.x + ((relTo.x % span + span) % span),
                        0, worldPos.z + ((relTo.z % span + span) % span));
                }
                skyTransform.localRotation = Quaternion.AngleAxis(normalized_time * 360, rotateAround) * reference;

                // Normalized time in [0.25, 0.75) counts as day; lights switch only on a change.
                if ((normalized_time < 0.75f && normalized_time >= 0.25f) != dayTime)
                {
                    dayTime = !dayTime;
                    SetLights();
                }
                // Peaks at 1 at 0.5 and is 0.25 at 0.25 and 0.75; outside that range it drops
                // lower, while the light is off.
                mainLight.intensity = 1 - Mathf.Abs(0.5f - normalized_time) * 3;

                // Time picks the column and noise picks a row in the lower half; the same column,
                // shifted up by half the height, gives the cloud color.
                int column = (int)(normalized_time * skyMat.mainTexture.width);
                int row = (int)(noise * (skyMat.mainTexture.height / 2));
                var skyTexture = (Texture2D)skyMat.mainTexture;
                Color backCol = skyTexture.GetPixel(column, row);
                gameMan.mainCamera.worldCamera.backgroundColor = backCol;
                RenderSettings.fogColor = backCol;
                cloudsMaterial.color = skyTexture.GetPixel(column, row + skyMat.mainTexture.height / 2);

                for (int i = 0; i < vertices.Length; i++)
                {
                    float x = vertices[i].x;
                    float z = vertices[i].z;
                    // Taking absolute values mirrors the wave pattern across the x and z axes.
                    x = Mathf.Abs(x);
                    z = Mathf.Abs(z);
                    vertices[i].y = heightScale * Mathf.PerlinNoise(
                        (Time.time + x) * timeScale,
                        (Time.time + z) * timeScale) - waterDepth;
                    waterTile.vertices = vertices;
                }

                // Intersections are refreshed here, so their colors follow World.time.
                foreach (Intersection inter in intersections) inter.UpdateLights();
            }
            yield return new WaitForFixedUpdate();
        }
    }
}
