/*
 * Drives the login scene: it moves between menu pages, logs players in, signs them up, activates
 * accounts and checks access keys, talking to the server through the SmartFox client held by the
 * GameCore singleton. Start subscribes to GameCore status, message, login and admin events, and
 * OnGameStatusUpdate reacts to each connection status by reconnecting, showing errors or, after a
 * login to the Login zone, checking for and downloading new asset bundles. Most server actions
 * first go through LoginToLoginZoneAndDoCoroutine, which waits until the client is logged in and
 * then runs the action, such as a signup request or a login to the game zone.
 * EnterNetworkSensitiveMode and the doICareAboutDisconnection, isSilentlyReconnecting and
 * isDownloadingContent flags decide when network buttons are locked and when disconnections are
 * reported. One message label shows status text, and an error shown there stays until it is
 * cleared.
 */
using UnityEngine;
using System.Collections;
using System;
using Sfs2X;
using Sfs2X.Util;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;
using Sfs2X.Core;
using Bundles;
using SimpleJSON;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Colour applied to the message label for errors; the label's own starting colour is saved in
    /// Awake and restored for ordinary messages.
    /// </summary>
    [SerializeField] private Color errorMessageColor = Color.red;
    [SerializeField] private UILabel messageLabel;

    public PageHandler Pages;

    public CustomizeAvatarScript customiseUI;

    const string stringSigningUp = "Signing up...";
    const string stringActivating = "Activating...";

    const string stringLogInSuccessful = "Log in successful!";
    const string stringSignupSuccessful = "Sign up successful!";
    const string stringActivationSuccessful = "Activation successful!";

    const string stringLogInFailed = "Log in failed.";
    const string stringSignupFailed = "Sign up failed.";
    const string stringActivationFailed = "Activation failed";

    const string stringSentPasswordSuccessful = "A new password has been sent to your email!";

    /// <summary>
    /// CMD_ACTIVATE is both the request name Activate sends and the cmd value OnActivate waits for
    /// in the response.
    /// </summary>
    const string CMD_SUBMIT = "$SignUp.Submit";
    const string CMD_ACTIVATE = "$SignUp.Activate";
    const string CMD_RECOVER = "$SignUp.Recover";
    const string CMD_RESENDEMAIL = "$SignUp.ResendEmail";

    [SerializeField] private GameObject fullscreenBlocker;
    [SerializeField] private GenericNotificationPanel loginNotificationPrefab;
    [SerializeField] private OptionsPanel loginOptionsPrefab;
    [SerializeField] private CodeRedeemPanel codeRedeemPanelPrefab;
    [SerializeField] private UIInput ageInput;
    /// <summary>
    /// Ages up to and including this value make the email field prompt for a parent's address; see
    /// TryParseAge.
    /// </summary>
    [SerializeField] private int maxAgeToUseParentsEmailAddress = 13;
    /// <summary>
    /// These prompt strings also act as markers: TryParseAge only rewrites the email label while it
    /// is empty or still shows one of them, so an address the player typed is kept.
    /// </summary>
    [SerializeField] private string textToUseParentsEmailAddress = "parent's email here...";
    [SerializeField] private string textToUseEmailAddress = "Enter your email here...";
    [SerializeField] private UILabel emailLabel;

    public string gender = "M";
    public GameObject Avatar;
    [SerializeField] private UIValueTweener avatarTween;
    [SerializeField] private bool earlyAccess;
    [SerializeField] private GameObject loadingAvatarUIParent;

    /// <summary>
    /// Disabled whenever network-sensitive mode is entered and re-enabled when it is left, together
    /// with the server popup.
    /// </summary>
    [SerializeField] private UIButton[] buttonsRequiringNetwork;

    [SerializeField] private UIPopupList serverPopup;

    [SerializeField] private ToastUIController toast;
    [SerializeField] private ProgressToastUIController progressToast;

    public string lastName;
    public string firstName;

    public SignupButton signupButton;

    public TweenAlpha blackFade3d;
    public GameObject movieSequenceObject;
    public GameObject mainMenuCamera;

    public GameObject nextButtonInCustomize;
    public GameObject joinButtonInCustomize;

    [SerializeField] private UILabel versionLabel;

    /// <summary>
    /// Remembered when a game-zone login is sent or a signup starts, then reused for the re-login
    /// after an account reset, registration tracking and avatar creation; betakey is saved by
    /// Authenticate and added to early-access signups.
    /// </summary>
    string username;
    string password;
    string email;
    string betakey;

    /// <summary>
    /// True while the label shows an error; ordinary messages cannot replace it until a null or
    /// empty message clears it.
    /// </summary>
    bool isShowingErrorMessage;
    Color defaultMessageColor;

    /// <summary>
    /// Read from the GameCore singleton on every access.
    /// </summary>
    private Sfs2X.SmartFox SmartFox { get { return Singleton<GameCore>.Instance.SmartFox; } }

    private string MessageText
    {
        get { return messageLabel.text; }
        set
        {
            messageLabel.text = value;
        }
    }

    void Awake()
    {
        // Saved before any message changes the colour, so OnMessageUpdate can restore it after an
        // error.
        defaultMessageColor = messageLabel.color;
        // Starts out reacting to connection status so connection messages and failures are handled
        // from the first status update.
        doICareAboutDisconnection = true;
    }

    void Start()
    {
        GoToPage(PageType.Login);

        // Locks network buttons until the Login-zone login and content check finish; if the client
        // is already disconnected this also asks GameCore to reconnect.
        EnterNetworkSensitiveMode(true);

        Singleton<GameCore>.Instance.OnGameStatusUpdate += OnGameStatusUpdate;
        // Calling the handlers with the current values right after subscribing covers a status or
        // message set before this subscription existed.
        OnGameStatusUpdate(Singleton<GameCore>.Instance.Status);

        Singleton<GameCore>.Instance.OnMessageUpdate += OnMessageUpdate;
        OnMessageUpdate(Singleton<GameCore>.Instance.LastMessage);

        Singleton<GameCore>.Instance.OnLoginResponseEvent.Subscribe(OnLoginResponse);
        Singleton<GameCore>.Instance.OnFirstLoginResponseEvent.Subscribe(OnFirstLoginResponse);

        Singleton<GameCore>.Instance.AdminMessageEvent.Subscribe(OnAdminMessage);

        AvatarListenerAdjustment.Create();

        // Starts the age at 0 and the email prompt at the parent text, matching TryParseAge, where
        // an age of maxAgeToUseParentsEmailAddress or less asks for a parent's address.
        if(emailLabel)
        {
            emailLabel.text = textToUseParentsEmailAddress;
            ageInput.value = 0.ToString();
        }

        if (versionLabel)
        {
            versionLabel.text = "Version: " + Singleton<GameCore>.Instance.gameVersion.ApplicationVersion;
        }
    }
    void OnDestroy()
    {
        // Unsubscribes only when Singleton<GameCore>.IsCreated is true, so teardown does not reach
        // for a GameCore instance that is not there.
        if (Singleton<GameCore>.IsCreated)
        {
            Singleton<GameCore>.Instance.OnFirstLoginResponseEvent.Unsubscribe(OnFirstLoginResponse);
            Singleton<GameCore>.Instance.OnLoginResponseEvent.Unsubscribe(OnLoginResponse);
            Singleton<GameCore>.Instance.AdminMessageEvent.Unsubscribe(OnAdminMessage);

            Singleton<GameCore>.Instance.OnGameStatusUpdate -= OnGameStatusUpdate;
            Singleton<GameCore>.Instance.OnMessageUpdate -= OnMessageUpdate;
        }
    }

    /// <summary>
    /// Only ACCOUNT_RESET is acted on: it blocks the screen, clears the message label and shows a
    /// notice whose confirm callback logs into the game zone again with the stored username and
    /// password.
    /// </summary>
    void OnAdminMessage(string type)
    {
        if (type == "ACCOUNT_RESET")
        {
            if (fullscreenBlocker)
            {
                fullscreenBlocker.SetActive(true);
            }

            if (loginNotificationPrefab)
            {
                OnMessageUpdate();

                GenericNotificationPanel notif = ShowPanel(loginNotificationPrefab, .5f);
                notif.Populate(AetherlightMessage.ResetAccountNotice, () =>
                {
                    StartLoginToAetherlightZone(username, password);
                });
            }
        }
    }

    /// <summary>
    /// Central reaction to GameCore connection status, called by the event and once from Start with
    /// the current status.
    /// </summary>
    void OnGameStatusUpdate(GameStatus status)
    {
        switch (status)
        {
            case GameStatus.StartingUp:
                // On StartingUp this handler itself asks GameCore to initialise and connect.
                Singleton<GameCore>.Instance.InitialiseAndConnect();
                break;
            case GameStatus.Connecting:
                // Connection messages and button locking only happen while the scene is tracking
                // disconnections.
                if (doICareAboutDisconnection)
                {
                    OnMessageUpdate("Connecting to server...");
                    EnterNetworkSensitiveMode(true);
                }
                break;
            case GameStatus.Disconnected:
            case GameStatus.FailedToConnect:
                // Disconnections are not reported while bundles are downloading, so no retry toast
                // appears over the progress toast.
                if (doICareAboutDisconnection && !isDownloadingContent)
                {
                    StartCoroutine(HandleDisconnectionCoroutine());
                }
                break;
            case GameStatus.LoggedIn:
                // Logins made by LoginToLoginZoneAndDoCoroutine set isSilentlyReconnecting, so the
                // content check and unlock run only for other Login-zone logins; reaching the game
                // zone keeps the buttons locked.
                if (SmartFox.CurrentZone == "Login" && !isSilentlyReconnecting)
                {
                    StartCoroutine(OnLoginZoneLoginCoroutine());
                }
                else if (SmartFox.CurrentZone == "Aetherlight")
                {
                    EnterNetworkSensitiveMode(true);
                }
                break;
            case GameStatus.NeedsUpdate:
                // An outdated client keeps the network buttons locked and shows a notice whose
                // button opens the platform's store page or, on other platforms, quits.
                EnterNetworkSensitiveMode(true);
                OnMessageUpdate();

                // The platform is read once so the message text and the button callback take the
                // same branch.
                RuntimePlatform platform = Utils.Platform;
                string platformString;
                switch (platform)
                {
                    case RuntimePlatform.Android:
                        platformString = "visit Google Play";
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        platformString = "visit the App Store";
                        break;
                    default:
                        platformString = "open the launcher";
                        break;
                }

                string message = string.Format("A new version is available! Please {0} to update and continue playing.", platformString);
                GenericNotificationPanel notification = ShowPanel(loginNotificationPrefab, .5f);
                notification.Populate("New Update!", message, "Update", () =>
                {
                    switch (platform)
                    {
                        case RuntimePlatform.Android:
                            Application.OpenURL("market://details?id=com.example.game");
                            break;
                        case RuntimePlatform.IPhonePlayer:
                            Application.OpenURL("itms-apps://itunes.apple.com/app/idAPP_STORE_ID");
                            break;
                        default:
                            // On Windows/desktop client will just quit
                            Singleton<GameCore>.Instance.Quit(true);
                            break;
                    }
                }, false);
                break;

            case GameStatus.ActivationRequired:
                GoToPage(PageType.Activate);
            break;
        }
    }

    /// <summary>
    /// Error messages always show in the error colour and become sticky; a non-error message
    /// replaces the label only when no error is showing or the message is null or empty. Example:
    /// after OnMessageUpdate("Sign up failed.", true), a later OnMessageUpdate("Connecting to
    /// server...") is ignored, while OnMessageUpdate() clears the text and the sticky flag.
    /// </summary>
    public void OnMessageUpdate(string message = null, bool error = false)
    {
        if (error)
        {
            MessageText = message;
            messageLabel.color = errorMessageColor;
            isShowingErrorMessage = true;
        }
        else if (!isShowingErrorMessage || string.IsNullOrEmpty(message))
        {
            MessageText = message;
            messageLabel.color = defaultMessageColor;
            isShowingErrorMessage = false;
        }
    }

    /// <summary>
    /// Starts the fade into the intro movie; the event payload is not used.
    /// </summary>
    void OnFirstLoginResponse(UnityEngine.Object obj)
    {
        ShowMovieSequence();
    }

    /// <summary>
    /// Handles the reply to the game-zone login sent by StartLoginToAetherlightZone.
    /// </summary>
    void OnLoginResponse(LoginResult result)
    {
        if (!result.Success)
        {
            // A failed login unlocks the network buttons so the player can try again.
            EnterNetworkSensitiveMode(false);

            // Error code 43 opens the customise page with the Join button shown in place of Next.
            if (result.errorCode == 43)
            {
                GoToPage(PageType.Customize);
                nextButtonInCustomize.SetActive(false);
                joinButtonInCustomize.SetActive(true);
            }
        }
        else if (result.UserStatus == "TRIAL_ENDED")
        {
            // An account whose trial has ended gets the code redeem panel: a redeemed code starts
            // the game, otherwise the client logs back into the Login zone.
            Log.TrackInfo("MainMenu", "Showing code redeem panel");

            OnMessageUpdate();

            CodeRedeemPanel panel = ShowPanel(codeRedeemPanelPrefab, .5f);
            panel.Populate((bool r) =>
            {
                if (r)
                {
                    Singleton<GameCore>.Instance.StartGame();
                }
                else
                {
                    Singleton<GameCore>.Instance.Login("Login");
                }
            });
        }
    }


    /// <summary>
    /// Unknown pages are logged and return early, leaving pageType, the avatar and the message
    /// untouched.
    /// </summary>
    void GoToPage(PageType page)
    {
        bool found = Pages.GoToPage((int)page);

        if (!found)
        {
            Debug.LogError("[MainMenu] Could not find page " + page + ", ignoring");
            return;
        }

        Log.TrackInfo("MainMenu", "Go to page " + page.ToString());

        pageType = page;

        // Only the customise and signup pages show the avatar preview.
        switch (page)
        {
            case PageType.Customize:
            case PageType.Signup:
                ShowAvatar(true);
                break;
            default:
                ShowAvatar(false);
                break;
        }

        // Every page change also asks for a reconnect if the client has dropped, and the following
        // call clears any message, including an error.
        if (Singleton<GameCore>.Instance.Status == GameStatus.Disconnected)
        {
            Singleton<GameCore>.Instance.ReconnectFromLoginScene();
        }

        OnMessageUpdate();
    }

    /// <summary>
    /// Back from Signup returns to Customize; from any other page it returns to Login and restores
    /// Next and Join to their default visibility.
    /// </summary>
    void GoBack()
    {
        switch (pageType)
        {
            case PageType.Signup:
                GoToPage(PageType.Customize);
                break;
            default:
                GoToPage(PageType.Login);
                nextButtonInCustomize.SetActive(true);
                joinButtonInCustomize.SetActive(false);
                break;
        }
    }
    /// <summary>
    /// Set by each successful GoToPage and read by GoBack.
    /// </summary>
    PageType pageType;

    /// <summary>
    /// Logs in to the Login zone first and then sends the game-zone login with the given
    /// credentials.
    /// </summary>
    public void StartGameOnceLoggedIn(string username, string password)
    {
        StartCoroutine(LoginToLoginZoneAndDoCoroutine(() =>
        {
            StartLoginToAetherlightZone(username, password);
        }));
    }

    /// <summary>
    /// Returns at once if a login is already in progress, waits out any connection attempt, then
    /// reconnects unless already logged in. While it waits, isSilentlyReconnecting stops
    /// OnGameStatusUpdate from running the content check; a FailedToConnect status unlocks the
    /// buttons and aborts without running the action.
    /// </summary>
    IEnumerator LoginToLoginZoneAndDoCoroutine(Action a)
    {
        if (Singleton<GameCore>.Instance.Status == GameStatus.LoggingIn)
        {
            // A second call while a login is pending is dropped, so its action never runs.
            yield break;
        }

        while (Singleton<GameCore>.Instance.Status == GameStatus.Connecting)
        {
            yield return null;
        }

        isSilentlyReconnecting = true;
        EnterNetworkSensitiveMode(true);
        // When the status is already LoggedIn, both loops are skipped and the action runs at once.
        if (Singleton<GameCore>.Instance.Status != GameStatus.LoggedIn)
        {
            Singleton<GameCore>.Instance.ReconnectFromLoginScene();
        }
        while (Singleton<GameCore>.Instance.Status != GameStatus.LoggedIn)
        {
            if (Singleton<GameCore>.Instance.Status == GameStatus.FailedToConnect)
            {
                EnterNetworkSensitiveMode(false);
                isSilentlyReconnecting = false;
                yield break;
            }
            yield return null;
        }
        isSilentlyReconnecting = false;
        a();
    }

    /// <summary>
    /// Clears any error before the attempt; otherwise the same as StartGameOnceLoggedIn.
    /// </summary>
    public void OnLoginButtonPress(string username, string password)
    {
        OnMessageUpdate();

        StartCoroutine(LoginToLoginZoneAndDoCoroutine(() =>
        {
            StartLoginToAetherlightZone(username, password);
        }));
    }

    /// <summary>
    /// Usernames are lower-cased before sending; null or empty ones pass through unchanged. The
    /// credentials are stored only when GameCore reports the request was sent, so a later re-login
    /// uses the last pair actually sent.
    /// </summary>
    void StartLoginToAetherlightZone(string username, string password)
    {
        if (!string.IsNullOrEmpty(username))
        {
            username = username.ToLower();
        }

        bool loginSent = Singleton<GameCore>.Instance.Login("Aetherlight", username, password);
        OnMessageUpdate("Connecting to server...");

        if (loginSent)
        {
            this.username = username;
            this.password = password;
        }
    }

    bool doICareAboutDisconnection;
    bool isDownloadingContent;
    bool isSilentlyReconnecting;

    /// <summary>
    /// Entering locks every network button and the server selector and marks disconnections as
    /// worth reporting; leaving does the reverse. When entering while disconnected it also asks for
    /// a reconnect, unless tryReconnect is true, which HandleDisconnectionCoroutine passes so that
    /// the toast's Retry button decides when to reconnect.
    /// </summary>
    void EnterNetworkSensitiveMode(bool enter, bool tryReconnect = false)
    {
        doICareAboutDisconnection = enter;
        foreach (UIButton b in buttonsRequiringNetwork)
        {
            b.isEnabled = !enter;
        }
        serverPopup.enabled = !enter;

        if (enter && !tryReconnect && Singleton<GameCore>.Instance.Status == GameStatus.Disconnected)
        {
            Singleton<GameCore>.Instance.ReconnectFromLoginScene();
        }
    }

    /// <summary>
    /// The content check and any download finish first; then the message is cleared unless an error
    /// is showing, the buttons unlock and the loading tips instance starts.
    /// </summary>
    IEnumerator OnLoginZoneLoginCoroutine()
    {
        yield return StartCoroutine(CheckForNewContentCoroutine());

        if (!isShowingErrorMessage)
        {
            OnMessageUpdate();
        }

        EnterNetworkSensitiveMode(false);
        LoadingTipsScriptableObject.StartLoadingInstance();
    }

    /// <summary>
    /// Asks GameCore whether the device has network and yields until the callback arrives. With
    /// network the drop is shown as server maintenance, without it as a connection problem. Buttons
    /// stay locked with no automatic reconnect, and the toast's Retry button starts a new connect.
    /// </summary>
    IEnumerator HandleDisconnectionCoroutine()
    {
        bool waiting = true;
        bool hasNetwork = true;
        Singleton<GameCore>.Instance.CheckNetworkAvailability((bool r) =>
        {
            waiting = false;
            hasNetwork = r;
        });

        while (waiting)
        {
            yield return null;
        }

        var message = (hasNetwork) ? "Server is currently undergoing maintenance" : "Please check your internet connection";
        EnterNetworkSensitiveMode(true, true);
        toast.Show(message, "Retry", () => { Singleton<GameCore>.Instance.InitialiseAndConnect(); });
    }

    /// <summary>
    /// Posts a JSON body holding the lower-cased username to the reset-request endpoint under the
    /// configured API URL. Any non-empty WWW error shows a sticky failure; success shows a panel
    /// whose Ok returns to the login page.
    /// </summary>
    public IEnumerator ResetPassword(string username)
    {
        OnMessageUpdate(stringActivating);

        var headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        if (username != null)
        {
            username = username.ToLower();
        }

        var json = new JSONClass();
        json.Add("username", username);

        var www = new WWW(Singleton<GameCore>.Instance.gameVersion.aetherlightApiUrl + "/user/reset-request", System.Text.Encoding.UTF8.GetBytes(json.ToString()), headers);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            GenericNotificationPanel p = ShowPanel(loginNotificationPrefab, .5f);
            p.Populate("Success", "Instructions to reset your password have been sent to your email address, please check your email to continue.", "Ok", () => {
                GoToPage(PageType.Login);
            }, true);
        }
        else
        {
            OnMessageUpdate("Password reset failed", true);
        }
    }

    /// <summary>
    /// Packs the signup fields into the SmartFox object sent with USER_REGISTRATION. AVATAR is only
    /// added when a config is given, while AGE is always written and defaults to 0.
    /// </summary>
    public static SFSObject CreateSignupVars(string username, string characterName, string password, string confirmPassword, string email, string gender, AvatarConfig avatar = null, int age = 0)
    {
        var sfso = new SFSObject();
        sfso.PutUtfString("USERNAME", username);
        sfso.PutUtfString("CHARACTERNAME", characterName);
        sfso.PutUtfString("PASSWORD", password);
        sfso.PutUtfString("CPASSWORD", confirmPassword);
        sfso.PutUtfString("EMAIL", email);
        sfso.PutUtfString("GENDER", gender);
        if (avatar != null)
        {
            sfso.PutUtfString("AVATAR", avatar.ToString());
        }
        sfso.PutInt("AGE", age);

        return sfso;
    }

    /// <summary>
    /// The character name is first and last name joined by a space, e.g. "Anna" and "Lee" give
    /// "Anna Lee". Credentials are stored for the later login and tracking, and the request is sent
    /// once the Login zone is reached; the final message is set immediately, before the coroutine
    /// has sent anything.
    /// </summary>
    public void Signup(string username, string password, string confirmPassword, string email, int age)
    {
        var vars = CreateSignupVars(username, firstName + " " + lastName, password, confirmPassword, email, gender, customiseUI.config, age);

        OnMessageUpdate(stringSigningUp);

        Debug.Log("Sending signup request user:" + username);
        // Early-access signups carry the key saved by Authenticate.
        if (earlyAccess)
        {
            vars.PutUtfString("ACCESSKEY", betakey);
        }

        this.username = username;
        this.password = password;
        this.email = email;

        Debug.Log("Signing up User: " + username);
        StartCoroutine(LoginToLoginZoneAndDoCoroutine(() =>
        {
            StartCoroutine(SignupCoroutine(vars));
        }));

        OnMessageUpdate("Creating your new character...");
    }

    /// <summary>
    /// All extension responses share one event, so the listener checks the cmd and removes itself
    /// only on the USER_REGISTRATION reply. If nothing arrives within 10 seconds of real time, the
    /// signup labels are re-enabled and a reconnect is requested.
    /// </summary>
    IEnumerator SignupCoroutine(ISFSObject vars)
    {
        bool waiting = true;
        EventListenerDelegate onSignup = null;
        onSignup = (evt) =>
        {
            if ((string)evt.Params["cmd"] == "USER_REGISTRATION")
            {
                SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, onSignup);
                OnSignup(evt);
                waiting = false;
            }
        };
        SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, onSignup);
        SmartFox.Send(new ExtensionRequest("USER_REGISTRATION", vars));

        float timeStarted = Time.realtimeSinceStartup;
        while (waiting)
        {
            if(Time.realtimeSinceStartup - timeStarted > 10)
            {
                signupButton.EnableUILabels(true);
                Singleton<GameCore>.Instance.ReconnectFromLoginScene();
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Skin colour is the "sb" colour's r, g and b to two decimals joined by underscores, e.g. 0.8,
    /// 0.65, 0.5 gives "0.80_0.65_0.50". On OK the avatar and chat setting are stored, registration
    /// is tracked and the game-zone login starts with the stored credentials; any other code
    /// unlocks the buttons and shows the server message as an error.
    /// </summary>
    void OnSignup(BaseEvent evt)
    {
        SFSObject res = (SFSObject)evt.Params["params"];

        string result = res.GetUtfString("RESULT_CODE");
        if (result == "OK")
        {
            Singleton<GameCore>.Instance.PlayerAvatarConfig = customiseUI.config;
            Singleton<GameCore>.Instance.ChatEnabled = true;

            string clothing = Singleton<GameCore>.Instance.PlayerAvatarConfig.gender.name;
            Color primary = Singleton<GameCore>.Instance.PlayerAvatarConfig.characterColors.colors["sb"];
            string skinColour = string.Format("{0:F2}_{1:F2}_{2:F2}", primary.r, primary.g, primary.b);

            Singleton<Tracking.TrackingManager>.Instance.OnRegister(username, email);

            Log.TrackEvent("AccountRegister", new Plist
            {
                {"user", username},
                {"email", email},
                {"avatarGender", clothing},
                {"avatarSkinColour", skinColour},
            });
            Log.TrackGA("UserRegistration");
            Log.TrackGA("AvatarCreate:Gender:" + clothing);
            Log.TrackGA("AvatarCreate:SkinColour:" + skinColour);

            StartLoginToAetherlightZone(username, password);

        }
        else
        {
            signupButton.EnableUILabels(true);
            EnterNetworkSensitiveMode(false);

            string message = res.GetUtfString("RESULT_MESSAGE");
            Debug.LogError("Error signing up:" + message);
            OnMessageUpdate(message, true);
        }
    }

    /// <summary>
    /// Sends the avatar creation request for the stored username; OnAvatarCreation handles the
    /// reply.
    /// </summary>
    public void CreateAvatar()
    {
        var vars = new SFSObject();
        vars.PutUtfString("USERNAME", username);
        vars.PutUtfString("FIRSTNAME", firstName);
        vars.PutUtfString("LASTNAME", lastName);
        vars.PutUtfString("GENDER", this.gender);
        vars.PutUtfString("AVATAR", customiseUI.config.ToString());
        this.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnAvatarCreation);
        this.SmartFox.Send(new ExtensionRequest("AVATAR_CRTN", vars));
    }

    /// <summary>
    /// Ignores replies for other commands and unregisters itself on the AVATAR_CRTN reply. On OK it
    /// stores the avatar, enables chat and logs into the game zone; otherwise it shows the server
    /// message as an error.
    /// </summary>
    void OnAvatarCreation(BaseEvent evt)
    {
        if ((string)evt.Params["cmd"] != "AVATAR_CRTN")
        {
            return;
        }
        this.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnAvatarCreation);

        ISFSObject res = (SFSObject)evt.Params["params"];

        String result = res.GetUtfString("RESULT_CODE");
        if (result == "OK")
        {
            Singleton<GameCore>.Instance.PlayerAvatarConfig = customiseUI.config;
            Singleton<GameCore>.Instance.ChatEnabled = true;

            StartLoginToAetherlightZone(username, password);
        }
        else
        {
            String message = res.GetUtfString("RESULT_MESSAGE");
            Debug.LogError("Error signing up:" + message);
            OnMessageUpdate(message, true);
        }
    }

    /// <summary>
    /// The listener is added just before the request inside the deferred action, so it is only
    /// registered once the Login zone is reached.
    /// </summary>
    public void Activate(string activationCode)
    {
        Debug.Log("Activating user:" + username);

        StartCoroutine(LoginToLoginZoneAndDoCoroutine(() =>
        {
            OnMessageUpdate(stringActivating);
            var vars = new SFSObject();
            vars.PutUtfString("activation_code", activationCode);

            this.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnActivate);
            this.SmartFox.Send(new ExtensionRequest(CMD_ACTIVATE, vars));
        }));
    }

    /// <summary>
    /// Logs every key of each extension response it receives, then acts only on the activation
    /// command. Success unlocks buttons and returns to login; failure logs the server error and
    /// shows a generic failure message.
    /// </summary>
    public void OnActivate(BaseEvent evt)
    {
        string cmd = (string)evt.Params["cmd"];
        SFSObject responseVars = (SFSObject)evt.Params["params"];

        string[] keys = responseVars.GetKeys();
        foreach (string key in keys)
        {
            Debug.Log(key + " -> " + responseVars.GetData(key).Data.ToString());
        }

        if (cmd == CMD_ACTIVATE)
        {
            this.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnActivate);

            bool success = responseVars.GetBool("success");
            if (success == true)
            {
                Debug.Log("Success, activation achieved");
                EnterNetworkSensitiveMode(false);
                GoToPage(PageType.Login);
            }
            else
            {
                var error = "Error activating code:" + responseVars.GetUtfString("errorMessage");
                Debug.LogError(error);
                OnMessageUpdate(stringActivationFailed, true);
            }
        }
    }

    /// <summary>
    /// Text with any non-digit character fails. Digit-only text is parsed; text int.TryParse
    /// rejects, such as a number too large for int, leaves age 0 and still returns true. As a side
    /// effect, an email label that is empty or still shows a prompt switches prompt by age: with
    /// the default limit 13, age 12 gives the parent prompt and 14 the normal one.
    /// </summary>
    bool TryParseAge(out int age)
    {
        // -1 is what the caller gets when the input or its label is missing.
        age = -1;

        if (!ageInput || !ageInput.label)
        {
            return false;
        }

        var text = ageInput.label.text;

        if (text.Any(c => !Char.IsDigit(c)))
        {
            return false;
        }

        int.TryParse(ageInput.label.text, out age);

        // We set it to the parents one while silently waiting for input
        if (emailLabel)
        {
            if (string.IsNullOrEmpty(emailLabel.text) || emailLabel.text == textToUseParentsEmailAddress || emailLabel.text == textToUseEmailAddress)
            {
                if (age <= maxAgeToUseParentsEmailAddress)
                {
                    emailLabel.text = textToUseParentsEmailAddress;
                }
                else
                {
                    emailLabel.text = textToUseEmailAddress;
                }
                emailLabel.color = Color.white;
            }
        }

        return (age >= 0);
    }

    /// <summary>
    /// Stores the access key for later signup requests and sends it for verification.
    /// </summary>
    public void Authenticate(string key)
    {
        Debug.Log("Sending authentication request.");

        var vars = new SFSObject();
        vars.PutUtfString("ACCESSKEY", key);
        betakey = key;

        this.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnAuthenticate);
        this.SmartFox.Send(new ExtensionRequest("ACCESS_KEY_AUTHENTICATION", vars));
    }

    /// <summary>
    /// On OK it moves on to avatar customisation only if the client is still in the Login zone;
    /// other codes log the server message and show a sticky error.
    /// </summary>
    void OnAuthenticate(BaseEvent evt)
    {
        string cmd = (string)evt.Params["cmd"];
        if (cmd == "ACCESS_KEY_AUTHENTICATION")
        {
            this.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnAuthenticate);
            SFSObject res = (SFSObject)evt.Params["params"];

            string result = res.GetUtfString("RESULT_CODE");
            if (result == "OK")
            {
                if (SmartFox.CurrentZone == "Login")
                {
                    OnSuccessfulAuthentication();
                }
            }
            else
            {
                var message = res.GetUtfString("RESULT_MESSAGE");
                Debug.LogError(message);
                OnMessageUpdate("Access key authentication failed", true);
            }
        }
    }

    /// <summary>
    /// Opens the customise page with a random avatar.
    /// </summary>
    void OnSuccessfulAuthentication()
    {
        GoToPage(PageType.Customize);
        customiseUI.RandomAvatar();
    }

    /// <summary>
    /// Makes repeated first-login responses start the fade only once.
    /// </summary>
    bool isShowingMovieSequence;
    void ShowMovieSequence()
    {
        if (isShowingMovieSequence) { return; }

        isShowingMovieSequence = true;
        blackFade3d.gameObject.SetActive(true);
        blackFade3d.PlayForward();
    }

    /// <summary>
    /// Hides the menu camera and avatar preview and shows the movie object.
    /// </summary>
    public void OnBlackFade()
    {
        mainMenuCamera.SetActive(false);
        ShowAvatar(false);
        movieSequenceObject.SetActive(true);
    }

    public void EndMovieSequence()
    {
        Singleton<GameCore>.Instance.StartGame();
    }

    //Debug Functions//
    public void Debug_DownloadContent()
    {
        StartCoroutine(Debug_DownloadContentCoroutine());
    }

    /// <summary>
    /// Forces the content check regardless of HasCheckedContent, then clears the message and
    /// unlocks the buttons.
    /// </summary>
    IEnumerator Debug_DownloadContentCoroutine()
    {
        yield return StartCoroutine(CheckForNewContentCoroutine(true));
        OnMessageUpdate();
        EnterNetworkSensitiveMode(false);
    }

    //Asset content checking//

    /// <summary>
    /// Whether the content update check has been done (used to prevent it double calling)
    /// </summary>
    static bool HasCheckedContent = false;

    /// <summary>
    /// Unless forced, runs only once per process (HasCheckedContent is static, so it outlives this
    /// component) and only in a content-preload environment. It waits for the bundle manager, asks
    /// it for uncached bundles, downloads any, then marks all bundles cached. Skipped checks still
    /// wait for the bundle manager to initialise, so callers can rely on it afterwards.
    /// </summary>
    IEnumerator CheckForNewContentCoroutine(bool force = false)
    {
        if (force || (!HasCheckedContent && Singleton<GameCore>.Instance.InContentPreloadEnvironment))
        {
            OnMessageUpdate("Checking for new content...");
            EnterNetworkSensitiveMode(true);

            while (!BundleManager.Instance.IsInitialized)
            {
                yield return null;
            }

            bool waiting = true;
            List<BundleKey> uncachedKeys = null;
            float approxMBs = 0;
            bool checkForUncachedOverride = false;

            bool started = BundleManager.Instance.GetUncachedContent((List<BundleKey> keys, float mbs) =>
            {
                uncachedKeys = keys;
                approxMBs = mbs;
                waiting = false;
            }, checkForUncachedOverride);

            // If GetUncachedContent reports it did not start, the callback is not awaited and
            // uncachedKeys stays null, so no download runs.
            while (started && waiting)
            {
                yield return null;
            }

            if (uncachedKeys != null && uncachedKeys.Count > 0)
            {
                yield return StartCoroutine(DownloadBundlesCoroutine(uncachedKeys, approxMBs));
            }

            // Runs even when nothing needed downloading.
            BundleManager.Instance.MarkAllBundlesCached();
            HasCheckedContent = true;
        }
        else
        {
            while (!BundleManager.Instance.IsInitialized)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Downloads the given bundles with a bounded number in flight, updating a progress toast every
    /// 0.05 seconds and tracking start and end events.
    /// </summary>
    IEnumerator DownloadBundlesCoroutine(List<BundleKey> keys, float approxMBs)
    {
        // Estimates under 1 MB are shown as 1, others are truncated, e.g. 0.3 shows 1 and 12.7
        // shows 12.
        int displayMbs = (int)(approxMBs < 1 ? 1 : approxMBs);
        Log.TrackEvent("ContentUpdateStart", new Plist
        {
            { "version", BundleManager.Instance.CurrentConfigVersion },
            { "mbs", displayMbs }
        });

        var updateHandler = progressToast.Show(string.Format("Downloading {0}MB of new content, please wait", displayMbs));

        float progress = 0;
        float mbsComplete = 0;

        Queue<BundleKey> keyQueue = new Queue<BundleKey>(keys);

        float progressPerBundle = 1.0f / (float)keys.Count;
        const int maxSimultaneousDownloads = 20;

        List<BundleKey> currDownloading = new List<BundleKey>();
        List<BundleKey> tempComplete = new List<BundleKey>();

        float startTime = Time.realtimeSinceStartup;
        isDownloadingContent = true;
        // && binds tighter than ||, so the loop continues while keys remain queued, or while
        // bundles are in flight and isDownloadingContent is still true.
        while (isDownloadingContent && currDownloading.Count > 0 || keyQueue.Count > 0)
        {
            float mbsInProgress = 0;
            foreach (BundleKey k in currDownloading)
            {
                mbsInProgress += BundleManager.Instance.GetDownloadProgress(k) * BundleUtility.GetApproxBundleSizeInMBs(k);
            }
            // Finished bundles count their approximate size and in-flight ones their size times
            // fraction done, over the total estimate. Example: 10 MB total, 4 MB finished and one
            // 2 MB bundle half done gives 5/10, shown as 50.0% complete.
            progress = Mathf.Clamp01((mbsComplete + mbsInProgress) / approxMBs);
            updateHandler(string.Format("{0:f1}% complete", progress * 100), progress);

            foreach (BundleKey k in currDownloading)
            {
                // A bundle counts as finished when downloaded, or when it is neither downloaded
                // nor downloading any more.
                if (BundleManager.Instance.IsAssetDownloaded(k) || (!BundleManager.Instance.IsAssetDownloadedOrDownloading(k)))
                {
                    tempComplete.Add(k);
                }
            }

            foreach (BundleKey k in tempComplete)
            {
                currDownloading.Remove(k);
                float size = BundleUtility.GetApproxBundleSizeInMBs(k);
                mbsComplete += size;
                // Each finished bundle is unloaded right after its size is counted.
                BundleManager.Instance.UnloadBundle(k);
            }
            tempComplete.Clear();

            // Starts queued downloads while twenty or fewer are in flight; a key already
            // downloaded, or not downloading after StartDownload, is counted as complete straight
            // away.
            while (currDownloading.Count <= maxSimultaneousDownloads && keyQueue.Count > 0)
            {
                BundleKey nextKey = keyQueue.Dequeue();
                BundleManager.Instance.StartDownload(nextKey, Requests.RequestType.RoomBundle);

                if (BundleManager.Instance.IsAssetDownloaded(nextKey) || (!BundleManager.Instance.IsAssetDownloadedOrDownloading(nextKey)))
                {
                    mbsComplete += BundleUtility.GetApproxBundleSizeInMBs(nextKey);
                }
                else
                {
                    currDownloading.Add(nextKey);
                }
            }

            yield return new WaitForSeconds(0.05f);
        }

        int duration = (int)(Time.realtimeSinceStartup - startTime);
        Log.TrackEvent("ContentUpdateEnd", new Plist
        {
            { "version", BundleManager.Instance.CurrentConfigVersion },
            { "mbs", displayMbs },
            { "duration", duration }
        });

        isDownloadingContent = false;
        progressToast.Hide();
    }

    /// <summary>
    /// isAvatarShowing holds the requested state; waitForAvatar lets a hide cancel a pending
    /// WaitForAvatarCoroutine.
    /// </summary>
    bool isAvatarShowing;
    bool waitForAvatar;
    /// <summary>
    /// Repeated requests for the same state are ignored. Showing waits for the avatar to be ready
    /// before tweening in; hiding cancels any wait and tweens out.
    /// </summary>
    void ShowAvatar(bool show)
    {
        if (isAvatarShowing == show)
        {
            return;
        }

        isAvatarShowing = show;

        if (show)
        {
            StartCoroutine(WaitForAvatarCoroutine());
        }
        else
        {
            waitForAvatar = false;
            avatarTween.PlayReverse();
        }
    }

    /// <summary>
    /// Shows the loading indicator until the avatar is ready or the wait is cancelled, and tweens
    /// in only if it was not cancelled.
    /// </summary>
    IEnumerator WaitForAvatarCoroutine()
    {
        waitForAvatar = true;
        if (loadingAvatarUIParent)
        {
            loadingAvatarUIParent.SetActive(true);
        }

        while (!customiseUI.avatar.Ready && waitForAvatar)
        {
            yield return null;
        }
        if (loadingAvatarUIParent)
        {
            loadingAvatarUIParent.SetActive(false);
        }

        if (waitForAvatar)
        {
            avatarTween.PlayForward();
        }
    }

    public void OnBackButtonPress()
    {
        GoBack();
    }

    /// <summary>
    /// Early access puts the access-key page before customisation.
    /// </summary>
    public void OnSignupButtonPress()
    {
        if(earlyAccess)
        {
            GoToPage(PageType.AccessKey);
        }
        else
        {
            GoToPage(PageType.Customize);
        }
    }

    public void OnForgotPasswordButtonPress()
    {
        GoToPage(PageType.ForgotPassword);
    }

    /// <summary>
    /// A failed parse shows a sticky error; otherwise the signup page opens, and GoToPage clears
    /// the message.
    /// </summary>
    public void OnConfirmAgeButtonPress()
    {
        int age;
        if (!TryParseAge(out age))
        {
            OnMessageUpdate("Please enter your age before continuing", true);
        }
        else
        {
            GoToPage(PageType.Signup);
        }
    }

    /// <summary>
    /// First name must be non-empty ASCII letters only, e.g. "Anna" passes while "Anna Lee" or
    /// "Zoë" fail.
    /// </summary>
    public void OnCustomizeFinishedButtonPress()
    {
        if (string.IsNullOrEmpty(firstName))
        {
            OnMessageUpdate("Please enter first name before continuing", true);
            return;
        }

        if (!Regex.IsMatch(firstName, "^[a-zA-Z]+$"))
        {
            OnMessageUpdate("First name can only contain letters\n(no spaces please)", true);
            return;
        }

        GoToPage(PageType.AgeCheck);
    }

    public void OnPlayerSafetyButtonPress()
    {
        Application.OpenURL("https://game.example/player-safety-guide");
    }

    public void OnEULAButtonPress()
    {
        Application.OpenURL("https://game.example/help/eula");
    }

    public void OnPrivacyPolicyButtonPress()
    {
        Application.OpenURL("https://game.example/privacy-policy");
    }

    public void OnLoginOptionsButtonPress()
    {
        // Does nothing when no options prefab is assigned.
        if (!loginOptionsPrefab) { return; }

        OptionsPanel p = ShowPanel(loginOptionsPrefab);
    }

    public void OnQuitButtonPress()
    {
        Singleton<GameCore>.Instance.Quit();
    }

    /// <summary>
    /// Instantiates the prefab under the menu camera at its origin, scaled uniformly (0.5 for the
    /// notification and code panels here), shows it and returns the instance for the caller to
    /// populate.
    /// </summary>
    T ShowPanel<T>(T prefab, float scale = 1) where T : UIGamePanel
    {
        T p = Instantiate(prefab) as T;
        p.transform.parent = mainMenuCamera.transform;
        p.transform.localPosition = Vector3.zero;
        p.transform.localScale = Vector3.one * scale;
        p.Show();
        return p;
    }
}
