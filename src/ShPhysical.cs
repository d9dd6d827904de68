/*
 * Extends the shared entity with colliders and a rigidbody. Initialize collects the colliders on
 * the main transform before the base initialization runs. Reset on the server pushes a hard state
 * update after placing the entity, and SetTransform can zero both linear and angular velocity.
 */
using UnityEngine;

public class ShPhysical : ShEntity {
	public ClPhysical clPhysical;
	public SvPhysical svPhysical;
	[System.NonSerialized]
	public Collider[] colliders;
	public Rigidbody positionRB;

	#region Physical Functions
	protected virtual void GetMainColliders(){
		colliders = mainT.GetComponents<Collider>();
	}
	public void SetCollidersEnabled(bool setting){
		foreach (Collider c in colliders) {
			c.enabled = setting;
		}
		// Disabling colliders also makes the body kinematic, and enabling them restores physics
		// simulation.
		positionRB.isKinematic = !setting;
	}
	#endregion
	#region Entity Functions
	public override void Initialize() {
		GetMainColliders();
		base.Initialize ();
	}
	public virtual byte StanceByte(){
		return StanceIndex.Stand;
	}
	public override void Reset (Vector3 position, Quaternion rotation) {
		base.Reset (position, rotation);
		if(gameMan.isServer) svPhysical.PushStateUpdate(true);
	}
	public override void SetTransform (Vector3 position, Quaternion rotation, bool zeroVelocity) {
		base.SetTransform (position, rotation, zeroVelocity);
		if(zeroVelocity){
			positionRB.angularVelocity = positionRB.velocity = Vector3.zero;
		}
	}
	#endregion
}
