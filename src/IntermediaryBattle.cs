/*
 * Steers the battle tutorial from battle state names and opened panels, keyed on the tutorial's
 * teachingBattle step. StateChanged points the tutorial helpers at a target for the current step
 * and turns them off at round end, spinner close and attacks. On the win state it unsubscribes,
 * advances steps 0 and 2, and clears the banter and HUD flags. HandlePanelShow advances steps 1
 * and 2 when the expected info panel opens, then unsubscribes.
 */
using UnityEngine;
using Battle;

public class IntermediaryBattle : MonoBehaviour 
{
	public TutorialManager tutorialManager;
	/// <summary>
	/// Offset given to the tutorial target when step 1 points at the enemy combatant.
	/// </summary>
	public Vector3 automatonOffset = new Vector3 (36.2f,109.3f,0f);

	/// <summary>
	/// Read live from the tutorial manager on each access.
	/// </summary>
	private int currentState {
		get {
			return tutorialManager.teachingBattle;
		}
	}

	/// <summary>
	/// StateChanged compares raw strings with these names, and also handles
	/// "ShowingWinBattleState", which has no member here.
	/// </summary>
	public enum BattleState
	{
		InRoundState,
		EndingRoundState,
		SpinnerShow,
		SpinnerClose,
		PlayerAttacks,
		LeavingBattleState

	}

	/// <summary>
	/// Overwrites any inspector-assigned manager with the HUD's tutorial.
	/// </summary>
	void Start()
	{
		tutorialManager = UIGamePanelManager.Instance.TheHUD.UITutorial;
	}

	public void StateChanged(string s)
	{
        
		if (s == "InRoundState") {
			
			Debug.Log("InRoundState "+s +" "+currentState);

			// Step 0 aims the weapon drag at the first living enemy after 3 s. Step 1 targets that
			// enemy with automatonOffset, not as an attack. Step 2 targets the weapon category.
			switch (currentState) {
			case 0:
				CombatantViewController enemy = FetchEnemy ();
				GameObject g = enemy != null ? enemy.gameObject : null;

				if (g != null) {
					tutorialManager.SetInventoryDragTarget (Item.ItemCategory.Weapon, g, delay:3f);
				}
				break;
			case 1:
				CombatantViewController automaton = FetchEnemy ();
				GameObject h = automaton != null ? automaton.gameObject : null;
				if(h!=null){
				tutorialManager.SetTarget (h,isAttackingEnemies:false,offset:automatonOffset);
				}
				
				break;
			case 2:
				
				tutorialManager.SetTarget(Item.ItemCategory.Weapon,1f,Vector3.zero,string.Empty,false,false);
			break;
			}
		} else if (s == "EndingRoundState") {
			switch (currentState) {
			case 0:
				UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff ();
				tutorialManager.switchOnTapHelper (false);
			break;
			}
		} else if (s =="SpinnerShow") {
			switch (currentState) {
			case 0:	
			case 1:
                    UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(new Vector3(150,-59),3f);
                    Debug.Log("setting target to vector3 zero");
			break;
			}
		} else if (s == "SpinnerClose") {
			tutorialManager.switchOnTapHelper (false);
			UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff ();
			UIGamePanelManager.Instance.TheHUD.UITutorial.switchOnTapHelper (false);
		} else if (s=="PlayerAttacks") {
			tutorialManager.switchOnTapHelper(false);
		} else if (s=="ShowingWinBattleState") {
			UIGamePanelManager.Instance.TheHUD.UITutorial.switchOnTapHelper(false);
			UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff ();
			BattleRoomLogic.Instance.stateChanged -= tutorialManager.intermediaryBattle.StateChanged;

			// Steps 0 and 2 advance on winning; step 1 advances in HandlePanelShow.
			if(currentState == 0 || currentState == 2){
				UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle++;
			}
			if(UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBanterInteraction) {
				UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBanterInteraction = false;
			}
			if(UIGamePanelManager.Instance.TheHUD.UITutorial.teachingHUDInteraction) {
				UIGamePanelManager.Instance.TheHUD.UITutorial.teachingHUDInteraction = false;
			}
		}
	}

	public void HandlePanelShow(UIGamePanel panel)
	{
		Debug.Log ("Panel show");
		if (tutorialManager.teachingBattle ==1) {
			if (panel is BattleUIEnemyInfo) {
				Debug.Log ("player opened enemy info, advancing");
				UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle = tutorialManager.teachingBattle + 1;
				UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff();
				UIGamePanelManager.Instance.TheHUD.UITutorial.switchOnTapHelper(false);
				BattleRoomLogic.Instance.stateChanged -= tutorialManager.intermediaryBattle.StateChanged;
				Debug.Log ("Unsubscribing");


			} 

		} else if (tutorialManager.teachingBattle == 2) {
			if (panel is UIItemDescriptionPanel) {
				Debug.Log ("player opened weapon info, advancing");

				// Example: from step 2 this assignment gives 3 and the later increment gives 4.
				UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle = tutorialManager.teachingBattle + 1;
				UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.SetHelperStateOff();
				UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.ShowPointer(false);
				BattleRoomLogic.Instance.stateChanged -= tutorialManager.intermediaryBattle.StateChanged;
				UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle++;
			}
		}
	}

	/// <summary>
	/// Returns the first non-ally living combatant in hierarchy order, or null if there is none.
	/// </summary>
	private CombatantViewController FetchEnemy()
	{
		CombatantViewController[] all = BattleRoomLogic.Instance.GetComponentsInChildren <CombatantViewController>();
		foreach (CombatantViewController cvc in all) {
			if(!cvc.IsAlly && cvc.IsAlive){
				return cvc;
			}
		}
		return null;

	}
}
