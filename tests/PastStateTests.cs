/*
 * Checks SvPhysical.GetPastState on a bare game object instead of a full scene. Scene.Set wires
 * the two components together: mainT for ShPhysical and physical for SvPhysical. Each
 * PushStateUpdate records the current pose at the current time. GetPastState blends the two stored
 * states around the asked time, and it returns false with default outputs when nothing is stored.
 */
using UnityEngine;
using Xunit;

public class PastStateTests
{
    [Fact]
    public void PastStateBlendsTheTwoBufferedStatesAroundTheTime()
    {
        Engine.Reset();
        GameObject go = new GameObject("Body");
        ShPhysical physical = go.AddComponent<ShPhysical>();
        SvPhysical svPhysical = go.AddComponent<SvPhysical>();
        Scene.Set(physical, "mainT", go.transform);
        Scene.Set(svPhysical, "physical", physical);

        // The first state is stored at T and the second 0.1 later. Asking for T+0.05 is halfway,
        // so (0,0,0)→(4,0,2) gives (2,0,1) and 0°→90° gives 45°.
        Engine.Step(10f);
        physical.SetPosition(new Vector3(0f, 0f, 0f));
        physical.SetRotation(Quaternion.Euler(0f, 0f, 0f));
        svPhysical.PushStateUpdate(false);
        Engine.Step(0.1f);
        physical.SetPosition(new Vector3(4f, 0f, 2f));
        physical.SetRotation(Quaternion.Euler(0f, 90f, 0f));
        svPhysical.PushStateUpdate(false);

        Vector3 position;
        Quaternion rotation;
        byte stance;
        Assert.True(svPhysical.GetPastState(Time.time - 0.05f, out position, out rotation, out stance));
        Assert.Equal(2f, position.x, 3);
        Assert.Equal(1f, position.z, 3);
        Assert.Equal(45f, rotation.eulerAngles.y, 2);

        // At exactly the latest time the newest state is returned unchanged, x = 4.
        Assert.True(svPhysical.GetPastState(Time.time, out position, out rotation, out stance));
        Assert.Equal(4f, position.x, 3);
    }

    [Fact]
    public void PastStateFailsWithAnEmptyBuffer()
    {
        Engine.Reset();
        GameObject go = new GameObject("Body");
        SvPhysical svPhysical = go.AddComponent<SvPhysical>();
        Vector3 position;
        Quaternion rotation;
        byte stance;
        // With no PushStateUpdate calls the buffer is empty, so the call fails and position stays
        // at Vector3.zero.
        Assert.False(svPhysical.GetPastState(1f, out position, out rotation, out stance));
        Assert.Equal(Vector3.zero, position);
    }
}
