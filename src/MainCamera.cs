using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The client's cameras: the world camera at the local player's head and the first-person camera
/// that zooms.
/// </summary>
public class MainCamera : MonoBehaviour
{
    [SerializeField]
    private GameMan gameMan;
    public Transform worldCameraT;
    public Camera worldCamera;
    public Transform firstPersonT;
    public Camera firstPersonCamera;
    public float defaultFOV = 60f;
    public float sensitivity = 0.2f;
    /// <summary>
    /// One image effect per player effect, on while the local player's effect plays.
    /// </summary>
    public Behaviour[] effects;

    [NonSerialized]
    public bool onPlayer;

    private Vector3 lastMouse;

    public void SetCamera(bool setting)
    {
        onPlayer = setting;
    }

    /// <summary>
    /// Turns the local player's head as far as the mouse moved since the last frame.
    /// </summary>
    public void GetMouseInput()
    {
        Vector3 mouse = Input.mousePosition;
        gameMan.clNetMan.myPlayer.GetRotationT().Rotate(new Vector3(lastMouse.y - mouse.y, mouse.x - lastMouse.x, 0f) * sensitivity);
        lastMouse = mouse;
    }

    public void HandleCamera()
    {
        if (onPlayer)
        {
            Transform head = gameMan.clNetMan.myPlayer.GetRotationT();
            worldCameraT.position = head.position;
            worldCameraT.rotation = head.rotation;
        }
    }

    /// <summary>
    /// Turns the effect's component on until the local player's effect is no longer active.
    /// </summary>
    public void StartCameraEffects(byte effectIndex)
    {
        effects[effectIndex].enabled = true;
        StartCoroutine(StopCameraEffect(effectIndex));
    }

    private IEnumerator StopCameraEffect(byte effectIndex)
    {
        PlayerEffects effect = gameMan.clNetMan.myPlayer.effects[effectIndex];
        while (effect.active)
        {
            yield return null;
        }
        effects[effectIndex].enabled = false;
    }

    public void ClearEffects()
    {
        foreach (Behaviour effect in effects)
        {
            effect.enabled = false;
        }
    }
}
