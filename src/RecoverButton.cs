/*
 * On click, runs the main menu's password reset coroutine for the typed username, hosted on this
 * component.
 */
using UnityEngine;

public class RecoverButton : MonoBehaviour {

    [SerializeField]
    private MainMenu mainMenu;

	public UIInput usernameLabel;
	
	private string username
	{
		get
		{
			return usernameLabel.value;
		}
	}

	void OnClick()
	{
		RecoverPassword();
	}
	
    public void RecoverPassword()
    {
        StartCoroutine(mainMenu.ResetPassword(username));
    }
}
