using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Server half of a physics body: streams its transform to nearby players and keeps a timestamped
/// history for past-state lookups.
/// </summary>
public class SvPhysical : SvEntity {
	[SerializeField]
	protected ShPhysical physical;

	const float positionTolerance = 0.2f;
	const float rotationTolerance = 3f;

	/// <summary>
	/// Soft cap only; CleanBuffer trims down to it every 3 seconds, so the queue can briefly grow
	/// past 40.
	/// </summary>
	protected int stateBufferSize = 40;
	protected Queue<NetState> stateBuffer = new Queue<NetState>();

	#region Server Functions
	IEnumerator CleanBuffer(){
		while(true){
			yield return new WaitForSeconds(3f);
			while(stateBuffer.Count > stateBufferSize){
				stateBuffer.Dequeue();
			}
		}
	}
	public void PushStateUpdate(bool hard){
		// The oldest state is at the head of the queue, so Peek returns the earliest entry.
		NetState hotState = new NetState(Time.time, physical.GetPosition (), physical.GetRotation (), physical.StanceByte());
		//If a hard update is submitted, overwrite the oldest buffered state with the current one
		if(stateBuffer.Count > 0){
			NetState oldState = stateBuffer.Peek();
			// NetState is a class, so these writes change the oldest state in the queue.
			if(hard){
				oldState.position = hotState.position;
				oldState.rotation = hotState.rotation;
				oldState.stance = hotState.stance;
			}
		}
		stateBuffer.Enqueue(hotState);
	}
	/// <summary>
	/// Fills position, rotation and stance for networkTime by blending the two buffered states on
	/// either side of it. Returns false with zeroed outputs when the buffer is empty.
	/// </summary>
	public bool GetPastState(float networkTime, out Vector3 position, out Quaternion rotation, out byte stance){
		position = Vector3.zero;
		rotation = Quaternion.identity;
		stance = 0;
		//If there's no states in the buffer, return failed
		if(stateBuffer.Count == 0){
			return false;
		}
		//The best state we have
		NetState hotState = stateBuffer.Peek();
		//The second state, if there is one, otherwise make it the hotState
		NetState coldState = hotState;
		//Keep track of what state we're on
		int i = 0;
		//Go through all the states we have
		foreach(NetState state in stateBuffer){
			//Copy the state to the cold state if it's the first one
			if(i == 0){
				//If there's more states, skip this one
				if(stateBuffer.Count > 1){
					i++;
					continue;
				} else {
					//If there's only one state, get a cold state from the current transform
					coldState = new NetState(networkTime, physical.GetPosition(), physical.GetRotation(), physical.StanceByte());
				}
			} else {
				//Update the cold state to the most recent state
				coldState = state;
			}
			//If the cold state is at or after the requested time, or it's the last one, lerp between the two states
			if(coldState.timestamp >= networkTime || i == stateBuffer.Count-1){
				// The 0.01 second floor avoids dividing by zero when both states share a
				// timestamp. Example: states at 10.0 and 10.1 with a query at 10.05 give t = 0.5.
				float length = Mathf.Max(0.01f, coldState.timestamp-hotState.timestamp);
				float t = (networkTime-hotState.timestamp)/length;
				position = Vector3.Lerp(hotState.position,coldState.position,t);
				rotation = Quaternion.Slerp(hotState.rotation,coldState.rotation,t);
				// Stance is not blended; the earlier state's value is used.
				stance = hotState.stance;
				return true;
			}
			hotState = state;
			i++;
		}
		return false;
	}
	public IEnumerator SendUpdatesToPlayers(){
		while(true){
			// Runs at the network send rate. Sleeping bodies send nothing and add nothing to the
			// history.
			yield return new WaitForSeconds(1f/Network.sendRate);
			if(!physical.positionRB.IsSleeping()){
				SendToLocalNonControlled(Channel.Unreliable, ClPacket.UpdateSmooth, new object[]{physical.ID, physical.GetPosition(), physical.GetRotation()});
				PushStateUpdate (false);
			}
		}
	}
	#endregion
	#region Entity Functions
	public override void SendActivateToOther(ShEntity other){
		// An entity never activates itself. The hard push records the current pose before another
		// entity is told about this one.
		if (other != entity) {
			PushStateUpdate (true);
			base.SendActivateToOther (other);
		}
	}
	protected override IEnumerator CheckLocalSectors() {
		// The base sector check runs as its own coroutine alongside this one-second loop.
		StartCoroutine (base.CheckLocalSectors ());
		yield return null;
		while(true){
			yield return new WaitForSeconds(1f);
			if(sector != null){
				Sector s = GetEntitySector();
				if(sector.IsSameSector(s)){
					SameSector(s);
				} else {
					NewSector(s);
				}
			} else {
				Debug.Log ("Sector's bugged");
			}
		}
	}
	protected virtual void SameSector(Sector oldSector){
	}
	#endregion
	#region Unity Functions
	protected override void OnEnable() {
		base.OnEnable ();
		StartCoroutine(SendUpdatesToPlayers());
		StartCoroutine(CleanBuffer());
	}
	#endregion
	#region Networking Functions
	public void PlaceHard(Vector3 position, Quaternion rotation){
		physical.SetTransform(position, rotation, true);
		SendToLocalAndSelf (Channel.Reliable, ClPacket.UpdateHard, new object[]{physical.ID, position, rotation});
	}
	public void PlaceHard(Transform t){
		PlaceHard (t.position, t.rotation);
	}

	/// <summary>
	/// Slots 1 to 4 carry pose and velocities, so a newly activated copy starts moving correctly;
	/// the base fills the remaining slots.
	/// </summary>
	protected override void ActivateParameters (ref object[] args){
		if (args == null) {
			args = new object[5];
		}
		args [1] = entity.GetPosition();
		args [2] = entity.GetRotation ();
		args [3] = physical.positionRB.velocity;
		args [4] = physical.positionRB.angularVelocity;
		base.ActivateParameters (ref args);
	}
	#endregion
}
