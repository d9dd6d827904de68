/*
 * Reports traffic when either of two raycasts, cast from the left and right transforms along their
 * forward axes, hits layer 10 within range.
 */
using UnityEngine;

public class Junction : MonoBehaviour {
    [SerializeField]
    private float range;
    [SerializeField]
    private Transform left;
    [SerializeField]
    private Transform right;

    public bool HasTraffic()
    {
        return Physics.Raycast(left.position, left.forward, range, 1 << 10) ||
            Physics.Raycast(right.position, right.forward, range, 1 << 10);
    }
}
