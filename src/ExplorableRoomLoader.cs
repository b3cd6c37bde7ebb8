/*
 * Fetches a room's prop configuration and prop definitions from a SmartFox server extension and
 * merges them into XML trees cached in PropManager. Each request adds an EXTENSION_RESPONSE
 * listener and sends an ExtensionRequest. The listener removes itself once a response with the
 * matching cmd arrives and ignores other commands. LoadRoom leads to
 * OnGetRoomConfigExtensionResponse and then parseRoomConfig, which applies room-variable, quest
 * and user overrides before setting IsLoaded. LoadRoomQuest is accepted only after that and sets
 * IsQuestLoaded once its flattened quest props are cached, so callers learn of completion by
 * reading the flags.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using InteractionSystem.Manager;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;
using ExeQ;
using Xml;

public class ExplorableRoomLoader
{
    public XMLNode config { get { return roomConfigBase; }}
    public XMLNode userConfig { get { return userConfigBase; }}
	public XMLNode questConfig { get { return questConfigBase; }}
    public string MusicID { get; private set; }
    public bool IsLoaded { get; private set; }
    public bool IsQuestLoaded { get; private set; }

    private XMLNode roomConfigBase;
    private XMLNode userConfigBase;
	private XMLNode questConfigBase;
    private string TargetRoom;
    private string TargetConfig;
	
    private Func<SmartFox> smartFoxGetter;
    /// <summary>
    /// The getter is invoked on every access, so each call uses whatever client it returns at that
    /// moment.
    /// </summary>
    private SmartFox smartFox { get { return smartFoxGetter.Invoke(); } }
	
	public ExplorableRoomLoader(Func<SmartFox> smartFoxGetter)
	{
		this.smartFoxGetter = smartFoxGetter;
	}
    
    /// <summary>
    /// Returns false without sending when the client has no current user. A true result means the
    /// request was sent, not that the config has arrived.
    /// </summary>
    public bool LoadRoom(string serverRoomName, string configRoomKey, string[] activeQuestKeys = null)
    {
        if(smartFox.MySelf==null)
            return false;

        Debug.Log("LoadRoom " + serverRoomName + "  with config " + configRoomKey);

        TargetRoom = serverRoomName;
        TargetConfig = configRoomKey;

        SFSObject obj = new SFSObject();
        obj.PutUtfString("USER_NAME", smartFox.MySelf.Name);
        obj.PutUtfString("ROOM_KEY", configRoomKey);

        // A null list becomes an empty array so the QUESTS field is always present in the request.
        if(activeQuestKeys == null)
            activeQuestKeys = new string[0];

        obj.PutUtfStringArray("QUESTS", activeQuestKeys);

        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetRoomConfigExtensionResponse);

        smartFox.Send(new ExtensionRequest("GET_ROOM_CONFIG", obj));

        // Clearing the configs and the flag marks the room as not ready until the response handler
        // runs parseRoomConfig. The quest config is left as it is until that response replaces it.
        roomConfigBase = null;
        userConfigBase = null;

        IsLoaded = false;

        return true;
    }
    
	public void LoadRoomQuest(string questKey)
    {
		// The request reuses TargetConfig from LoadRoom and is merged into that room's cache, so
		// it is refused until the base room has loaded.
		if (!IsLoaded)
        {
            Debug.LogError("[" + this.GetType().Name + "] Cannot load quest=" + questKey + " for room=" + this.TargetRoom + ", base room config not yet loaded");
            return;
        }
            
        SFSObject obj = new SFSObject();
        obj.PutUtfString("USER_NAME", smartFox.MySelf.Name);
        obj.PutUtfString("ROOM_KEY", this.TargetConfig);
        // Only this one quest key is sent, so the reply's QUEST_CONFIG covers just that quest.
        obj.PutUtfStringArray("QUESTS", new String[]{questKey});
        
        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetQuestRoomConfigExtensionResponse);
        
        smartFox.Send(new ExtensionRequest("GET_ROOM_CONFIG", obj));
        
        this.questConfigBase = null;
        this.IsQuestLoaded = false;
    }
    
    public void LoadPropDefnitions(List<string> propKeys)
    {
        // A null or empty list sends nothing and adds no listener.
        if(propKeys != null && propKeys.Count > 0)
        {
            var obj = new SFSObject();
            obj.PutUtfStringArray("PROPS", propKeys.ToArray());

            smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetPropDefintionsExtensionResponse);

            smartFox.Send(new ExtensionRequest("GET_PROP_DEFINITIONS", obj));
        }
    }
    
    /// <summary>
    /// Searches the merged room config first, then the quest config, and returns the first prop
    /// whose key matches, or null. Both configs must already be set.
    /// </summary>
    public XMLNode GetPropNode(string propKey)
    {
        var nodes = roomConfigBase.GetNodesOfType("prop");

		foreach(var node in nodes)
		{
			if(node.GetString("key") == propKey)
			{
				return node;
			}
		}
		
		nodes = questConfigBase.GetNodesOfType("prop");
		
		foreach(var node in nodes)
		{
			if(node.GetString("key") == propKey)
			{
				return node;
			}
		}

        return null;
    }
    
    private void OnGetRoomConfigExtensionResponse(BaseEvent evt)
    {
        String cmd = (String)evt.Params["cmd"];
        if (cmd == "GET_ROOM_CONFIG")
        {
			// Removed on the first GET_ROOM_CONFIG reply, so later replies do not re-run the
			// merge.
			smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetRoomConfigExtensionResponse);            
            
			SFSObject data = (SFSObject)evt.Params["params"];
            // All three trees come from the same reply and must be in place before parseRoomConfig
            // reads them.
            roomConfigBase = XMLNodeHandler.convert(data.GetUtfStringOrArray("ROOM_CONFIG"));
            userConfigBase = XMLNodeHandler.convert(data.GetUtfStringOrArray("USER_CONFIG"));
            questConfigBase = XMLNodeHandler.convert(data.GetUtfStringOrArray("QUEST_CONFIG"));
            
            parseRoomConfig();

            Debug.Log("Loaded room config: " + roomConfigBase.ToString());
            Debug.Log("Loaded user room config: " + userConfigBase.ToString());
            Debug.Log("Loaded quest room config: " + questConfigBase.ToString());
        }
    }
    
    private void OnGetQuestRoomConfigExtensionResponse(BaseEvent evt)
    {
        String cmd = (String)evt.Params["cmd"];
        
        if(cmd == "GET_ROOM_CONFIG")
        {
            smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetQuestRoomConfigExtensionResponse);
            
            SFSObject data = (SFSObject)evt.Params["params"];
            
            // Unlike the base handler, this reads QUEST_CONFIG as a single string.
            questConfigBase = XMLNodeHandler.convert(data.GetUtfString("QUEST_CONFIG"));
            
            // The quest tree is flattened: prop nodes under each room node are copied to a new
            // root, giving the top-level prop list that GetPropNode searches.
            var newBase = new XMLNode();
            
            var nodes = questConfigBase.GetNodesOfType("prop");
            
            var roomNodes = questConfigBase.GetNodesOfType("room");
            foreach (var roomNode in roomNodes)
            {
                var propNodes = roomNode.GetNodesOfType("prop");
                foreach (var propNode in propNodes)
                {
                    newBase.AddNode(propNode.Copy());
                }
            }
            
            questConfigBase = newBase;
            
		    // Cached under the base room's config key, not under the quest key.
		    PropManager.Instance.CacheQuestRoomConfig(TargetConfig, questConfigBase);
		    
		    IsQuestLoaded = true;
        }
    }
    
    private void OnGetPropDefintionsExtensionResponse(BaseEvent evt)
    {
		String cmd = (String)evt.Params["cmd"];
		if (cmd == "GET_PROP_DEFINITIONS")
		{            
			smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetPropDefintionsExtensionResponse);
			
			SFSObject data = (SFSObject)evt.Params["params"];
            
            // Each entry is a separate XML document describing one prop.
            var propsXml = data.GetUtfStringArray("PROPS");
            
            for(int i = 0; i < propsXml.Length; i++)
            {
                var propDefintionNode = XMLNodeHandler.convert(propsXml[i]);
                var propKey = propDefintionNode.GetAttribute("key");
            
                var exeqNodes = propDefintionNode.GetNodesOfType("exeq");

                // Every exeq child becomes its own ExecutionGraph cached under the same prop key,
                // so a prop with two exeq nodes causes two CacheDialogue calls.
                foreach(var exeqNode in exeqNodes)
                {
                    ExecutionGraph g = new ExecutionGraph();
                    g.FromXML(exeqNode);
                    
                    PropManager.Instance.CacheDialogue(propKey,g);
                }
            }        
		}
    }
    
    /// <summary>
    /// Linear search that returns the first node whose key equals the argument, or null for an
    /// empty list or no match.
    /// </summary>
    private XMLNode findNodeByKey(List<XMLNode> list, string key)
    {
        foreach(var node in list)
        {
            if (node.GetString("key") == key)
            {
                return node;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Overrides run in order: room variables, then quest room props, then user props. A later pass
    /// therefore replaces whatever an earlier pass left for the same key.
    /// </summary>
    private void parseRoomConfig()
    {
        Debug.Log("Parsing room [" + TargetRoom + "] with config [" + TargetConfig + "]");
        
        var propNodes = roomConfigBase.GetNodesOfType("prop");

        //iterate over server side rooms vars that may override the base xml room config
        if (smartFox.LastJoinedRoom != null)
        {
            var roomVars = smartFox.LastJoinedRoom.GetVariables();
            foreach(var roomVar in roomVars)
            {
                if(roomVar.Name.StartsWith("PRP_"))
                {
                    // Each PRP_ variable holds one prop's XML, and its key picks the base node it
                    // replaces.
                    var propNode = XMLNodeHandler.convert(roomVar.GetStringValue());
                    
                    var nodeToRemove = findNodeByKey(propNodes, propNode.GetString("key"));
                    roomConfigBase.RemoveNode(nodeToRemove);
                    roomConfigBase.AddNode(propNode);
                }
            }
        }

		//process quest room config overrides, NOTE: currently only 'room' type quests can do this
	    var roomNodes = questConfigBase.GetNodesOfType("room");
		foreach(var roomNode in roomNodes)
		{
			var questPropNodes = roomNode.GetNodesOfType("prop");
			
			foreach(var propNode in questPropNodes)
			{
				// Queries the current prop list on each iteration rather than reusing one taken
				// earlier.
				var nodeToRemove = findNodeByKey(roomConfigBase.GetNodesOfType("prop"), propNode.GetString("key"));
           		roomConfigBase.RemoveNode(nodeToRemove);
           		roomConfigBase.AddNode(propNode.Copy());
			}
		}
        
        //replace the default rules with the user ones
        propNodes = roomConfigBase.GetNodesOfType("prop");
        
        // User props only replace keys that already exist; a user prop with no match in the merged
        // config is dropped.
        var userPropNodes = userConfigBase.GetNodesOfType("prop");

        foreach (var userPropNode in userPropNodes)
        {
            var nodeToReplace = findNodeByKey(propNodes, userPropNode.GetString("key"));

            if (nodeToReplace != null)
            {
                var newNode = userPropNode.Copy();
                // The copy keeps the base node's rule and typeForLimitRule, so user config cannot
                // change them. For example, base rule "A" with user rule "B" leaves "A".
                newNode.SetAttribute("rule", nodeToReplace.GetAttribute("rule"));
                newNode.SetAttribute("typeForLimitRule", nodeToReplace.GetAttribute("typeForLimitRule"));
                
                roomConfigBase.RemoveNode(nodeToReplace);
                roomConfigBase.AddNode(newNode);
            }
            
        }
        
        // Read from the root's music_id attribute after all merges.
        MusicID = roomConfigBase.GetAttribute("music_id");
        
        PropManager.Instance.CacheRoomConfig(TargetConfig, roomConfigBase, userConfigBase, questConfigBase);
        
        // Set only after PropManager has the merged config, so a caller that sees IsLoaded can
        // read it.
        IsLoaded = true;
    }
}
