using System;
using UnityEngine;
using Bundles;
using InteractionSystem.Manager;
using InteractionSystem.Manager.Rules;

/// <summary>
/// A stateful object of an explorable room, spawned from a prop node of the room config:
/// key, prefab, state, isActive, rule, typeForLimitRule and a &lt;trans&gt; child for its place.
/// Its path (RoomKey.PropKey) is how the prop manager and the server know it.
/// </summary>
public class Prop : MonoBehaviour
{
	public string propKey;
	public string prefabName;
	public string roomKey;

	/// <summary>
	/// Where the player stands to use the prop; without one the player stands in front of it.
	/// </summary>
	public Transform customInteractionPoint;

	public PropRuleType ruleTypeToFollow = PropRuleType.NoRule;
	public string typeForLimitRule;

	[SerializeField]
	private bool isInteractive = true;

	private PropStateMachine cachedStateMachine;

	public bool IsInteractive
	{
		get { return isInteractive; }
		set { isInteractive = value; }
	}

	public string Path
	{
		get { return roomKey + "." + propKey; }
	}

	public PropStateMachine stateMachine
	{
		get
		{
			if (cachedStateMachine == null)
			{
				cachedStateMachine = FindStateMachine(transform);
				if (cachedStateMachine == null)
				{
					cachedStateMachine = gameObject.AddComponent<PropStateMachine>();
					cachedStateMachine.childrenAreStates = false;
				}
			}
			return cachedStateMachine;
		}
	}

	public AIPlayer Ai
	{
		get { return GetComponent<AIPlayer>(); }
	}

	/// <summary>
	/// The character behind an NPC prop (keys starting with "NPC"); null for other props.
	/// </summary>
	public AIPlayer Npc
	{
		get { return (propKey != null && propKey.StartsWith("NPC")) ? Ai : null; }
	}

	public static BundleKey CreateBundleKey(string prefab)
	{
		if (string.IsNullOrEmpty(prefab))
		{
			return null;
		}
		return new BundleKey(BundleType.Prop, prefab);
	}

	/// <summary>
	/// Puts the prop's object (the copy that BundleManager.GetSingleAsset made of the bundle's
	/// prefab) under root and sets it up from its config node. Returns null when the object has no
	/// Prop on its root.
	/// </summary>
	public static Prop InitialiseWithUserXml(Transform root, GameObject prefab, XMLNode node, string roomConfigKey)
	{
		if (prefab == null || prefab.GetComponent<Prop>() == null)
		{
			return null;
		}

		GameObject go = prefab;
		go.transform.parent = root;
		XMLNode trans = node.GetFirstNodeOfType("trans");
		if (trans != null)
		{
			GameObjectUtil.XMLToTrans(trans, go.transform);
		}

		Prop prop = go.GetComponent<Prop>();
		prop.propKey = node.GetString("key");
		prop.prefabName = node.GetString("prefab");
		prop.roomKey = roomConfigKey;
		go.name = prop.propKey;

		string rule = node.GetString("rule");
		PropRuleType ruleType;
		if (!string.IsNullOrEmpty(rule) && Enum.TryParse(rule, true, out ruleType))
		{
			prop.ruleTypeToFollow = ruleType;
		}
		else
		{
			prop.ruleTypeToFollow = PropRuleType.NoRule;
		}
		prop.typeForLimitRule = node.GetString("typeForLimitRule");

		prop.stateMachine.Initialise(node.GetString("state"));
		return prop;
	}

	/// <summary>
	/// Moves the prop to stateName and stores the change for the player (when the prop came from a
	/// room config). Changing to the current state does nothing.
	/// </summary>
	public void ChangeState(string stateName)
	{
		if (stateMachine.CurrentState != null && stateMachine.CurrentState.StateName == stateName)
		{
			return;
		}

		if (!stateMachine.ChangeState(stateName))
		{
			return;
		}

		if (!string.IsNullOrEmpty(roomKey) && !string.IsNullOrEmpty(propKey))
		{
			PropManager.Instance.UpdateProp(Path, stateName);
		}

		if (ruleTypeToFollow != PropRuleType.NoRule)
		{
			PropManager.Instance.OnPropStateChanged(this);
		}
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}

	private static PropStateMachine FindStateMachine(Transform t)
	{
		PropStateMachine machine = t.GetComponent<PropStateMachine>();
		if (machine != null)
		{
			return machine;
		}
		foreach (Transform child in t)
		{
			machine = FindStateMachine(child);
			if (machine != null)
			{
				return machine;
			}
		}
		return null;
	}
}
