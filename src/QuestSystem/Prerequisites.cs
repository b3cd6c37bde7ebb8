/*
 * Quest prerequisites that round-trip through definition XML and can be sent as SmartFox
 * SFSObjects. The base class holds a key and writes the concrete class's full name into the XML.
 * CreateFromDefinitionXML reads that name back, instantiates the class and lets the override fill
 * in its fields. Item and level prerequisites add their own attributes, and their SFSObject form
 * carries a short type tag instead of a class name.
 */
using Sfs2X.Entities.Data;
using System;

namespace QuestSystem
{
	public abstract class BaseQuestPrerequisite
	{
		public const string NodeName = "prereq";
		
		protected const string TypePropertyName = "type";
		private const string KeyPropertyName = "key";

		public BaseQuestPrerequisite()
		{
			this.Key = string.Empty;
		}

		public string Key { get; protected set; }

		protected virtual void FromDefinitionXML(XMLNode node)
		{
			if (node == null)
			{
				return;
			}

			// A missing key attribute leaves Key empty rather than null.
			this.Key = node.GetString(KeyPropertyName, string.Empty);
		}

		public virtual XMLNode ToDefinitionXML()
		{
			XMLNode defNode = new XMLNode(NodeName);
			
			defNode.SetAttribute(KeyPropertyName, this.Key);
			// Stores the runtime class name that CreateFromDefinitionXML resolves with
			// Type.GetType; renaming or moving a subclass changes this value and stops previously
			// written XML from loading.
			defNode.SetAttribute(TypePropertyName, this.GetType().FullName);
			
			return defNode;
		}

		public static BaseQuestPrerequisite CreateFromDefinitionXML(XMLNode node)
		{
			if (node == null)
			{
				return null;
			}

			// Each subclass needs a public parameterless constructor for Activator.CreateInstance.
			// FromDefinitionXML is then called on the new instance, so the override fills in its
			// own fields after the key.
			Type type = Type.GetType(node.GetString(TypePropertyName));
			BaseQuestPrerequisite obj = (BaseQuestPrerequisite)Activator.CreateInstance(type);
			obj.FromDefinitionXML(node);
			return obj;
		}

		/// <summary>
		/// The base writes only the key. Each subclass adds its tag, "item" or "level", under the
		/// same type property name the XML uses for the class name.
		/// </summary>
		public virtual SFSObject ToDefinitionSFSObject()
		{
			SFSObject defObj = new SFSObject();
			defObj.PutUtfString(KeyPropertyName, this.Key);
			
			return defObj;
		}
	}

	/// <summary>
	/// Requires a quantity of a given item; ItemKey stays null until the constructor or XML sets
	/// it.
	/// </summary>
	public class ItemPrerequisite : BaseQuestPrerequisite
	{
		private const string ItemKeyPropertyName = "prerequisiteItemId";
		private const string ItemAmountPropertyName = "quantity";

		public ItemPrerequisite()
		{
			this.ItemKey = null;
			this.ItemAmount = 0;
		}

		public ItemPrerequisite(string key, string itemKey, int itemAmount)
		{
			this.Key = key;
			this.ItemKey = itemKey;
			this.ItemAmount = itemAmount;
		}

		public string ItemKey { get; private set; }

		public int ItemAmount { get; private set; }

		protected override void FromDefinitionXML(XMLNode node)
		{
			base.FromDefinitionXML(node);

			this.ItemKey = node.GetString(ItemKeyPropertyName);
			// A null result from GetInteger becomes a quantity of 0.
			this.ItemAmount = node.GetInteger(ItemAmountPropertyName) ?? 0;
		}

		public override XMLNode ToDefinitionXML()
		{
			XMLNode defNode = base.ToDefinitionXML();
			defNode.SetAttribute(ItemKeyPropertyName, this.ItemKey);
			defNode.SetAttribute(ItemAmountPropertyName, this.ItemAmount.ToString());
			return defNode;
		}

		public override SFSObject ToDefinitionSFSObject()
		{
			SFSObject defObj = base.ToDefinitionSFSObject();
			defObj.PutUtfString(TypePropertyName, "item");
			defObj.PutUtfString(ItemKeyPropertyName, this.ItemKey);
			defObj.PutInt(ItemAmountPropertyName, this.ItemAmount);

			return defObj;
		}
	}

	/// <summary>
	/// Requires a character level id, which is 0 when absent from the XML.
	/// </summary>
	public class LevelPrerequisite : BaseQuestPrerequisite
	{
		private const string CharLevelIdPropertyName = "prerequisiteCharLevelId";

		public LevelPrerequisite()
		{
			this.CharLevelId = 0;
		}

		public LevelPrerequisite(string key, int charLevelId)
		{
			this.Key = key;
			this.CharLevelId = charLevelId;
		}

		public int CharLevelId { get; private set; }

		protected override void FromDefinitionXML(XMLNode node)
		{
			base.FromDefinitionXML(node);

			this.CharLevelId = node.GetInteger(CharLevelIdPropertyName) ?? 0;
		}

		public override XMLNode ToDefinitionXML()
		{
			XMLNode defNode = base.ToDefinitionXML();
			defNode.SetAttribute(CharLevelIdPropertyName, this.CharLevelId.ToString());
			return defNode;
		}

		public override SFSObject ToDefinitionSFSObject()
		{
			SFSObject defObj = base.ToDefinitionSFSObject();
			defObj.PutUtfString(TypePropertyName, "level");
			defObj.PutInt(CharLevelIdPropertyName, this.CharLevelId);
			
			return defObj;
		}
	}
}
