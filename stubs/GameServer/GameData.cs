// Stands in for the game's SmartFox server: its game data files (items, rooms, props, NPCs, quests, character levels, store, battles, the academy), read at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sfs2X.Entities.Variables;

namespace GameServerStandIn
{
    public class GameData
    {
        /// <summary>A file the settings do not name, or that does not exist, is read as an empty list.</summary>
        public GameData(ServerSettings s)
        {
            Items = Load(s.PathOf(s.ItemsFile), "items");
            Rooms = Load(s.PathOf(s.RoomsFile), "rooms");
            Props = Load(s.PathOf(s.PropsFile), "props");
            Npcs = Load(s.PathOf(s.NpcsFile), "npcs");
            Quests = Load(s.PathOf(s.QuestsFile), "quests");
            Levels = Load(s.PathOf(s.LevelsFile), "levels");
            Store = Load(s.PathOf(s.StoreFile), "store");
            Battles = Load(s.PathOf(s.BattlesFile), "battles");
            Academy = Load(s.PathOf(s.AcademyFile), "academy");
        }

        public XElement Items { get; }
        public XElement Rooms { get; }
        public XElement Props { get; }
        public XElement Npcs { get; }
        public XElement Quests { get; }
        public XElement Levels { get; }
        public XElement Store { get; }
        public XElement Battles { get; }
        public XElement Academy { get; }

        public XElement Item(string key) => Find(Items, "item", key);
        public XElement Room(string key) => Find(Rooms, "room", key);
        public XElement Prop(string key) => Find(Props, "prop", key);
        public XElement Quest(string key) => Find(Quests, "quest", key);
        public XElement MobType(string key) => Find(Battles, "mobType", key);
        public XElement LootTable(string key) => Find(Battles, "lootTable", key);

        /// <summary>The rooms the server makes at start: those marked explorable.</summary>
        public IEnumerable<XElement> ExplorableRooms => Rooms.Elements("room").Where(r => (bool?)r.Attribute("explorable") == true);

        /// <summary>A room's &lt;var name=".." type="DOUBLE"&gt;value&lt;/var&gt; nodes; a var holding an element (a mob) has that element's XML as its string value.</summary>
        public static IEnumerable<UserVariable> RoomVariables(XElement room)
        {
            return room.Elements("var").Select(v => (UserVariable)new SFSRoomVariable(
                (string)v.Attribute("name"),
                v.HasElements ? Xml(v.Elements().First()) : v.Value,
                (int)Enum.Parse<VariableType>((string)v.Attribute("type") ?? "STRING", true)));
        }

        public static string Xml(XElement e) => e.ToString(SaveOptions.DisableFormatting);

        private static XElement Find(XElement root, string name, string key) =>
            key == null ? null : root.Elements(name).FirstOrDefault(e => (string)e.Attribute("key") == key);

        private static XElement Load(string path, string rootName) =>
            path != null && File.Exists(path) ? XDocument.Load(path).Root : new XElement(rootName);
    }
}
