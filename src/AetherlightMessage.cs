/// <summary>
/// Members carry explicit codes and are listed out of numeric order. Matching is by value, so
/// reordering is harmless, but changing a number changes which code maps to the member.
/// </summary>
public enum AetherlightMessage
{
    /// <summary>
    /// Player is a social restricted player
    /// </summary>
    NoChatAccess = 1086,

    /// <summary>
    /// Email is not verified
    /// </summary>
    NotVerified = 1087,


    /// <summary>
    /// Feedback message was too short
    /// </summary>
    FeedbackTooShort = 1043,

    /// <summary>
    /// Feedback successfully sent
    /// </summary>
    SentFeedback = 1023,
    
    /// <summary>
    /// Reset account has been requested notification
    /// </summary>
    ResetAccountNotice = 1034,

    /// <summary>
    /// LerpToRoom completed without success
    /// </summary>
    FailedTransition = 4025,

    /// <summary>
    /// Battle does not contain anybody for you to battle
    /// </summary>
    UnenterableBattle = 4046,

    /// <summary>
    /// The system has kicked you out for being idle for too long
    /// </summary>
    IdleTimeout = 4013,

    /// <summary>
    /// SmartFoxServer has forbidden the player from creating another connection
    /// </summary>
    SmartFoxForbidden = 8030,
    
    /// <summary>
    /// The connection to smartfox was dropped
    /// </summary>
    SmartFoxConnectionLost = 8034,
    
    /// <summary>
    /// The internet connection appears to have been lost
    /// </summary>
    NoNetwork = 8042
}
