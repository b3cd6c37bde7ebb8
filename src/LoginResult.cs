/// <summary>
/// Class used to return the results of an 
/// attempt to login with SmartFox
/// </summary>
public struct LoginResult
{
    // Boolean value telling us if the login succeeded or not
    public bool Success;

    // The result of a successful login
    public string UserStatus;

    // The result of a failed login
    public short errorCode;
}
