/*
 * Thin wrapper that passes activity data and the finished flag to the FictionEngineConstructor
 * found among its children on each call, and opens the journal panel through the panel manager.
 */
using EvleNex;

public class FictionEnginePanel : UIGamePanel
{    
    public void ShowEngine(FictionEngineData activityData)
    {
        FictionEngineConstructor fec = GetComponentInChildren<FictionEngineConstructor>();
        fec.ParseData(activityData);
    }
    
    public void SetCompletedState(bool isFinished)
    {
        FictionEngineConstructor fec = GetComponentInChildren<FictionEngineConstructor>();
        fec.SetCompletedState(isFinished);
    }

    public void ShowPostmansJournal()
    {
        PostmansJournalController journal = UIGamePanelManager.Instance.Show<EvleNex.PostmansJournalController>();
    }
}
