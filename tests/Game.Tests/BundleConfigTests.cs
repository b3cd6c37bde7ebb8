/*
 * Checks that a bundle configuration written by BundleManager's private static SaveConfigFile is
 * not stored with its base path as plain text, and that LoadConfigFile reads it back with the same
 * base path. Both methods are reached by reflection, so the test depends on their exact names and
 * static, non-public binding.
 */
using System.IO;
using System.Reflection;
using Bundles;
using UnityEngine;
using Xunit;

public class BundleConfigTests
{
    [Fact]
    public void ConfigIsSavedEncryptedAndLoadedBack()
    {
        // A random temp root keeps each run's files apart.
        string root = Path.Combine(Path.GetTempPath(), "bundlecfg-" + Path.GetRandomFileName());
        EngineHost.Init(root, Path.Combine(root, "data"));
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
        string xml = new BundleConfig("http://127.0.0.1:18080/bundles/").ToXml(false);

        typeof(BundleManager).GetMethod("SaveConfigFile", flags).Invoke(null, new object[] { xml });
        string file = Utils.StreamingAssetsDirectory + "LatestConfig.enc";
        BundleConfig loaded = (BundleConfig)typeof(BundleManager).GetMethod("LoadConfigFile", flags).Invoke(null, null);

        Assert.DoesNotContain("127.0.0.1", File.ReadAllText(file));
        Assert.Equal("http://127.0.0.1:18080/bundles/", loaded.BasePath);
    }
}
