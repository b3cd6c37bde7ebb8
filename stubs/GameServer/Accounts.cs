// Stands in for the game's SmartFox server: the player accounts (accounts.json; registration adds to them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public class Account
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string CharacterName { get; set; }
        public string Gender { get; set; }
        /// <summary>The avatar config string; null until the avatar is made (login then answers error 43).</summary>
        public string Avatar { get; set; }
        public int Age { get; set; }
        /// <summary>What the login reports as the user's status, e.g. ACTIVE or TRIAL_ENDED.</summary>
        public string Status { get; set; } = "ACTIVE";
        public bool Activated { get; set; }
        public string ActivationCode { get; set; }
        public DateTime? LastLogin { get; set; }
        /// <summary>A bought membership (the login's user variable "membership"); no account is given one, only a purchase sets it.</summary>
        public bool Membership { get; set; }
        /// <summary>The permission codes the account holds (the user variable "permission"), e.g. CANCHT to chat.</summary>
        public List<string> Permissions { get; set; } = new List<string>();
        /// <summary>The user's stored game state (items, quests, stats...), kept by the commands that own each part.</summary>
        public JsonObject State { get; set; } = new JsonObject();
    }

    public class AccountStore
    {
        private readonly object sync = new object();
        private readonly List<Account> accounts;
        private readonly string savePath;

        /// <summary>Reads the accounts from savePath when that file exists, else from loadPath; changes are written to savePath when given.</summary>
        public AccountStore(string loadPath, string savePath)
        {
            this.savePath = savePath;
            string from = savePath != null && File.Exists(savePath) ? savePath : loadPath;
            accounts = from != null && File.Exists(from)
                ? JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(from), ServerSettings.Json)
                : new List<Account>();
        }

        public Account Find(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }
            lock (sync)
            {
                return accounts.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
            }
        }

        public Account FindByActivationCode(string code)
        {
            lock (sync)
            {
                return accounts.FirstOrDefault(a => !a.Activated && a.ActivationCode != null && a.ActivationCode == code);
            }
        }

        public bool Add(Account account)
        {
            lock (sync)
            {
                if (Find(account.Username) != null)
                {
                    return false;
                }
                accounts.Add(account);
            }
            Save();
            return true;
        }

        /// <summary>Call after changing an account.</summary>
        public void Save()
        {
            if (savePath == null)
            {
                return;
            }
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(savePath)));
                File.WriteAllText(savePath, JsonSerializer.Serialize(accounts, ServerSettings.Json));
            }
        }

        public static string NewActivationCode()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            return new string(Enumerable.Range(0, 8).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
        }
    }
}
