using GameServerStandIn;
using Sfs2X;
using Sfs2X.Requests;
using Xunit;

public class GameVersionRequestTests
{
    [Fact]
    public void VersionAndApiAddressComeFromTheServer()
    {
        ServerHost server = RedeemCodeTests.StartServer(18192, 19992);
        try
        {
            var sf = new SmartFox();
            sf.Connect("127.0.0.1", 19992);
            sf.Send(new LoginRequest("", "", "Login"));
            sf.ProcessEvents();
            server.SetServerVersion("1.4.2");

            GameVersion answer = null;
            Assert.True(new TAGetGameVersionER(sf, v => answer = v).Send());
            sf.ProcessEvents();

            Assert.Equal("1.4.2", answer.ServerVersion);
            Assert.Equal("https://127.0.0.1:18192", answer.aetherlightApiUrl);

            // Both requests are sent before a single ProcessEvents call, so the callbacks' order
            // shows the answers' order.
            var answers = new System.Collections.Generic.List<string>();
            Assert.True(new TAGetGameVersionER(sf, v => answers.Add("first " + v.ServerVersion)).Send());
            server.SetServerVersion("1.5.0");
            Assert.True(new TAGetGameVersionER(sf, v => answers.Add("second " + v.ServerVersion)).Send());
            sf.ProcessEvents();
            Assert.Equal(new[] { "first 1.4.2", "second 1.5.0" }, answers);

            sf.Disconnect();
            Assert.False(new TAGetGameVersionER(sf, v => answer = null).Send());
        }
        finally
        {
            server.Stop();
        }
    }
}
