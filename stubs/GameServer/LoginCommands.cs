// Stands in for the game's SmartFox server: the extension commands of the login screen.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sfs2X.Entities.Data;

namespace GameServerStandIn
{
    public static class LoginCommands
    {
        private static readonly Regex UsernamePattern = new Regex("^[a-z0-9_]{3,20}$");
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private const int MinPasswordLength = 6;

        public static void Register(CommandTable t)
        {
            t.Register("GET_GAME_VERSION", GetGameVersion);
            t.Register("CHECK_BUNDLE_CONFIG", CheckBundleConfig);
            t.Register("ACCESS_KEY_AUTHENTICATION", AccessKeyAuthentication);
            t.Register("USERNAME_VALIDATION", ctx => CheckUsername(ctx.Host, ctx.Params.GetUtfString("USERNAME")) ?? CommandContext.Ok("User name is available"));
            t.Register("EMAIL_VALIDATION", ctx => CheckEmail(ctx.Params.GetUtfString("EMAIL")) ?? CommandContext.Ok("E-mail address is valid"));
            t.Register("USER_REGISTRATION", UserRegistration);
            t.Register("$SignUp.Activate", Activate);
            t.Register("AVATAR_CRTN", AvatarCreation);
            t.Register("SEND_VERIFICATION_EMAIL", SendVerificationEmail);
            t.Register("REDEEM_CODE", RedeemCode);
            t.Register("GET_ITEM_DEFINITIONS", GetItemDefinitions);
        }

        private static SFSObject GetGameVersion(CommandContext ctx)
        {
            SFSObject res = CommandContext.Ok();
            res.PutUtfString("VERSION", ctx.Host.Version);
            res.PutUtfString("API_URL", ctx.Host.ApiAddress);
            return res;
        }

        /// <summary>A client older than the server's bundle config gets its version and address; an empty answer means up to date.</summary>
        private static SFSObject CheckBundleConfig(CommandContext ctx)
        {
            var res = new SFSObject();
            ServerSettings.BundleConfigEntry config = ctx.Host.Settings.BundleConfig;
            string file = ctx.Host.Settings.PathOf(config?.File);
            if (!int.TryParse(ctx.Params.GetUtfString("version"), out int clientVersion))
            {
                clientVersion = -1;
            }
            if (file != null && File.Exists(file) && clientVersion < config.Version)
            {
                res.PutUtfString("version", config.Version.ToString());
                res.PutUtfString("url", new Uri(Path.GetFullPath(file)).AbsoluteUri);
            }
            return res;
        }

        private static SFSObject AccessKeyAuthentication(CommandContext ctx)
        {
            return ctx.Host.IsAccessKeyValid(ctx.Params.GetUtfString("ACCESSKEY"))
                ? CommandContext.Ok("Access key accepted")
                : CommandContext.Result("INVALID_KEY", "The access key is not valid");
        }

        private static SFSObject CheckUsername(ServerHost host, string username)
        {
            username = (username ?? "").Trim().ToLowerInvariant();
            if (!UsernamePattern.IsMatch(username))
            {
                return CommandContext.Result("INVALID_USERNAME", "User names have 3 to 20 letters, digits or _");
            }
            return host.Accounts.Find(username) != null ? CommandContext.Result("USERNAME_TAKEN", "That user name is taken") : null;
        }

        private static SFSObject CheckEmail(string email)
        {
            return EmailPattern.IsMatch(email ?? "") ? null : CommandContext.Result("INVALID_EMAIL", "The e-mail address is not valid");
        }

        private static SFSObject UserRegistration(CommandContext ctx)
        {
            ISFSObject p = ctx.Params;
            if (p.ContainsKey("ACCESSKEY") && !ctx.Host.IsAccessKeyValid(p.GetUtfString("ACCESSKEY")))
            {
                return CommandContext.Result("INVALID_KEY", "The access key is not valid");
            }
            SFSObject refused = CheckUsername(ctx.Host, p.GetUtfString("USERNAME"));
            if (refused != null)
            {
                return refused;
            }
            string password = p.GetUtfString("PASSWORD") ?? "";
            if (password.Length < MinPasswordLength)
            {
                return CommandContext.Result("INVALID_PASSWORD", "Password needs to be " + MinPasswordLength + " or more characters");
            }
            if (password != p.GetUtfString("CPASSWORD"))
            {
                return CommandContext.Result("PASSWORD_MISMATCH", "The passwords do not match");
            }
            refused = CheckEmail(p.GetUtfString("EMAIL"));
            if (refused != null)
            {
                return refused;
            }

            var account = new Account
            {
                Username = p.GetUtfString("USERNAME").Trim().ToLowerInvariant(),
                Password = password,
                Email = p.GetUtfString("EMAIL"),
                CharacterName = p.GetUtfString("CHARACTERNAME"),
                Gender = p.GetUtfString("GENDER"),
                Avatar = p.ContainsKey("AVATAR") ? p.GetUtfString("AVATAR") : null,
                Age = p.GetInt("AGE"),
                ActivationCode = AccountStore.NewActivationCode()
            };
            if (!ctx.Host.Accounts.Add(account))
            {
                return CommandContext.Result("USERNAME_TAKEN", "That user name is taken");
            }
            MailActivationCode(account);
            return CommandContext.Ok("Account created");
        }

        private static void MailActivationCode(Account account)
        {
            // No mail is sent from here: the code goes to the console, where the e-mail would have shown it.
            Console.WriteLine("[GameServer] Activation e-mail to " + account.Email + " for " + account.Username + ": code " + account.ActivationCode);
        }

        private static SFSObject Activate(CommandContext ctx)
        {
            var res = new SFSObject();
            Account account = ctx.Host.Accounts.FindByActivationCode((ctx.Params.GetUtfString("activation_code") ?? "").Trim().ToUpperInvariant());
            if (account == null)
            {
                res.PutBool("success", false);
                res.PutUtfString("errorMessage", "The activation code is not valid");
                return res;
            }
            account.Activated = true;
            account.ActivationCode = null;
            ctx.Host.Accounts.Save();
            res.PutBool("success", true);
            return res;
        }

        /// <summary>Makes the avatar of an account that has none yet (the login answered error 43).</summary>
        private static SFSObject AvatarCreation(CommandContext ctx)
        {
            ISFSObject p = ctx.Params;
            Account account = ctx.Host.Accounts.Find(p.GetUtfString("USERNAME"));
            if (account == null)
            {
                return CommandContext.Result("UNKNOWN_USER", "There is no such account");
            }
            if (account.Avatar != null)
            {
                return CommandContext.Result("AVATAR_EXISTS", "The account has an avatar already");
            }
            if (string.IsNullOrEmpty(p.GetUtfString("AVATAR")))
            {
                return CommandContext.Result("INVALID_AVATAR", "No avatar was given");
            }
            account.Avatar = p.GetUtfString("AVATAR");
            account.Gender = p.GetUtfString("GENDER");
            account.CharacterName = (p.GetUtfString("FIRSTNAME") + " " + p.GetUtfString("LASTNAME")).Trim();
            ctx.Host.Accounts.Save();
            return CommandContext.Ok("Avatar created");
        }

        private static SFSObject SendVerificationEmail(CommandContext ctx)
        {
            Account account = ctx.Account;
            if (account == null)
            {
                return CommandContext.Result("NOT_LOGGED_IN", "Log in first");
            }
            if (account.Activated)
            {
                return CommandContext.Result("ALREADY_ACTIVATED", "The account is activated already");
            }
            account.ActivationCode = AccountStore.NewActivationCode();
            ctx.Host.Accounts.Save();
            MailActivationCode(account);
            return CommandContext.Ok("A verification e-mail has been sent to " + account.Email);
        }

        /// <summary>Every item definition of the items file, each as its XML (the avatar page needs the body parts before any login).</summary>
        private static SFSObject GetItemDefinitions(CommandContext ctx)
        {
            if (!ctx.Host.Data.Items.Elements("item").Any())
            {
                return CommandContext.Result("NO_ITEMS", "The server has no item definitions");
            }
            SFSObject res = CommandContext.Ok();
            res.PutUtfStringArray("ITEMS", ctx.Host.Data.Items.Elements("item").Select(GameData.Xml).ToArray());
            return res;
        }

        /// <summary>A licence check: no code is ever accepted here.</summary>
        private static SFSObject RedeemCode(CommandContext ctx)
        {
            return CommandContext.Result("INVALID_CODE", "This code can't be redeemed");
        }
    }
}
