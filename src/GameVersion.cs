using System.Text.Json;
using UnityEngine;

/// <summary>
/// The client's version and where it finds its servers, read from the text asset
/// Resources/GameVersion. The server's version and API address arrive later through
/// TAGetGameVersionER.
/// </summary>
public class GameVersion
{
    private const string ResourcePath = "GameVersion";

    // The version this client was built as
    public string ApplicationVersion;

    // Where the list of game servers is fetched from
    public string serverListUrl;

    // The version the server reports; the client needs an update when it is newer than ours
    public string ServerVersion;

    // The web API of the game (password reset and the like)
    public string aetherlightApiUrl;

    public static GameVersion CreateNew()
    {
        return new GameVersion();
    }

    /// <summary>
    /// Returns null, with the reason logged, when the asset is missing or is not readable JSON.
    /// </summary>
    public static GameVersion LoadFromResources()
    {
        var asset = Resources.Load<TextAsset>(ResourcePath);
        if (asset == null)
        {
            Debug.LogError("[GameVersion] No Resources/" + ResourcePath + " text asset");
            return null;
        }

        try
        {
            using (var json = JsonDocument.Parse(asset.text))
            {
                var root = json.RootElement;
                var version = CreateNew();
                version.ApplicationVersion = ReadString(root, "applicationVersion");
                version.serverListUrl = ReadString(root, "serverListUrl");
                return version;
            }
        }
        catch (JsonException e)
        {
            Debug.LogError("[GameVersion] Resources/" + ResourcePath + " is not valid JSON: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// True when the server reports a version above the application's. Versions are compared part
    /// by part as numbers ("1.10.0" is above "1.9.2"); any other text only has to be equal.
    /// </summary>
    public bool NeedsUpdate
    {
        get
        {
            if (string.IsNullOrEmpty(ServerVersion))
            {
                return false;
            }

            System.Version server, application;
            if (System.Version.TryParse(ServerVersion, out server) && System.Version.TryParse(ApplicationVersion, out application))
            {
                return server > application;
            }

            return ServerVersion != ApplicationVersion;
        }
    }

    private static string ReadString(JsonElement root, string key)
    {
        JsonElement value;
        return root.TryGetProperty(key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }

    public override string ToString()
    {
        return "application=" + ApplicationVersion + " server=" + ServerVersion;
    }
}
