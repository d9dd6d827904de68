using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Client half of a player: the local (main) player's input, equipment slots and UI, and the
/// network states of remote players.
/// </summary>
public class ClPlayer : ClMovable
{
    [SerializeField]
    protected ShPlayer player;

    [NonSerialized]
    public bool isMain;
    [NonSerialized]
    public UIMan UI;
    [NonSerialized]
    public bool zoom;

    [NonSerialized]
    public ShEquipable[] equipable = new ShEquipable[4];

    [NonSerialized]
    public NetState lastState;
    [NonSerialized]
    public NetState latestState;
    public float lagFactor = 1f;

    public Transform textTransform;
    public Animator animator;
    public SkinnedMeshRenderer skinnedMeshRenderer;
    public AudioSource deathSound;
    public AudioSource equipSound;

    public void ChangeEquipment(int slot, ShEquipable newEquipable)
    {
        equipable[slot] = newEquipable;
    }

    public void ClSetEquipable(short equipableIndex)
    {
        player.SetEquipable(equipableIndex);
    }

    public IEnumerator ClSetStance(byte stanceIndex)
    {
        player.SetStance(stanceIndex);
        yield break;
    }

    public void ClExitPlace()
    {
        player.currentPlace = null;
    }

    public void SetRagdoll(bool setting)
    {
    }

    public IEnumerator SendUpdatesToServer()
    {
        yield break;
    }

    public IEnumerator CheckName()
    {
        yield break;
    }
}
