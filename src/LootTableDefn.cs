/*
 * Serializable loot table definition with a list of Loot entries. ToDetailsXML writes a details
 * node with one loot child per entry in list order, with every value as a string and bools written
 * as True or False.
 */
using System;
using System.Collections.Generic;

[Serializable]
	public class LootTableDefn
	{
		public string key;
		public string name;
		public List<Loot> lootData = new List<Loot>();
		public struct Loot
		{
			public string itemId;
			public int itemQuantity;
			public int itemWeight;
			public bool isRare;
			public bool isOneTime;
			public bool isGuaranteed;
		}

		public XMLNode ToDetailsXML()
		{
			XMLNode detailsNode = new XMLNode("details");

			bool userSaved = false;
			for (int i = 0; i < lootData.Count; i++)
			{
				var lootNode = new XMLNode("loot");
				lootNode.SetAttribute("item", lootData[i].itemId);
				lootNode.SetAttribute("quant", lootData[i].itemQuantity.ToString());
				lootNode.SetAttribute("weight", lootData[i].itemWeight.ToString());
				lootNode.SetAttribute("rare", lootData[i].isRare.ToString());
				lootNode.SetAttribute("oneTime", lootData[i].isOneTime.ToString());
				lootNode.SetAttribute("isGuaranteed", lootData[i].isGuaranteed.ToString());

				detailsNode.AddNode(lootNode);
				
				// userSaved becomes True when at least one entry is rare; an empty list gives
				// False.
				if (lootData[i].isRare)
				{
					userSaved = true;
				}
			}
			
			detailsNode.SetAttribute("userSaved", userSaved.ToString());
			return detailsNode;
		}
}
