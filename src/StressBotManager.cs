/*
 * Spawns stress bots as child objects and tallies their reported actions into on-screen
 * statistics. Awake applies command-line overrides and seeds the counters. Start waits until the
 * server list is fetched into the shared StressBotData, then creates one bot per frame. Bots
 * report through actionCount, whose dictionary formatStats reads when Update periodically redraws
 * the label.
 */
using UnityEngine;
using Sfs2X.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Manages the spawning and de-spawning of a network of bots
/// </summary>
public class StressBotManager : MonoBehaviour
{
    /// <summary>
    /// How many chatting bots there should be after creating the group
    /// </summary>
    [SerializeField]
    private float chatPercent = 0f;

    /// <summary>
    /// How many room moving bots there should be after creating the group
    /// </summary>
    [SerializeField]
    private float roomPercent = 0f;

    /// <summary>
    /// How many bots to create at the start
    /// </summary>
    [SerializeField]
    private int numBots = 2;

    /// <summary>
    /// Base name for the bot - followed by number from 1-numBots
    /// </summary>
    [SerializeField]
    private string botNamePrefix = "Bot";

    /// <summary>
    /// String that all rooms must start with so that the bot can filter them
    /// </summary>
    [SerializeField]
    public string roomPrefix = "NML_";

    /// <summary>
    /// Common configuration data shared among all bots
    /// </summary>
    private StressBotData data;

    /// <summary>
    /// List of bots currently active
    /// </summary>
    private List<StressBot> activeBots;

    /// <summary>
    /// Label where all stats will show if present in scene
    /// </summary>
    private UILabel statsLabel;

    /// <summary>
    /// Last time stats were updated
    /// </summary>
    private double lastStatsTime;

    /// <summary>
    /// How frequently to update the stats
    /// </summary>
    [SerializeField]
    public float statsInterval = 5f;

    /// <summary>
    /// Maps an action name to its count. Keys with an _attempt twin display as successes over
    /// attempts, and total counts every actionCount call.
    /// </summary>
    private Dictionary<string, int> statsCounter = new Dictionary<string, int>();

    private void Awake()
    {
        // Arguments are read as key=value pairs split on '='. For example, -num=50 sets numBots to
        // 50, and unlisted keys are ignored.
        System.String[] arguments = System.Environment.GetCommandLineArgs();
        foreach (string str in arguments)
        {
            System.String[] s = str.Split('=');
            if (s[0] == "-num")
            {
                numBots = Int32.Parse(s[1]);
            }
            else if (s[0] == "-bot_prefix")
            {
                botNamePrefix = s[1];

            }
            else if (s[0] == "-chat")
            {
                // A value that fails to parse still overwrites the field, because TryParse sets
                // its output to 0 on failure.
                float.TryParse(s[1], out chatPercent);
            }
            else if (s[0] == "-room")
            {
                float.TryParse(s[1], out roomPercent);
            }
            else if (s[0] == "-room_prefix")
            {
                roomPrefix = s[1];
            }
        }

        activeBots = new List<StressBot>();
        // Sets SmartFox's message text for error code 2 to the constant from StressBotData.
        SFSErrorCodes.SetErrorMessage(2, StressBotData.ERROR_NOT_RECOGNISED);
        GameObject statsGameObject = GameObject.Find("StatsLabel");
        // The label is optional; Update skips drawing when no object named StatsLabel exists.
        statsLabel = statsGameObject != null ? statsGameObject.GetComponent<UILabel>() : null;

        // Seeding these keys makes each listed stat print 0 instead of being absent, and the
        // _attempt keys enable the success/attempt display.
        statsCounter["connect"] = 0;
        statsCounter["connect_attempt"] = 0;
        statsCounter["register"] = 0;
        statsCounter["register_attempt"] = 0;
        statsCounter["login"] = 0;
        statsCounter["login_attempt"] = 0;
        statsCounter["room"] = 0;
        statsCounter["room_attempt"] = 0;
        statsCounter["move"] = 0;
        statsCounter["chat"] = 0;
        statsCounter["shrug"] = 0;
        statsCounter["total"] = 0;
    }

    private IEnumerator Start()
    {
        // Bots are spawned only after the server list has been stored in data, so each one is
        // initialised with it.
        yield return StartCoroutine(InitalizeDataCoroutine());

        for (int i = 0; i < numBots; ++i)
        {
            // Names run from prefix plus 0 to prefix plus numBots minus one, giving Bot0 and Bot1
            // by default. The yield spreads creation over one bot per frame.
            SpawnClient(botNamePrefix + i);
            yield return null;
        }
    }

    private void Update()
    {
        // lastStatsTime starts at 0, so the first redraw comes after statsInterval seconds of real
        // time, and then once per interval.
        if (Time.realtimeSinceStartup - lastStatsTime > statsInterval)
        {
            if (statsLabel != null)
            {
                statsLabel.text = generateStatsString();
            }
            lastStatsTime = Time.realtimeSinceStartup;
        }
    }

    private string generateStatsString()
    {
        string result = string.Empty;
        result += "Bots : " + numBots + "\n";
        result += "Connections : " + formatStats("connect") + "\n";

        result += "Registrations : " + formatStats("register") + "\n";
        result += "Logins : " + formatStats("login") + "\n";
        result += "Rooms Joined : " + formatStats("room") + "\n";
        result += "Movements : " + formatStats("move") + "\n";
        result += "Shrug : " + formatStats("shrug") + "\n";
        result += "Chat Messages : " + formatStats("chat") + "\n";
        result += "TOTAL : " + formatStats("total") + "\n";
        // Uptime in minutes to one decimal place; for example, 450 seconds shows as 7.5.
        result += "UPTIME:" + Math.Round( Time.realtimeSinceStartup / 60, 1) + " MINUTES";

        return result;
    }

    private string formatPerMinuteStats(string statsKey)
    {
        if (!statsCounter.ContainsKey(statsKey))
        {
            return "N/A";
        }

        // The rate covers the whole uptime: 30 chats after 120 seconds gives 30 / 120 * 60 =
        // 15/min.
        return string.Empty + Math.Round(statsCounter[statsKey] / Time.realtimeSinceStartup * 60) + "/min";
    }

    private string formatStats(string statsKey)
    {
        string value = string.Empty;

        // A missing key is added as 0, so the stat shows zero instead of throwing on lookup.
        if (!statsCounter.ContainsKey(statsKey))
        {
            statsCounter[statsKey] = 0;

        }
        value += statsCounter[statsKey];

        // For example, connect 8 with connect_attempt 10 after 60 seconds renders as 8/10 - 8/min.
        if (statsCounter.ContainsKey(statsKey + "_attempt"))
        {
            value += "/" + statsCounter[statsKey + "_attempt"];
        }

        value += " - " + formatPerMinuteStats(statsKey);

        return value;
    }

    private IEnumerator InitalizeDataCoroutine()
    {
        data = new StressBotData();

        data.gameVersion = GameVersion.LoadFromResources();

        data.chatPercent = this.chatPercent;
        data.roomPercent = this.roomPercent;
        data.roomPrefix = this.roomPrefix;

        // The callback stores whatever server list it receives in data.servers; the error string
        // is not read.
        yield return StartCoroutine(GameServer.FetchInstancesCoroutine(data.gameVersion,
                                                                       delegate(List<GameServer> servers, string err)
                                                                       {
                                                                           data.servers = servers;
                                                                       }));
    }

    private void SpawnClient(string botName)
    {
        GameObject newBot = new GameObject(botName);
        newBot.transform.parent = transform;

        StressBot bot = newBot.AddComponent<StressBot> ();
        // Every bot gets the same fixed second argument and the data built by
        // InitalizeDataCoroutine.
        bot.Initialize(botName, "123456", data);

        activeBots.Add(bot);
    }

    public void actionCount(string type)
    {
        if (statsCounter.ContainsKey(type))
        {
            statsCounter[type]++;
        }
        else
        {
            // An unrecognised action type is added on first use, starting at 1.
            statsCounter[type] = 1;
        }

        // Every call also increments total, including calls for _attempt keys.
        statsCounter["total"]++;
    }
}
