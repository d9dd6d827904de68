/*
 * On destroy, spawns the optional destroy prefab at the entity's pose and removes it after five
 * seconds, then runs the base destroy.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ClThrown : ClPhysical {
	[SerializeField]
	GameObject destroyPrefab;

	public override void Destroy () {
		if(destroyPrefab){
			GameObject clone = Object.Instantiate(destroyPrefab, entity.GetPosition(), entity.GetRotation());
			Object.Destroy(clone, 5f);
		}
		base.Destroy ();
	}
}
