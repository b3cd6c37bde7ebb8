using UnityEngine;

/// <summary>
/// Music condition that triggers when this component is enabled.
/// </summary>
public class MusicConditionOnEnable : MusicCondition {

	protected override void Initialise() {
		// Runs once bundles are ready. The first OnEnable comes before that.
		TriggerConditionMet();
		base.Initialise();
	}

	private void OnEnable() {
		// Re-enabling triggers again, and disabling always fails the condition.
		if (playlist != null) {
			TriggerConditionMet();
		}
	}

	private void OnDisable() {
		TriggerConditionFail();
	}
}
