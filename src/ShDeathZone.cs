/*
 * A shared zone whose radius resets to 1350 on each enable and then shrinks by 6 units per second
 * of physics time until it reaches zero. The client and server zone components read radius.
 */
using UnityEngine;
using System.Collections;

public class ShDeathZone : ShEntity
{
    [System.NonSerialized]
    public float radius;

    protected void OnEnable()
    {
        radius = 1350;
        StartCoroutine(ReduceRadius()); 
    }

    private IEnumerator ReduceRadius()
    {
        while (radius >= 0) 
        {
            yield return new WaitForFixedUpdate();
            radius -= Time.deltaTime*6;
        }
        // The loop exits only once the radius is below zero, so it is clamped to zero here.
        radius = 0;
    }
}
