using DataObjectStore;
using Xunit;

// The command parser as CommandManager (extension form) and ConditionManager (Utils form) call it.
// Both managers still wait for classes of other issues, so the lines resolve against a host of the
// same shape here.
public class CommandParserTests
{
    public class Host
    {
        public string Given;

        public void GiveItem(string itemKey, int value)
        {
            Given = itemKey + "x" + value;
        }

        public bool IsLevelAtLeast(int level, bool inclusive = true)
        {
            return inclusive ? 3 >= level : 3 > level;
        }
    }

    [Fact]
    public void ValidCallRunsWithTypedArguments()
    {
        var host = new Host();
        MethodDataObject m = "GiveItem(\"Key, with comma\", 5)".ConvertStringToMethod<Host>();

        Assert.True(m.IsValid);
        Assert.Equal("GiveItem", m.Method.Name);
        m.Execute(host);
        Assert.Equal("Key, with commax5", host.Given);
        Assert.Equal(true, Utils.ConvertStringToMethod<Host>("IsLevelAtLeast(3)").Execute(host));
        Assert.Equal(false, Utils.ConvertStringToMethod<Host>("IsLevelAtLeast(3, false)").Execute(host));
    }

    [Fact]
    public void WrongArgumentIsReportedAndNotRun()
    {
        var host = new Host();
        MethodDataObject m = Utils.ConvertStringToMethod<Host>("GiveItem(KEY, many)");

        Assert.False(m.IsValid);
        Assert.Contains(m.Errors, e => e.Contains("value") && e.Contains("many"));
        Assert.Null(m.Execute(host));
        Assert.Null(host.Given);
        Assert.False(Utils.ConvertStringToMethod<Host>("GiveItem(KEY)").IsValid);
        Assert.False(Utils.ConvertStringToMethod<Host>("GiveItem(KEY, 1, 2)").IsValid);
    }

    [Fact]
    public void UnknownMethodIsReported()
    {
        MethodDataObject m = Utils.ConvertStringToMethod<Host>("Teleport(1)");

        Assert.False(m.IsValid);
        Assert.Contains(m.Errors, e => e.Contains("Teleport"));
    }
}
