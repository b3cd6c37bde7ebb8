using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

using System;

using QuestSystem;
/// <summary>
/// Event Response class for get next quest response
/// </summary>
public class TAGetNextCharacterQuestER : TAExtensionRequest<Quest>
{
    private const string Name = "GET_NEXT_CHARACTER_QUEST";

    public TAGetNextCharacterQuestER(SmartFox sf, Action<Quest> onResponse)
        : base(sf, onResponse)
    {
    }

    public void InitializeData(string giverKey)
    {
        // GIVER holds the key of the character asked for its next quest.
        Vars.PutUtfString("GIVER", giverKey);
    }

    protected override string Id
    {
        get { return Name; }
    }

    protected override Quest ProcessResponse(SFSObject evtParams)
    {
        // returns the next quest for this player from this character
        var questObj = evtParams.GetSFSObject("QUEST");
        // With no QUEST object in the response, the result is null instead of a quest.
        if (questObj == null)
        {
            return null;
        }

        var quest = new Quest();
        quest.FromDefinitionSFSObject(questObj);

        return quest;
    }
}
