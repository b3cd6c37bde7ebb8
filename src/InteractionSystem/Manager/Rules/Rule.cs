using System;
using System.Collections.Generic;
using UnityEngine;

namespace InteractionSystem.Manager.Rules
{
	/// <summary>
	/// A room rule over a group of props, from a &lt;rule&gt; node of the room config's &lt;rules&gt;:
	/// &lt;rule type="Limit" key="PostBox" limit="1" state="Full" resetState="Default"/&gt;.
	/// A Limit rule covers the props with rule="Limit" and typeForLimitRule equal to its key: when
	/// one of them enters the limited state and more than limit are in it, the ones that entered it
	/// earliest go back to resetState. The player's own &lt;rule&gt; nodes may change limit and state.
	/// </summary>
	public class Rule : MonoBehaviour
	{
		public PropRuleType ruleType = PropRuleType.NoRule;
		public string key;
		public int limit = 1;
		public string limitedState;
		public string resetState = "Default";

		private List<Prop> props = new List<Prop>();
		// Props in the limited state, oldest first.
		private List<Prop> inLimitedState = new List<Prop>();

		public static Rule FromXML(XMLNode node, GameObject go)
		{
			PropRuleType type;
			string typeName = node.GetString("type");
			string key = node.GetString("key");
			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(typeName) || !Enum.TryParse(typeName, true, out type) || type == PropRuleType.NoRule)
			{
				Debug.LogError("[Rule] Invalid rule node " + node.ToString());
				UnityEngine.Object.Destroy(go);
				return null;
			}

			Rule rule = go.AddComponent<Rule>();
			rule.ruleType = type;
			rule.key = key;
			rule.limit = node.GetInteger("limit", 1);
			rule.limitedState = node.GetString("state");
			rule.resetState = node.GetString("resetState", "Default");
			go.name = "Rule_" + type + "_" + key;
			return rule;
		}

		public bool Covers(Prop prop)
		{
			return prop != null && prop.ruleTypeToFollow == ruleType && prop.typeForLimitRule == key;
		}

		public void AddProp(Prop prop)
		{
			if (props.Contains(prop))
				return;

			props.Add(prop);
			OnPropStateChanged(prop);
		}

		public void UpdateFromUserXml(XMLNode node)
		{
			limit = node.GetInteger("limit", limit);
			limitedState = node.GetString("state", limitedState);
		}

		public void OnPropStateChanged(Prop prop)
		{
			props.RemoveAll(p => p == null);
			inLimitedState.RemoveAll(p => p == null || p.stateMachine.CurrentState == null || p.stateMachine.CurrentState.StateName != limitedState);

			if (prop == null || !props.Contains(prop) || prop.stateMachine.CurrentState == null)
				return;
			if (prop.stateMachine.CurrentState.StateName != limitedState || inLimitedState.Contains(prop))
				return;

			inLimitedState.Add(prop);
			while (inLimitedState.Count > Mathf.Max(0, limit))
			{
				Prop oldest = inLimitedState[0];
				inLimitedState.RemoveAt(0);
				oldest.ChangeState(resetState);
			}
		}
	}
}
