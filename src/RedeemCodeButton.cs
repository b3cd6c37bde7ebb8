/*
 * Matches typed text against a serialized list of codes, ignoring case. On the first match it
 * grants that entry's items and aether as one package, fires the callback set through OnInitialise
 * and shows a green success line; with no match it shows a red error.
 */
using System.Linq;
using Item;
using UnityEngine;

public class RedeemCodeButton : MonoBehaviour {

	[SerializeField]
	private CodeKeyPair[] codeKeys;
	public UIInput codeInput;
	public UILabel logLabel;

	System.Action onRedeem;

	public void OnInitialise(System.Action onRedeem)
	{
		this.onRedeem = onRedeem;
	}

	void OnClick()
	{
		Redeem();
	}

	public void Redeem()
	{
		// With no input field assigned, nothing happens and no message is shown.
		if (!codeInput)
		{
			return;
		}

		//For only code keys
		foreach (var codeKey in codeKeys)
		{
			if (codeInput.value.ToLower() == codeKey.code.ToLower())
			{
				GiveItems(codeKey.itemKeys, codeKey.aether);

				if (onRedeem != null)
				{
					onRedeem();
				}

				return;
			}
		}

		IncorrectCode();
	}

	void GiveItems(string[] itemKeys, int aether)
	{
		// Each item key becomes one unit, and aether joins the same package only when it is
		// positive.
		var items = itemKeys.Select(k => new Item.PackageItem(k, 1)).ToList();

		if (aether > 0)
		{
			items.Add(new PackageItem("CUR_Aether", aether));
		}

		ItemManager.Instance.AddPackage(new Package(items));

		logLabel.text = StringUtil.NguiEncase(Color.green, "Success! Check your inventory for your new stuff.");
	}

	void IncorrectCode()
	{
		logLabel.text = StringUtil.NguiEncase(Color.red, "The code was incorrect, are you sure you have the right code?");
	}

	[System.Serializable]
	struct CodeKeyPair
	{
		public string[] itemKeys;
		public int aether;
		public string code;
	}
}
