using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

/// <summary>
/// The local player's avatar, which GameCore keeps for the session.
/// </summary>
public partial class GameCore
{
    /// <summary>
    /// Null until the game zone login; rooms wait for it before showing the player.
    /// </summary>
    public AvatarConfig PlayerAvatarConfig { get; set; }

    /// <summary>
    /// Sends the avatar as the user variable "avatar", which the server keeps and the other
    /// players in the room see.
    /// </summary>
    public void SaveAvatar()
    {
        if (PlayerAvatarConfig == null)
        {
            return;
        }
        SendUserVariableUpdate("avatar", PlayerAvatarConfig.ToString(), VariableType.STRING);
    }

    /// <summary>
    /// The login data's AVATAR is the form AvatarConfig.ToString writes. An account made without
    /// the avatar page has none, and gets the default character of its GENDER.
    /// </summary>
    partial void ReadAvatar(ISFSObject data)
    {
        string avatar = data != null && data.ContainsKey("AVATAR") ? data.GetUtfString("AVATAR") : null;
        if (!string.IsNullOrEmpty(avatar) && avatar.TrimStart().StartsWith("<"))
        {
            PlayerAvatarConfig = AvatarConfig.ParseConfig(avatar);
        }
        else
        {
            bool isMale = data == null || !data.ContainsKey("GENDER") || data.GetUtfString("GENDER") != "F";
            PlayerAvatarConfig = AvatarConfig.CreateDefault(isMale);
        }
    }
}
