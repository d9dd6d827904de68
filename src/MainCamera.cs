using UnityEngine;
using System;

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
    /// Camera effects are image effects, which this build does not draw.
    /// </summary>
    public void StartCameraEffects(byte effectIndex)
    {
    }

    public void ClearEffects()
    {
    }
}
