/*
 * Runs the server side of one player entity, for both connected clients and AI bots;
 * IsServerside() is true for bots, and many methods branch on it so that bots get AI state changes
 * while clients get messages, saves and sector activation. The Sv-prefixed handlers check a
 * request against the shared ShPlayer state, apply it, then send packets to the owner, nearby
 * players or everyone. Bots are driven by coroutines: RunState ticks the current State,
 * UpdateStats and StatsDamage wear stats down, and CheckCriminals and CheckVictims pick targets.
 * InitializeAI must run before any SetState call, because it builds the states array. Viewing,
 * searching, shopping and trading all share player.otherEntity and the inventory viewer lists, and
 * SvStopInventory undoes them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.AI;

using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System;

/// <summary>
/// Sits beside the ShPlayer it controls, reached through the serialized player field. Handles both
/// network requests and bot behaviour for that player.
/// </summary>
public class SvPlayer : SvMovable
{
    /// <summary>
    /// Kept only so Save can write it into PlayerData. ApplyPostPlayerData restores it.
    /// </summary>
    [NonSerialized]
    public string password;

    /// <summary>
    /// Created on the first Save and reused after that. ApplyPrePlayerData and ApplyPostPlayerData
    /// read it back into the live player.
    /// </summary>
    [NonSerialized]
    public PlayerData playerData;

    /// <summary>
    /// The player this one has asked to trade with. A trade between two clients opens only when the
    /// other side's tradePlayer points back here. SetOtherEntity clears both sides.
    /// </summary>
    protected ShPlayer tradePlayer;
    [SerializeField]
    protected ShPlayer player;
    /// <summary>
    /// The item list SvSetJob hands out. SvSetJob copies the counts before working out the
    /// shortfall, so this array itself is never changed there.
    /// </summary>
    [SerializeField]
    protected ShInventoryItem[] policeItems;
    /// <summary>
    /// Worn by SvSendToJail. Each piece is added to the inventory first if the player doesn't have
    /// it.
    /// </summary>
    [SerializeField]
    protected ShWearable[] jailClothes;
    /// <summary>
    /// Set while a JailTimer is running or after a saved jail sentence is restored. SvSendToJail
    /// refuses when it is already set. Clearing it from outside stops the running timer at its next
    /// one-second tick.
    /// </summary>
    [NonSerialized]
    public bool jailed;
    /// <summary>
    /// Seconds of sentence still to serve. JailTimer counts it down and Save stores it.
    /// </summary>
    [NonSerialized]
    public float jailTimeLeft;
    /// <summary>
    /// Set by the first side to call SvConfirmTrade. The other side's later confirmation sees it,
    /// clears it and completes the trade.
    /// </summary>
    [NonSerialized]
    public bool tradeConfirmed;

    /// <summary>
    /// Changed by SvDeposit and SvWithdraw, reported by SvAccessATM, and saved with the player.
    /// </summary>
    [NonSerialized]
    public int bankBalance;

    public UnityAction[] serverFunction;
    [NonSerialized]
    public float timeout;
    /// <summary>
    /// Picked at random in InitializeAI. Its type decides which illegal items a bot pays for in
    /// SvTransferTrade, and a null type makes SvTradeRequest show the message without opening a
    /// trade.
    /// </summary>
    [NonSerialized]
    public BuyerType buyerType;

    /// <summary>
    /// Passed to player.GetSpeedLimit in MoveTo to set the target speed.
    /// </summary>
    [NonSerialized]
    public byte AIMoveMode;

    /// <summary>
    /// The state RunState ticks. It stays null until the first SetState whose EnterTest passes.
    /// </summary>
    [NonSerialized]
    public State currentState;

    /// <summary>
    /// Indexed by the State index values (State.WAYPOINT, State.ATTACK and so on), so its order
    /// must match those values.
    /// </summary>
    public State[] states;

    /// <summary>
    /// One option index per wearable slot. When null, SetInitialWearables picks each slot at
    /// random.
    /// </summary>
    [NonSerialized]
    public byte[] wearableIndices;

    [NonSerialized]
    public ShVehicle targetVehicle;
    [NonSerialized]
    public ShPlayer targetPlayer;

    public SpawnType spawnType;

    /// <summary>
    /// When true, ResetAI puts the bot into the STOP state ahead of driving or walking.
    /// </summary>
    public bool stop;

    [NonSerialized]
    public bool spawnedOnWaypoints;

    /// <summary>
    /// The group the bot currently follows. GetPath uses its layerMask and IsOffOrigin uses its
    /// range, so it must be set before either is called.
    /// </summary>
    [NonSerialized]
    public WaypointGroup waypoints;
    /// <summary>
    /// Together with nextNextWaypoint this gives a two-node look-ahead. GetNextWaypoint shifts it
    /// forward one node.
    /// </summary>
    [NonSerialized]
    public WaypointNode nextWaypoint;
    [NonSerialized]
    public WaypointNode nextNextWaypoint;

    [NonSerialized]
    public float playerRadius;

    /// <summary>
    /// Subtracted from the addiction stat on every 3-second UpdateStats tick. DeltaAddiction keeps
    /// it within [0.08, 1].
    /// </summary>
    [NonSerialized]
    public float addictionRate;

    /// <summary>
    /// -1 until a network connection is assigned. GetConnection returns it for SendToConnection,
    /// delay lookup and bans.
    /// </summary>
    [NonSerialized]
    public int connection = -1;

    /// <summary>
    /// IsTargetInvalid drops a target that is farther than this many units away.
    /// </summary>
    float engageRange = 128f;
    /// <summary>
    /// In degrees. LookAt turns by a tenth of this per call, which is 18 degrees, one step per
    /// 0.1-second state tick.
    /// </summary>
    float orientSpeed = 180f;

    /// <summary>
    /// TargetInRange treats a target this close as in range without a raycast.
    /// </summary>
    [NonSerialized]
    public float pathfindRange = 5f;

    /// <summary>
    /// The last rounded-up value sent to the client for each stat index, so UpdateStat sends a
    /// packet only when that value changes. Every index passed to UpdateStat must be below its
    /// length.
    /// </summary>
    [NonSerialized]
    public float[] lastStats = new float[4];

    public override int GetConnection ()
    {
        return connection;
    }

    public void SetAIMoveMode (byte moveMode)
    {
        AIMoveMode = moveMode;
    }

    /// <summary>
    /// Called from Initialize, and only for bots. Sets up the state machine, the collision radius
    /// and a random buyer type.
    /// </summary>
    public void InitializeAI ()
    {
        SetAIMoveMode(MoveMode.Slow);
        playerRadius = player.capsule.radius;

        // Each entry's position becomes its index below. New states must go at the positions their
        // index values expect.
        states = new State[]
        {
            new State(),
            new UnstuckState(),
            new PullOverState(),
            new FreezeState(),
            new FleeState(),
            new ArrestedState(),
            new WaypointState(),
            new StopState(),
            new DriveState(),
            new AttackState(),
            new ChaseAttack(),
            new RobState(),
            new ChaseRob(),
            new WaitState()
        };

        // Each state is told its own index. CheckVictims compares that index with State.WAYPOINT.
        int i=0;
        foreach (State newState in states)
        {
            newState.Initialize(player, i);
            ++i;
        }

        // Random.Range with int arguments excludes the upper bound, so every buyer type can be
        // picked with equal chance.
        buyerType = player.gameMan.buyerTypes[UnityEngine.Random.Range(0, player.gameMan.buyerTypes.Length)];
    }

    /// <summary>
    /// Ticks the current state ten times a second until the player dies. currentState must already
    /// be set when this starts.
    /// </summary>
    public IEnumerator RunState ()
    {
        while (!player.IsDead())
        {
            currentState.UpdateState();
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Clamps the stat into [0, maxStat], so repeated drops stop at exactly 0, which StatsDamage
    /// counts. Clients hear only about changes in the rounded-up value. For example, 47.2 sends 48,
    /// and 47.9 sends nothing.
    /// </summary>
    public void UpdateStat (byte index, float delta)
    {
        player.stats[index] = Mathf.Clamp(player.stats[index] + delta, 0, player.maxStat);
        // Bots have no client, so only connected players get Stat packets.
        if (!IsServerside())
        {
            float roundedUp = Mathf.Ceil(player.stats[index]);
            if (roundedUp != lastStats[index])
            {
                lastStats[index] = roundedUp;
                SendToSelf(Channel.Reliable, ClPacket.Stat, new object[]{index, roundedUp});
            }
        }
    }

    /// <summary>
    /// For example, a rate of 0.081 lowered by 0.002 clamps up to 0.08, so addiction never fades
    /// slower than that floor.
    /// </summary>
    public void DeltaAddiction (float delta)
    {
        addictionRate = Mathf.Clamp(addictionRate + delta, 0.08f, 1);
    }

    /// <summary>
    /// Starts StatsDamage once, then every 3 seconds wears down fun, hygiene and the health stat.
    /// In Fast mode fun and hygiene fall faster and the health stat falls slower than in other
    /// modes.
    /// </summary>
    public IEnumerator UpdateStats ()
    {
        StartCoroutine(StatsDamage());

        while (!player.IsDead())
        {
            if (player.mode == MoveMode.Fast)
            {
                UpdateStat(Stat.Fun, -0.3f);
                UpdateStat(Stat.Hygiene, -0.35f);
                UpdateStat(Stat.Health, -0.15f);
            }
            else
            {
                UpdateStat(Stat.Fun, -0.25f);
                UpdateStat(Stat.Hygiene, -0.2f);
                UpdateStat(Stat.Health, -0.3f);
            }

            // The rate fades first, then the addiction stat drops by the new rate. A rate of 0.5
            // becomes 0.498, and the stat falls by 0.498.
            DeltaAddiction(-0.002f);
            UpdateStat(Stat.Addiction, -addictionRate);

            yield return new WaitForSeconds(3);
        }
    }

    /// <summary>
    /// Every 5 seconds deals 1 point of damage per stat sitting at exactly 0, with no attacker, to
    /// the body collider. For example, two empty stats give 2 damage before the armor reduction in
    /// Damage.
    /// </summary>
    public IEnumerator StatsDamage ()
    {
        while (!player.IsDead())
        {
            float totalDamage = 0;
            foreach (float f in player.stats)
            {
                if (f == 0) totalDamage++;
            }

            if (totalDamage > 0)
            {
                Damage(DamageIndex.Null, totalDamage, null, player.colliders[HitboxIndex.Body]);
            }

            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// Checks in priority order: a vehicle group while in a vehicle, then the prison group while
    /// jailed, then the on-foot group.
    /// </summary>
    public void ResetWaypointGroup ()
    {
        if (player.curVehicle)
        {
            SetWaypointGroup(player.gameMan.vehicleWaypoints);
        }
        else if (jailed)
        {
            SetWaypointGroup(player.gameMan.prisonWaypoints);
        }
        else
        {
            SetWaypointGroup(player.gameMan.playerWaypoints);
        }
    }

    /// <summary>
    /// Clears both targets and picks a state by priority: handcuffed, stop flag, driving,
    /// passenger, then waypoint walking. StateIndex.Null leaves a passenger with no behaviour. If
    /// EnterTest rejects the chosen state, the previous state stays.
    /// </summary>
    public void ResetAI ()
    {
        ResetWaypointGroup();
        targetPlayer = null;
        targetVehicle = null;

        if (player.IsHandcuffed())
        {
            SetState(State.ARRESTED);
        }
        else if (stop)
        {
            SetState(State.STOP);
        }
        else if (player.IsDriving())
        {
            SetState(State.DRIVE);
        }
        else if (player.IsPassenger())
        {
            SetState(StateIndex.Null);
        }
        else
        {
            SetState(State.WAYPOINT);
        }

        // SvTrySetEquipable does nothing while handcuffed, so an arrested bot keeps its arrest
        // equipable.
        SvTrySetEquipable(player.gameMan.hands.index);
    }

    /// <summary>
    /// Takes the first visible, unhandcuffed player with at least one offense in the local sectors
    /// and switches to ATTACK. The scan order of the sectors decides which suspect wins.
    /// </summary>
    void TryFindCriminal ()
    {
        foreach (Sector sector in localSectors)
        {
            foreach (ShEntity e in sector.centered)
            {
                ShPlayer otherPlayer = e as ShPlayer;
                if (otherPlayer && !otherPlayer.IsHandcuffed() && otherPlayer.offenses.Count > 0 && CanSeeEntity(otherPlayer))
                {
                    targetPlayer = otherPlayer;
                    SetState(State.ATTACK);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Takes the first visible player who is on foot, isn't this player and isn't handcuffed, and
    /// switches to ROB.
    /// </summary>
    void TryFindVictim ()
    {
        foreach (Sector sector in localSectors)
        {
            foreach (ShEntity e in sector.centered)
            {
                ShPlayer otherPlayer = e as ShPlayer;
                if (otherPlayer && otherPlayer != player && !otherPlayer.curVehicle && !otherPlayer.IsHandcuffed() && CanSeeEntity(otherPlayer))
                {
                    targetPlayer = otherPlayer;
                    SetState(State.ROB);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Waits 5 seconds, then checks every 5 seconds while the player has no target and isn't
    /// handcuffed. The loop ends for good once isPolice is false, for example after a serious
    /// crime.
    /// </summary>
    public IEnumerator CheckCriminals ()
    {
        yield return new WaitForSeconds(5);
        while (player.isPolice && !player.IsDead())
        {
            if (!targetPlayer && !player.IsHandcuffed())
            {
                TryFindCriminal();
            }
            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// Waits 10 seconds first, then every 15–60 seconds a bot walking waypoints has a 50% chance to
    /// look for someone to rob.
    /// </summary>
    public IEnumerator CheckVictims ()
    {
        yield return new WaitForSeconds(10);
        while (!player.IsDead())
        {
            if (player.svPlayer.currentState != null && player.svPlayer.currentState.index == State.WAYPOINT && UnityEngine.Random.value < 0.5f)
            {
                TryFindVictim();
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(15f, 60f));
        }
    }

    /// <summary>
    /// Fills a slot only while it holds that slot's null wearable. The enum value of type is used
    /// as the slot index into both arrays.
    /// </summary>
    public void TryWearables (WearableType type)
    {
        int i = (int)type;
        if (player.curWearables[i].index == player.gameMan.nullWearable[i].index)
        {
            ShWearable wearable = player.playerInventory.GetWearable(type);
            if (wearable != null)
            {
                SvSetWearable(wearable.index);
            }
        }
    }

    /// <summary>
    /// EnterTest can veto the change. The old state is exited before the new one is entered.
    /// Setting the current index again runs ExitState and then EnterState on the same object.
    /// </summary>
    public void SetState (int index)
    {
        State newState = states[index];
        if (newState.EnterTest())
        {
            if (currentState != null) currentState.ExitState();
            currentState = newState;
            currentState.EnterState();
        }
    }

    /// <summary>
    /// Also true when this player is handcuffed, so a cuffed bot drops its target as well.
    /// </summary>
    public bool IsTargetInvalid ()
    {
        return !targetPlayer || !targetPlayer.isActiveAndEnabled || targetPlayer.IsDead() ||
            player.IsHandcuffed() || targetPlayer.IsHandcuffed() ||
            Vector3.Distance(player.GetPosition(), targetPlayer.GetPosition()) > engageRange;
    }

    /// <summary>
    /// Waypoint, vehicle and spawn type are all set before player.Spawn is called.
    /// </summary>
    public void SpawnBot (Vector3 position, Quaternion rotation, WaypointNode node, ShVehicle vehicle, SpawnType type)
    {
        SetOnWaypoint(node);
        targetVehicle = vehicle;
        spawnType = type;
        player.Spawn(position, rotation);
    }

    public void SetOnWaypoint (WaypointNode node)
    {
        SetNextWaypoint(node);
        spawnedOnWaypoints = true;
    }

    /// <summary>
    /// node must not be null. Its random neighbor becomes the look-ahead node.
    /// </summary>
    public void SetNextWaypoint (WaypointNode node)
    {
        nextWaypoint = node;
        nextNextWaypoint = nextWaypoint.GetRandomNeighbor();
    }

    /// <summary>
    /// Scans every WaypointNode under the group, starting from the first one, and keeps a node only
    /// if it is strictly closer, so on a tie the earlier node stays. The group needs at least one
    /// node.
    /// </summary>
    public void SetClosestWaypoint ()
    {
        if (waypoints == null) return;

        ShMovable movable = player.Controlled();
        if (!movable) return;
        Vector3 position = movable.GetPosition();

        WaypointNode[] nodes = waypoints.waypointT.GetComponentsInChildren<WaypointNode>();
        WaypointNode closestNode = nodes[0];
        foreach (WaypointNode node in nodes)
        {
            float distance = Vector3.Distance(position, node.t.position);
            if (distance < Vector3.Distance(position, closestNode.t.position))
            {
                closestNode = node;
            }
        }

        SetNextWaypoint(closestNode);
    }

    public void SetWaypointGroup (WaypointGroup group)
    {
        waypoints = group;
    }

    /// <summary>
    /// A police bot uses handcuffs on a target with wanted level 1 or lower if it carries them, so
    /// targetPlayer must be set. Otherwise it picks the weapon with the highest damage × burstSize
    /// that has ammo, starting from hands. For example, hands at 10×1, a weapon at 20×1 and one at
    /// 8×3 gives the 8×3 weapon (24).
    /// </summary>
    public short GetBestWeapon ()
    {
        ShWeapon bestWeapon = player.gameMan.hands;
        if (player.isPolice && targetPlayer.wantedLevel <= 1 && player.playerInventory.HasItem(player.gameMan.handcuffs.index))
        {
            return player.gameMan.handcuffs.index;
        }
        else
        {
            foreach (ShInventoryItem item in player.playerInventory.myItems.Values)
            {
                ShWeapon weapon = item.item as ShWeapon;
                if (weapon != null && weapon.damage*weapon.burstSize > bestWeapon.damage*bestWeapon.burstSize && player.playerInventory.HaveAmmo(weapon))
                {
                    bestWeapon = weapon;
                }
            }
        }
        return bestWeapon.index;
    }

    /// <summary>
    /// Does no checks of its own. SvDrive, SvPassenger and SvStealVehicle validate before calling
    /// it.
    /// </summary>
    public void SvEnterVehicle (ShVehicle vehicle, byte seat)
    {
        player.EnterVehicle(vehicle, seat);
        player.SetStance(StanceIndex.Sit);
        SendToLocalAndSelf(Channel.Reliable, ClPacket.EnterVehicle, new object[]{player.ID, vehicle.ID, seat});
    }

    /// <summary>
    /// Needs a usable equipable. While driving, the target counts as in range if its active movable
    /// moves slower than 5 and is within 25 units. On foot, a target within pathfindRange counts,
    /// and otherwise only an unobstructed ray up to the shorter of the weapon range and the
    /// distance.
    /// </summary>
    public bool TargetInRange ()
    {
        ShUsable usable = player.curEquipable as ShUsable;
        if (!usable) return false;

        if (player.IsDriving())
        {
            if (targetPlayer.ActiveMovable().positionRB.velocity.magnitude < 5 && Vector3.Distance(player.GetPosition(), targetPlayer.GetPosition()) < 25)
            {
                return true;
            }
            else return false;
        }

        Vector3 toPlayer = targetPlayer.GetOrigin() - player.GetOrigin();
        float distance = toPlayer.magnitude;

        if (distance <= pathfindRange) return true;

        RaycastHit hit;
        var layerMask = -7;
        // The first collider hit decides the result, so anything in between on the masked layers
        // makes this return false.
        if (Physics.Raycast(player.originT.position, toPlayer, out hit, Mathf.Min(usable.range, distance), layerMask))
        {
            // Looks up the ShPlayer from the parent, so a hit on any child collider of the target
            // counts.
            ShEntity e = hit.collider.GetComponentInParent<ShPlayer>();
            if (e && e == targetPlayer)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves the look-ahead forward and draws a new random neighbor beyond it.
    /// </summary>
    public void GetNextWaypoint ()
    {
        nextWaypoint = nextNextWaypoint;
        nextNextWaypoint = nextNextWaypoint.GetRandomNeighbor();
    }

    /// <summary>
    /// Snaps both ends to the NavMesh within 20 units using the group's layerMask, and writes the
    /// path into the controlled movable's navPath. On failure a bot with a target resets its AI and
    /// one without a target despawns.
    /// </summary>
    public bool GetPath (Vector3 destination)
    {
        NavMeshHit startNavHit;
        NavMeshHit endNavHit;
        ShMovable movable = player.Controlled();
        if (!movable)
        {
            ResetAI();
            return false;
        }
        Vector3 position = movable.GetPosition();
        if (NavMesh.SamplePosition(position, out startNavHit, 20, waypoints.layerMask))
        {
            if (NavMesh.SamplePosition(destination, out endNavHit, 20, waypoints.layerMask))
            {
                if (NavMesh.CalculatePath(startNavHit.position, endNavHit.position, waypoints.layerMask, movable.svMovable.navPath))
                {
                    // NavMeshPath corners begin with the start point, so following starts from the
                    // second corner.
                    movable.svMovable.cornerIndex=1;
                    return true;
                }
            }
        }
        if (targetPlayer)
        {
            ResetAI();
        }
        else
        {
            Despawn();
        }
        return false;
    }

    /// <summary>
    /// Needs waypoints to be set and to hold at least one node. Otherwise nextWaypoint can be null
    /// here.
    /// </summary>
    public void GetPathToWaypoints ()
    {
        SetClosestWaypoint();
        GetPath(nextWaypoint.t.position);
    }

    public bool IsOffOrigin ()
    {
        return Vector3.Distance(player.GetPosition(), originalPosition) > waypoints.range;
    }

    public void ReturnToOrigin ()
    {
        GetPath(originalPosition);
    }

    /// <summary>
    /// Sends the clock and server info, then every non-mission entity, and finally this player's
    /// own entity with isPlayer true. For example, 200 entities are walked from index 199 down to
    /// 0, pausing at 192, 128, 64 and 0, which is 0.8 s of realtime pauses that don't depend on the
    /// time scale.
    /// </summary>
    IEnumerator SendServerData ()
    {
        SendTime();

        SendToSelf(Channel.Fragmented, ClPacket.ServerInfo, new object[]{netMan.serverInfo});

        // Stays set for the whole entity transfer and is released by ReleasePackets at the end.
        holdPackets = true;

        System.Collections.ObjectModel.Collection<ShEntity> entityCollection = netMan.entities;
        for (int i=entityCollection.Count-1; i>=0; --i)
        {
            if (i%64 == 0)
            {
                yield return new WaitForSecondsRealtime(0.2f);
            }
            ShEntity e = entityCollection[i];
            if (e != null)
            {
                object[] args = null;
                if (!e.missionEntity)
                {
                    netMan.SendToConnection(GetConnection(), Channel.Reliable,
                        ClPacket.AddEntity, e.svEntity.InitializeParameters(ref args, false));
                }
            }
        }

        {
            object[] args = null;
            netMan.SendToConnection(GetConnection(), Channel.Reliable,
                ClPacket.AddEntity, InitializeParameters(ref args, true));
        }

        ReleasePackets();
    }

    /// <summary>
    /// Only connected clients get the world snapshot. The coroutine runs on netMan, so its lifetime
    /// follows netMan rather than this component.
    /// </summary>
    public override void AddEntityPacket ()
    {
        base.AddEntityPacket();
        if (!IsServerside())
        {
            netMan.StartCoroutine(SendServerData());
        }
    }

    /// <summary>
    /// Walks the wearable option slots in order. wearableIndices, when present, needs at least one
    /// entry per slot. Each chosen wearable is added to the inventory before it is worn.
    /// </summary>
    public void SetInitialWearables ()
    {
        int i=0;
        foreach (WearableOptions wearableOptions in player.wearableOptions)
        {
            int optionIndex;
            if (wearableIndices != null)
            {
                optionIndex = wearableIndices[i];
            }
            else
            {
                optionIndex = UnityEngine.Random.Range(0, wearableOptions.options.Length);
            }
            short index = player.wearableOptions[i].options[optionIndex].index;
            player.playerInventory.TransferItem(DeltaInv.AddToMe, index, 1, true);
            SvSetWearable(index);
            i++;
        }
    }

    /// <summary>
    /// Picks by ID modulo the name count. For example, ID 37 with 10 names gives names[7].
    /// </summary>
    void SetRandomUsername ()
    {
        int nameIndex = player.ID % player.gameMan.names.Length;
        player.username = player.gameMan.names[nameIndex];
    }

    /// <summary>
    /// Bots get a name before base initialization. Every slot is reset to its null wearable before
    /// initial wearables go on. Clients whose username is in netMan.admins become admins, and bots
    /// get their AI. The name text, animator and every joint, rigidbody and collider under the root
    /// bone are then removed.
    /// </summary>
    public override void Initialize ()
    {
        if (IsServerside())
        {
            SetRandomUsername();
        }
        base.Initialize();
        foreach (ShWearable wearable in player.gameMan.nullWearable)
        {
            player.SetWearable(wearable.index);
        }
        SetInitialWearables();
        if (respawnable)
        {
            player.inventory.UpdateDefaultItems();
        }

        if (!IsServerside())
        {
            if (netMan.admins.Contains(player.username))
            {
                SvSetAdmin();
            }
        }
        else
        {
            InitializeAI();
        }

        Destroy(player.clPlayer.textTransform.gameObject);
        Destroy(player.clPlayer.animator);

        Transform root = player.clPlayer.skinnedMeshRenderer.rootBone;
        foreach (CharacterJoint joint in root.GetComponentsInChildren<CharacterJoint>())
        {
            Destroy(joint);
        }
        foreach (Rigidbody rigidbody in root.GetComponentsInChildren<Rigidbody>())
        {
            Destroy(rigidbody);
        }
        foreach (Collider collider in root.GetComponentsInChildren<Collider>())
        {
            Destroy(collider);
        }
    }

    /// <summary>
    /// Removes the player from the mission vote, saves clients, and strips this player's ownership
    /// from every vehicle before the base teardown.
    /// </summary>
    public override void Destroy ()
    {
        netMan.missionPlayers.Remove(player);

        if (!IsServerside())
        {
            Save();
        }

        foreach (ShEntity e in netMan.entities)
        {
            ShVehicle v = e as ShVehicle;
            if (v && v.owner == player)
            {
                v.RemoveOwnership();
            }
        }

        base.Destroy();
    }

    /// <summary>
    /// For clients, deactivates entities controlled only in the old sector and activates those
    /// controlled only in the new one. newSector is swapped for the matching entry in localSectors
    /// under the entity's parent before the comparison.
    /// </summary>
    protected override void NewSector (Sector newSector)
    {
        Sector oldSector = sector;
        base.NewSector(newSector);
        newSector = localSectors[entity.GetParent(), newSector.x, newSector.z];

        if (!IsServerside())
        {
            if (oldSector != null)
            {
                foreach (ShEntity e in oldSector.controlled)
                {
                    if (!newSector.controlled.Contains(e))
                        e.svEntity.SendDeactivateToOther(player);
                }
                foreach (ShEntity e in newSector.controlled)
                {
                    if (!oldSector.controlled.Contains(e))
                        e.svEntity.SendActivateToOther(player);
                }
            }
            else // occurs when activated (entered game)
            {
                foreach (ShEntity e in newSector.controlled)
                {
                    e.svEntity.SendActivateToOther(player);
                }
            }
        }
    }

    /// <summary>
    /// While a client stays in the same sector outside a place, spawns into the sectors on the edge
    /// of the range around oldSector.
    /// </summary>
    protected override void SameSector (Sector oldSector)
    {
        if (!IsServerside())
        {
            if (!player.currentPlace)
            {
                int minX, maxX, minZ, maxZ;
                oldSector.GetSectorLimits(sectorRange, out minX, out maxX, out minZ, out maxZ);
                foreach (Sector sector in localSectors)
                {
                    if (sector.x == minX || sector.x == maxX || sector.z == minZ || sector.z == maxZ)
                    {
                        SpawnSector(sector.x, sector.z);
                    }
                }
            }
        }
    }

    protected override void OnAddedSector (int x, int z)
    {
        base.OnAddedSector(x, z);
        if (!IsServerside())
        {
            if (!player.currentPlace)
            {
                SpawnSector(x, z);
            }
        }
    }

    /// <summary>
    /// 0.2f is multiplied by wantedLevel first, so the division happens in float. For example,
    /// wanted 3 of 5 gives 0.04 + 0.12 = 0.16. Bots on foot also pass 0.1, while vehicles pass 0.
    /// </summary>
    public void SpawnSector (int x, int z)
    {
        float wantedPer = 0.04f + 0.2f*player.wantedLevel/player.maxWantedLevel;

        entity.gameMan.playerWaypoints.SpawnRandom(x, z, wantedPer, 0.1f);
        entity.gameMan.vehicleWaypoints.SpawnRandom(x, z, wantedPer, 0);
    }

    /// <summary>
    /// Sends time scale, world time and a transport timestamp so the client can line up its clock.
    /// </summary>
    public void SendTime ()
    {
        SendToSelf(Channel.Reliable, ClPacket.UpdateTime, new object[]
        {
            Time.timeScale, World.time,
            UnityEngine.Networking.NetworkTransport.GetNetworkTimestamp()
        });
    }

    /// <summary>
    /// Allocates 13 slots and fills 7–12 here, before the base call. A vehicle ID of 0 stands for
    /// no vehicle.
    /// </summary>
    protected override void ActivateParameters (ref object[] args)
    {
        if (args == null) args = new object[13];

        args[7] = player.isPolice;
        args[8] = player.curEquipable.index;
        args[9] = player.SerializeWearables();
        args[10] = player.StanceByte();
        args[11] = player.curVehicle ? player.curVehicle.ID : (short)0;
        args[12] = player.seat;

        base.ActivateParameters(ref args);
    }

    public void SvTrySetEquipable (short equipableIndex)
    {
        if (player.IsHandcuffed())
        {
            return;
        }

        SvSetEquipable(equipableIndex);
    }

    /// <summary>
    /// Skips both the change and the packet when the same equipable is already in hand.
    /// </summary>
    public void SvSetEquipable (short equipableIndex)
    {
        if (!player.curEquipable || player.curEquipable.index != equipableIndex)
        {
            player.SetEquipable(equipableIndex);
            SendToLocalAndSelf(Channel.Reliable, ClPacket.SetEquipable, new object[]{player.ID, equipableIndex});
        }
    }

    /// <summary>
    /// curWearables and nullWearable are walked in parallel by slot. A worn item or needed
    /// equipable the inventory no longer holds falls back to the null wearable or to hands.
    /// </summary>
    public void CheckServerEquipment ()
    {
        int wearIndex=0;
        foreach (ShWearable wearable in player.curWearables)
        {
            if (wearable.index != player.gameMan.nullWearable[wearIndex].index && player.playerInventory.MyItemCount(wearable.index) == 0)
            {
                SvSetWearable(player.gameMan.nullWearable[wearIndex].index);
            }
            ++wearIndex;
        }

        if (player.curEquipable.needItem && player.playerInventory.MyItemCount(player.curEquipable.index) == 0)
        {
            SvSetEquipable(player.gameMan.hands.index);
        }
    }

    public void SvSetWearable (short wearableIndex)
    {
        player.SetWearable(wearableIndex);
        SendToLocalAndSelf(Channel.Reliable, ClPacket.SetWearable, new object[]{player.ID, wearableIndex});
    }

    /// <summary>
    /// Fire() must succeed first. Other players only get the shot over the unreliable channel.
    /// </summary>
    public void SvFire ()
    {
        if (!player.IsDead() && player.Fire())
        {
            SendToLocalPlayers(Channel.Unreliable, ClPacket.Fire, new object[]{player.ID});
        }
    }

    /// <summary>
    /// Only moves items while some other inventory is open.
    /// </summary>
    public void SvTransferView (byte deltaType, short itemIndex, int amount)
    {
        if (!player.otherEntity) return;

        player.playerInventory.TransferItem(deltaType, itemIndex, amount, true);
    }

    public void SvTransferSearch (byte deltaType, short itemIndex, int amount)
    {
        if (!player.otherEntity) return;

        player.playerInventory.TransferItem(deltaType, itemIndex, amount, true);
    }

    /// <summary>
    /// When selling (MeToOther), the merchant's stock grows, so each unit is priced at count,
    /// count+1 and so on. Buying prices units at count, count−1 and so on. For example, selling 3
    /// to a merchant holding 5 sums prices at 5, 6 and 7. The seller must hold the items and the
    /// buyer the money before anything moves.
    /// </summary>
    public void SvTransferShop (byte deltaType, short itemIndex, int amount)
    {
        if (!player.otherEntity) return;

        ShMerchantInventory merchant = player.otherEntity.inventory as ShMerchantInventory;
        if (!merchant || !merchant.MerchantBuys(itemIndex))
        {
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"I dont want that!"});
            return;
        }

        int dir;
        bool doBuy;
        ShEntity merch;
        ShEntity cust;
        if (deltaType == DeltaInv.MeToOther)
        {
            dir = 1;
            doBuy = false;
            merch = player;
            cust = merchant.entity;
        }
        else
        {
            dir = -1;
            doBuy = true;
            merch = merchant.entity;
            cust = player;
        }

        int value = 0;
        int count = merchant.MyItemCount(itemIndex);
        for (int i=0; i<amount; i++)
        {
            value += cust.entityMan.GetEntity<ShItem>(itemIndex).GetValue(count + dir*i, doBuy);
        }

        if (merch.inventory.MyItemCount(itemIndex) >= amount && cust.inventory.MyMoneyCount() >= value)
        {
            player.inventory.TransferItem(deltaType, itemIndex, amount, true);
            // Money moves the opposite way to the items, through GetInverse.
            player.inventory.TransferMoney(player.playerInventory.GetInverse(deltaType), value, true);
        }
        else
        {
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Unable"});
        }
    }

    /// <summary>
    /// After a move, a bot rebuilds its offer. It sums count × value for illegal items its buyer
    /// type accepts, subtracts money already offered and caps the result at its cash. For example,
    /// 2 items at 50 with 30 offered adds 70, or only 60 if the bot holds 60, and a negative result
    /// takes money back.
    /// </summary>
    public void SvTransferTrade (byte deltaType, short itemIndex, int amount)
    {
        if (!player.otherEntity) return;

        ShPlayer otherPlayer = player.otherEntity as ShPlayer;
        if (!otherPlayer) return;

        player.playerInventory.TransferItem(deltaType, itemIndex, amount, true);

        if (otherPlayer.svPlayer.IsServerside())
        {
            int amountNeeded = 0;
            foreach (ShInventoryItem item in player.playerInventory.tradeItems.Values)
            {
                ShEntity tradedItem = item.item;
                if (tradedItem.illegal && otherPlayer.svPlayer.buyerType.type.IsInstanceOfType(tradedItem))
                {
                    amountNeeded += (item.count * otherPlayer.playerInventory.GetTotalItemValue(item.item.index, false));
                }
            }
            amountNeeded -= otherPlayer.playerInventory.TradeMoneyCount();

            amountNeeded = Mathf.Min(amountNeeded, otherPlayer.playerInventory.MyMoneyCount());
            if (amountNeeded > 0)
            {
                otherPlayer.playerInventory.TransferMoney(DeltaInv.MeToTrade, amountNeeded, true);
            }
            else if (amountNeeded < 0)
            {
                otherPlayer.playerInventory.TransferMoney(DeltaInv.TradeToMe, -amountNeeded, true);
            }
        }
    }

    /// <summary>
    /// Only items within vehicleActionRange can be collected, and containers must be empty. Taking
    /// a respawnable item counts as grand larceny before the item is destroyed.
    /// </summary>
    public void SvCollect (short collectedID)
    {
        ShEntity collected = netMan.FindByID(collectedID);
        if (!(collected is ShItem) ||
            Vector3.Distance(collected.GetPosition(), player.GetPosition()) > NetMan.vehicleActionRange) return;
        if (collected.inventory && collected.inventory.myItems.Count > 0)
        {
            player.svPlayer.SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Must be empty to collect"});
        }
        else
        {
            player.playerInventory.TransferItem(DeltaInv.AddToMe, collected.index, 1, true);
            if (collected.svEntity.respawnable) CommitCrime(CrimeIndex.GrandLarceny);
            collected.Destroy();
        }
    }

    /// <summary>
    /// Handles three cases. A trade with another player ends on both sides. Viewing another player
    /// removes this viewer and closes their menu when no viewers are left. Viewing any other entity
    /// just detaches. A player closing their own inventory while police view it commits
    /// obstruction. In every case this player's own viewers and trade items are cleared.
    /// </summary>
    public void SvStopInventory ()
    {
        ShPlayer otherPlayer = player.otherEntity as ShPlayer;
        if (otherPlayer)
        {
            if (IsTrading())
            {
                otherPlayer.svPlayer.SendToSelf(Channel.Reliable, ClPacket.FinishTrade, new object[]{false});
                otherPlayer.FinishTrade(false);
                player.FinishTrade(false);
            }
            else
            {
                otherPlayer.playerInventory.RemoveViewer(player);
                if (otherPlayer.playerInventory.viewers.Count == 0)
                {
                    otherPlayer.svPlayer.SendToSelf(Channel.Reliable, ClPacket.DestroyMenu, new object[0]);
                }
                player.playerInventory.tradeItems.Clear();
                otherPlayer.playerInventory.tradeItems.Clear();
                player.otherEntity = null;
            }

            // A bot left with no viewers goes back to normal AI.
            if (otherPlayer.svPlayer.IsServerside() && otherPlayer.playerInventory.viewers.Count == 0)
            {
                otherPlayer.svPlayer.ResetAI();
            }
        }
        else if (player.otherEntity)
        {
            player.otherEntity.inventory.RemoveViewer(player);
            player.otherEntity = null;
        }
        else if (player.playerInventory.viewers.Count > 0)
        {
            foreach (ShPlayer viewer in player.playerInventory.viewers)
            {
                if (viewer.isPolice)
                {
                    CommitCrime(CrimeIndex.Obstruction);
                    break;
                }
            }
        }
        player.playerInventory.ClearAllViewers();
        player.playerInventory.tradeItems.Clear();
    }

    // Drops a random briefcase from the player
    public void SvDrop ()
    {
        // Refuses while this player is viewing something or being viewed.
        if (player.otherEntity || player.playerInventory.viewers.Count > 0) return;

        ShEntity briefcaseEntity = netMan.AddNewEntity(
            player.gameMan.GetRandomBriefcase(),
            player.GetParent(),
            player.GetPosition(),
            player.GetPositionT().rotation,
            false,
            false
        );

        // The briefcase becomes this player's open inventory, and its contents go to the client as
        // a View.
        player.otherEntity = briefcaseEntity;
        briefcaseEntity.inventory.viewers.Add(player);

        SendToSelf(Channel.Fragmented, ClPacket.View,
            new object[]{briefcaseEntity.ID, briefcaseEntity.inventory.SerializeMyItems()});
    }

    /// <summary>
    /// Links both players to each other, cancels both pending requests and empties both trade
    /// lists.
    /// </summary>
    void SetOtherEntity (ShPlayer otherPlayer)
    {
        tradePlayer = null;
        otherPlayer.svPlayer.tradePlayer = null;
        player.otherEntity = otherPlayer;
        otherPlayer.otherEntity = player;
        player.playerInventory.tradeItems.Clear();
        otherPlayer.playerInventory.tradeItems.Clear();
    }

    /// <summary>
    /// With a bot, nothing happens if it has a target. Otherwise the player is told it is busy or
    /// gets its buyer message, and a trade opens only if the buyer type has a type, with the bot's
    /// AI paused. Between clients it is a handshake: A's request notifies B, and B's request back
    /// to A opens both trade windows.
    /// </summary>
    public void SvTradeRequest (short otherID)
    {
        ShPlayer otherPlayer = netMan.FindByID<ShPlayer>(otherID);
        if (!otherPlayer || otherPlayer.IsDead()) return;

        tradePlayer = otherPlayer;
        if (otherPlayer.svPlayer.IsServerside())
        {
            if (otherPlayer.svPlayer.targetPlayer) return;
            if (otherPlayer.otherEntity)
            {
                SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Player is occupied"});
            }
            else
            {
                SendToSelf(Channel.Unsequenced, ClPacket.GameMessage,
                    new object[]{otherPlayer.svPlayer.buyerType.buyMessage});
                if (otherPlayer.svPlayer.buyerType.type != null)
                {
                    SetOtherEntity(otherPlayer);
                    otherPlayer.svPlayer.SetState(StateIndex.Null);
                    SendToSelf(Channel.Reliable, ClPacket.ShowTradeInventory, new object[]{otherPlayer.ID});
                }
            }
        }
        else
        {
            if (otherPlayer.svPlayer.tradePlayer == player)
            {
                SetOtherEntity(otherPlayer);
                SendToSelf(Channel.Reliable, ClPacket.ShowTradeInventory, new object[]{otherPlayer.ID});
                otherPlayer.svPlayer.SendToSelf(Channel.Reliable, ClPacket.ShowTradeInventory, new object[]{player.ID});
            }
            else
            {
                SendToEntity(otherPlayer, Channel.Unsequenced, ClPacket.GameMessage, new object[]{player.username + " wants to trade"});
            }
        }
    }

    /// <summary>
    /// Does nothing while either side is locked. A bot accepts at once. With a client, this side is
    /// locked and both are told, and SvConfirmTrade completes it.
    /// </summary>
    public void SvFinalizeTrade ()
    {
        ShPlayer otherPlayer = player.otherEntity as ShPlayer;
        if (!otherPlayer || player.lockedTrade || otherPlayer.lockedTrade) return;

        if (otherPlayer.svPlayer.IsServerside())
        {
            SendToSelf(Channel.Reliable, ClPacket.FinishTrade, new object[]{true});
            otherPlayer.svPlayer.ResetAI();
            otherPlayer.FinishTrade(true);
            player.FinishTrade(true);
        }
        else
        {
            player.lockedTrade = true;
            SendToSelf(Channel.Reliable, ClPacket.SelfFinalized, new object[]{});
            SendToEntity(otherPlayer, Channel.Reliable, ClPacket.OtherFinalized, new object[]{});
        }
    }

    /// <summary>
    /// Two-phase. The first confirmation only sets this side's flag. The second sees the other
    /// side's flag, clears it and finishes the trade for both.
    /// </summary>
    public void SvConfirmTrade ()
    {
        ShPlayer otherPlayer = player.otherEntity as ShPlayer;
        if (!otherPlayer) return;

        if (otherPlayer.svPlayer.tradeConfirmed)
        {
            otherPlayer.svPlayer.tradeConfirmed = false;
            SendToSelf(Channel.Reliable, ClPacket.FinishTrade, new object[]{true});
            otherPlayer.svPlayer.SendToSelf(Channel.Reliable, ClPacket.FinishTrade, new object[]{true});
            player.FinishTrade(true);
            otherPlayer.FinishTrade(true);
        }
        else
        {
            tradeConfirmed = true;
            otherPlayer.svPlayer.SendToSelf(Channel.Reliable, ClPacket.OtherConfirmed, new object[]{});
        }
    }

    /// <summary>
    /// Reports the value as the other player's inventory values the item.
    /// </summary>
    public void SvGetItemValue (short itemIndex)
    {
        ShPlayer otherPlayer = player.otherEntity as ShPlayer;
        if (!otherPlayer || otherPlayer.IsDead()) return;

        SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"$" + otherPlayer.playerInventory.GetMyItemValue(itemIndex, false)});
    }

    /// <summary>
    /// Takes on the client's aim direction and burst index before the hit check, so the server
    /// traces the same shot.
    /// </summary>
    void PerformHit (Quaternion direction, ShHitscan currentHitscan, byte burst)
    {
        player.SetRotation(direction);
        currentHitscan.currentBurst = burst;
        RaycastHit hit;
        if (currentHitscan.HitCheck(out hit))
        {
            ShMovable shootable = hit.collider.GetComponentInParent<ShMovable>();
            if (shootable)
            {
                currentHitscan.HitEffect(shootable, player, hit.collider);
            }
        }
    }

    /// <summary>
    /// Rewinds the target to where the shooter saw it, fires, then puts it back. Target time is now
    /// minus the connection delay minus one send interval; for example, 80 ms delay at send rate 20
    /// gives now − 0.13 s. The target is replaced by its active movable, so a player in a vehicle
    /// rewinds the vehicle. Shooting at one's own active movable is not rewound.
    /// </summary>
    public void SvCheckHit (Quaternion direction, short hitID, byte burst, int timestamp)
    {
        ShMovable movable = netMan.FindByID<ShMovable>(hitID);
        if (!movable) return;

        ShHitscan currentHitscan = player.curEquipable as ShHitscan;
        if (!currentHitscan) return;

        ShPlayer hitPlayer = movable as ShPlayer;

        movable = movable.ActiveMovable();

        if (movable == player.ActiveMovable())
        {
            PerformHit(direction, currentHitscan, burst);
        }
        else
        {
            float delay = UnityEngine.Networking.NetworkTransport.GetRemoteDelayTimeMS(netMan.host, GetConnection(), timestamp, out _) * 0.001f;
            float time = Time.time - delay - 1f/Network.sendRate;
            Vector3 position;
            Quaternion rotation;
            byte stance;
            // With no recorded past state, no hit is checked at all.
            if (movable.svMovable.GetPastState(time, out position, out rotation, out stance))
            {
                Vector3 curPosition = movable.GetPosition();
                Quaternion curRotation = movable.GetRotation();
                byte curStance = movable.StanceByte();

                movable.SetPosition(position);
                movable.SetRotation(rotation);
                if (hitPlayer)
                {
                    // Moving the vehicle doesn't carry the seated player along, so they are
                    // snapped back into their seat after each move.
                    if (hitPlayer.curVehicle)
                    {
                        hitPlayer.SetToVehicle();
                    }
                    hitPlayer.SetStance(stance);
                }

                PerformHit(direction, currentHitscan, burst);

                movable.SetPosition(curPosition);
                movable.SetRotation(curRotation);
                if (hitPlayer)
                {
                    if (hitPlayer.curVehicle)
                    {
                        hitPlayer.SetToVehicle();
                    }
                    // The current stance comes back only if the shot left the rewound stance
                    // unchanged, so a ragdoll caused by the hit is kept.
                    if (stance == hitPlayer.StanceByte())
                    {
                        hitPlayer.SetStance(curStance);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs a destroyed vehicle and at least one toolkit, and uses up one toolkit.
    /// </summary>
    public void SvRepair (short vehicleID)
    {
        ShVehicle v = netMan.FindByID<ShVehicle>(vehicleID);
        if (v && v.IsDead() && player.playerInventory.MyItemCount(player.gameMan.toolkit.index) > 0)
        {
            v.RestoreStats();
            v.svVehicle.SendToLocalPlayers(Channel.Reliable, ClPacket.Repair, new object[]{v.ID});

            player.playerInventory.TransferItem(DeltaInv.RemoveFromMe, player.gameMan.toolkit.index, 1, true);
        }
    }

    /// <summary>
    /// Armor removes half of armorLevel/maxStat of the damage, so full armor halves every hit,
    /// applied after the headshot doubling. Hurting an offense-free player is assault, armed
    /// assault with a gun, or murder if it kills. A death returns early, skipping knockdown and
    /// retaliation.
    /// </summary>
    public override void Damage (DamageIndex type, float amount, ShPlayer attacker, Collider collider)
    {
        if (collider == player.colliders[HitboxIndex.Head]) amount *= 2; // headshot

        // reduce damage
        amount -= amount*(player.armorLevel/player.maxStat*0.5f);

        base.Damage(type, amount, attacker, collider);

        if (player.IsDead())
        {
            if (attacker && attacker != player && player.offenses.Count == 0)
            {
                attacker.svPlayer.CommitCrime(CrimeIndex.Murder);
            }
            return;
        }

        // The fall chance comes from the damage type, and only while the stance can be changed.
        if (player.stance.setable && UnityEngine.Random.value < player.gameMan.damageTypes[(int)type].fallChance)
        {
            SvForceStance(StanceIndex.Ragdoll);
            StartCoroutine(RecoverDelay());
        }

        // Bots always turn on whoever hurt them.
        if (IsServerside() && attacker)
        {
            targetPlayer = attacker;
            SetState(State.ATTACK);
        }

        if (attacker && attacker != player && player.offenses.Count == 0)
        {
            if (attacker.curEquipable as ShGun)
            {
                attacker.svPlayer.CommitCrime(CrimeIndex.ArmedAssault);
            }
            else
            {
                attacker.svPlayer.CommitCrime(CrimeIndex.Assault);
            }
        }
    }

    /// <summary>
    /// After 1 second a ragdoll moves to Recovering, and 2 seconds later to Stand. Each step is
    /// skipped if the player died or already left the expected stance.
    /// </summary>
    IEnumerator RecoverDelay ()
    {
        yield return new WaitForSeconds(1);
        {
            if (player.IsDead() || player.StanceByte() != StanceIndex.Ragdoll) yield break;
            SvForceStance(StanceIndex.Recovering);
        }
        yield return new WaitForSeconds(2);
        {
            if (player.IsDead() || player.StanceByte() != StanceIndex.Recovering) yield break;
            SvForceStance(StanceIndex.Stand);
        }
    }

    /// <summary>
    /// Repeats are suppressed. For example, a same-type offense with timeLimit 300 and 280 left is
    /// 20 seconds old, which is under a repeatDelay of 60, so nothing is recorded. Police lose
    /// their job for serious crimes and ignore the rest. Then a witness is needed: any other
    /// visible player, a visible police player, or none.
    /// </summary>
    public void CommitCrime (byte crimeIndex)
    {
        CrimeType crime;
        foreach (ShOffense offense in player.offenses)
        {
            crime = offense.GetCrime();
            if (crime.index == crimeIndex && offense.GetCrime().timeLimit-offense.GetTimeLeft() < crime.repeatDelay)
            {
                // crime committed too recently; can't repeat
                return;
            }
        }

        crime = player.gameMan.GetCrime(crimeIndex);
        if (player.isPolice)
        {
            // Dirty cop!
            if (crime.serious)
            {
                player.isPolice = false;
                SendToLocalAndSelf(Channel.Reliable, ClPacket.LoseJob, new object[]{player.ID});
            }
            else
            {
                // exception for not being a witness to own crime
                return;
            }
        }

        if (crime.witness == CrimeWitness.Any)
        {
            foreach (Sector sector in localSectors)
            {
                foreach (ShEntity e in sector.centered)
                {
                    if (e != player)
                    {
                        ShPlayer visibleWitness = e as ShPlayer;
                        if (visibleWitness && visibleWitness.svPlayer.CanSeeEntity(player))
                        {
                            SvAddCrime(crimeIndex);
                            return;
                        }
                    }
                }
            }
        }
        else if (crime.witness == CrimeWitness.Police)
        {
            foreach (Sector sector in localSectors)
            {
                foreach (ShEntity e in sector.centered)
                {
                    if (e != player)
                    {
                        ShPlayer visibleWitness = e as ShPlayer;
                        if (visibleWitness && visibleWitness.isPolice && visibleWitness.svPlayer.CanSeeEntity(player))
                        {
                            SvAddCrime(crimeIndex);
                            return;
                        }
                    }
                }
            }
        }
        else
        {
            SvAddCrime(crimeIndex);
        }
    }

    /// <summary>
    /// Records the offense and tells the owning client.
    /// </summary>
    public void SvAddCrime (byte crimeIndex)
    {
        player.AddCrime(crimeIndex);
        SendToSelf(Channel.Reliable, ClPacket.AddCrime, new object[]{crimeIndex});
    }

    /// <summary>
    /// Same as above but also passes the remaining time to AddCrime.
    /// </summary>
    public void SvAddCrime (byte crimeIndex, float timeLeft)
    {
        player.AddCrime(crimeIndex, timeLeft);
        SendToSelf(Channel.Reliable, ClPacket.AddCrime, new object[]{crimeIndex});
    }

    public void SvReload ()
    {
        ShGun gun = player.curEquipable as ShGun;
        if (gun && gun.CanReload())
        {
            gun.ReloadStart();
            SendToLocalPlayers(Channel.Reliable, ClPacket.Reload, new object[]{player.ID});
        }
    }

    /// <summary>
    /// Bots switch back to the on-foot waypoint group. Clients get a hard update of the vehicle
    /// they left.
    /// </summary>
    public void SvExitVehicle ()
    {
        if (player.curVehicle)
        {
            ShVehicle exiting = player.curVehicle;
            player.ExitVehicle();
            player.SetStance(StanceIndex.Stand);
            SendToLocalAndSelf(Channel.Reliable, ClPacket.ExitVehicle, new object[]{player.ID});

            if (IsServerside())
            {
                ResetWaypointGroup();
            }
            else
            {
                SendToSelf(Channel.Reliable, ClPacket.UpdateHard,
                    new object[]{exiting.ID, exiting.GetPosition(), exiting.GetRotation()});
            }
        }
    }

    /// <summary>
    /// Accepts the client's transform only for the movable it controls and within 10 units of the
    /// server's copy. Otherwise the client is snapped back to the server position.
    /// </summary>
    public void SvUpdateMovable (short movableID, Vector3 position, Quaternion rotation)
    {
        ShMovable m = player.Controlled();
        if (m && m.ID == movableID)
        {
            if (Vector3.Distance(m.GetPosition(), position) < 10)
            {
                m.SetTransform(position, rotation, false);
            }
            else
            {
                m.svMovable.PlaceHard(m.GetPositionT());
            }
        }
    }

    public void SvUpdateRotation (Quaternion rotation)
    {
        player.SetRotation(rotation);
    }

    public void SvJump ()
    {
        if (!player.curVehicle && player.Grounded())
        {
            player.Jump();
            SendToLocalPlayers(Channel.Reliable, ClPacket.Jump, new object[]{player.ID});
        }
    }

    /// <summary>
    /// Both the current and the requested stance must be setable. The new stance goes only to local
    /// players.
    /// </summary>
    public void SvSetStance (byte stance)
    {
        if (player.stance.setable && player.stances[stance].setable)
        {
            player.SetStance(stance);
            SendToLocalPlayers(Channel.Reliable, ClPacket.Stance, new object[]{player.ID, player.StanceByte()});
        }
    }

    /// <summary>
    /// Skips the setable checks and also tells the owner.
    /// </summary>
    public void SvForceStance (byte stance)
    {
        player.SetStance(stance);
        SendToLocalAndSelf(Channel.Reliable, ClPacket.Stance, new object[]{player.ID, player.StanceByte()});
    }

    public void SvUpdateInput (sbyte forward, sbyte sideways, byte mode)
    {
        ShMovable m = player.Controlled();
        if (m)
        {
            m.forwardInput = forward;
            m.sidewaysInput = sideways;
            m.mode = mode;
        }
    }

    /// <summary>
    /// The player must be alive, on foot and in range, and the vehicle must have no driver.
    /// </summary>
    public void SvDrive (short vehicleID)
    {
        if (player.IsDead()) return;
        ShVehicle v = netMan.FindByID<ShVehicle>(vehicleID);
        if (!player.curVehicle && v &&
                        !v.GetDriver() &&
                        Vector3.Distance(v.GetPosition(), player.GetPosition()) < NetMan.vehicleActionRange)
        {
            SvEnterVehicle(v, Seat.Driver);
        }
    }

    /// <summary>
    /// Takes the first empty passenger seat EmptyPassenger reports. SvPlaceInCar uses this for
    /// handcuffed players.
    /// </summary>
    public void SvPassenger (short vehicleID)
    {
        if (player.IsDead()) return;
        ShVehicle v = netMan.FindByID<ShVehicle>(vehicleID);
        byte emptyPassengerSeat;
        if (!player.curVehicle && v && v.EmptyPassenger(out emptyPassengerSeat))
        {
            SvEnterVehicle(v, emptyPassengerSeat);
        }
    }

    /// <summary>
    /// Only the vehicle's owner can change its state.
    /// </summary>
    public void SvSetVehicle (short vehicleID, byte state)
    {
        ShVehicle v = netMan.FindByID<ShVehicle>(vehicleID);
        if (v && v.owner == player)
        {
            v.state = state;
            v.svVehicle.SendToLocalPlayers(Channel.Reliable, ClPacket.VehicleState,
                new object[]{vehicleID, v.state});
        }
    }

    bool BuyVehicle (ShVehicle v)
    {
        if (player.playerInventory.MyMoneyCount() >= v.value)
        {
            player.playerInventory.TransferMoney(DeltaInv.RemoveFromMe, v.value, true);
            return true;
        }
        SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Not enough funds"});
        return false;
    }

    /// <summary>
    /// Parents the player to the place interior, keeping the world position.
    /// </summary>
    public void SvSetPlace (short placeID)
    {
        ShPlace place = netMan.FindByID<ShPlace>(placeID);
        if (!place) return;
        player.currentPlace = place;
        SendToSelf(Channel.Reliable, ClPacket.EnterPlace, new object[]{placeID});
        player.GetPositionT().SetParent(place.interior.transform, true);
    }

    /// <summary>
    /// A portal with a key uses up one key from the inventory. A portal without a key is open. An
    /// unknown ID is refused.
    /// </summary>
    bool CanAccessPortal (short portalID)
    {
        ShPortal door = netMan.FindByID<ShPortal>(portalID);
        if (door)
        {
            if (door.svPortal.key)
            {
                if (player.inventory.HasItem(door.svPortal.key.index))
                {
                    player.inventory.TransferItem(DeltaInv.RemoveFromMe, door.svPortal.key.index, 1, true);
                    return true;
                }
                else
                {
                    SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Need Prison Key from Guard"});
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The place ID is also looked up as a portal, so one entity acts as both.
    /// </summary>
    public void SvEnterPlace (short placeID)
    {
        if (netMan.FindByID<ShPlace>(placeID) && CanAccessPortal(placeID))
        {
            SvSetPlace(placeID);
            PlaceHard(player.currentPlace.svPlace.other.spawnPoint);
        }
    }

    public void SvExitPlace (short exitID)
    {
        if (CanAccessPortal(exitID))
        {
            ShExit exit = netMan.FindByID<ShExit>(exitID);
            PlaceHard(exit.svPortal.other.spawnPoint);
            SendToSelf(Channel.Reliable, ClPacket.ExitPlace, new object[]{});
            NullPlace();
        }
    }

    /// <summary>
    /// Moves the player back under spaces[0], keeping the world position.
    /// </summary>
    public void NullPlace ()
    {
        player.currentPlace = null;
        player.GetPositionT().SetParent(player.gameMan.spaces[0], true);
    }

    // Player buys the vehicle
    public void SvBuyVehicle (short vehicleID)
    {
        ShVehicle v = netMan.FindByID<ShVehicle>(vehicleID);
        // Ownership changes only after BuyVehicle has taken the money.
        if (v && BuyVehicle(v))
        {
            v.svVehicle.SvSetOwner(player);
        }
    }

    // Inform client of a sale/buy value
    public void SvGetEntityValue (short entityID)
    {
        ShEntity e = netMan.FindByID(entityID);
        SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"$" + e.value});
    }

    // Steal vehicle
    public void SvStealVehicle (short vehicleID)
    {
        if (player.IsDead()) return;
        ShVehicle v = netMan.FindByID<ShVehicle>(vehicleID);
        // Needs the same conditions as SvDrive plus a lockpick, which is used up before the
        // vehicle is unlocked, entered and the theft charged.
        if (!player.curVehicle && v &&
                        !v.GetDriver() &&
                        Vector3.Distance(v.GetPosition(), player.GetPosition()) < NetMan.vehicleActionRange &&
                        player.playerInventory.MyItemCount(player.gameMan.lockpick.index) > 0)
        {
            player.playerInventory.TransferItem(DeltaInv.RemoveFromMe, player.gameMan.lockpick.index, 1, true);
            v.state = VehicleState.Unlocked;
            v.svVehicle.SendToLocalPlayers(Channel.Reliable, ClPacket.VehicleState,
                new object[]{vehicleID, v.state});
            SvEnterVehicle(v, Seat.Driver);
            CommitCrime(CrimeIndex.GrandTheftAuto);
        }
    }

    // Player is told to put their hands up
    public void SvHandsUp (short victimID)
    {
        // Intimidation is always charged, and aiming at police adds obstruction. A bot without a
        // target fights back 20% of the time and freezes otherwise. A client is sent a HandsUp
        // prompt.
        ShPlayer victim = netMan.FindByID<ShPlayer>(victimID);
        if (!victim || victim.IsDead()) return;

        CommitCrime(CrimeIndex.Intimidation);

        if (victim.isPolice)
        {
            CommitCrime(CrimeIndex.Obstruction);
        }
        else if (victim.svPlayer.IsServerside())
        {
            if (victim.svPlayer.targetPlayer) return;
            if (UnityEngine.Random.value < 0.2f)
            {
                // Attack
                victim.svPlayer.targetPlayer = player;
                victim.svPlayer.SetState(State.ATTACK);
            }
            else
            {
                victim.svPlayer.SetState(State.FREEZE);
            }
        }
        else
        {
            victim.svPlayer.SendToSelf(Channel.Reliable, ClPacket.HandsUp, new object[]{});
        }
    }

    // Player views another player's crimes (used for warrants and such)
    public void SvShowCrimes (short criminalID)
    {
        ShPlayer criminal = netMan.FindByID<ShPlayer>(criminalID);
        if (!criminal || criminal.IsDead()) return;

        SendToEntity(player, Channel.Fragmented, ClPacket.ShowCrimes, new object[]{criminal.ID, criminal.SerializeOffenses()});
    }

    // Player takes other player's stuff
    public void SvRob (short otherID)
    {
        // The robbery is charged even if the view fails.
        SvView(otherID);
        CommitCrime(CrimeIndex.Robbery);
    }

    // Player views some other inventory (no accountability)
    public void SvView (short otherID)
    {
        // An entity without an inventory leaves the request unanswered. An unknown ID clears
        // otherEntity and reports the inventory as locked.
        ShEntity other = netMan.FindByID(otherID);
        if (other)
        {
            if (other.inventory)
            {
                other.inventory.viewers.Add(player);
                player.otherEntity = other;
                SendToSelf(Channel.Fragmented, ClPacket.View, new object[]{otherID, other.inventory.SerializeMyItems()});
            }
        }
        else
        {
            player.otherEntity = null;
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Inventory Locked"});
        }
    }

    // Police Search another player
    public void SvSearch (short searcheeID)
    {
        if (!player.isPolice) return;
        ShPlayer searchee = netMan.FindByID<ShPlayer>(searcheeID);
        if (!searchee || searchee.IsDead()) return;

        // The searchee's own open inventory is closed first, so they aren't viewing and being
        // searched at the same time.
        if (searchee.otherEntity)
        {
            searchee.svPlayer.SvStopInventory(); // stop other inventory viewing
        }
        searchee.playerInventory.viewers.Add(player);
        player.otherEntity = searchee;

        SendToSelf(Channel.Fragmented, ClPacket.Searching,
            new object[]{player.otherEntity.ID, player.otherEntity.inventory.SerializeMyItems()});

        // A client searchee is told only when the first viewer arrives.
        if (!searchee.svPlayer.IsServerside() && searchee.inventory.viewers.Count == 1)
        {
            searchee.svPlayer.SendToSelf(Channel.Reliable, ClPacket.ShowSearchedInventory, new object[]{});
        }

        if (player.isPolice)
        {
            foreach (ShInventoryItem item in searchee.playerInventory.myItems.Values)
            {
                // One illegal item is enough, and the charge is made once per search.
                if (item.item.illegal)
                {
                    searchee.svPlayer.CommitCrime(CrimeIndex.IllegalContraband);
                    SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Illegal Contraband Found - Confiscate and Arrest"});
                    break;
                }
            }
        }
    }

    // Player views a shop
    public void SvShop (short merchantID)
    {
        ShPlayer merchant = netMan.FindByID<ShPlayer>(merchantID);
        if (!merchant || merchant.IsDead()) return;
        ShMerchantInventory shop = merchant.inventory as ShMerchantInventory;
        if (!shop) return;

        // Pauses the merchant's AI while the shop is open.
        merchant.svPlayer.SetState(StateIndex.Null);
        player.otherEntity = merchant;
        shop.viewers.Add(player);

        SendToSelf(Channel.Fragmented, ClPacket.Shopping,
            new object[]{merchant.ID, shop.SerializeShop()});
    }

    // Player becomes job workers
    public void SvSetJob (bool addItems, bool collectCost)
    {
        // Charges only for the shortfall. For example, needing 3 of an item while holding 1 adds
        // 2, and at value 40 costs 80. Running short of money stops before anything changes.
        // Wearables in the list are worn even when none were added. With addItems false, as on
        // load, only the job flag is set.
        if (addItems)
        {
            ShInventoryItem[] neededItems = new ShInventoryItem[policeItems.Length];
            for (int i=0; i<neededItems.Length; i++)
            {
                neededItems[i] = new ShInventoryItem(policeItems[i].item, policeItems[i].count);
            }
            foreach (ShInventoryItem item in neededItems)
            {
                item.count -= player.inventory.MyItemCount(item.item.index);
                item.count = Mathf.Max(0, item.count);
            }

            if (collectCost)
            {
                int cost = 0;
                foreach (ShInventoryItem item in neededItems)
                {
                    cost += item.count * item.item.value;
                }
                if (player.playerInventory.MyMoneyCount() < cost)
                {
                    SendToSelf(Channel.Unsequenced, ClPacket.GameMessage,
                        new object[]{"You need $" + cost + " for equipment"});
                    return;
                }
                else
                {
                    player.playerInventory.TransferMoney(DeltaInv.RemoveFromMe, cost, true);
                }
            }

            foreach (ShInventoryItem item in neededItems)
            {
                if (item.count > 0)
                {
                    player.playerInventory.TransferItem(DeltaInv.AddToMe, item.item.index, item.count, true);
                }
                if (item.item as ShWearable)
                {
                    SvSetWearable(item.item.index);
                }
            }
        }

        player.isPolice = true;
        SendToLocalAndSelf(Channel.Reliable, ClPacket.GetJob, new object[]{player.ID});
    }

    // Get a job at the PD
    public void SvGetJob (short employerID)
    {
        ShEntity employer = netMan.FindByID(employerID);
        if (!employer) return;
        float distance = Vector3.Distance(employer.GetPosition(), player.GetPosition());
        // Needs to be within range and not already police, and criminals are turned away below.
        if (distance > NetMan.vehicleActionRange || player.isPolice) return;

        if (player.offenses.Count > 0)
        {
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"We don't accept criminals!"});
            return;
        }

        SvSetJob(true, true);
    }

    // Quit police job
    public void SvQuitJob (short employerID)
    {
        // The employer must be a player in range, and the requester must be police.
        ShPlayer employer = netMan.FindByID<ShPlayer>(employerID);
        if (!employer) return;
        float distance = Vector3.Distance(employer.GetPosition(), player.GetPosition());
        if (distance > NetMan.vehicleActionRange || !player.isPolice) return;

        player.isPolice = false;
        SendToLocalAndSelf(Channel.Reliable, ClPacket.LoseJob, new object[]{player.ID});
    }

    // Player becomes arrested
    public void Arrest ()
    {
        // Leaves any vehicle first, then equips the arrest equipable. Bots enter ARRESTED and
        // clients get a message.
        if (player.curVehicle) SvExitVehicle();
        SvSetEquipable(player.gameMan.arrested.index);
        if (IsServerside())
        {
            SetState(State.ARRESTED);
        }
        else
        {
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"You've been arrested"});
        }
    }

    // Police frees arrested
    public void SvFree (short arrestedID)
    {
        if (!player.isPolice) return;
        ShPlayer arrested = netMan.FindByID<ShPlayer>(arrestedID);
        if (!arrested || arrested.IsDead() || !arrested.IsHandcuffed()) return;

        // The officer gets the handcuffs back.
        player.playerInventory.TransferItem(DeltaInv.AddToMe, player.gameMan.handcuffs.index, 1, true);
        arrested.svPlayer.Unhandcuff();
    }

    // Unhandcuff the player
    public void Unhandcuff ()
    {
        SvSetEquipable(player.gameMan.hands.index);
        if (IsServerside())
        {
            ResetAI();
        }
        else
        {
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"You've been freed"});
        }
    }

    // Police perminently arrests another player
    public void SvRestrain (short arrestedID)
    {
        if (!player.isPolice) return;
        ShPlayer arrested = netMan.FindByID<ShPlayer>(arrestedID);
        if (!arrested || arrested.IsDead() || !arrested.IsHandcuffed() ||
            Vector3.Distance(arrested.GetPosition(), player.GetPosition()) > NetMan.vehicleActionRange) return;

        // Swaps the arrest equipable for the restrained one. SvUnrestrain swaps it back.
        arrested.svPlayer.SvSetEquipable(player.gameMan.restrained.index);
        if (!arrested.svPlayer.IsServerside())
        {
            arrested.svPlayer.SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"You've been restrained"});
        }
    }

    // Police unrestrains arrested
    public void SvUnrestrain (short arrestedID)
    {
        if (!player.isPolice) return;
        ShPlayer arrested = netMan.FindByID<ShPlayer>(arrestedID);
        if (!arrested || arrested.IsDead() || !arrested.IsHandcuffed() ||
            Vector3.Distance(arrested.GetPosition(), player.GetPosition()) > NetMan.vehicleActionRange) return;

        arrested.svPlayer.SvSetEquipable(player.gameMan.arrested.index);
        if (!arrested.svPlayer.IsServerside())
        {
            arrested.svPlayer.SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"You've been unrestrained"});
        }
    }

    // Police give a ticket to the criminal
    public void SvTicket (short criminalID)
    {
        if (!player.isPolice) return;

        ShPlayer criminal = netMan.FindByID<ShPlayer>(criminalID);
        if (!criminal || criminal.IsDead()) return;

        // The full fine moves from criminal to officer and all crimes are cleared. No crimes or
        // too little cash stops before anything moves.
        int bail = criminal.GetFineAmount();
        if (bail == 0)
        {
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"No crimes"});
            return;
        }

        if (criminal.playerInventory.MyMoneyCount() < bail)
        {
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Not enough Funds"});
            return;
        }
        
        criminal.playerInventory.TransferMoney(DeltaInv.RemoveFromMe, bail, true);
        player.playerInventory.TransferMoney(DeltaInv.AddToMe, bail, true);

        SendToSelf(Channel.Reliable, ClPacket.DestroyMenu, new object[0]);

        criminal.ClearCrimes();
        criminal.svPlayer.SendToSelf(Channel.Reliable, ClPacket.ClearCrimes, new object[]{criminal.ID});
    }

    // Police places arrested player in their police car
    public void SvPlaceInCar (short passengerID, short vehicleID)
    {
        if (!player.isPolice) return;
        ShPlayer passenger = netMan.FindByID<ShPlayer>(passengerID);
        if (!passenger || passenger.IsDead() || !passenger.IsHandcuffed()) return;

        // The passenger goes through SvPassenger's own seat check.
        passenger.svPlayer.SvPassenger(vehicleID);

        if (passenger.svPlayer.IsServerside())
        {
            passenger.svPlayer.ResetAI();
        }
    }

    // Police removes arrested passenger from the police car
    public void SvRemoveFromCar (short passengerID)
    {
        if (!player.isPolice) return;
        ShPlayer passenger = netMan.FindByID<ShPlayer>(passengerID);
        if (!passenger || passenger.IsDead()) return;

        passenger.svPlayer.SvExitVehicle();
    }

    /// <summary>
    /// Returns the fine total, and 0 means nothing happened. It needs a living, handcuffed player
    /// who isn't already jailed and whose summed fines are positive. The sentence is the sum of the
    /// jail times of all offenses.
    /// </summary>
    int SvSendToJail ()
    {
        if (player.IsDead() || !player.IsHandcuffed() || jailed) return 0;

        float jailTotal = 0;
        int fineTotal = 0;
        foreach (ShOffense offense in player.offenses)
        {
            jailTotal += offense.GetCrime().jailtime;
            fineTotal += offense.GetCrime().fine;
        }

        if (fineTotal <= 0) return 0;
        
        SvSetEquipable(player.gameMan.hands.index);
        foreach (ShWearable wearable in jailClothes)
        {
            if (!player.playerInventory.HasItem(wearable.index))
            {
                player.playerInventory.TransferItem(DeltaInv.AddToMe, wearable.index, 1, true);
            }
            SvSetWearable(wearable.index);
        }
        Transform jailSpawn = player.gameMan.jail.svJail.jailSpawn;
        if (player.curVehicle) SvExitVehicle();
        // Leaves any vehicle before the reset, then tells everyone nearby about the new position.
        player.Reset(jailSpawn.position, jailSpawn.rotation);
        SendToLocalAndSelf(Channel.Reliable, ClPacket.UpdateHard, new object[]{player.ID, jailSpawn.position, jailSpawn.rotation});

        StartCoroutine(JailTimer(jailTotal));
        player.ShSendToJail();
        
        SendToSelf(Channel.Reliable, ClPacket.Jail, new object[]{jailTotal});
        return fineTotal;
    }

    public void DelayPlaceInJailCaller (ShPlayer arrester)
    {
        StartCoroutine(DelayPlaceInJail(arrester));
    }

    /// <summary>
    /// After 3 seconds a still-living officer jails the prisoner. Otherwise the prisoner is freed.
    /// </summary>
    IEnumerator DelayPlaceInJail (ShPlayer arrester)
    {
        yield return new WaitForSeconds(3);
        if (arrester && !arrester.IsDead() && arrester.isPolice)
        {
            arrester.svPlayer.SvPlaceInJail(player.ID);
        }
        else
        {
            Unhandcuff();
        }
    }

    // Sends the criminal to jail
    public void SvPlaceInJail (short criminalID)
    {
        if (player.isPolice)
        {
            ShPlayer criminal = netMan.FindByID<ShPlayer>(criminalID);
            if (!criminal) return;
            // A bot officer skips the jail-range check.
            if (IsServerside() || criminal.InJailRange())
            {
                int bonus = criminal.svPlayer.SvSendToJail();
                if (bonus > 0)
                {
                    // The officer earns half the fines, rounded up. For example, 75 pays 38.
                    player.playerInventory.TransferMoney(DeltaInv.AddToMe, Mathf.CeilToInt(0.5f*bonus), true);
                    return;
                }
            }

            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage,
                new object[]{"Confirm criminal is handcuffed and near jail"});
        }
    }

    // Access ATM
    public void SvAccessATM (short ATMID)
    {
        ShEntity atm = netMan.FindByID(ATMID);
        // The ATM must be within vehicleActionRange.
        if (Vector3.Distance(player.GetPosition(), atm.GetPosition()) > NetMan.vehicleActionRange) return;
        SendToSelf(Channel.Reliable, ClPacket.ShowATMMenu, new object[]{bankBalance});
    }

    /// <summary>
    /// Counts down in whole seconds. For example, 2.5 seconds passes 1.5, 0.5 and −0.5, so release
    /// comes after 3 seconds. Death or an outside clear of jailed ends it early. On release bots
    /// despawn and clients move to a random spawn with hands equipped.
    /// </summary>
    public IEnumerator JailTimer (float jailTime)
    {
        float timeDelay = 1;
        jailed = true;

        jailTimeLeft = jailTime;
        while (jailTimeLeft > 0)
        {
            yield return new WaitForSeconds(timeDelay);
            jailTimeLeft -= timeDelay;

            if (player.IsDead())
            {
                jailed = false;
                yield break;
            }
            if (!jailed) yield break;
        }
        jailed = false;

        if (IsServerside())
        {
            Despawn();
        }
        else
        {
            PlaceHard(player.gameMan.GetRandomSpawn());
        }

        SvSetEquipable(player.gameMan.hands.index);
    }

    /// <summary>
    /// Clients get a fresh random spawn as their origin. Bots keep the one they had.
    /// </summary>
    public override void Respawn ()
    {
        if (!IsServerside())
        {
            Transform spawnPoint = player.gameMan.GetRandomSpawn();
            originalPosition = spawnPoint.position;
            originalRotation = spawnPoint.rotation;
        }
        base.Respawn();
    }

    // Bombs the door
    public void SvBombDoor (short doorID)
    {
        ShDoor door = netMan.FindByID<ShDoor>(doorID);
        // Needs a locked door and a bomb, which is used up. Then the timer is shown, demolition
        // charged and the door set to Bombing.
        if (door.doorState != DoorState.Locked ||
            player.playerInventory.MyItemCount(player.gameMan.bomb.index) == 0) return;

        player.playerInventory.TransferItem(DeltaInv.RemoveFromMe, player.gameMan.bomb.index, 1, true);
        SendToSelf(Channel.Reliable, ClPacket.Timer, new object[]{door.serverDoor.bombTimer});
        CommitCrime(CrimeIndex.Demolition);
        door.serverDoor.SvSetDoor(DoorState.Bombing);
    }

    public void SvDeposit (int amount)
    {
        // The amount must be positive and covered by cash.
        if (amount <= 0 || player.playerInventory.MyMoneyCount() < amount) return;
        player.playerInventory.TransferMoney(DeltaInv.RemoveFromMe, amount, true);
        bankBalance += amount;
        SendToSelf(Channel.Reliable, ClPacket.UpdateBalance, new object[]{bankBalance});
    }

    public void SvWithdraw (int amount)
    {
        // The amount must be positive and covered by the bank balance.
        if (amount <= 0 || bankBalance < amount) return;
        player.playerInventory.TransferMoney(DeltaInv.AddToMe, amount, true);
        bankBalance -= amount;
        SendToSelf(Channel.Reliable, ClPacket.UpdateBalance, new object[]{bankBalance});
    }

    // Voice chat data
    public void SvVoiceChat (byte[] data)
    {
        // Relayed to nearby players over the unreliable channel.
        SendToLocalPlayers(Channel.Unreliable, ClPacket.VoiceChat, new object[]{player.ID, data});
    }

    public void SvTimescale (float timescale)
    {
        if (player.admin)
        {
            // Admins only, and clamped into [0, 2].
            timescale = Mathf.Clamp(timescale, 0, 2);
            player.gameMan.SetTimescale(timescale);
            SendToAll(Channel.Reliable, ClPacket.Timescale, new object[]{timescale});
        }
    }

    public void SvStartVote (byte missionIndex)
    {
        // Allowed only when no mission is running and the index is in range.
        if (player.gameMan.currentMission == null && missionIndex < player.gameMan.missions.Length)
        {
            player.gameMan.currentMission = player.gameMan.missions[missionIndex];
            SendToAll(Channel.Reliable, ClPacket.StartVote, new object[]{missionIndex});
            StartCoroutine(netMan.StartVote());
        }
    }

    public void SvVoteYes ()
    {
        // Counts each player once, and only while a vote is open.
        if (netMan.voting && !netMan.missionPlayers.Contains(player))
        {
            netMan.missionPlayers.Add(player);
            SendToAll(Channel.Reliable, ClPacket.VoteUpdate, new object[]{(short)netMan.missionPlayers.Count});
        }
    }

    public void SvGlobalChatMessage (string message)
    {
        // Logged on the server, then sent to every other player.
        Debug.Log(player.username + ": " + message);
        SendToAllOthers(Channel.Unsequenced, ClPacket.GlobalChatMessage, new object[]{player.ID, message});
    }

    public void SvLocalChatMessage (string message)
    {
        Debug.Log(player.username + ": " + message);
        SendToLocalPlayers(Channel.Unsequenced, ClPacket.LocalChatMessage, new object[]{player.ID, message});
    }

    public void SvProcess (short processingID)
    {
        ShEntity processing = netMan.FindByID(processingID);
        if (processing && processing.processor)
        {
            processing.processor.Process(player);
        }
    }

    /// <summary>
    /// Only the driver can change the siren, and only to a different value. Switching it on starts
    /// ClearPath.
    /// </summary>
    public void SvSetSiren (bool setting)
    {
        ShEmergencyVehicle emergency = player.curVehicle as ShEmergencyVehicle;
        if (emergency && emergency.siren != setting && emergency.GetDriver() == player)
        {
            emergency.siren = setting;
            emergency.svVehicle.SendToLocalPlayers(Channel.Reliable, ClPacket.SetSiren,
                new object[]{emergency.ID, setting});

            if (setting)
            {
                emergency.StartCoroutine(emergency.svEmergencyVehicle.ClearPath());
            }
        }
    }

    public void SvSetAdmin ()
    {
        player.admin = true;
        SendToSelf(Channel.Reliable, ClPacket.SetAdmin, new object[]{});
    }

    public void SvKickPlayer (short kickeeID)
    {
        if (player.admin)
        {
            ShPlayer kickee = netMan.FindByID<ShPlayer>(kickeeID);
            // Bots and unknown IDs are refused.
            if (!kickee || kickee.svPlayer.IsServerside())
            {
                SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Cannot kick NPC"});
            }
            else
            {
                kickee.Destroy();
            }
        }
    }

    public void SvBanPlayer (short banneeID)
    {
        if (player.admin)
        {
            ShPlayer bannee = netMan.FindByID<ShPlayer>(banneeID);
            if (!bannee || bannee.svPlayer.IsServerside())
            {
                SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Cannot ban this player"});
                return;
            }
            else
            {
                // Bans the connection's address, then removes the player.
                netMan.AddBannedIP(netMan.GetAddress(bannee.svPlayer.GetConnection()));
                bannee.Destroy();
            }
        }
    }

    public void SvConsume (short index)
    {
        player.Consume(index);
    }

    public void SvDrugTest (short testeeID)
    {
        if (!player.isPolice) return;
        ShPlayer testee = netMan.FindByID<ShPlayer>(testeeID);
        if (!testee || testee.IsDead()) return;

        // An intoxicated player is charged with DUI if they have a recent vehicle, and with
        // intoxication otherwise.
        if (testee.effects[EffectIndex.Intoxicated].active)
        {
            if (testee.recentVehicle)
            {
                testee.svPlayer.CommitCrime(CrimeIndex.DUI);
                SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Test Positive: DUI Charged"});
            }
            else
            {
                testee.svPlayer.CommitCrime(CrimeIndex.Intoxication);
                SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Test Positive: Intoxicated"});
            }
        }
        else
        {
            SendToSelf(Channel.Unsequenced, ClPacket.GameMessage, new object[]{"Test Negative"});
        }
    }

    public void SvSuicide ()
    {
        if (!player.IsDead())
        {
            player.ShDie();
            SendToLocalAndSelf(Channel.Reliable, ClPacket.UpdateHealth, new object[]{player.ID, player.health});
        }
    }

    /// <summary>
    /// True only when both players point at each other through otherEntity.
    /// </summary>
    public bool IsTrading ()
    {
        ShPlayer otherPlayer = player.otherEntity as ShPlayer;
        return otherPlayer && otherPlayer.otherEntity == entity;
    }

    /// <summary>
    /// Allocates 7 slots. The base call fills the lower ones, and this adds the isPlayer flag and
    /// username.
    /// </summary>
    public override object[] InitializeParameters (ref object[] args, bool isPlayer)
    {
        if (args == null) args = new object[7];
        base.InitializeParameters(ref args, isPlayer);
        args[5] = isPlayer;
        args[6] = player.username;

        return args;
    }

    public void LookAt (Vector3 direction)
    {
        // A zero vector has no direction for LookRotation, so it is skipped.
        if (direction != Vector3.zero) LookAt(Quaternion.LookRotation(direction));
    }

    public void LookAt (Quaternion direction)
    {
        // Turns by at most 18 degrees per call, and only while the stance is functional.
        if (player.stance.functional)
        {
            player.SetRotation(Quaternion.RotateTowards(player.GetRotation(), direction, orientSpeed*0.1f));
        }
    }

    /// <summary>
    /// Speed is a proportional controller. For example, limit 5, velocity 3 and AIAcceleration 0.5
    /// give input 1 after clamping. No strafing; steering comes from turning toward the next point.
    /// </summary>
    protected override void MoveTo (Vector3 next, Vector3 nextNext)
    {
        float forwardVelocity = player.GetPositionT().InverseTransformDirection(player.positionRB.velocity).z;
        player.input.y = Mathf.Clamp(AIAcceleration*(player.GetSpeedLimit(AIMoveMode) - forwardVelocity), -1, 1);
        player.input.x = 0; // no turning allowed

        LookAt(next - player.GetPosition());
    }

    public bool SaveExists ()
    {
        return File.Exists(GetSavePath());
    }

    /// <summary>
    /// Every character that isn't allowed in a file name becomes '_', so names that differ only in
    /// such characters share one file.
    /// </summary>
    public string GetSavePath ()
    {
        string fileName = player.username + ".dat";
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            fileName = fileName.Replace(c, '_');
        }
        return Application.persistentDataPath + "/PlayerData/" + fileName;
    }

    /// <summary>
    /// Creates PlayerData on first use, copies the live state into it, creates the directory if
    /// needed and overwrites the file using netMan.formatter.
    /// </summary>
    public void Save ()
    {
        if (playerData == null)
        {
            playerData = new PlayerData();
        }
        playerData.version = player.gameMan.version;
        playerData.username = player.username;
        playerData.password = password;
        playerData.skinEntityIndex = player.index;
        playerData.position = player.GetPosition();
        playerData.rotation = player.GetRotation();
        // A place ID of 0 marks the player as outside. ApplyPostPlayerData checks for > 0.
        playerData.currentPlaceID = player.currentPlace ? player.currentPlace.ID : (short)0;
        playerData.isPolice = player.isPolice;
        playerData.jailed = jailed;
        playerData.jailTimeLeft = jailTimeLeft;
        playerData.myItems = player.inventory.SerializeMyItems();
        playerData.wearables = player.SerializeWearables();
        playerData.offenses = player.SerializeOffenses();
        playerData.equipableIndex = player.curEquipable.index;
        playerData.bankBalance = bankBalance;
        playerData.health = player.health;
        playerData.stats = player.stats;
        playerData.addictionRate = addictionRate;
        playerData.timestamp = DateTime.Now.ToBinary();

        string path = GetSavePath();
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (FileStream file = File.Create(path))
        {
            netMan.formatter.Serialize(file, playerData);
        }
    }

    /// <summary>
    /// Applies just the username. Everything else is restored by ApplyPostPlayerData.
    /// </summary>
    public void ApplyPrePlayerData ()
    {
        player.username = playerData.username;
    }

    public void ApplyPostPlayerData ()
    {
        password = playerData.password;

        // The saved position is applied only inside a place.
        if (playerData.currentPlaceID > 0)
        {
            SvSetPlace(playerData.currentPlaceID);
            PlaceHard(playerData.position, playerData.rotation);
        }

        if (playerData.isPolice)
        {
            SvSetJob(false, false);
        }

        // A saved sentence resumes with its remaining time.
        jailed = playerData.jailed;
        if (jailed)
        {
            jailTimeLeft = playerData.jailTimeLeft;
            StartCoroutine(JailTimer(jailTimeLeft));
            SendToSelf(Channel.Reliable, ClPacket.Jail, new object[]{jailTimeLeft});
        }

        player.inventory.DeserializeMyItems(playerData.myItems);
        SendToSelf(Channel.Fragmented, ClPacket.SerializedItems, new object[]{player.inventory.SerializeMyItems()});

        player.DeserializeWearables(playerData.wearables);
        SendToSelf(Channel.Fragmented, ClPacket.SerializedWearables, new object[]{player.SerializeWearables()});

        player.DeserializeOffenses(playerData.offenses);
        SendToSelf(Channel.Fragmented, ClPacket.SerializedOffenses, new object[]{player.SerializeOffenses()});

        SvSetEquipable(playerData.equipableIndex);

        bankBalance = playerData.bankBalance;

        // Health is restored by damaging down from maxStat, so the player must be at full health
        // here. For example, saved 60 of 100 deals 40, which still goes through Damage's armor
        // reduction.
        float healthDiff = player.maxStat - playerData.health;
        if (healthDiff > 0)
        {
            Damage(DamageIndex.Null, healthDiff, null, player.colliders[HitboxIndex.Body]);
        }

        // Each stat must be at maxStat here, since the saved value minus maxStat is applied as a
        // delta. For example, saved 70 of 100 applies −30.
        for (int i=0; i<playerData.stats.Length; i++)
        {
            UpdateStat((byte)i, playerData.stats[i] - player.maxStat);
        }

        addictionRate = playerData.addictionRate;
    }

    /// <summary>
    /// Sends to the owning client of this player.
    /// </summary>
    public override void SendToSelf (int channel, byte packet, params object[] args)
    {
        SendToEntity(player, channel, packet, args);
    }

    /// <summary>
    /// Sends to the owner first, then to nearby players.
    /// </summary>
    public override void SendToLocalAndSelf (int channel, byte packet, params object[] args)
    {
        SendToEntity(player, channel, packet, args);
        SendToLocalPlayers(channel, packet, args);
    }
}
