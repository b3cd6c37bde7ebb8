/*
 * Asks the server for the bundle configuration that matches a client version and platform. The
 * reply gives the configuration file's version and URL, or null.
 */
using Bundles;
using Sfs2X;
using Sfs2X.Entities.Data;
using System;
public class BundleConfigFileRef
{
    public int Version;
	public string Url;
}

public class TACheckBundleConfigER : TAExtensionRequest<BundleConfigFileRef>
{
	private const string Name = "CHECK_BUNDLE_CONFIG";

	public TACheckBundleConfigER(SmartFox sf, Action<BundleConfigFileRef> onResponse) : base(sf, onResponse)
	{

	}

	public void InitializeData(int version, BundlePlatform platform)
	{
		// The version is sent as a string, and the platform in BundleUtility's abbreviated form.
		Vars.PutUtfString("version", version.ToString());
		Vars.PutUtfString("platform", BundleUtility.AbbreviateBundlePlatform(platform));
	}

	protected override string Id { get { return Name; } }

	protected override BundleConfigFileRef ProcessResponse(SFSObject evtParams)
    {
		var foundVersion = evtParams.ContainsKey("version");
		// A reply without "version" yields null. Int32.Parse throws on a non-numeric version; "12"
		// parses to 12.
		if (!foundVersion)
			return null;

		return new BundleConfigFileRef()
		{
			Version = Int32.Parse(evtParams.GetUtfString("version")),
			Url = evtParams.GetUtfString("url"),
		};
	}
}
