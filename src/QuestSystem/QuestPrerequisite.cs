/*
 * Defines a prerequisite that names another quest by key, and carries that key through both
 * definition forms: XML reading and writing add the prerequisiteQuestId attribute to the base
 * fields, while the SFSObject form also puts the type name quest.
 */
using Sfs2X.Entities.Data;

namespace QuestSystem
{
	/// <summary>
	/// Another quest that must be complete before this one is offered.
	/// </summary>
	public class QuestPrerequisite : BaseQuestPrerequisite
	{
		private const string QuestKeyPropertyName = "prerequisiteQuestId";

		/// <summary>
		/// QuestKey stays null until FromDefinitionXML reads it from a node.
		/// </summary>
		public QuestPrerequisite()
		{
			this.QuestKey = null;
		}

		public QuestPrerequisite(string key, string questKey)
		{
			this.Key = key;
			this.QuestKey = questKey;
		}

		public string QuestKey { get; private set; }

		protected override void FromDefinitionXML(XMLNode node)
		{
			base.FromDefinitionXML(node);

			this.QuestKey = node.GetString(QuestKeyPropertyName);
		}

		public override XMLNode ToDefinitionXML()
		{
			XMLNode defNode = base.ToDefinitionXML();
			defNode.SetAttribute(QuestKeyPropertyName, this.QuestKey);
			return defNode;
		}

		public override SFSObject ToDefinitionSFSObject()
		{
			SFSObject defObj = base.ToDefinitionSFSObject();
			defObj.PutUtfString(TypePropertyName, "quest");
			defObj.PutUtfString(QuestKeyPropertyName, this.QuestKey);

			return defObj;
		}
	}
}
