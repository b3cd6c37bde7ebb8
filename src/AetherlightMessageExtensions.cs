/// <summary>
/// Turns a message enum value into the parts of a player-facing dialog: body text, severity, title
/// and confirmation button label. Severity is worked out only from the member's numeric value, and
/// both the support line in ToFormattedMessage and the fallback title in ToTitleText depend on it.
/// Title and button look for specific members first and then fall back, so a member with no case
/// still gets a generic body, a severity-based title and "Ok".
/// </summary>
public static class AetherlightMessageExtensions
{
    /// <summary>
    /// A writable static field rather than a const like the other button labels, so code can
    /// reassign it at run time.
    /// </summary>
    static public string QuitButtonText = "Logout";

    public static string ToMessage(this AetherlightMessage m)
    {
        switch (m)
        {
            case AetherlightMessage.NoChatAccess:
                return "Your chat is disabled.";
            case AetherlightMessage.NotVerified:
                return "Your account needs to be verified before you can chat with others.";
            case AetherlightMessage.FeedbackTooShort:
                return "Your message was too short, please try telling us more.";
            case AetherlightMessage.SentFeedback:
                return "You've helped make Aethasia a better place!";
            case AetherlightMessage.ResetAccountNotice:
                return "A lot of things have changed in Aethasia and we have had to reset your character so you can discover and enjoy them. Have fun!";
            case AetherlightMessage.FailedTransition:
                return "That area isn't available right now. Sorry about that.";
            case AetherlightMessage.UnenterableBattle:
                return "You can't help with that fight. Sorry about that.";
            case AetherlightMessage.IdleTimeout:
                return "Looks like you stopped playing for a while there. Please reconnect.";
            case AetherlightMessage.SmartFoxForbidden:
                return "You can't connect to our server.";
            case AetherlightMessage.SmartFoxConnectionLost:
                return "We're winding the springs on our server. Try again later.";
            case AetherlightMessage.NoNetwork:
                return "The game can't connect. Have you checked your internet for fog?";
            // Reached by any member without a case here, and by any integer cast to the enum that
            // matches no member.
            default:
                return "Encountered unknown error.";
        }
    }

    public static AetherlightMessageType ToMessageType(this AetherlightMessage m)
    {
        // Bands are checked from the top down, so each lower bound is inclusive: 8000 and above is
        // MajorError, 4000 to 7999 MinorError, 2000 to 3999 Warning, and anything below 2000,
        // negatives included, is Info. For example, 4500 fails the first test and passes the
        // second, giving MinorError.
        int id = (int)m;
        if (id >= 8000)
        {
            return AetherlightMessageType.MajorError;
        }
        else if (id >= 4000)
        {
            return AetherlightMessageType.MinorError;
        }
        else if (id >= 2000)
        {
            return AetherlightMessageType.Warning;
        }
        return AetherlightMessageType.Info;
    }

    public static bool RequiresAdditionalSupport(this AetherlightMessageType t)
    {
        // Only MajorError qualifies; ToFormattedMessage uses this to decide whether to append the
        // support line.
        return t == AetherlightMessageType.MajorError;
    }

    public static string ToFormattedMessage(this AetherlightMessage m)
    {
        string message = FormatMessage(m.ToMessage());

        // For a member valued 8000 or more, the result is the body, a newline, then
        // AdditionalSupportMessage. Any other member gets the body alone.
        if (m.ToMessageType().RequiresAdditionalSupport())
        {
            message += string.Format("\n{0}", AdditionalSupportMessage);
        }

        return message;
    }

    public static string FormatMessage(string message)
    {
        // Returns the text unchanged. ToFormattedMessage passes every body through here before the
        // support line is added.
        return message;
    }

    public const string AdditionalSupportMessage = "For additional support, please visit www.game-support.example.";

    public static string ToTitleText(this AetherlightMessage e)
    {
        switch (e)
        {
            case AetherlightMessage.SentFeedback:
                return "Thanks";

            case AetherlightMessage.FeedbackTooShort:
            case AetherlightMessage.NoChatAccess:
            case AetherlightMessage.SmartFoxForbidden:
            case AetherlightMessage.SmartFoxConnectionLost:
                return "Sorry";

            case AetherlightMessage.ResetAccountNotice:
                return "Attention";

            default:
                // Members not matched above fall through to the severity-based title below.
                break;
        }

        // FailedTransition, for example, has no case above, so its title is "Uhoh" when its value
        // is 2000 or more and "Hey there" when it is below.
        switch (e.ToMessageType())
        {
            case AetherlightMessageType.Warning:
            case AetherlightMessageType.MinorError:
            case AetherlightMessageType.MajorError:
                return "Uhoh";

            default:
                return "Hey there";
        }
    }

    public const string BackTransitionButtonText = "Back";
    public const string ReconnectButtonText = "Retry";
    public const string ConnectButtonText = "Connect";

    public static string ToConfirmationButtonText(this AetherlightMessage e)
    {
        switch (e)
        {
            case AetherlightMessage.FailedTransition:
            case AetherlightMessage.UnenterableBattle:
                return BackTransitionButtonText;
            case AetherlightMessage.IdleTimeout:
                return ConnectButtonText;
            case AetherlightMessage.SmartFoxConnectionLost:
            case AetherlightMessage.NoNetwork:
                return ReconnectButtonText;
            default:
                break;
        }

        // Every member without a case above gets this literal, which is not one of the button
        // constants.
        return "Ok";
    }
}
