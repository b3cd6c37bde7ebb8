/*
 * Holds one user's item: its key, a clamped count, seen and member flags, and an optional details
 * XML node. FromXML and ToXML move it to and from a uitem element, defn loads the item definition
 * from ItemManager on first use, and ToSFSItemChange builds a SmartFox change object from loose
 * values.
 */
using System;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Item
{
	[Serializable]
	public class UserItem
	{
		private const string ItemKeyVarName = "ITEM_KEY";
		private const string CountVarName = "COUNT";
		private const string IsSeenVarName = "IS_SEEN";
		private const string DetailsVarName = "DETAILS";
		
		public string ItemKey;
		public int Max;
		public bool IsSeen;
		public bool MemberOnly;
		
		private int _count;
		private XMLNode _details;
		private ItemDefn itemDefn;
		
		public UserItem() 
		{}

		/// <summary>
		/// Goes through the Count setter, but with no definition and no Max yet only the negative
		/// clamp applies: an amount of -2 stores 0.
		/// </summary>
		public UserItem(string key, int amount = 0) : this() 
		{
			ItemKey = key;
			Count = amount;
		}

		public UserItem(ItemDefn item) : this()
		{
			ItemKey = item.key;
			itemDefn = item;
		}

		/// <summary>
		/// Copies _count directly, skipping the clamping, and shares the same details node instead
		/// of cloning it.
		/// </summary>
		public UserItem (UserItem ui) : this()
		{
			ItemKey = ui.ItemKey;
			Max = ui.Max;
			IsSeen = ui.IsSeen;
			MemberOnly = ui.MemberOnly;
			_count = ui._count;
			_details = ui._details;
			itemDefn = ui.itemDefn;
		}
	
		public void FromXML(XMLNode itemNode)
		{
			ItemKey = itemNode.Attributes["itemkey"];
			// Count is set before Max, so its clamp uses the Max held before this call.
			Count = itemNode.GetInteger("count", 0);
			Max = itemNode.GetInteger("max", 0);
			IsSeen = itemNode.GetBoolean("isSeen", false);
			MemberOnly = itemNode.GetBoolean("memberonly", false);
			_details = itemNode.GetFirstNodeOfType("details");
		}

		/// <summary>
		/// MemberOnly is not written, and max and isSeen are written only when set, so FromXML
		/// restores them to their defaults.
		/// </summary>
		public XMLNode ToXML()
		{
			var n = new XMLNode();
			n.ElementName = "uitem";

			n.SetAttribute("itemkey", ItemKey);
			n.SetAttribute("count", Count.ToString());
			if(Max > 0)
				n.SetAttribute("max", Max.ToString());
			if (IsSeen)
				n.SetAttribute("isSeen", IsSeen.ToString());
			if (_details != null)
				n.AddNode(_details);

			return n;
		}

		public int Count
		{
			get { return _count; }
			set
			{
				_count = value;

				// Each check tests the incoming value, so the last matching rule wins: a
				// definition max of 10, Max 5 and value 8 give 5, and value -3 gives 0.
				if(itemDefn != null && value > itemDefn.maxAmount)
					_count = itemDefn.maxAmount;
				if(Max > 0 && value > Max)
					_count = Max;
				if(value < 0)
					_count = 0;
			}
		}

		public ItemDefn defn
		{
			get
			{
				if(itemDefn == null && !string.IsNullOrEmpty(ItemKey))
					itemDefn = ItemManager.Instance.GetItemDefinition(ItemKey);
				return itemDefn;
			}
		}

		public XMLNode Details
		{
			get
			{
				// Reading Details creates and keeps an empty node, so after ToString even an item
				// without details writes one in ToXML.
				if(_details == null)
					_details = new XMLNode("details");
				return _details;
			}
		}

		/// <summary>
		/// Replaces the UserItem._details with the contents of the supplied XMLNode.
		/// </summary>
		/// <param name="n">The new Details, completely replacing the old one.</param>
		public void SetDetails(XMLNode n)
		{
			_details = n;
		}

		public bool HasTag(string tag)
		{
			// Goes through defn, which stays null when ItemKey is empty.
			return defn.HasTag(tag);
		}

		public static ISFSObject ToSFSItemChange(string itemKey, int count, bool? isSeen = null, XMLNode details = null)
		{
			if (string.IsNullOrEmpty(itemKey))
			{
				return null;
			}
			
			var userItem = new SFSObject();

			userItem.PutUtfString(ItemKeyVarName, itemKey);
			userItem.PutInt(CountVarName, count);
			
			if (isSeen != null)
			{
				userItem.PutBool(IsSeenVarName, isSeen.Value);
			}

			if (details != null)
			{
				userItem.PutUtfString(DetailsVarName, details.ToString());
			}

			return userItem;
		}

		public override string ToString()
		{
			return string.Format("Key={0}, Count={1}, IsSeen={2}, Details={3}", 
				ItemKey, 
				Count, 
				IsSeen,
				Details.ToString()
			);
		}
	}
}
