// Stands in for the iOS keychain plug-in binding: one stored username/password pair, kept in PlayerPrefs so it outlives the session.
using UnityEngine;

public static class KeyChainBinding
{
    const string UserKey = "KeyChain.username";
    const string PasswordKey = "KeyChain.password";

    public static void GetKeyChainData(out string username, out string password)
    {
        username = PlayerPrefs.GetString(UserKey, "");
        password = PlayerPrefs.GetString(PasswordKey, "");
    }

    public static void SetKeyChainData(string username, string password)
    {
        PlayerPrefs.SetString(UserKey, username ?? "");
        PlayerPrefs.SetString(PasswordKey, password ?? "");
        PlayerPrefs.Save();
    }
}
