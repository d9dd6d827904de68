/*
 * An equipable light: Initialize destroys its Light component, and InitializeOnPlayer enables the
 * light component.
 */
using UnityEngine;

public class ShLight : ShEquipable
{
    [SerializeField]
    private Light lightSource;

    public override void Initialize()
    {
        base.Initialize();
        Destroy(lightSource);
    }

    public override void InitializeOnPlayer(ShPlayer player)
    {
        base.InitializeOnPlayer(player);
        lightSource.enabled = true;
    }
}
