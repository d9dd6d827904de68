using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Items and the world entities that deal in them: a merchant, a processor, an employer, an ATM, a
/// door, a place with its exit, a collectable item and a mission.
/// </summary>
public static partial class Scene
{
    public const short MerchantIndex = 2, ChiefIndex = 3, PistolIndex = 60, BulletsIndex = 61, BurgerIndex = 62,
        WeedIndex = 63, LeafIndex = 64, MedkitIndex = 65, PrisonShirtIndex = 66, PrisonPantsIndex = 67,
        PrisonKeyIndex = 68, VestIndex = 69, AtmIndex = 70, DoorIndex = 71, PlaceIndex = 72, ExitIndex = 73, LabIndex = 74;

    static partial void AddItems(GameMan gameMan, List<ShEntity> prefabs, Transform outdoors, Transform interior)
    {
        ShGun pistol = Item<ShGun, SvHitscan, ClEquipable>(prefabs, "Pistol", PistolIndex);
        pistol.ammoItem = Item<ShItem, SvItem, ClEquipable>(prefabs, "Bullets", BulletsIndex);
        pistol.damage = 25f;
        pistol.damageType = DamageIndex.Gun;
        pistol.needItem = true;
        pistol.value = 300;
        pistol.clEquipable.zoomFactor = 2f;
        pistol.ammoItem.value = 2;
        ShConsumable burger = Item<ShConsumable, SvItem, ClEquipable>(prefabs, "Burger", BurgerIndex);
        burger.healthBoost = 20f;
        burger.statBoost = new float[] { 5f, 0f, 10f, 0f };
        burger.value = 10;
        ShConsumable weed = Item<ShConsumable, SvItem, ClEquipable>(prefabs, "Weed", WeedIndex);
        weed.illegal = true;
        weed.value = 50;
        ShItem leaf = Item<ShItem, SvItem, ClEquipable>(prefabs, "Leaf", LeafIndex);
        leaf.value = 5;
        ShHealer medkit = Item<ShHealer, SvHealer, ClHealer>(prefabs, "Medkit", MedkitIndex);
        medkit.ammoItem = medkit;
        medkit.healAmount = 50f;
        medkit.range = 3f;
        gameMan.handcuffs.GetComponent<ShRetainer>().ammoItem = gameMan.handcuffs;
        gameMan.handcuffs.GetComponent<ShRetainer>().range = 3f;
        gameMan.handcuffs.value = 50;
        Item<ShItem, SvItem, ClEquipable>(prefabs, "Prison Key", PrisonKeyIndex);
        Wearable(prefabs, "Vest", VestIndex, WearableType.Armor).protection = 50f;
        policeItems = new ShInventoryItem[] { new ShInventoryItem(gameMan.handcuffs, 2), new ShInventoryItem(pistol, 1) };
        jailClothes = new ShWearable[] { Wearable(prefabs, "Prison Shirt", PrisonShirtIndex, WearableType.Body), Wearable(prefabs, "Prison Pants", PrisonPantsIndex, WearableType.Legs) };

        WearableOptions[] clothes = { Options(new ShWearable[] { (ShWearable)prefabs.Find(e => e.index == ShirtIndex) }), Options(new ShWearable[] { (ShWearable)prefabs.Find(e => e.index == PantsIndex) }) };
        ShPlayer merchant = Player(prefabs, "Merchant", MerchantIndex, clothes, true);
        merchant.svEntity.respawnable = true;
        merchant.svPlayer.stop = true;
        merchant.inventory.initialItems.Add(new ShInventoryItem(gameMan.money, 1000));
        merchant.inventory.initialItems.Add(new ShInventoryItem(burger, 20));
        Set(merchant.inventory, "itemOptions", new ShInventory.ItemOption[] { new ShInventory.ItemOption { option = burger }, Stock(leaf, 20),
            Stock(gameMan.bomb, 5), Stock(pistol, 2), Stock(pistol.ammoItem, 50) });
        Place(merchant, outdoors, new Vector3(15f, 0f, 20f));
        ShPlayer chief = Player(prefabs, "Police Chief", ChiefIndex, clothes);
        chief.isEmployer = true;
        chief.svPlayer.stop = true;
        Place(chief, outdoors, new Vector3(-15f, 0f, 20f));

        ShEntity lab = Entity<ShEntity, SvEntity, ClEntity>(prefabs, "Lab", LabIndex);
        ShProcessor processor = lab.gameObject.AddComponent<ShProcessor>();
        lab.processor = processor;
        Set(processor, "entity", lab);
        Set(processor, "input", new ShInventoryItem[] { new ShInventoryItem(leaf, 2) });
        Set(processor, "output", new ShInventoryItem[] { new ShInventoryItem(weed, 1) });
        Place(Solid(lab, "ProcessTest ProcessAction"), outdoors, new Vector3(20f, 0f, 0f));
        Place(Solid(Entity<ShEntity, SvEntity, ClEntity>(prefabs, "ATM", AtmIndex), "TrueTest AccessATMAction"), outdoors, new Vector3(0f, 0f, 20f));
        Place(burger, outdoors, new Vector3(5f, 0f, 15f)).svEntity.respawnable = true;

        ShDoor door = Entity<ShDoor, SvDoor, ClDoor>(prefabs, "Vault Door", DoorIndex);
        Set(door, "doorTransform", Child(door.gameObject, "Panel").transform);
        Set(door.clientDoor, "bomb", Child(door.gameObject, "Bomb").AddComponent<MeshRenderer>());
        foreach (string sound in new[] { "alarmSound", "beepSound", "bombSound" })
        {
            Set(door.clientDoor, sound, door.gameObject.AddComponent<AudioSource>());
        }
        Set(door.clientDoor, "explosionParticles", door.gameObject.AddComponent<ParticleSystem>());
        Place(Solid(door, "PlantBombTest PlantBombAction"), outdoors, new Vector3(-20f, 0f, 0f));

        ShPlace place = Place(Solid(Entity<ShPlace, SvPlace, ClPlace>(prefabs, "Apartment", PlaceIndex), "EnterPlaceTest EnterPlaceAction"), outdoors, new Vector3(0f, 0f, -20f));
        ShExit exit = Place(Solid(Entity<ShExit, SvExit, ClExit>(prefabs, "Apartment Exit", ExitIndex), "ExitPlaceTest ExitPlaceAction"), interior, Vector3.zero);
        place.interior = interior;
        place.svPlace.interiorIndex = 1;
        place.spawnPoint = Point(place.transform, "Outside", new Vector3(0f, 0f, 2f));
        exit.spawnPoint = Point(exit.transform, "Inside", new Vector3(0f, 0f, 2f));
        place.svPortal.other = exit;
        exit.svPortal.other = place;

        Mission battleRoyale = new Mission();
        battleRoyale.index = MissionIndex.BattleRoyale;
        battleRoyale.missionPrefab = prefabs.Find(e => e.index == DeathZoneIndex).gameObject;
        battleRoyale.location = Point(outdoors, "Arena", new Vector3(200f, 0f, -200f));
        gameMan.missions = new Mission[] { battleRoyale };
    }

    /// <summary>
    /// An option the merchant always stocks with count items.
    /// </summary>
    static ShInventory.ItemOption Stock(ShItem item, int count)
    {
        return new ShInventory.ItemOption { option = item, chance = 1f, minCount = count, maxCount = count + 1 };
    }

    /// <summary>
    /// A box the client's Use ray finds, and the actions the entity's action menu offers.
    /// </summary>
    static T Solid<T>(T entity, params string[] actions) where T : ShEntity
    {
        entity.gameObject.AddComponent<BoxCollider>().center = Vector3.up * 0.5f;
        entity.clEntity.actions = Actions(actions);
        return entity;
    }
}
