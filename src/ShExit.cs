using UnityEngine;

/// <summary>
/// Shared exit portal, with all behaviour inherited.
/// </summary>
public class ShExit : ShPortal {
}
