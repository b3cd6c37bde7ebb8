/// <summary>
/// List of all PageTypes
/// </summary>
public enum PageType
{
    /// <summary>
    /// Login is 0 and the default. Values follow declaration order up to Activate at 6.
    /// </summary>
    Login,
    AccessKey,
    Customize,
    AgeCheck,
	Signup,
    ForgotPassword,
    Activate
}

/// <summary>
/// @deprecated use a panel's class type instead, only use PanelType enum
/// where absolutely necessary (eg. specifying panel type in an inspector)
/// </summary>
[System.ObsoleteAttribute("Use a panel's class type instead, only use this where absolutely necessary (eg. specifying panel type in an inspector)")]
public enum PanelType
{
    /// <summary>
    /// Explicit values leave gaps: 1, 6, 8, 9, 15, 18, 32, 38 and 52 are unused. Stored numbers
    /// survive reordering but not renumbering.
    /// </summary>
    Crafting = 0,
    Options = 2,
    Settings = 3,
    ItemGet = 4,
    ItemGetSmall = 5,
    Map = 7,
    BattleWin = 10,
    BattleLose = 11,
    BattleEnemyInfo = 12,
    BattleWeaponInfo = 13,
    BattlePlayerInfo = 14,
    Dialog = 16,
    BattleUI = 17,
    GenericNotification = 19,
    Banter = 20,
    ItemDescription = 21,
    LevelUp = 22,
    SideQuest = 23,
    SideQuestComplete = 24,
    Feedback = 25,
    ChatInputPanel = 26,
    GetMembership = 27,
    Store = 28,
    Payment = 29,
    PaymentFeedback = 30,
    NpcIntroSplash = 31,
    RAComparisonEnginePanel = 33,
    RAActivityCompletePanel = 34,
    RAActionLearningPanel = 35,
    /// <summary>
    /// RALearningMachinePanel (41) and RABibleReader (42) are declared before Menu (36), so
    /// declaration order is not numeric order.
    /// </summary>
    RALearningMachinePanel = 41,
	RABibleReader = 42,
    Menu = 36,
	CustomizationPanel = 37,
	RecipeBoard = 39,
    MissionBoard = 40,
	PlayerInfoPanel = 43,
    ChangeServerPanel = 44,
    GenericConfirmation = 45,
    AccountActivation = 46,
    RAFictionEnginePanel = 47,
    RAPostmansJournalPanel = 48, // Myst page assembling activity
    RAThemeMachinePanel = 49,
    RACallToActionPanel = 50,
    EpisodeTeaser = 51,
    EpisodePaywall = 53,
    EpisodeTransition = 54      // The transition panel that swooshes the screen left/right between stuff
}
