/*
 * Keeps the health and movement input of a moving body and runs its movement each physics step.
 * Health starts at 0, so IsDead is true and FixedUpdate skips Move until Spawn calls RestoreStats.
 * ShDie sets health back to 0 and, on the server, starts the respawn delay on svMovable.
 */
using UnityEngine;
using System;

/// <summary>
/// Shared side of a body that moves by input and can be hurt: players and vehicles.
/// </summary>
public class ShMovable : ShPhysical
{
    public ClMovable clMovable;
    public SvMovable svMovable;

    [NonSerialized]
    public float health;
    public float maxStat = 100f;

    public float maxSpeed = 6f;
    public float slowInput = 0.5f;
    public float fastInput = 2f;

    /// <summary>
    /// x is sideways and y forward, each from -1 to 1.
    /// </summary>
    [NonSerialized]
    public Vector2 input;
    [NonSerialized]
    public sbyte forwardInput;
    [NonSerialized]
    public sbyte sidewaysInput;
    [NonSerialized]
    public byte mode;

    public bool IsDead()
    {
        return health <= 0f;
    }

    public virtual float GetSpeedLimit(byte mode)
    {
        return maxSpeed;
    }

    protected virtual void Move()
    {
    }

    public void SetPlayerInput()
    {
        // Each sbyte is clamped to -1..1, so only -1, 0 or 1 result: a forwardInput of 5 gives y =
        // 1, and -3 gives y = -1.
        input = new Vector2(Mathf.Clamp(sidewaysInput, -1, 1), Mathf.Clamp(forwardInput, -1, 1));
    }

    public void ResetInputs()
    {
        forwardInput = 0;
        sidewaysInput = 0;
        input = Vector2.zero;
    }

    public virtual ShMovable ActiveMovable()
    {
        return this;
    }

    public virtual ShMovable Controlled()
    {
        return this;
    }

    public virtual void ShDie()
    {
        health = 0f;
        if (gameMan.isServer)
        {
            svMovable.StartCoroutine(svMovable.RespawnDelay());
        }
    }

    public virtual void RestoreStats()
    {
        health = maxStat;
    }

    public override void Spawn(Vector3 position, Quaternion rotation)
    {
        base.Spawn(position, rotation);
        RestoreStats();
    }

    protected void FixedUpdate()
    {
        if (isWorldEntity && !IsDead())
        {
            Move();
        }
    }
}
