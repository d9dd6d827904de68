/*
 * Pairs an item with a count, plus a currentValue that Unity does not serialize; the shorter
 * constructors leave currentValue at zero, and the shortest also leaves count at zero.
 */
using UnityEngine;
using System;

[Serializable]
public sealed class ShInventoryItem {
	public ShItem item;
	public int count;
	[NonSerialized]
	public int currentValue;

	public ShInventoryItem(ShItem item, int count, int currentValue){
		this.item = item;
		this.count = count;
		this.currentValue = currentValue;
	}
	public ShInventoryItem(ShItem item, int count){
		this.item = item;
		this.count = count;
	}
	public ShInventoryItem(ShItem item){
		this.item = item;
		this.count = 0;
	}
}
