using System.IO;
using UnityEngine;
using Xunit;

// Console command lines (CommandManager) and condition lines (ConditionManager) run through the
// game's command parser: a valid call runs with typed arguments; a wrong argument or an unknown
// method is reported and not run.
public class CommandParserTests
{
    [Fact]
    public void CommandLinesRunOnlyWhenTheyParse()
    {
        EngineHost.Init(RedeemCodeTests.Root, Directory.CreateTempSubdirectory().FullName);
        bool done = false;

        CommandManager.Instance.ExecuteCommands("TimeQuadSpeed\n#TimeHalfSpeed(now)#\nTeleport(1)", () => done = true);

        Assert.True(EngineHost.Until(() => done, 5));
        Assert.Equal(4f, Time.timeScale);
        Time.timeScale = 1f;
    }

    [Fact]
    public void ConditionLinesFailOnAWrongArgumentOrAnUnknownMethod()
    {
        EngineHost.Init(RedeemCodeTests.Root, Directory.CreateTempSubdirectory().FullName);
        ConditionManager conditions = ConditionManager.Instance;

        Assert.True(conditions.CheckConditions("SideQuestSlotOpen()\n#SideQuestSlotOpen#"));
        Assert.False(conditions.CheckConditions("SideQuestSlotOpen()\nMeetsOrExceedsLevel(high)"));
        Assert.False(conditions.CheckConditions("IsTeleported(1)"));
        Assert.False(conditions.CheckConditions("IsQuestVarEqualTo(\"MQ_Unknown\", \"Fuel\", \"1\")"));
        Assert.False(conditions.CheckConditions("IsQuestVarGreaterThanOrEqual(\"MQ_Unknown\", \"Fuel\", 1)"));
    }
}
