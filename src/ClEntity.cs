/*
 * The client side of a networked entity. Initialize prepares outline-shaded copies of the
 * renderer's materials, registers the shared entity with the client network manager and binds the
 * action delegates. Destroy releases those copies and unregisters the entity. The action methods
 * send the entity's ID to the server in a reliable packet, and ClEntityData applies the position,
 * rotation and mission flag read from the server.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ClEntity : ClActionable
{
    [SerializeField]
    protected ShEntity entity;

    protected Material[] originalMaterials;
    protected Material[] highlightedMaterials;

    [System.NonSerialized]
    public ClNetMan netMan;

    protected void Start()
    {

    }

    public override void Initialize()
    {
        if (entity.meshRenderer)
        {
            // sharedMaterials holds the originals. Reading materials makes per-renderer copies,
            // which become the highlight set and get the outline shader, and the renderer is then
            // set back to the originals.
            originalMaterials = entity.meshRenderer.sharedMaterials;
            highlightedMaterials = entity.meshRenderer.materials;
            entity.meshRenderer.materials = originalMaterials;
            foreach (Material material in highlightedMaterials)
            {
                material.shader = entity.gameMan.outlineShader;
            }
        }

        netMan = entity.gameMan.clNetMan;
        netMan.entities.Add(entity);
        base.Initialize();
    }

    /// <summary>
    /// The copies made by reading materials are destroyed here explicitly. highlightedMaterials
    /// stays null when the entity has no renderer.
    /// </summary>
    public virtual void Destroy()
    {
        if (highlightedMaterials != null)
        {
            foreach (Material material in highlightedMaterials)
            {
                Destroy(material);
            }
        }

        netMan.entities.Remove(entity);
    }

    public void ClDeactivateEntity()
    {
        // Clears the shared entity's state before the object is hidden; ClActivateEntity later
        // spawns it again.
        entity.CleanUp();
        gameObject.SetActive(false);
    }

    public virtual void ClActivateEntity(NetworkReader reader)
    {
        // Spawns the entity at the position and rotation it already holds. Subclasses read their
        // extra state from the reader after calling this.
        entity.Spawn(entity.GetPosition(), entity.GetRotation());
    }

    public bool ViewTest()
    {
        return entity.isWorldEntity;
    }

    public void ViewAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.View, entity.ID);
    }

    public void RobAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.Rob, entity.ID);
    }

    public void GetEntityValueAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.GetEntityValue, entity.ID);
    }

    public void BuyAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.BuyEntity, entity.ID);
    }

    public bool ProcessTest()
    {
        return (entity.isWorldEntity && entity.processor);
    }

    public void ProcessAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.Process, entity.ID);
    }

    public void AccessATMAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.AccessATM, entity.ID);
    }

    public void CollectAction()
    {
        netMan.SendToServer(Channel.Reliable, SvPacket.Collect, entity.ID);
    }

    public virtual void ClEntityData(NetworkReader reader)
    {
        // Reads in a fixed order: position, then rotation, then the mission flag.
        entity.SetTransform(reader.ReadVector3(), reader.ReadQuaternion(), false);
        entity.missionEntity = reader.ReadBoolean();
    }

    public void HighlightEntity(bool setting)
    {
        // Swaps the whole material arrays, and does nothing when there is no renderer.
        if (entity.meshRenderer)
        {
            if (setting)
            {
                entity.meshRenderer.materials = highlightedMaterials;
            }
            else
            {
                entity.meshRenderer.materials = originalMaterials;
            }
        }
    }
}
