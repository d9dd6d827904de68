/*
 * Holds an entity's item counts keyed by item index, plus a separate trade dictionary and the
 * players viewing it. Count changes go through TransferItem, which on the server first forwards a
 * mirrored delta to the viewers and then applies only AddToMe or RemoveFromMe to myItems.
 * SvInitialize fills items from random options and initialItems, and for respawnable entities
 * snapshots them as defaults that RestockItems moves counts back toward. Inventories travel as
 * six-byte records of index and count, or ten-byte shop records that add a value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShInventory : MonoBehaviour {
    [System.Serializable]
    public class ItemOption{
		public ShItem option;
		public float chance;
		public int minCount;
		public int maxCount;
	}
	[SerializeField]
	protected ItemOption[] itemOptions;

    public ShEntity entity;
	[SerializeField]
	bool destroyEmpty;

	public List<ShInventoryItem> initialItems;
	/// <summary>
	/// Snapshot made by UpdateDefaultItems; it stays null until then, so DefaultItemCount and
	/// RestockAmount need it set first.
	/// </summary>
	Dictionary<short, ShInventoryItem> defaultItems;
	public Dictionary<short, ShInventoryItem> myItems = new Dictionary<short, ShInventoryItem>(); // ItemID x # Item
	[System.NonSerialized]
	public Dictionary<short, ShInventoryItem> tradeItems = new Dictionary<short, ShInventoryItem>(); // ItemID x # Item
	[System.NonSerialized]
	public List<ShPlayer> viewers = new List<ShPlayer>(); // Player Viewers

	/// <summary>
	/// Scratch buffers reused by the deserializers; each read overwrites their contents.
	/// </summary>
	protected byte[] shortBytes = new byte[2];
	protected byte[] intBytes = new byte[4];

	#region Setup
	protected virtual void SetRandomItems(){
		//Only sets up for the server
		if(entity.svEntity.IsServerside()){
			foreach(ItemOption option in itemOptions){
				if(Random.value < option.chance){
					int amount = Random.Range(option.minCount, option.maxCount);
					if(amount > 0) entity.inventory.TransferItem(DeltaInv.AddToMe, option.option.index, amount, false);
				}
			}
		}
	}
    #endregion

    #region Synchronization
    /// <summary>
    /// Maps a change to this inventory into the change a viewer applies to its view of it: gains
    /// become AddToOther, losses become RemoveFromOther, and any other type becomes Null, which
    /// SendViewerDelta drops.
    /// </summary>
    public byte GetViewerDelta(byte deltaType){
		switch(deltaType){
		case DeltaInv.AddToMe: return DeltaInv.AddToOther;
		case DeltaInv.RemoveFromMe: return DeltaInv.RemoveFromOther;
		case DeltaInv.MeToOther: return DeltaInv.RemoveFromOther;
		case DeltaInv.OtherToMe: return DeltaInv.AddToOther;
		case DeltaInv.StealFromOther: return DeltaInv.AddToOther;
		case DeltaInv.MeToTrade: return DeltaInv.RemoveFromOther;
		case DeltaInv.TradeToMe: return DeltaInv.AddToOther;
		default: return DeltaInv.Null;
		}
	}
	/// <summary>
	/// Sends the delta reliably to each viewer except ignorePlayer; TransferItem passes null, so
	/// every viewer receives it.
	/// </summary>
	public virtual void SendViewerDelta(byte delta, short itemIndex, int amount, ShPlayer ignorePlayer){
		if(delta == DeltaInv.Null){
			return;
		}
		foreach(ShPlayer player in viewers){
			if(player != ignorePlayer){
				player.svPlayer.SendToSelf(Channel.Reliable, ClPacket.TransferItem, new object[]{delta, itemIndex, amount});
			}
		}
	}

	public void TransferMoney(byte deltaType, int amount, bool dispatch){
		TransferItem(deltaType, entity.gameMan.money.index, amount, dispatch);
	}
	public virtual void TransferItem(byte deltaType, short itemIndex, int amount, bool dispatch){
		
		// Viewers are told before the local change is applied.
		if(entity.gameMan.isServer && viewers.Count > 0){
			SendViewerDelta(GetViewerDelta(deltaType), itemIndex, amount, null);
		}

		// Only AddToMe and RemoveFromMe change the items. The dispatch flag is not read
		// here.
		switch(deltaType){
		case DeltaInv.AddToMe: AddToMyItems(itemIndex, amount); break;
		case DeltaInv.RemoveFromMe: RemoveFromMyItems(itemIndex, amount); break;
		default: Debug.Log ("Unhandled Packet"); break;
		}
	}
	/// <summary>
	/// New ShInventoryItem objects are built so later count changes in myItems leave the defaults
	/// untouched.
	/// </summary>
	public void UpdateDefaultItems(){
		defaultItems = new Dictionary<short, ShInventoryItem>();
		foreach(KeyValuePair<short, ShInventoryItem> entry in myItems){
			defaultItems.Add (entry.Key, new ShInventoryItem(entry.Value.item, entry.Value.count));
		}
	}
	/// <summary>
	/// Loops without end, closing ten percent of each gap every sixty seconds.
	/// </summary>
	public IEnumerator RestockItems(){
		while(true){
			yield return new WaitForSeconds (60f);
			RestockAmount(0.1f);
		}
	}
	/// <summary>
	/// amount is the fraction of each gap closed per call, rounded away from zero, so any gap moves
	/// by at least one. Example with 0.1: holding 25 against a default of 10 removes ceil(1.5)=2;
	/// holding 3 against 10 gives floor(-0.7)=-1, so 1 is added.
	/// </summary>
	public virtual void RestockAmount(float amount){
		// Keys are gathered first because the removals below can delete entries from myItems,
		// which must not change while it is enumerated.
		List<short> leftOvers = new List<short>();
		foreach(short myIndex in myItems.Keys){
			if(!defaultItems.ContainsKey(myIndex)){
				leftOvers.Add (myIndex);
			}
		}
		foreach(short itemIndex in leftOvers){
			// Items absent from the defaults lose the same fraction, rounded up, of their current
			// count.
			TransferItem(DeltaInv.RemoveFromMe, itemIndex, Mathf.CeilToInt(MyItemCount(itemIndex) * amount), true);
		}
		foreach(ShInventoryItem defaultItem in defaultItems.Values){
			int difference = MyItemCount(defaultItem.item.index)-DefaultItemCount(defaultItem.item.index);
			if(difference > 0){
				difference = Mathf.CeilToInt(difference*amount);
				TransferItem(DeltaInv.RemoveFromMe, defaultItem.item.index, difference, true);
			} else if(difference < 0){
				difference = Mathf.FloorToInt(difference*amount);
				TransferItem(DeltaInv.AddToMe, defaultItem.item.index, -difference, true);
			}
		}
	}
	/// <summary>
	/// Returns the first matching wearable in dictionary enumeration order, or null.
	/// </summary>
	public ShWearable GetWearable(WearableType type){
		foreach(KeyValuePair<short, ShInventoryItem> item in myItems){
			ShWearable wearable = item.Value.item as ShWearable;
			if(wearable && wearable.type == type){
				return wearable;
			}
		}
		return null;
	}
	#endregion

	#region Serialization
	/// <summary>
	/// Writes the index at offset 0 and the count right after it, in network byte order; the six
	/// bytes hold the two bytes of the short and the four of the int.
	/// </summary>
	byte[] SerializeItem(short itemIndex, int count){
		byte[] itemArray = new byte[6];
		int position = 0;
		NetMan.NetworkOrder(System.BitConverter.GetBytes(itemIndex)).CopyTo(itemArray, position);
		position += Sizes.IndexSize;
		NetMan.NetworkOrder(System.BitConverter.GetBytes(count)).CopyTo(itemArray, position);
		
		return itemArray;
	}
	ShInventoryItem DeserializeItem(byte[] itemArray){
		int position = 0;
		System.Array.ConstrainedCopy (itemArray, position, shortBytes, 0, Sizes.IndexSize);
		short itemIndex = System.BitConverter.ToInt16 (NetMan.NetworkOrder (shortBytes), 0);
		position += Sizes.IndexSize;
		System.Array.ConstrainedCopy (itemArray, position, intBytes, 0, Sizes.CountSize);
		int count = System.BitConverter.ToInt32 (NetMan.NetworkOrder (intBytes), 0);
		
		return new ShInventoryItem(entity.entityMan.GetEntity<ShItem>(itemIndex), count);
	}
	/// <summary>
	/// Reads the same index and count as DeserializeItem, then a value, for a ten-byte shop record.
	/// </summary>
	ShInventoryItem DeserializeShopItem(byte[] itemArray){
		int position = 0;
		System.Array.ConstrainedCopy (itemArray, position, shortBytes, 0, Sizes.IndexSize);
		short itemIndex = System.BitConverter.ToInt16 (NetMan.NetworkOrder (shortBytes), 0);
		position += Sizes.IndexSize;
		System.Array.ConstrainedCopy (itemArray, position, intBytes, 0, Sizes.CountSize);
		int count = System.BitConverter.ToInt32 (NetMan.NetworkOrder (intBytes), 0);
		position += Sizes.CountSize;
		System.Array.ConstrainedCopy (itemArray, position, intBytes, 0, Sizes.ValueSize);
		int currentValue = System.BitConverter.ToInt32 (NetMan.NetworkOrder (intBytes), 0);

		return new ShInventoryItem(entity.entityMan.GetEntity<ShItem>(itemIndex), count, currentValue);
	}
	/// <summary>
	/// For N items the result is 6N bytes of consecutive records.
	/// </summary>
	byte[] SerializeInventory(Dictionary<short, ShInventoryItem> inventory){
		int itemSize = 6;
		byte[] inventoryArray = new byte[inventory.Count*itemSize];
		int position = 0;
		foreach(KeyValuePair<short, ShInventoryItem> entry in myItems){
			SerializeItem(entry.Key, entry.Value.count).CopyTo (inventoryArray, position);
			position += itemSize;
		}
		return inventoryArray;
	}
	public byte[] SerializeMyItems(){
		return SerializeInventory(myItems);
	}
	/// <summary>
	/// myItems is cleared first, so a null array leaves it empty; records go through AddToMyItems,
	/// so repeated indices add up.
	/// </summary>
	public void DeserializeMyItems(byte[] inventoryArray){
		myItems.Clear ();
		if (inventoryArray == null) {
			return;
		}
		int itemSize = 6;
		byte[] itemArray = new byte[itemSize];
		int position = 0;
		// The length must be a multiple of six; a shorter last record makes ConstrainedCopy throw.
		while(position < inventoryArray.Length){
			System.Array.ConstrainedCopy (inventoryArray, position, itemArray, 0, itemSize);
			ShInventoryItem deserialized = DeserializeItem(itemArray);
			AddToMyItems(deserialized.item.index, deserialized.count);
			position += itemSize;
		}
	}
	public void DeserializeShop(byte[] inventoryArray){
		myItems.Clear ();
		if (inventoryArray == null) {
			return;
		}
		int itemSize = 10;
		byte[] itemArray = new byte[itemSize];
		int position = 0;
		while(position < inventoryArray.Length){
			System.Array.ConstrainedCopy (inventoryArray, position, itemArray, 0, itemSize);
			ShInventoryItem deserialized = DeserializeShopItem(itemArray);
			AddToMyItems(deserialized.item.index, deserialized.count);
			// The value is set after AddToMyItems so the entry exists; with a repeated index, the
			// last record's value wins.
			myItems[deserialized.item.index].currentValue = deserialized.currentValue;
			position += itemSize;
		}
	}
	#endregion

	#region Item Count Management
	/// <summary>
	/// Adds to an existing entry, or creates one holding the ShItem looked up by index.
	/// </summary>
	protected void AddToInventory(Dictionary<short, ShInventoryItem> inventory, short itemIndex, int amount){
		if(inventory.ContainsKey(itemIndex)){
			inventory[itemIndex].count += amount;
		} else {
			inventory.Add(itemIndex, new ShInventoryItem(entity.entityMan.GetEntity<ShItem>(itemIndex), amount));
		}
	}
	public virtual void AddToMyItems(short itemIndex, int amount){
		AddToInventory (myItems, itemIndex, amount);
	}
	public void AddToTradeItems(short itemIndex, int amount){
		AddToInventory (tradeItems, itemIndex, amount);
	}
	/// <summary>
	/// Entries that reach zero or below are removed; removing an absent index does nothing, and a
	/// missing index counts as zero in ItemCount.
	/// </summary>
	void RemoveFromInventory(Dictionary<short, ShInventoryItem> inventory, short itemIndex, int amount){
		if (inventory.ContainsKey(itemIndex)) {
			inventory[itemIndex].count -= amount;
			if(inventory[itemIndex].count <= 0){
				inventory.Remove(itemIndex);
			}
		}
	}
	public virtual void RemoveFromMyItems(short itemIndex, int amount){
		RemoveFromInventory (myItems, itemIndex, amount);
	}
	public void RemoveFromTradeItems(short itemIndex, int amount){
		RemoveFromInventory (tradeItems, itemIndex, amount);
	}
	int ItemCount(Dictionary<short, ShInventoryItem> inventory, short itemIndex){
		if(inventory.ContainsKey(itemIndex)){
			return inventory[itemIndex].count;
		}
		return 0;
	}
	public bool HasItem(short itemIndex){
		return myItems.ContainsKey(itemIndex);
	}
	public int MyMoneyCount(){
		return MyItemCount(entity.gameMan.money.index);
	}
	public int TradeMoneyCount(){
		return TradeItemCount(entity.gameMan.money.index);
	}
	public int MyItemCount(short itemIndex){
		return ItemCount (myItems, itemIndex);
	}
	public int DefaultItemCount(short itemIndex){
		return ItemCount (defaultItems, itemIndex);
	}
	public int TradeItemCount(short itemIndex){
		return ItemCount (tradeItems, itemIndex);
	}
    #endregion

    #region Viewer Management
    /// <summary>
    /// Each viewer is told to close its menu before the list is emptied.
    /// </summary>
    public void ClearAllViewers(){
		foreach(ShPlayer player in viewers){
			player.svPlayer.SendToSelf(Channel.Reliable, ClPacket.DestroyMenu);
		}
		viewers.Clear ();
	}
	/// <summary>
	/// Destroys the entity when the last viewer leaves an empty inventory and destroyEmpty is set.
	/// </summary>
	public void RemoveViewer(ShPlayer viewer){
		viewers.Remove (viewer);
		if(viewers.Count == 0 && destroyEmpty && myItems.Count == 0){
			entity.Destroy ();
		}
	}
    #endregion

    #region Unity Functions
    protected void OnEnable(){
		// Restocking runs only for server-side world entities that respawn, and starts again on
		// each enable.
		if(entity.isWorldEntity && entity.gameMan.isServer && entity.svEntity.respawnable) StartCoroutine(RestockItems());
	}
	#endregion

	#region Initialization
		
	/// <summary>
	/// The defaults snapshot is taken after the random and initial items are added, so restocking
	/// aims at that combined stock.
	/// </summary>
	public void SvInitialize(){
		SetRandomItems();
		foreach(ShInventoryItem item in initialItems){
			TransferItem(DeltaInv.AddToMe, item.item.index, item.count, true);
		}
		if(entity.svEntity.respawnable){
			UpdateDefaultItems();
		}
	}
	#endregion
}
