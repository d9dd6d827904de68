/*
 * Abstract shared portal that adds a server portal part and a spawn point.
 */
using UnityEngine;

public abstract class ShPortal : ShEntity {
	public SvPortal svPortal;
	public Transform spawnPoint;
}
