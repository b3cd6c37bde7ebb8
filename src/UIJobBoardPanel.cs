using BaseCode.Extensions;
using InteractionSystem;
using QuestSystem;
using System.Collections.Generic;

/// <summary>
/// UI script for the job boards in London
/// </summary>
public class UIJobBoardPanel : UIBoardPanel
{
    /// <summary>
    /// Shows the panel and switches the HUD to mission board mode
    /// </summary>
    public override void Show()
    {
        base.Show();
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.MissionBoard;
    }

    /// <summary>
    /// Gets the intial set of quests
    /// </summary>
    protected override void GetQuests(int count, List<Quest> ignoreQuests = null)
    {
        int locationEnum = EnumExtensions.GetEnumValueForName(GameCore.Instance.CurrentRoom, typeof(Quest.SideQuestJobBoardLocation));
        // A room name that matches no SideQuestJobBoardLocation value gives -1 and is sent as
        // location 0. The quests that come back go to ProcessQuests.
        TAExtensionRequestUtility.GetJobBoardSideQuests(GameCore.Instance.SmartFox, count, locationEnum == -1 ? 0 : locationEnum, ignoreQuests, response => this.ProcessQuests(response));
    }
}
