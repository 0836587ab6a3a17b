/*
 * Maps error code strings to localized messages from the Errors resources, matching
 * case-insensitively and returning null when nothing matches.
 */
using System;
using System.Collections.Generic;
using MelroLor.Properties;

namespace MelroLor
{
    public class ServerMessagesLocalization 
    {
        /// <summary>
        /// Because this field is static, each new instance rebuilds the one shared table. Several
        /// codes map to the same message.
        /// </summary>
        private static Dictionary<String, string> messages;

        public ServerMessagesLocalization ()
        {
            messages = new Dictionary<String, string>
            {
                { "bad request", Errors.BadRequest},
                { "invalidcredentials", Errors.InvalidUserNameOrPassword},
                { "invalidloginorpassword", Errors.InvalidUserNameOrPassword},
                { "userisdisabled", Errors.UserAccountBeenDeactivated},
                { "userisinactive", Errors.UserAccountBeenDeactivated},
                { "userisbanned", Errors.UserIsBanned},
                { "providerdisabled", Errors.AuthGrantTypeDisabled}
            };
        }

        public string FindMessage(String message)
        {
            if (string.IsNullOrEmpty(message)) 
            {
                return null;
            }
            // Keys are stored in lowercase, so "UserIsBanned" becomes "userisbanned" and matches.
            if (messages.TryGetValue(message.ToLowerInvariant(), out String foundMess))
            {
                return foundMess;
            }
            return null;
        }
    }
}
