/*
 * Base shared component for a networked game object, holding a client part, a server part and the
 * transform that every pose accessor reads. Setup runs PreInitialize, which stores the manager and
 * ID and hands the network manager to the part matching gameMan.isServer. Initialize then
 * initializes that part, removes the other one, deactivates the object and re-enables its scripts.
 * Spawn activates the object and Reset places it. Destroy runs CleanUp, notifies the active part
 * and removes the game object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShEntity : MonoBehaviour {

	public ClEntity clEntity;
	public SvEntity svEntity;

	[System.NonSerialized]
	public bool missionEntity;
	[System.NonSerialized]
	public bool isWorldEntity;
	public Renderer meshRenderer;
	public ShInventory inventory;
	public ShProcessor processor;

	#region Entity Variables
	[SerializeField]
	protected Transform mainT;
	[System.NonSerialized]
	public short ID;
	[SerializeField]
	public short index;
	[System.NonSerialized]
	public GameMan gameMan;
	[System.NonSerialized]
	public EntityMan entityMan;
	public int value;
	public bool illegal;
	public Texture2D texture;
	#endregion

	#region Unity Functions
	/// <summary>
	/// The hash is the short network ID widened to int, so it is meaningful only after
	/// PreInitialize sets ID.
	/// </summary>
	public override int GetHashCode() {
		return ID;
	}
	protected void Start() {
	}
	#endregion
	#region Entity Functions
	public virtual Vector3 GetOrigin(){
		return mainT.position;
	}
	public virtual Transform GetRotationT(){
		return mainT;
	}
	public Transform GetPositionT(){
		return mainT;
	}
	public Transform GetParent(){
		return mainT.parent;
	}
	public Vector3 GetPosition(){
		return mainT.position;
	}
	public void SetPosition(Vector3 position){
		mainT.position = position;
	}
	public virtual Quaternion GetRotation(){
		return mainT.rotation;
	}
	public virtual void SetRotation(Quaternion rotation){
		mainT.rotation = rotation;
	}
	public void Destroy(){
		CleanUp ();
		if(gameMan.isServer){
			svEntity.Destroy();
		} else {
			clEntity.Destroy();
		}
		Object.Destroy(gameObject);
	}
	public IEnumerator DestroyDelay(float delay){
		yield return new WaitForSeconds(delay);
		if(gameObject) Destroy();
	}
	public void PreInitialize(GameMan gameMan, short ID, NetMan netman){
		this.gameMan = gameMan;
		this.ID = ID;
		if (gameMan.isServer) {
			svEntity.netMan = netman as SvNetMan;
		} else {
			clEntity.netMan = netman as ClNetMan;
		}
	}
	public virtual void Initialize(){
		isWorldEntity = true;
		entityMan = gameMan.entityMan;
		if(gameMan.isServer){
			svEntity.Initialize();
			// With a component argument this resolves to Object.Destroy, not this class's
			// parameterless Destroy, so only the unused part is removed.
			Destroy(clEntity);
		} else {
			clEntity.Initialize();
			Destroy(svEntity);
		}
        // Deactivating before EnableScripts leaves the object inactive until Spawn activates it.
        gameObject.SetActive(false);
		EnableScripts ();
		// On the server, entities not marked randomSpawn spawn at their current pose; on a client,
		// only the local player does.
		if ((gameMan.isServer && !svEntity.randomSpawn) || (gameMan.isClient && this == gameMan.clNetMan.myPlayer)) {
			Spawn (GetPosition (), GetRotation ());
		}
	}
	public virtual void CleanUp (){
	}
	public virtual void Reset(Vector3 position, Quaternion rotation){
		CleanUp ();
		SetTransform (position, rotation, true);
	}
	public virtual void Spawn(Vector3 position, Quaternion rotation){
        gameObject.SetActive(true);
		Reset (position, rotation);
		if(gameMan.isServer && !svEntity.respawnable && svEntity.destroyAfter > 0){
			StartCoroutine(DestroyDelay(svEntity.destroyAfter));
		}
	}
	public virtual void SetTransform(Vector3 position, Quaternion rotation, bool zeroVelocity){
		SetPosition (position);
		SetRotation (rotation);
	}
	public void EnableScripts(){
		foreach(MonoBehaviour script in GetComponents<MonoBehaviour>()){
			script.enabled = true;
		}
	}
	public virtual ShPlayer Controller(){
		return null;
	}
	public bool Grounded(){
		// Casts half a unit down from a point 0.1 above the origin along the entity's up axis,
		// skipping layers 1 and 2.
		return Physics.Raycast(GetPosition()+mainT.up*0.1f, -mainT.up, 0.5f, ~((1<<1)|(1<<2)));
	}

	#endregion
}
