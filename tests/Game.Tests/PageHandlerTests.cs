/*
 * Loads a two-page PageHandler prefab from a scratch resource folder and checks page switching. It
 * covers activation, clamping of out-of-range indices, refusal of requests during the fade, and
 * the page state once the 0.5-second tween has ended.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The page panel of the game's own UI (PageHandler) running on the NGUI stand-ins and the engine's frame loop.
public class PageHandlerTests
{
    /// <summary>
    /// References such as #Pages/Page0:UIPanel pair a path in this prefab with a component type on
    /// that object; the wood animator starts inactive.
    /// </summary>
    const string Prefab = @"<GameObject name=""Pages"">
  <Component type=""PageHandler"" pages=""#Pages/Page0:UIPanel;#Pages/Page1:UIPanel"" woodPanelAnimator=""#Pages/Wood:Animator"" tweenDuration=""0.5"" />
  <GameObject name=""Wood"" active=""false""><Component type=""Animator"" /></GameObject>
  <GameObject name=""Page0""><Component type=""UIPanel"" /></GameObject>
  <GameObject name=""Page1""><Component type=""UIPanel"" /></GameObject>
</GameObject>";

    [Fact]
    public void ChangingPageFadesTheOldOneOutAndRefusesRequestsUntilItHasGone()
    {
        string root = Path.Combine(Path.GetTempPath(), "pagehandler-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "Resources", "UI"));
        File.WriteAllText(Path.Combine(root, "Resources", "UI", "Pages.prefab"), Prefab);
        // A fresh GUID folder limits this engine's resources to the one prefab written above.
        EngineHost.Init(root, Path.Combine(root, "data"));

        var go = (GameObject)Object.Instantiate(Resources.Load("UI/Pages"));
        var pages = go.GetComponent<PageHandler>();
        GameObject page0 = go.transform.Find("Page0").gameObject, page1 = go.transform.Find("Page1").gameObject;
        Assert.False(page0.activeSelf);

        Assert.True(pages.GoToPage(0));
        Assert.True(page0.activeSelf);
        EngineHost.Frame();

        Assert.True(pages.GoToPage(5));          // clamped to the last page
        Assert.Equal(1, pages.CurrentPage);
        EngineHost.Seconds(0.25f);
        Assert.False(pages.GoToPage(0));         // refused while the old page fades
        Assert.True(page0.activeSelf);
        // At 0.25 s into the 0.5 s tween, the new page's alpha sits midway, inside 0.3 to 0.7.
        Assert.InRange(page1.GetComponent<UIPanel>().alpha, 0.3f, 0.7f);

        EngineHost.Seconds(0.4f);
        // By 0.65 s the fade is over: the old page is deactivated, and the new one rests at full
        // alpha at the origin.
        Assert.False(page0.activeSelf);
        Assert.Equal(1f, page1.GetComponent<UIPanel>().alpha);
        Assert.Equal(Vector3.zero, page1.transform.localPosition);
        Assert.True(pages.GoToPage(0));
    }
}
