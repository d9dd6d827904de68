using UnityEngine;
using System;

/// <summary>
/// Shared side of a vehicle: its seats and riders (seat 0 drives), owner, lock state and driving.
/// </summary>
public class ShVehicle : ShMovable
{
    public ClVehicle clVehicle;
    public SvVehicle svVehicle;

    public Transform[] seats;
    [NonSerialized]
    public ShPlayer[] riders;

    [NonSerialized]
    public ShPlayer owner;
    [NonSerialized]
    public byte state;

    public float exitOffsetScale = 1.5f;
    public float acceleration = 8f;
    public float turnSpeed = 60f;

    public override void Initialize()
    {
        riders = new ShPlayer[seats.Length];
        base.Initialize();
    }

    public ShPlayer GetDriver()
    {
        return riders[Seat.Driver];
    }

    public bool EmptyPassenger(out byte seat)
    {
        for (byte i = 1; i < riders.Length; i++)
        {
            if (!riders[i])
            {
                seat = i;
                return true;
            }
        }
        seat = 0;
        return false;
    }

    public void RemoveOwnership()
    {
        owner = null;
        state = VehicleState.Unlocked;
    }

    /// <summary>
    /// Set when the driver leaves: the car stops where it is.
    /// </summary>
    public void ParkingBrake(bool setting)
    {
        if (setting)
        {
            positionRB.velocity = Vector3.zero;
            positionRB.angularVelocity = Vector3.zero;
        }
    }

    public override float GetSpeedLimit(byte mode)
    {
        return mode == MoveMode.Fast ? maxSpeed * fastInput : maxSpeed;
    }

    /// <summary>
    /// The driver's forward input brings the car toward its speed limit along its heading,
    /// sideways input steers while it rolls.
    /// </summary>
    protected override void Move()
    {
        ShPlayer driver = GetDriver();
        if (!driver || !(gameMan.isServer || driver.IsClientMain()))
        {
            return;
        }
        if (driver.IsRealPlayer())
        {
            SetPlayerInput();
        }
        Vector3 velocity = positionRB.velocity;
        float speed = Vector3.Dot(velocity, mainT.forward);
        speed += (input.y * GetSpeedLimit(mode) - speed) * acceleration * Time.deltaTime;
        positionRB.velocity = mainT.forward * speed + Vector3.up * velocity.y;
        if (Mathf.Abs(speed) > 0.5f)
        {
            mainT.Rotate(new Vector3(0f, input.x * turnSpeed * Time.deltaTime * Mathf.Sign(speed), 0f));
        }
    }

    public override void ShDie()
    {
        foreach (ShPlayer rider in riders)
        {
            if (rider && gameMan.isServer)
            {
                rider.svPlayer.SvExitVehicle();
            }
        }
        base.ShDie();
    }
}
