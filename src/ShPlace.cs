/*
 * Shared place portal that links its client and server parts with the interior transform ClPlace
 * fills.
 */
using UnityEngine;

public class ShPlace : ShPortal {

	public ClPlace clPlace;
	public SvPlace svPlace;
	public Transform interior;
}
