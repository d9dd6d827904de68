using UnityEngine;
using System;

/// <summary>
/// The client's cameras: the world camera and the first-person camera that zooms.
/// </summary>
public class MainCamera : MonoBehaviour
{
    public Transform worldCameraT;
    public Camera worldCamera;
    public Transform firstPersonT;
    public Camera firstPersonCamera;
    public float defaultFOV = 60f;

    [NonSerialized]
    public bool onPlayer;

    public void SetCamera(bool setting)
    {
        onPlayer = setting;
    }

    public void GetMouseInput()
    {
    }

    public void HandleCamera()
    {
    }

    public void StartCameraEffects(byte effectIndex)
    {
    }

    public void ClearEffects()
    {
    }
}
