/*
 * Runs the server side of one networked entity: registering it, telling clients to add, show, hide
 * or remove it, and routing packets to players. Visibility is sector based. The entity is centered
 * in one sector and controls the sectors within sectorRange of it, and a player receives an
 * entity's local packets when the player's range covers that entity's sector. NewSector, first
 * called a frame after the entity is enabled, and LeaveSectors, on disable or destroy, keep these
 * sets up to date and send activate or deactivate packets to players as they change. Every send
 * ends in SendToEntity, which delivers only to client players and holds packets while the
 * recipient's holdPackets is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Server half of a networked entity: its sectors, what clients are told about it, and the send
/// helpers.
/// </summary>
public class SvEntity : MonoBehaviour
{
    [SerializeField]
    protected ShEntity entity;

    [NonSerialized]
    public SvNetMan netMan;

    public bool respawnable;
    [NonSerialized]
    public bool randomSpawn;
    public float destroyAfter;
    /// <summary>
    /// How far the local sectors reach from the entity's own sector, as passed to GetSectorLimits.
    /// </summary>
    public int sectorRange = 1;

    [NonSerialized]
    public Sector sector;
    /// <summary>
    /// Sectors within sectorRange of sector, keyed by space and grid x, z; the entity is in the
    /// controlled set of each one, but only sector holds it in centered.
    /// </summary>
    [NonSerialized]
    public MultiDictionary<Transform, int, int, Sector> localSectors = new MultiDictionary<Transform, int, int, Sector>();

    /// <summary>
    /// The pose recorded in Initialize and used again by Respawn.
    /// </summary>
    [NonSerialized]
    public Vector3 originalPosition;
    [NonSerialized]
    public Quaternion originalRotation;

    /// <summary>
    /// While set, packets for this entity's connection wait in heldPackets until ReleasePackets.
    /// </summary>
    [NonSerialized]
    public bool holdPackets;
    /// <summary>
    /// Each entry is { channel, packet, args }, unpacked in that order by ReleasePackets.
    /// </summary>
    private List<object[]> heldPackets = new List<object[]>();

    #region Entity Functions
    public virtual void Initialize()
    {
        originalPosition = entity.GetPosition();
        originalRotation = entity.GetRotation();
        netMan.entities.Add(entity);
        // A player's packets are held from AddEntityPacket on, so its initial items reach its
        // client after its own AddEntity.
        AddEntityPacket();
        if (entity.inventory)
        {
            entity.inventory.SvInitialize();
        }
    }

    public virtual void AddEntityPacket()
    {
        object[] args = null;
        // InitializeParameters allocates the array since args is null. SendToAllOthers skips the
        // entity itself, and SendToEntity skips everything but client players.
        SendToAllOthers(Channel.Reliable, ClPacket.AddEntity, InitializeParameters(ref args, false));
    }

    public virtual void Destroy()
    {
        // Sectors are left first, so players that saw the entity get a deactivate before the
        // DestroyEntity sent to every client player.
        LeaveSectors();
        netMan.entities.Remove(entity);
        SendToAllOthers(Channel.Reliable, ClPacket.DestroyEntity, entity.ID);
        // An entity driven by a client also has its connection dropped.
        if (!IsServerside())
        {
            netMan.Disconnect(GetConnection());
        }
        if (respawnable && !randomSpawn)
        {
            netMan.RespawnEntity(entity);
        }
    }

    /// <summary>
    /// Random spawns go back to the pool inactive; other entities are destroyed.
    /// </summary>
    public void Despawn()
    {
        if (randomSpawn)
        {
            // Deactivating triggers OnDisable, which leaves the sectors for a world entity; the
            // entity stays in entities and no DestroyEntity is sent.
            entity.gameObject.SetActive(false);
        }
        else
        {
            entity.Destroy();
        }
    }

    public virtual void Respawn()
    {
        entity.Spawn(originalPosition, originalRotation);
    }

    public bool IsServerside()
    {
        return GetConnection() == Connection.Serverside;
    }

    public virtual int GetConnection()
    {
        return Connection.Serverside;
    }
    #endregion

    #region Parameters
    /// <summary>
    /// ID, index, position, rotation and mission flag, read by the client's AddEntity handler and
    /// ClEntity.ClEntityData.
    /// </summary>
    public virtual object[] InitializeParameters(ref object[] args, bool isPlayer)
    {
        if (args == null)
        {
            // A caller may pass a larger array and fill more slots after these; when args is null,
            // exactly five slots are made. The slot order is the order the client reads them in,
            // and isPlayer is not read here.
            args = new object[5];
        }
        args[0] = entity.ID;
        args[1] = entity.index;
        args[2] = entity.GetPosition();
        args[3] = entity.GetRotation();
        args[4] = entity.missionEntity;
        return args;
    }

    /// <summary>
    /// ID and position, read by the client's ActivateEntity handler before ClActivateEntity.
    /// </summary>
    protected virtual void ActivateParameters(ref object[] args)
    {
        if (args == null)
        {
            // Reuses the given array in the same way as InitializeParameters, making two slots
            // when it is null.
            args = new object[2];
        }
        args[0] = entity.ID;
        args[1] = entity.GetPosition();
    }

    public virtual void SendActivateToOther(ShEntity other)
    {
        object[] args = null;
        ActivateParameters(ref args);
        SendToEntity(other, Channel.Reliable, ClPacket.ActivateEntity, args);
    }

    public void SendDeactivateToOther(ShEntity other)
    {
        SendToEntity(other, Channel.Reliable, ClPacket.DeactivateEntity, entity.ID);
    }
    #endregion

    #region Sectors
    public Sector GetEntitySector()
    {
        return netMan.GetSector(entity.GetParent(), entity.GetPosition());
    }

    /// <summary>
    /// Joins the entity's sector on the frame after it is enabled, once its spawn is complete.
    /// </summary>
    protected virtual IEnumerator CheckLocalSectors()
    {
        yield return null;
        NewSector(GetEntitySector());
    }

    private Sector RegisteredSector(Transform spaceT, int x, int z)
    {
        if (!netMan.sectors.ContainsKey(spaceT, x, z))
        {
            // Sectors are made on first use and kept in netMan.sectors, so every entity sees the
            // same Sector object for a given space and grid cell.
            netMan.sectors[spaceT, x, z] = new Sector(spaceT, x, z, netMan.checkSectors);
        }
        return netMan.sectors[spaceT, x, z];
    }

    /// <summary>
    /// Moves the entity into newSector: players that now see it are told to activate it, players
    /// that no longer do to deactivate it, and the local sectors follow.
    /// </summary>
    protected virtual void NewSector(Sector newSector)
    {
        Sector oldSector = sector;
        // The passed sector may be a fresh instance from GetSector, so it is swapped for the
        // registered one, whose sets are shared.
        newSector = RegisteredSector(newSector.spaceT, newSector.x, newSector.z);

        if (oldSector != null)
        {
            oldSector.centered.Remove(entity);
            // Every sector whose sets change is put in checkSectors under its space and cell.
            netMan.checkSectors[oldSector.spaceT, oldSector.x, oldSector.z] = oldSector;
        }
        newSector.centered.Add(entity);
        netMan.checkSectors[newSector.spaceT, newSector.x, newSector.z] = newSector;
        sector = newSector;

        // Local sectors are rebuilt from scratch and compared with the old map. Cells new to the
        // range get the entity in controlled and an OnAddedSector call; cells that dropped out
        // lose it in the loop below.
        MultiDictionary<Transform, int, int, Sector> oldLocal = localSectors;
        localSectors = new MultiDictionary<Transform, int, int, Sector>();
        int minX, maxX, minZ, maxZ;
        newSector.GetSectorLimits(sectorRange, out minX, out maxX, out minZ, out maxZ);
        for (int x = minX; x <= maxX; x++)
        {
            for (int z = minZ; z <= maxZ; z++)
            {
                Sector s = RegisteredSector(newSector.spaceT, x, z);
                localSectors[s.spaceT, x, z] = s;
                if (!oldLocal.ContainsKey(s.spaceT, x, z))
                {
                    s.controlled.Add(entity);
                    OnAddedSector(x, z);
                }
            }
        }
        foreach (Sector s in oldLocal)
        {
            if (!localSectors.ContainsKey(s.spaceT, s.x, s.z))
            {
                s.controlled.Remove(entity);
                netMan.checkSectors[s.spaceT, s.x, s.z] = s;
            }
        }

        // Runs after the sets are updated. A player that controls the new sector is told to
        // activate the entity if it did not control the old one, and every such player is told on
        // first placement.
        foreach (ShEntity e in newSector.controlled)
        {
            if (e is ShPlayer && (oldSector == null || !oldSector.controlled.Contains(e)))
            {
                SendActivateToOther(e);
            }
        }
        if (oldSector != null)
        {
            // Players that controlled the old sector but not the new one are told to deactivate
            // the entity; players in both get neither packet.
            foreach (ShEntity e in oldSector.controlled)
            {
                if (e is ShPlayer && !newSector.controlled.Contains(e))
                {
                    SendDeactivateToOther(e);
                }
            }
        }
    }

    protected virtual void OnAddedSector(int x, int z)
    {
    }

    /// <summary>
    /// Leaves every sector, and players that saw the entity are told to deactivate it.
    /// </summary>
    protected void LeaveSectors()
    {
        // Returns at once when the entity is in no sector, so a second call does nothing.
        if (sector == null)
        {
            return;
        }
        // Deactivate goes to every other entity controlling the sector; SendToEntity drops those
        // that are not client players.
        foreach (ShEntity e in sector.controlled)
        {
            if (e != entity)
            {
                SendDeactivateToOther(e);
            }
        }
        sector.centered.Remove(entity);
        foreach (Sector s in localSectors)
        {
            s.controlled.Remove(entity);
            netMan.checkSectors[s.spaceT, s.x, s.z] = s;
        }
        localSectors = new MultiDictionary<Transform, int, int, Sector>();
        sector = null;
    }
    #endregion

    #region Damage
    /// <summary>
    /// Damages every movable in the local sectors within range, less with distance.
    /// </summary>
    public void ExplosionDamage(float range, float damage, ShPlayer attacker)
    {
        // Only entities centered in the local sectors are checked, and the source entity itself
        // counts, at distance 0, when it is a movable.
        foreach (ShMovable movable in LocalEntities<ShMovable>())
        {
            float distance = Vector3.Distance(movable.GetPosition(), entity.GetPosition());
            if (distance < range && !movable.IsDead())
            {
                // Damage falls off linearly: with range 10 and damage 100, a movable 4 away takes
                // 100 × (1 − 0.4) = 60, and one 10 or more away takes none. The hit is reported on
                // the movable's first collider, so each movable needs at least one.
                movable.svMovable.Damage(DamageIndex.Explosion, damage * (1f - distance / range), attacker, movable.colliders[0]);
            }
        }
    }

    public void EffectRadius(byte effectIndex, float radius)
    {
        foreach (ShPlayer player in LocalEntities<ShPlayer>())
        {
            // Only living players strictly inside the radius are affected, and only those centered
            // in the local sectors are looked at.
            if (Vector3.Distance(player.GetPosition(), entity.GetPosition()) < radius && !player.IsDead())
            {
                player.StartEffect(effectIndex);
            }
        }
    }

    private List<T> LocalEntities<T>() where T : ShEntity
    {
        // Collects the entities centered in each local sector that are a T; the entity itself is
        // included when it is a T.
        List<T> found = new List<T>();
        foreach (Sector s in localSectors)
        {
            foreach (ShEntity e in s.centered)
            {
                T typed = e as T;
                if (typed)
                {
                    found.Add(typed);
                }
            }
        }
        return found;
    }
    #endregion

    #region Unity Functions
    protected virtual void OnEnable()
    {
        if (entity.isWorldEntity)
        {
            // Only world entities join sectors, and they do so on the coroutine's next frame.
            StartCoroutine(CheckLocalSectors());
        }
    }

    protected void OnDisable()
    {
        // Needs netMan, since leaving marks sectors in its checkSectors.
        if (entity.isWorldEntity && netMan)
        {
            LeaveSectors();
        }
    }
    #endregion

    #region Networking Functions
    public void SendToEntity(ShEntity other, int channel, byte packet, params object[] args)
    {
        ShPlayer player = other as ShPlayer;
        // Only client players receive packets: null, non-player entities, players without svPlayer
        // and server-side players are skipped without notice.
        if (!player || !player.svPlayer || player.svPlayer.IsServerside())
        {
            return;
        }
        // The hold is checked on the recipient's SvEntity, so the packet waits in that player's
        // queue whichever entity sent it.
        if (player.svPlayer.holdPackets)
        {
            player.svPlayer.heldPackets.Add(new object[] { channel, packet, args });
        }
        else
        {
            netMan.SendToConnection(player.svPlayer.GetConnection(), channel, packet, args);
        }
    }

    public void ReleasePackets()
    {
        // The flag is cleared first; the held packets then go out in the order they were queued,
        // and the queue is emptied.
        holdPackets = false;
        foreach (object[] held in heldPackets)
        {
            netMan.SendToConnection(GetConnection(), (int)held[0], (byte)held[1], (object[])held[2]);
        }
        heldPackets.Clear();
    }

    public virtual void SendToSelf(int channel, byte packet, params object[] args)
    {
        // Goes through SendToEntity, so only a client player reaches its own connection, and the
        // packet is queued while that player is held.
        SendToEntity(entity, channel, packet, args);
    }

    public virtual void SendToLocalAndSelf(int channel, byte packet, params object[] args)
    {
        SendToLocalPlayers(channel, packet, args);
    }

    /// <summary>
    /// Players whose range covers this entity's sector, except the entity itself.
    /// </summary>
    public void SendToLocalPlayers(int channel, byte packet, params object[] args)
    {
        if (sector == null)
        {
            return;
        }
        // sector.controlled holds the entities whose local range covers this sector; nothing is
        // sent while the entity is in no sector.
        foreach (ShEntity e in sector.controlled)
        {
            if (e != entity)
            {
                SendToEntity(e, channel, packet, args);
            }
        }
    }

    /// <summary>
    /// Local players, except the one whose client moves this entity itself.
    /// </summary>
    public void SendToLocalNonControlled(int channel, byte packet, params object[] args)
    {
        if (sector == null)
        {
            return;
        }
        foreach (ShEntity e in sector.controlled)
        {
            ShPlayer player = e as ShPlayer;
            // A player is skipped when its Controlled() returns this entity; by ShMovable's base,
            // that includes a player that is this entity.
            if (player && player.Controlled() != entity)
            {
                SendToEntity(player, channel, packet, args);
            }
        }
    }

    public void SendToAll(int channel, byte packet, params object[] args)
    {
        // Includes the entity itself, so a client player also gets its own packet.
        foreach (ShEntity e in netMan.entities)
        {
            SendToEntity(e, channel, packet, args);
        }
    }

    public void SendToAllOthers(int channel, byte packet, params object[] args)
    {
        foreach (ShEntity e in netMan.entities)
        {
            if (e != entity)
            {
                SendToEntity(e, channel, packet, args);
            }
        }
    }
    #endregion
}
