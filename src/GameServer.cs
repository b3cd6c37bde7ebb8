using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// One game server instance as the server list gives it: a name to show, the address to connect
/// to, and how many players are on it.
/// </summary>
public class GameServer
{
    public string name;
    public string host;
    public int port;
    public int onlinePlayers;

    /// <summary>
    /// Fetches the server list from the version's serverListUrl. The callback gets the servers and
    /// a null error, or null servers and the error. An empty list is an error too.
    /// </summary>
    public static IEnumerator FetchInstancesCoroutine(GameVersion version, Action<List<GameServer>, string> onFetched)
    {
        if (version == null || string.IsNullOrEmpty(version.serverListUrl))
        {
            onFetched(null, "No server list address");
            yield break;
        }

        WWW www = new WWW(version.serverListUrl);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            onFetched(null, www.error);
            yield break;
        }

        List<GameServer> servers;
        try
        {
            servers = Parse(www.text);
        }
        catch (Exception e)
        {
            // Not the JSON array the list should be (JsonException), or entries of the wrong types
            onFetched(null, "Unreadable server list: " + e.Message);
            yield break;
        }

        if (servers.Count == 0)
        {
            onFetched(null, "The server list is empty");
            yield break;
        }

        onFetched(servers, null);
    }

    private static List<GameServer> Parse(string text)
    {
        var servers = new List<GameServer>();
        using (var json = JsonDocument.Parse(text))
        {
            foreach (JsonElement entry in json.RootElement.EnumerateArray())
            {
                var server = new GameServer();
                server.name = entry.GetProperty("name").GetString();
                server.host = entry.GetProperty("host").GetString();
                server.port = entry.GetProperty("port").GetInt32();

                JsonElement players;
                if (entry.TryGetProperty("onlinePlayers", out players))
                {
                    server.onlinePlayers = players.GetInt32();
                }
                servers.Add(server);
            }
        }
        return servers;
    }

    public override string ToString()
    {
        return name + " (" + host + ":" + port + ")";
    }
}
