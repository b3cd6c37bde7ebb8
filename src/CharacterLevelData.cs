/*
 * Describes one character level: its id, the RP it requires and a rewards string that is parsed as
 * XML. ToISFSObject and FromISFSObject move these three values through a SmartFox SFSObject under
 * fixed keys, and ReturnRewardsAsPackage turns the rewards text into an item Package.
 */
using Item;
using Sfs2X.Entities.Data;
using Xml;

[System.Serializable]
public class CharacterLevelData
{
    #region Variables

    /// <summary>
    /// ToISFSObject and FromISFSObject share these keys, so an object written by one is read back
    /// field for field by the other.
    /// </summary>
    private const string CharLevelIdVarName = "char_level_id";
    private const string RequiredRPVarName = "required_rp";
    private const string RewardsVarName = "rewards";

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="CharacterLevelData"/> class. Needed for serialization.
    /// </summary>
    public CharacterLevelData()
    {
        Id = 0;
        RequiredRP = 0;
        Rewards = string.Empty;
    }

    public CharacterLevelData(int id, int requiredRp, string rewards = null)
    {
        Id = id;
        RequiredRP = requiredRp;
        Rewards = rewards;
    }

    public int Id
    {
        get;
        set;
    }

    public int RequiredRP
    {
        get;
        set;
    }

    public string Rewards
    {
        get;
        set;
    }

    public ISFSObject ToISFSObject()
    {
        ISFSObject data = new SFSObject();
        data.PutInt(CharLevelIdVarName, Id);
        data.PutInt(RequiredRPVarName, RequiredRP);
        data.PutUtfString(RewardsVarName, Rewards);
        return data;
    }

    public void FromISFSObject(ISFSObject obj)
    {
        // A null object leaves the current values as they are instead of resetting them.
        if (obj == null) return;
        Id = obj.GetInt(CharLevelIdVarName);
        RequiredRP = obj.GetInt(RequiredRPVarName);
        Rewards = obj.GetUtfString(RewardsVarName);
    }

    public Package ReturnRewardsAsPackage()
    {
        // Rewards is parsed again on every call rather than cached.
        XMLNode xmlNode = XMLNodeHandler.convert(Rewards);
        return Package.FromXml(xmlNode);
    }
}
