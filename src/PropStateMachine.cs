using System.Collections.Generic;
using UnityEngine;
using InteractionSystem.Triggers;

/// <summary>
/// The states of a prop. Each direct child of this object is a state, named after the child; only
/// the current state's child is active, so only its triggers and actions run. A machine with no
/// state children has one state covering its own object. An unknown state given to Initialise falls
/// back to defaultState, then to the first child.
/// IsInitialised turns true one frame after Initialise, once the first state's objects have started.
/// </summary>
public class PropStateMachine : MonoBehaviour
{
	public class State
	{
		public string StateName { get; private set; }
		public GameObject Root { get; private set; }

		public State(string stateName, GameObject root)
		{
			StateName = stateName;
			Root = root;
		}

		public IEnumerable<Trigger> Triggers
		{
			get { return Root.GetComponentsInChildren<Trigger>(); }
		}
	}

	public string defaultState = "Default";
	/// <summary>
	/// When false, the children are not states (the machine was added to a prop that had none).
	/// </summary>
	public bool childrenAreStates = true;

	private Dictionary<string, State> states;
	private int initialisedFrame = -1;

	public State CurrentState { get; private set; }
	public bool IsInitialised { get; private set; }

	public void Initialise(string stateName)
	{
		states = new Dictionary<string, State>();
		if (childrenAreStates)
		{
			foreach (Transform child in transform)
			{
				states[child.name] = new State(child.name, child.gameObject);
				child.gameObject.SetActive(false);
			}
		}

		IsInitialised = false;
		CurrentState = null;
		if (string.IsNullOrEmpty(stateName))
			stateName = defaultState;
		if (states.Count > 0 && !states.ContainsKey(stateName))
		{
			Debug.LogWarning("[PropStateMachine] " + name + " has no state [" + stateName + "], starting in its default");
			stateName = states.ContainsKey(defaultState) ? defaultState : transform.GetChild(0).name;
		}
		ChangeState(stateName);
		initialisedFrame = Time.frameCount;
	}

	public bool ChangeState(string stateName)
	{
		if (states == null)
		{
			Initialise(stateName);
			return CurrentState != null && CurrentState.StateName == stateName;
		}

		if (CurrentState != null && CurrentState.StateName == stateName)
			return true;

		if (states.Count == 0)
		{
			CurrentState = new State(stateName, gameObject);
			return true;
		}

		State next;
		if (!states.TryGetValue(stateName, out next))
		{
			Debug.LogError("[PropStateMachine] " + name + " has no state [" + stateName + "]");
			return false;
		}

		if (CurrentState != null && CurrentState.Root)
			CurrentState.Root.SetActive(false);
		CurrentState = next;
		next.Root.SetActive(true);
		return true;
	}

	void Start()
	{
		// A prop placed in the scene rather than spawned from the room config starts in its default state.
		if (states == null)
			Initialise(defaultState);
	}

	void LateUpdate()
	{
		if (!IsInitialised && initialisedFrame >= 0 && Time.frameCount > initialisedFrame)
			IsInitialised = true;
	}
}
