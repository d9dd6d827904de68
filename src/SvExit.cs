/*
 * Server exit portal with no members beyond SvPortal.
 */
using UnityEngine;

public class SvExit : SvPortal {
}
