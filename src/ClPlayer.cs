/*
 * Implements the client half of a player entity. On spawn, ClEntityData and ClActivateEntity read
 * the player's fields from the server packet in the server's write order, and the local-player
 * flag marks this instance as main and publishes it as netMan.myPlayer. For the main player,
 * Update turns key bindings into input fields and reliable requests, while SendUpdatesToServer and
 * CheckName are coroutines that run until death, sending unreliable state at the network send rate
 * and tracking the entity in view. For other players, lastState and latestState hold the two most
 * recent server transforms that ClNetMan records.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;

/// <summary>
/// Client half of a player: the local (main) player's input, equipment slots and UI, and the
/// network states of remote players.
/// </summary>
public class ClPlayer : ClMovable
{
    /// <summary>
    /// The shared entity this client half belongs to; nearly every action goes through it.
    /// </summary>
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

    /// <summary>
    /// The entity in front of the local player, highlighted, whose actions Use shows.
    /// </summary>
    private ShEntity lookedAt;

    /// <summary>
    /// Reads isPlayer and username after the base fields, as SvPlayer writes them; isPlayer makes
    /// this the local player.
    /// </summary>
    public override void ClEntityData(NetworkReader reader)
    {
        // Base fields come first, since the packet is read in order.
        base.ClEntityData(reader);
        UI = player.gameMan.UI;
        if (reader.ReadBoolean())
        {
            isMain = true;
            // Makes this player the target of ClNetMan's local-player packets.
            netMan.myPlayer = player;
            // The open menu closes as soon as the local player exists.
            UI.CloseCurrentMenu();
        }
        player.username = reader.ReadString();
    }

    /// <summary>
    /// Reads SvPlayer's slots 7 to 12: police flag, equipable, wearables, stance, vehicle and seat.
    /// </summary>
    public override void ClActivateEntity(NetworkReader reader)
    {
        base.ClActivateEntity(reader);
        player.isPolice = reader.ReadBoolean();
        ClSetEquipable(reader.ReadInt16());
        player.DeserializeWearables(reader.ReadBytesAndSize());
        // The stance byte must be read here, before the vehicle fields, to keep the packet order.
        StartCoroutine(ClSetStance(reader.ReadByte()));
        ShVehicle vehicle = netMan.FindByID<ShVehicle>(reader.ReadInt16());
        // The seat byte is read whether or not a vehicle is found, which keeps any later reads
        // aligned.
        byte seat = reader.ReadByte();
        if (vehicle)
        {
            player.EnterVehicle(vehicle, seat);
        }
        // Both states start equal at the current transform, so the first server update has a valid
        // previous state.
        latestState = lastState = new NetState(Time.time, player.GetPosition(), player.GetRotation(), player.StanceByte());
    }

    public void ChangeEquipment(int slot, ShEquipable newEquipable)
    {
        // slot must be 0 to 3; this changes only the local slot list, and the server is asked only
        // when a slot key is pressed.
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

    /// <summary>
    /// A ragdoll's bones move by physics instead of the animator.
    /// </summary>
    public void SetRagdoll(bool setting)
    {
        // When true the animator stops and the bones become non-kinematic; false restores
        // animation and kinematic bones.
        animator.enabled = !setting;
        foreach (Rigidbody bone in skinnedMeshRenderer.rootBone.GetComponentsInChildren<Rigidbody>())
        {
            bone.isKinematic = !setting;
        }
    }

    public IEnumerator SendUpdatesToServer()
    {
        while (!player.IsDead())
        {
            // Waits first, so the first send comes one interval after starting; at a send rate of
            // 20 that is one send every 0.05 seconds.
            yield return new WaitForSeconds(1f / Network.sendRate);
            // All three updates use the unreliable channel; a lost one is replaced by the next
            // round.
            netMan.SendToServer(Channel.Unreliable, SvPacket.UpdateInput, player.forwardInput, player.sidewaysInput, player.mode);
            ShMovable controlled = player.Controlled();
            if (controlled)
            {
                // Only when Controlled returns something are its ID and transform sent.
                netMan.SendToServer(Channel.Unreliable, SvPacket.UpdateMovable, controlled.ID, controlled.GetPosition(), controlled.GetRotation());
            }
            netMan.SendToServer(Channel.Unreliable, SvPacket.UpdateRotation, player.GetRotation());
        }
    }

    /// <summary>
    /// Highlights the entity the local player looks at within use distance.
    /// </summary>
    public IEnumerator CheckName()
    {
        while (!player.IsDead())
        {
            RaycastHit hit;
            ShEntity found = null;
            // The ray starts at the player's origin along its facing, reaches up to useDistance
            // and skips layers 2 and 8.
            if (Physics.Raycast(player.GetOrigin(), player.GetRotationT().forward, out hit, ShPlayer.useDistance, ~((1 << 2) | (1 << 8))))
            {
                found = hit.collider.GetComponentInParent<ShEntity>();
            }
            // Highlighting changes only when the target changes, and the old target is
            // unhighlighted before the new one is lit.
            if (found != lookedAt)
            {
                if (lookedAt)
                {
                    lookedAt.clEntity.HighlightEntity(false);
                }
                if (found)
                {
                    found.clEntity.HighlightEntity(true);
                }
                lookedAt = found;
            }
            // Checked ten times a second instead of every frame.
            yield return new WaitForSeconds(0.1f);
        }
    }

    private bool Held(string functionName)
    {
        // GetKey is true on every frame the bound key is down; Pressed's GetKeyDown is true only
        // on the frame it goes down.
        return Input.GetKey(UI.Key(functionName));
    }

    private bool Pressed(string functionName)
    {
        return Input.GetKeyDown(UI.Key(functionName));
    }

    private void TrySetEquipable(ShEquipable newEquipable)
    {
        // Only a request; the equipable changes when the server answers with SetEquipable.
        netMan.SendToServer(Channel.Reliable, SvPacket.TrySetEquipable, newEquipable.index);
    }

    /// <summary>
    /// The local player's key bindings; an open menu takes all but the Menu key.
    /// </summary>
    private void Update()
    {
        if (!isMain || player.IsDead())
        {
            return;
        }
        if (Pressed("Menu"))
        {
            if (UI.currentMenu == UI.inventoryMenu)
            {
                // Closing the inventory menu also tells the server to stop the inventory session.
                netMan.SendToServer(Channel.Reliable, SvPacket.StopInventory);
            }
            if (UI.currentMenu)
            {
                UI.CloseCurrentMenu();
            }
            else
            {
                UI.OpenMenu(UI.mainMenu);
            }
        }
        if (UI.currentMenu)
        {
            // Inputs are zeroed while a menu is open so the player stops, and no other key is
            // handled.
            player.ResetInputs();
            return;
        }
        // Opposite keys cancel: Forward alone gives 1, Backward alone -1, both or neither 0.
        player.forwardInput = (sbyte)((Held("Forward") ? 1 : 0) - (Held("Backward") ? 1 : 0));
        player.sidewaysInput = (sbyte)((Held("Right") ? 1 : 0) - (Held("Left") ? 1 : 0));
        player.mode = Held("Sprint") ? MoveMode.Fast : MoveMode.Normal;
        if (Pressed("Jump") && !player.curVehicle && player.Grounded())
        {
            // The jump runs locally at once and is then reported to the server.
            player.Jump();
            netMan.SendToServer(Channel.Reliable, SvPacket.Jump);
        }
        if (Pressed("Crouch"))
        {
            // Crouch toggles crouching and standing; any stance other than crouch goes to crouch.
            byte stance = player.stance.index == StanceIndex.Crouch ? StanceIndex.Stand : StanceIndex.Crouch;
            netMan.SendToServer(Channel.Reliable, SvPacket.Stance, stance);
            StartCoroutine(ClSetStance(stance));
        }
        // The server hears of a shot only if Fire succeeds locally; a hitscan hit on a movable
        // also sends CheckHit with the rotation, target ID, burst and a network timestamp.
        if (Pressed("Fire") && player.Fire())
        {
            netMan.SendToServer(Channel.Reliable, SvPacket.Fire);
            ShHitscan hitscan = player.curEquipable as ShHitscan;
            RaycastHit hit;
            ShMovable target = hitscan && hitscan.HitCheck(out hit) ? hit.collider.GetComponentInParent<ShMovable>() : null;
            if (target)
            {
                netMan.SendToServer(Channel.Reliable, SvPacket.CheckHit, player.GetRotation(), target.ID, hitscan.currentBurst, NetworkTransport.GetNetworkTimestamp());
            }
        }
        ShGun gun = player.curEquipable as ShGun;
        // CanReload gates both the reload request and the local reload start.
        if (Pressed("Reload") && gun && gun.CanReload())
        {
            netMan.SendToServer(Channel.Reliable, SvPacket.Reload);
            gun.ReloadStart();
        }
        // Only scoped items zoom: a zoomFactor of 1 or less has no zoom to show.
        if (Pressed("Zoom") && player.curEquipable.clEquipable.zoomFactor > 1f)
        {
            zoom = !zoom;
            player.curEquipable.clEquipable.StartZoom();
        }
        if (Pressed("Use") && lookedAt)
        {
            UI.ShowActionMenu(lookedAt.clEntity);
        }
        // Keys Item1 to Item4 map to slots 0 to 3.
        for (int i = 0; i < equipable.Length; i++)
        {
            if (Pressed("Item" + (i + 1)))
            {
                TrySetEquipable(equipable[i]);
            }
        }
        if (Pressed("Hands"))
        {
            TrySetEquipable(player.gameMan.hands);
        }
    }

    public bool ShopTest()
    {
        return player.inventory is ShMerchantInventory;
    }

    public void ShopAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.Shop, player.ID);
    }

    public void TradeAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.TradeRequest, player.ID);
    }
}
