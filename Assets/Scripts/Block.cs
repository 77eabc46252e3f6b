/*
 * Item subtype tagged as a block; the hashtable constructor ignores its argument.
 */
using UnityEngine;
using System.Collections;

public class Block : Item  {

	public Block ()
	{
		itemType = ItemType.Block;
	}
	
	public Block(Hashtable ht)
	{
		itemType = ItemType.Block;
	}
	
	public override Hashtable ToHashtable()
	{
		return base.ToHashtable();
	}
}
