using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ExeQ;
using Requests;
using InteractionSystem.Manager.Rules;

namespace InteractionSystem.Manager
{
	/// <summary>
	/// Holds the room configs the client has loaded (room, user and quest parts, keyed by room
	/// config key), the dialogues of each prop type and the rules of the current room, and sends the
	/// player's prop changes to the server. Props are named by path: RoomKey.PropKey.
	/// </summary>
	public class PropManager : Singleton<PropManager>
	{
		private Dictionary<string, XMLNode> roomConfigs = new Dictionary<string, XMLNode>();
		private Dictionary<string, XMLNode> userConfigs = new Dictionary<string, XMLNode>();
		private Dictionary<string, XMLNode> questConfigs = new Dictionary<string, XMLNode>();
		private Dictionary<string, List<ExecutionGraph>> dialogues = new Dictionary<string, List<ExecutionGraph>>();
		private List<Rule> rules = new List<Rule>();

		#region Room configs

		public void CacheRoomConfig(string roomKey, XMLNode roomConfig, XMLNode userConfig, XMLNode questConfig)
		{
			roomConfigs[roomKey] = roomConfig;
			userConfigs[roomKey] = userConfig;
			questConfigs[roomKey] = questConfig;
		}

		public void CacheQuestRoomConfig(string roomKey, XMLNode questConfig)
		{
			questConfigs[roomKey] = questConfig;
		}

		/// <summary>
		/// The config node of the prop at path (room config first, then the room's quest props);
		/// null when that room is not loaded or has no such prop.
		/// </summary>
		public XMLNode GetCachedProp(string path)
		{
			string roomKey, propKey;
			if (!SplitPath(path, out roomKey, out propKey))
			{
				return null;
			}

			XMLNode node = FindPropNode(roomConfigs, roomKey, propKey);
			if (node == null)
			{
				node = FindPropNode(questConfigs, roomKey, propKey);
			}
			return node;
		}

		#endregion

		#region Prop updates

		public void UpdateProp(string path, string state)
		{
			PropUpdate update = new PropUpdate();
			update.PropPath = path;
			update.NewState = state;
			SendPropUpdate(update);
		}

		public void UpdateProp(string path, bool isActive)
		{
			PropUpdate update = new PropUpdate();
			update.PropPath = path;
			update.NewIsActive = isActive;
			SendPropUpdate(update);
		}

		public UpdateUserPropElement CreateUpdatePropTransactionElement()
		{
			return new UpdateUserPropElement(ApplyPropUpdate);
		}

		public UpdateUserRoomElement CreateUpdateRoomTransactionElement()
		{
			return new UpdateUserRoomElement(delegate(RoomUpdate update) {
				if (string.IsNullOrEmpty(update.RoomKey))
				{
					return false;
				}
				userConfigs[update.RoomKey] = string.IsNullOrEmpty(update.UserDetailsXml) ? new XMLNode() : Xml.XMLNodeHandler.convert(update.UserDetailsXml);
				return true;
			});
		}

		/// <summary>
		/// Forgets the player's changes to a room: the server gets an empty user config for it.
		/// </summary>
		public void DebugResetRoom(string roomKey)
		{
			RoomUpdate update = new RoomUpdate();
			update.RoomKey = roomKey;
			update.UserDetailsXml = new XMLNode("room").ToString();

			UpdateUserRoomElement element = CreateUpdateRoomTransactionElement();
			if (element.Apply(update))
			{
				Singleton<RequestManager>.Instance.UserTransactionStack.Add(Singleton<GameCore>.Instance.SmartFox, element);
			}
		}

		private void SendPropUpdate(PropUpdate update)
		{
			string roomKey, propKey;
			if (!SplitPath(update.PropPath, out roomKey, out propKey))
			{
				Debug.LogError("[PropManager] Prop path must be RoomKey.PropKey, not [" + update.PropPath + "]");
				return;
			}

			UpdateUserPropElement element = CreateUpdatePropTransactionElement();
			if (!element.Apply(update))
			{
				return;
			}
			Singleton<RequestManager>.Instance.UserTransactionStack.Add(Singleton<GameCore>.Instance.SmartFox, element);
		}

		/// <summary>
		/// Writes the change into the cached config and, when the prop's room is the current one,
		/// into the live prop.
		/// </summary>
		private bool ApplyPropUpdate(PropUpdate update)
		{
			string roomKey, propKey;
			if (!SplitPath(update.PropPath, out roomKey, out propKey))
			{
				return false;
			}

			XMLNode node = GetCachedProp(update.PropPath);
			if (node != null)
			{
				if (update.NewState != null)
				{
					node.SetAttribute("state", update.NewState);
				}
				if (update.NewIsActive != null)
				{
					node.SetAttribute("isActive", update.NewIsActive.Value ? "true" : "false");
				}
			}

			ExplorableRoomLogic room = ExplorableRoomLogic.instance;
			if (room != null && room.RoomConfigKey == roomKey)
			{
				if (update.NewIsActive != null)
				{
					room.ChangePropActive(propKey, update.NewIsActive.Value);
				}
				Prop live = room.FindProp(propKey);
				if (update.NewState != null && live != null && live.stateMachine.ChangeState(update.NewState))
				{
					OnPropStateChanged(live);
				}
			}
			return true;
		}

		#endregion

		#region Dialogue

		public void CacheDialogue(string propType, ExecutionGraph graph)
		{
			List<ExecutionGraph> list;
			if (!dialogues.TryGetValue(propType, out list))
			{
				list = new List<ExecutionGraph>();
				dialogues[propType] = list;
			}
			list.Add(graph);
		}

		/// <summary>
		/// The dialogue of a prop type for the item the player used on it (graph key = item key); with
		/// no item, the prop's graph without a key. Null when there is none.
		/// </summary>
		public ExecutionGraph GetDialogue(string propType, string itemKey)
		{
			List<ExecutionGraph> list;
			if (propType == null || !dialogues.TryGetValue(propType, out list))
			{
				return null;
			}

			foreach (ExecutionGraph graph in list)
			{
				if (string.IsNullOrEmpty(itemKey) ? string.IsNullOrEmpty(graph.graphKey) : graph.graphKey == itemKey)
				{
					return graph;
				}
			}
			return null;
		}

		public void ClearDialogue()
		{
			dialogues.Clear();
		}

		#endregion

		#region Rules

		public void ClearRules()
		{
			foreach (Rule rule in rules)
			{
				if (rule != null)
				{
					Destroy(rule.gameObject);
				}
			}
			rules.Clear();
		}

		public void AddRules(List<Rule> newRules)
		{
			foreach (Rule rule in newRules)
			{
				if (rule != null && !rules.Contains(rule))
				{
					rules.Add(rule);
				}
			}
		}

		public void AddPropToRule(Prop prop)
		{
			Rule rule = FindRule(prop);
			if (rule == null)
			{
				Debug.LogWarning("[PropManager] No " + prop.ruleTypeToFollow + " rule [" + prop.typeForLimitRule + "] for prop " + prop.Path);
				return;
			}
			rule.AddProp(prop);
		}

		/// <summary>
		/// A &lt;rule type=".." key=".."/&gt; node of the player's room config: applies its settings to
		/// the room rule of that type and key.
		/// </summary>
		public void UpdateRuleFromUserXml(XMLNode node)
		{
			foreach (Rule rule in rules)
			{
				if (rule != null && rule.key == node.GetString("key") && string.Equals(rule.ruleType.ToString(), node.GetString("type"), System.StringComparison.OrdinalIgnoreCase))
				{
					rule.UpdateFromUserXml(node);
				}
			}
		}

		public void OnPropStateChanged(Prop prop)
		{
			Rule rule = FindRule(prop);
			if (rule != null)
			{
				rule.OnPropStateChanged(prop);
			}
		}

		private Rule FindRule(Prop prop)
		{
			foreach (Rule rule in rules)
			{
				if (rule != null && rule.Covers(prop))
				{
					return rule;
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		/// The live props of one type (prefab name) in the current explorable room.
		/// </summary>
		public List<Prop> GetAllPropsInExplorableRoom(string propType)
		{
			if (ExplorableRoomLogic.instance == null)
			{
				return new List<Prop>();
			}
			return ExplorableRoomLogic.instance.GetAllProps(propType);
		}

		public void DumpAllPropData()
		{
			StringBuilder builder = new StringBuilder();
			foreach (KeyValuePair<string, XMLNode> room in roomConfigs)
			{
				builder.AppendLine("[PropManager] Room " + room.Key);
				AppendProps(builder, room.Value);
				XMLNode quest;
				if (questConfigs.TryGetValue(room.Key, out quest))
				{
					AppendProps(builder, quest);
				}
			}
			foreach (Rule rule in rules)
			{
				if (rule != null)
				{
					builder.AppendLine("  rule " + rule.ruleType + " " + rule.key + " limit=" + rule.limit + " state=" + rule.limitedState);
				}
			}
			Debug.Log(builder.ToString());
		}

		private static void AppendProps(StringBuilder builder, XMLNode config)
		{
			if (config == null)
			{
				return;
			}
			foreach (XMLNode prop in config.GetNodesOfType("prop"))
			{
				builder.AppendLine("  " + prop.GetString("key") + " state=" + prop.GetString("state", "Default") + " isActive=" + prop.GetBoolean("isActive", true));
			}
		}

		private static XMLNode FindPropNode(Dictionary<string, XMLNode> configs, string roomKey, string propKey)
		{
			XMLNode config;
			if (!configs.TryGetValue(roomKey, out config) || config == null)
			{
				return null;
			}
			foreach (XMLNode node in config.GetNodesOfType("prop"))
			{
				if (node.GetString("key") == propKey)
				{
					return node;
				}
			}
			return null;
		}

		private static bool SplitPath(string path, out string roomKey, out string propKey)
		{
			roomKey = null;
			propKey = null;
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			int dot = path.IndexOf('.');
			if (dot <= 0 || dot == path.Length - 1)
			{
				return false;
			}
			roomKey = path.Substring(0, dot);
			propKey = path.Substring(dot + 1);
			return true;
		}
	}
}
