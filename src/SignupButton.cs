/*
 * Runs the signup form: it reads its inputs, checks password lengths locally and asks the server
 * to validate the username and email. Invalid fields are coloured and messages go through
 * mainMenu.OnMessageUpdate. Each server check registers a handler for extension responses and
 * sends a named request; the handler is removed only when a reply with the matching command
 * arrives. Signup runs only on page 4 with Join enabled; it disables the form and hands the values
 * to mainMenu.Signup.
 */
using UnityEngine;
using System;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class SignupButton : MonoBehaviour
{
	public UIButton JoinButton;
	public UIButton BackButton;
	
    public MainMenu mainMenu;
	
    public UIInput UsernameLabel;
    public UIInput PasswordLabel;
    public UIInput PasswordConfirmLabel;
    public UIInput EmailLabel;

    public UIInput AgeInput;
	
	[SerializeField]
	private PageHandler pageHandler;
	
	private UIInput lastValidatedLabel;

	[SerializeField]
	private Color invalidColor = Color.red;
	
	private string username
    {
        get
        {
            return UsernameLabel.value;
        }
    }

    private string password
    {
        get
        {
            return PasswordLabel.value;
        }
    }

    private string passwordConfirm
    {
        get
        {
            return PasswordConfirmLabel.value;
        }
    }

    private string email
    {
        get
        {
            return EmailLabel.value;
        }
    }

    private int age
    {
        get
        {
            // Int32.Parse throws on empty or non-numeric text; Signup reads this before touching
            // the UI, so a bad age leaves the form unchanged.
            return Int32.Parse(AgeInput.value);
        }
    }
    void Update()
    {
        // Return calls Signup on any page; the page check inside Signup filters it.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Signup();
        }
    }

    public void Signup() 
    {
		if(pageHandler.CurrentPage != 4)
			return;
		
		if(!JoinButton.isEnabled)
			return;
		
		int tmpAge = age;
		
		// With Join disabled, a repeated Return press returns early until the form is re-enabled;
		// the field colours and the message are reset before sending.
		EnableUILabels(false);
		MakeUsernameLabelValidated(true);
		MakeEmailLabelValidated(true);
		
		string tmpU = username;
		// Only the username is lowercased, matching the lowercase value sent to the availability
		// check; passwords and email go as typed.
		if(tmpU != null)
			tmpU = tmpU.ToLower();
		
		mainMenu.Signup(tmpU, password, passwordConfirm, email, tmpAge);
    }
	
	public void EnableUILabels(bool enable)
	{
		JoinButton.isEnabled = enable;
		BackButton.isEnabled = enable;
		
		UsernameLabel.enabled = enable;
		PasswordLabel.enabled = enable;
		PasswordConfirmLabel.enabled = enable;
		EmailLabel.enabled = enable;
	}
	
	public void OnInputIntoUserNameField()
	{
		MakeUsernameLabelValidated(true);
	}

	public void OnInputIntoEmailField()
	{
		MakeEmailLabelValidated(true);
	}

	public void OnInputIntoPasswordField()
	{
		PasswordConfirmLabel.activeTextColor = Color.white;
		PasswordConfirmLabel.label.color = Color.white;
	}

	public void OnInputIntoPasswordConfirmField()
	{
		PasswordConfirmLabel.activeTextColor = Color.white;
		PasswordConfirmLabel.label.color = Color.white;
	}

	public void CheckUsername()
	{
		string _username = username;
		if(string.IsNullOrEmpty( _username))
			return;
		
		MakeUsernameLabelValidated(true);
		
		SFSObject sfsObject = new SFSObject();
	    sfsObject.PutUtfString("USERNAME", _username.ToLower());
		// The listener is added just before sending, and every extension reply reaches it, not
		// only this command's.
		GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnCheckUsername);	    
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("USERNAME_VALIDATION", sfsObject));
		lastValidatedLabel = UsernameLabel;
	}
	
	private void OnCheckUsername(BaseEvent evt)
	{
        string cmd = (string)evt.Params["cmd"];

        // Ignore message if it's not ours
        if (cmd != "USERNAME_VALIDATION") {
            return;
        }
		
		// Unregistering after the command filter keeps the handler attached through unrelated
		// replies and drops it after the first matching one.
		GameCore.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnCheckUsername);	    
		SFSObject objResponse = (SFSObject)evt.Params["params"];
		
		string resultCode = objResponse.GetUtfString("RESULT_CODE");
		// Any code other than "OK" marks the field invalid and shows the server's RESULT_MESSAGE
		// text.
		if(resultCode == "OK")
		{
			MakeUsernameLabelValidated(true);
		}
		else
		{
			MakeUsernameLabelValidated(false, objResponse.GetUtfString("RESULT_MESSAGE"));
		}
	}

	public void CheckPasswordLength()
	{
        // Fewer than 6 characters turns the field invalidColor and posts a message. Otherwise it
        // clears the message area, which the other field checks share, so a passing password also
        // removes their message.
        if (PasswordLabel.text.Length < 6)
        {
            Debug.Log("Password");
            PasswordLabel.activeTextColor = invalidColor;
            PasswordLabel.label.color = invalidColor;
            mainMenu.OnMessageUpdate("Password needs to be 6 or more characters", true);
        }
        else
        {
            PasswordLabel.activeTextColor = Color.white;
            PasswordLabel.label.color = Color.white;
            mainMenu.OnMessageUpdate(null, false);
        }
	}
	
	public void CheckPasswordConfirmLength()
	{
        if (PasswordConfirmLabel.text.Length < 6)
        {
			PasswordConfirmLabel.activeTextColor = invalidColor;
            PasswordConfirmLabel.label.color = invalidColor;
            mainMenu.OnMessageUpdate("Password needs to be 6 or more characters", true);
        }
        else
        {
			PasswordConfirmLabel.activeTextColor = Color.white;
            PasswordConfirmLabel.label.color = Color.white;
            mainMenu.OnMessageUpdate(null, false);
        }
	}

	/// <summary>
	/// Sets both the input's active text colour and its label colour so the state shows whether or
	/// not the field has focus; the valid branch also clears the shared message.
	/// </summary>
	private void MakeUsernameLabelValidated(bool valid, string error = null)
	{
		if (valid)
		{
            mainMenu.OnMessageUpdate(null, false);
			UsernameLabel.activeTextColor = Color.white;
			UsernameLabel.label.color = Color.white;
		}
		else
		{
            mainMenu.OnMessageUpdate(error, true);
			UsernameLabel.activeTextColor = invalidColor;
			UsernameLabel.label.color = invalidColor;
		}
	}

	public void CheckEmail()
	{
		string _email = email;
		if(string.IsNullOrEmpty(_email))
			return;
		
		MakeEmailLabelValidated(true);
		
		SFSObject sfsObject = new SFSObject();
	    sfsObject.PutUtfString("EMAIL", _email);
		GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnCheckEmail);	    
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("EMAIL_VALIDATION", sfsObject));
		lastValidatedLabel = EmailLabel;
	}
	
	private void OnCheckEmail(BaseEvent evt)
	{
        string cmd = (string)evt.Params["cmd"];

        // Ignore message if it's not ours
        if (cmd != "EMAIL_VALIDATION") {
            return;
        }
		
		// Same pattern as the username check, for EMAIL_VALIDATION replies.
		GameCore.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnCheckEmail);	    
		SFSObject objResponse = (SFSObject)evt.Params["params"];
		
		string resultCode = objResponse.GetUtfString("RESULT_CODE");
		if(resultCode == "OK")
		{
			MakeEmailLabelValidated(true);
		}
		else
		{
			MakeEmailLabelValidated(false, objResponse.GetUtfString("RESULT_MESSAGE"));
		}
	}
		
	private void MakeEmailLabelValidated(bool valid, string error = null)
	{
		if (valid)
		{
            mainMenu.OnMessageUpdate(null, false);
			EmailLabel.activeTextColor = Color.white;
			EmailLabel.label.color = Color.white;
		}
		else
		{
            mainMenu.OnMessageUpdate(error, true);
			EmailLabel.activeTextColor = invalidColor;
			EmailLabel.label.color = invalidColor;
		}
	}
}
