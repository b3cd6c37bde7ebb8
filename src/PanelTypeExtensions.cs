/*
 * Maps each PanelType value to the panel component type that represents it. ShowGamePanel and
 * ShowNonModalGamePanel pass the result straight to UIGamePanelManager, so the case chosen here
 * decides which panel a click opens. Most values have their own type. The RA entries resolve
 * mostly to types in the EvleNex namespace. Any value without a case throws NotSupportedException,
 * so a new PanelType needs a case added before a button can use it.
 */
using System;

public static class PanelTypeExtensions
{
	/// <summary>
	/// Callers use the returned Type as a key for the panel manager, so two enum values returning
	/// the same type open the same panel.
	/// </summary>
	public static Type ToType(this PanelType panelType)
	{
		switch (panelType)
		{
			case PanelType.Crafting:
				return typeof(UICraftingPanel);
			case PanelType.ItemGet:
				return typeof(UIItemGetPanel);
			case PanelType.ItemGetSmall:
				return typeof(UIItemGetSmallPanel);
			case PanelType.ItemDescription:
				return typeof(UIItemDescriptionPanel);
			case PanelType.LevelUp:
				return typeof(UILevelUpPanel);
			case PanelType.Map:
				return typeof(UIMapPanel);
			case PanelType.CustomizationPanel:
				return typeof(WardrobeManagerPanel);
			case PanelType.BattleUI:
				return typeof(Battle.UIBattlePanel);
			case PanelType.BattleWin:
				return typeof(UIBattleWinPanel);
			case PanelType.BattleLose:
				return typeof(UIBattleLosePanel);
			case PanelType.BattleWeaponInfo:
				return typeof (BattleUIWeaponInfo);
			case PanelType.BattlePlayerInfo:
				return typeof (BattleUIPlayerInfo);
			case PanelType.SideQuest:
				return typeof(UISideQuestPanel);
			case PanelType.SideQuestComplete:
				return typeof(UISideQuestCompletePanel);
            case PanelType.RecipeBoard:
                return typeof(UIRecipeBoardPanel);
            case PanelType.MissionBoard:
                return typeof(UIJobBoardPanel);
			// GenericNotification and GenericConfirmation both resolve to
			// GenericConfirmationPanel, so at the type level the two cannot be told apart.
			case PanelType.GenericNotification:
				return typeof(GenericConfirmationPanel);
			case PanelType.GenericConfirmation:
				return typeof(GenericConfirmationPanel);
			case PanelType.Feedback:
				return typeof(FeedbackPanel);
			case PanelType.Options:
				return typeof(OptionsPanel);
			case PanelType.ChangeServerPanel:
				return typeof(ChangeServerPanel);
			case PanelType.AccountActivation:
				return typeof(AccountActivationPanel);
			case PanelType.GetMembership:
				return typeof(GetMembershipPanel);
			case PanelType.Store:
				return typeof(StorePanel);
			case PanelType.Payment:
				return typeof(PaymentPanel);
			case PanelType.PaymentFeedback:
				return typeof(PaymentFeedbackPanel);
			case PanelType.PlayerInfoPanel:
				return typeof(UIPlayerInfoPanel);
			case PanelType.Dialog:
				return typeof(UIDialogPanel);
			case PanelType.Banter:
				return typeof(UIBanterPanel);
			case PanelType.ChatInputPanel:
				return typeof(UIChatPanel);
			case PanelType.NpcIntroSplash:
				return typeof(UINpcSplashPanel);
			case PanelType.EpisodePaywall:
				return typeof(UIEpisodePaywallPanel);
			case PanelType.EpisodeTeaser:
				return typeof(UIEpisodeTeaserPanel);
			case PanelType.EpisodeTransition:
				return typeof(UIEpisodeTransitionPanel);
			case PanelType.RAComparisonEnginePanel:
				return typeof(EvleNex.ComparisonEnginePanelController);
			case PanelType.RAActionLearningPanel:
				return typeof(EvleNex.ActionLearningPanel);
			case PanelType.RALearningMachinePanel:
				return typeof(EvleNex.LearningMachineController);
			case PanelType.RAFictionEnginePanel:
				return typeof(FictionEnginePanel);
			case PanelType.RAActivityCompletePanel:
				return typeof(EvleNex.ActivityCompletePanel);
			case PanelType.RAThemeMachinePanel:
				return typeof(EvleNex.ThemeMachineController);
			case PanelType.RAPostmansJournalPanel:
				return typeof(EvleNex.PostmansJournalController);
			case PanelType.RABibleReader:
				return typeof(EvleNex.BibleWindowController);
			case PanelType.RACallToActionPanel:
				return typeof(EvleNex.CallToActionPanel);

			// Reached for any enum value not listed above, including values added to PanelType
			// later.
			default:
				throw new NotSupportedException();
		}
	}
}
