/*
 * Holds one item definition read from an XML item node, plus helpers that build bundle keys for
 * the item's icon, media and popup assets. FromXML fills the public fields from the node's
 * attributes and its optional details child. It keeps that child so flags such as gender and popup
 * are read from it on demand. ToXML builds a new item node, writes some values back into the same
 * details node, and attaches it. The static helpers build and classify BundleKeys by a subtype
 * made of a three-letter prefix and an optional separator-plus-gender suffix.
 */
using System.Collections.Generic;
using System;

using Bundles;
using Battle;

namespace Item
{
	[Serializable]
	public class ItemDefn
	{
		/// <summary>
		/// Element and attribute names for the item XML and its details node.
		/// </summary>
		public const string DetailsNodeName = "details";
		public const string DescriptionNodeName = "desc";
		public const string TagsAttributeName = "tags";
		public const string RecipeNodeName = "recipe";
		public const string RecipeIngredientNodeName = "ing";	// Should match a RecipeDefn node name
		public const string RAChapterAttributeName = "chpkey";
		public const string QuestKeyAttributeName = "qkey";
		public const string OrderValueAttributeName = "order";
		public const string JunkValueAttributeName = "junk";
		public const string HiddenAttributeName = "hide";
		public const string CanTargetFriendlyAttributeName = "tfriend";
		public const string CanTargetEnemyAttributeName = "tenemy";
		
		// Caching designed to partition into sets so that can purge.
		private const string IconBundleKeySubtypePrefix = "ICN";
		private const string MediaBundleKeySubtypePrefix = "MDA";
		private const string PopupBundleKeySubtypePrefix = "POP";
		private const string BundleKeySubtypeSeparator = "_";
		
		/// <summary>
		/// Stays null until FromXML finds a details child or the details property creates an empty
		/// one. The getters read it without creating it, so an item with no details reports false
		/// for IsGendered and HasPopup.
		/// </summary>
		private XMLNode _details = null;
		
		public string key;
		public string name;
		public string description;
		public ItemCategory category;
		public string subCategory;
		public string tags;		// User application specified tags
		public string soundKey;// The sound will play after PlayUI
		public int maxAmount;
		public bool memberOnly;
		public bool IsUsableInBattle;
		public int orderValue;
		public int junkValue;
		public bool isHidden;
		/// <summary>
		/// Set only by FromXML from a behaviour child of details, and exposed read-only through
		/// BattleBehaviour.
		/// </summary>
		private ItemBehaviourDefn battleBehaviour;
		
		public bool IsGendered
		{
			get{ return _details == null ?  false		: _details.GetBoolean("gen",false); }
			// Setting goes through details, which creates the node when needed, so writing a value
			// always leaves a details node in place.
			set{ details.SetAttribute("gen",value.ToString()); }
		}
		
		public bool HasPopup
		{
			get
			{
				return _details == null ?  false		: _details.GetBoolean("popup",false );
			}
		}
		
		public ItemBehaviourDefn BattleBehaviour
		{
			get { return battleBehaviour; }
		}
		
		public XMLNode details
		{
			// Creates an empty node named by DetailsNodeName on first access, so setters and ToXML
			// always have a node to write into.
			get { if (_details == null) { _details = new XMLNode(DetailsNodeName); } return _details; }
			set { _details = value; }
		}
		
		public bool HasTag( string tag )
		{
			if( tags == null )
				return false;
			// Matches any substring of the whole tags string, so "ice" matches tags
			// "fire,icefire". A null tags string gives false.
			return tags.Contains(tag);
		}
		
		#region Subtype format utility methods
		
		public static bool IsIconBundleKey(BundleKey key)
		{
			if(key==null || string.IsNullOrEmpty(key.Subtype))
				return false;
			// The comparison is ordinal, so the prefix test is case-sensitive. A subtype of the
			// prefix plus a gender suffix still counts as an icon key.
			return key.Subtype.StartsWith(IconBundleKeySubtypePrefix,StringComparison.Ordinal);
		}
		
		public static bool IsMediaBundleKey(BundleKey key)
		{
			if(key==null || string.IsNullOrEmpty(key.Subtype))
				return false;
			return key.Subtype.StartsWith(MediaBundleKeySubtypePrefix,StringComparison.Ordinal);
		}
		
		public static bool IsPopupBundleKey( BundleKey key )
		{
			if(key==null || string.IsNullOrEmpty(key.Subtype))
				return false;
			return key.Subtype.StartsWith(PopupBundleKeySubtypePrefix,StringComparison.Ordinal);
		}
		
		public static Gender GetGenderOfBundleKey(BundleKey key)
		{
			if(key==null || string.IsNullOrEmpty(key.Subtype))
				return null;
			// Tests for the separator followed by the Gender's string form, so a subtype built by
			// CreateIconBundleKey with FEMALE yields FEMALE. An ungendered subtype yields null.
			if(key.Subtype.EndsWith(BundleKeySubtypeSeparator+Gender.FEMALE,StringComparison.Ordinal))
				return Gender.FEMALE;
			else if(key.Subtype.EndsWith(BundleKeySubtypeSeparator+Gender.MALE,StringComparison.Ordinal))
				return Gender.MALE;
			return null;
		}
		
		public static BundleKey CreateIconBundleKey(string itemKey, bool isGendered = false, Gender gender = null)
		{
			if (string.IsNullOrEmpty(itemKey))
				return null;
			// Strips the recipe suffix so "Sword_Recipe" gets the same key base as "Sword". Media
			// keys below keep the full item key.
			string keyBase = RemoveRecipeSuffix(itemKey);
			// A gender suffix is added only when isGendered is true and gender is non-null.
			// Otherwise the subtype is the bare prefix.
			if(isGendered && gender!=null)
				return new BundleKey(BundleType.Item,keyBase,IconBundleKeySubtypePrefix+BundleKeySubtypeSeparator+gender);
			else
				return new BundleKey(BundleType.Item,keyBase,IconBundleKeySubtypePrefix);
		}
		
		public static BundleKey CreateMediaBundleKey(string itemKey, bool isGendered = false, Gender gender = null)
		{
			if (string.IsNullOrEmpty(itemKey))
				return null;
			if(isGendered && gender!=null)
				return new BundleKey(BundleType.Item,itemKey,MediaBundleKeySubtypePrefix+BundleKeySubtypeSeparator+gender);
			else
				return new BundleKey(BundleType.Item,itemKey,MediaBundleKeySubtypePrefix);
		}
		
		public static BundleKey CreatePopupBundleKey(string itemKey)
		{
			if (string.IsNullOrEmpty(itemKey))
				return null;
			return new BundleKey(BundleType.Item,itemKey,PopupBundleKeySubtypePrefix);
		}
		
		public static bool CheckIfRecipe(string r)
		{
			// Compares the result of GetLast with 7, the length of "_Recipe", against that suffix.
			string recipeCheck = Utils.GetLast(r, 7);
			if (recipeCheck.CompareTo("_Recipe") == 0)
			{
				return true;
			}
			return false;
		}
		
		public static string RemoveRecipeSuffix(string r)
		{
			// Removes every occurrence, not only a trailing one, so "A_RecipeB" becomes "AB".
			r = r.Replace("_Recipe", string.Empty);
			return r;
		}
		
		#endregion

		#region Serialization
		public void FromXML( XMLNode itemNode)
		{
			key = itemNode.GetString("key");
			name = itemNode.GetTextNode("name");
			// A missing or empty cat attribute defaults to Currency. Otherwise the text is parsed
			// as an ItemCategory.
			category = string.IsNullOrEmpty( itemNode.GetString("cat")) ? ItemCategory.Currency : (ItemCategory)StringUtil.ParseEnum<ItemCategory>(itemNode.GetString("cat"));
			subCategory = itemNode.GetString("subcat");
			// max defaults to 1 when absent.
			maxAmount = itemNode.GetInteger("max", 1);
			memberOnly = itemNode.GetBoolean("memberOnly", false);
			
			// Replaces any earlier details node. When the item has none, _details becomes null and
			// the fields set inside the block below keep their previous values.
			_details = itemNode.GetFirstNodeOfType( DetailsNodeName );
			if(_details!=null)
			{
				description = _details.GetTextNode(DescriptionNodeName);
				tags = _details.GetAttribute(TagsAttributeName);
				
				battleBehaviour = BaseBehaviourDefn.FromXml<ItemBehaviourDefn>(_details.GetFirstNodeOfType( "behaviour" ));
				soundKey = _details.GetAttribute( "soundKey" );
				// Absent junk and order attributes become 0 through GetValueOrDefault.
				junkValue = _details.GetInteger(JunkValueAttributeName).GetValueOrDefault();
				orderValue = _details.GetInteger(OrderValueAttributeName).GetValueOrDefault();
				isHidden = _details.GetBoolean(HiddenAttributeName,false);
				IsUsableInBattle = _details.GetBoolean("isUsableInBattle", false );
			}
		}

		public XMLNode ToXML()
		{
			XMLNode itemNode = new XMLNode("item");
			itemNode.SetAttribute("key", key);
			itemNode.AddTextNode("name", name);
			itemNode.SetAttribute("cat", this.category.ToString());
			itemNode.SetAttribute("subcat", subCategory);
			// Written through the details property, which may create the node, before that node is
			// attached below.
			details.SetAttribute("soundKey", soundKey);
			itemNode.SetAttribute("max" , maxAmount.ToString());
			itemNode.SetAttribute("memberOnly", memberOnly.ToString());

			// This is always written, so a loaded details node takes the current value.
			details.SetAttribute("isUsableInBattle", IsUsableInBattle.ToString());

			// Attached last, after every details attribute has been set.
			itemNode.AddNode(details);

			return itemNode;
		}
		#endregion
	}
}
