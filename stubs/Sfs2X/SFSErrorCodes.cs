// Stands in for the SmartFox 2X client API: the client's own texts for the server's error codes.
using System.Collections.Generic;

namespace Sfs2X.Util
{
    public static class SFSErrorCodes
    {
        private static readonly Dictionary<int, string> messages = new Dictionary<int, string>();

        /// <summary>From now on an error event with this code carries this text in place of the server's.</summary>
        public static void SetErrorMessage(int code, string message)
        {
            messages[code] = message;
        }

        internal static string GetErrorMessage(int code, string serverMessage)
        {
            string text;
            return messages.TryGetValue(code, out text) ? text : serverMessage;
        }
    }
}
