/*
 * Between Initialize and UnInitialize, passes the data string of each user message from the legacy
 * native reader to OnUserMessage subscribers; with none subscribed the message is dropped.
 */
using System;

namespace evmevo
{
    public static class UserMessageUtility
    {
        public static event Action<string> OnUserMessage = null;

        internal static void Initialize()
        {
            LegacyNativeMessageReader.OnUserMessageEvent += OnUserMessageEvent;
        }

        internal static void UnInitialize()
        {
            LegacyNativeMessageReader.OnUserMessageEvent -= OnUserMessageEvent;
        }

        private static void OnUserMessageEvent(Message m)
        {
            if (OnUserMessage != null)
            {
                OnUserMessage(m.data);
            }
        }
    }
}
