/*
 * Receives JSON messages from the native library and dispatches each one, by its type string, to
 * one of six C# events. Initialize picks one of two delivery modes: a per-message callback that
 * deserializes each message and queues it under a lock, or a wake-up callback that only sets a
 * flag so the batch is fetched later. Run must be called after Initialize. It drains whichever
 * source the mode uses and raises events on the calling thread, so subscribers run where Run is
 * called rather than on the native callback's thread.
 */
using System;
using UnityEngine.Events;
using System.Collections.Generic;
using EvmevoNative = ObreNix.EvmevoNative;


namespace evmevo
{
    // v1 messages
    [Serializable]
    class Message
    {
        /// <summary>
        /// The type value selects the event in HandleMessage. Subtype appears here only in the
        /// error log text, and data is passed to subscribers unread.
        /// </summary>
        public string type = null;
        public string subtype = null;
        public string data = null;
    }

    // external class to wrap callbacks and the message loop 
    internal static class LegacyNativeMessageReader
    {
        /// <summary>
        /// HandleMessage raises these for the types "log", "status", "texture", "interstitial",
        /// "usermsg" and "placement" respectively, and each handler gets the whole Message.
        /// </summary>
        public static event Action<Message> OnLogEvent;
        public static event Action<Message> OnStatusEvent;
        public static event Action<Message> OnTextureEvent;
        public static event Action<Message> OnInterstitialEvent;
        public static event Action<Message> OnUserMessageEvent;
        public static event Action<Message> OnPlacementEvent;

        /// <summary>
        /// Set by Initialize; Run uses batch fetching when this is true and the callback-filled
        /// queue when it is false.
        /// </summary>
        private static bool _simpleRunLoop = false;
        /// <summary>
        /// Written by the native wake-up callback and consumed by GetAndRunMessageQueue.
        /// </summary>
        private static bool _messagesArePending = false;

        /// <summary>
        /// Filled by OnSingleMessage and drained by RunMessageQueue; every Enqueue and Dequeue
        /// takes _pendingMessagesLock.
        /// </summary>
        private static Queue<Message> _pendingMessages = new Queue<Message>();
        private static readonly object _pendingMessagesLock = new object();

        //The main run message function
        public static void Run()
        {
            if (_simpleRunLoop)
            {
                GetAndRunMessageQueue();
            }
            else
            {
                RunMessageQueue();
            }
        }


        // update the callbacks to reflect the current unity version and settings...
        // this needs to be done on main thread after retrieving unity version
        public static void Initialize(bool simpleRunLoop)
        {
            // Only one native callback is registered, so only the matching drain path in Run ever
            // finds messages.
            _simpleRunLoop = simpleRunLoop;

            if (simpleRunLoop)
            {
                EvmevoNative.RegisterMessageEventCallback(OnMessagesWaiting, IntPtr.Zero);

            }
            else
            {
                EvmevoNative.RegisterMessageCallback(OnSingleMessage, IntPtr.Zero);
            }
        }

        // the waiting messages read from evmevo
        [Serializable]
        class EvmevoMessageCollection
        {
            public Message[] messages = null;
        }

        //This function runs HandleMessage for each message queued by the native callback
        private static void RunMessageQueue()
        {
            if (_pendingMessages.Count > 0)
            {
                while (_pendingMessages.Count > 0)
                {
                    Message message = null;

                    // Only the dequeue is locked, so HandleMessage and the subscribers run without
                    // holding the lock. The native callback can keep enqueuing in the meantime,
                    // and the while loop also picks up those new messages.
                    lock (_pendingMessagesLock)
                    {
                        message = _pendingMessages.Dequeue();
                    }

                    if (message != null)
                    {
                        HandleMessage(message);
                    }
                }
            }
        }

        //This function converts string formed messages into Message types and runs HandleMessage
        private static void GetAndRunMessageQueue()
        {
            if (_messagesArePending)
            {
                // Cleared before fetching, so a wake-up that arrives while this batch is handled
                // sets the flag again and is served on the next Run.
                _messagesArePending = false;
                var json = EvmevoNative.GetMessages();
                if (json != null && json.Length > 0)
                {
                    var collection = (EvmevoMessageCollection)EvmevoJsonUtility.JsonDeserializer(typeof(EvmevoMessageCollection), json);
                    foreach (var message in collection.messages)
                    {
                        HandleMessage(message);
                    }
                }
            }
        }

        //Runs an event if its subscribed and dispatches the message. Given type of message
        private static void HandleMessage(Message m)
        {
            // The catch stops a throwing subscriber from escaping into Run and ending the drain
            // loop early; the message is logged and the next one is handled.
            try
            {
                if (m.type == "log")
                {
                    if (OnLogEvent != null)
                        OnLogEvent(m);
                }
                else if (m.type == "status")
                {
                    if (OnStatusEvent != null)
                        OnStatusEvent(m);
                }
                else if (m.type == "texture")
                {
                    if (OnTextureEvent != null)
                        OnTextureEvent(m);
                }
                else if (m.type == "interstitial")
                {
                    if (OnInterstitialEvent != null)
                        OnInterstitialEvent(m);
                }
                else if (m.type == "usermsg")
                {
                    if (OnUserMessageEvent != null)
                        OnUserMessageEvent(m);
                }
                else if (m.type == "placement")
                {
                    if (OnPlacementEvent != null)
                        OnPlacementEvent(m);
                }
                else
                {
                    EvmevoDebug.LogError("Unrecognized Evmevo message type: " + m.type);
                }
            }
            catch (Exception e)
            {
                EvmevoDebug.LogError("Exception handling message(" + m.type + ":" + m.subtype + "): " + e);
            }
        }

        // this is a 'callback' that gets triggered from native-code
        [AOT.MonoPInvokeCallback(typeof(EvmevoNative.OnMessage))]
        private static void OnSingleMessage(IntPtr userData, string msg)
        {
            try
            {
                // Runs on the native caller's thread. A message that fails to parse is logged with
                // its raw text and dropped, and a null result is skipped.
                Message message = (Message)EvmevoJsonUtility.JsonDeserializer(typeof(Message), msg);

                if (message != null)
                {
                    lock (_pendingMessagesLock)
                    {
                        _pendingMessages.Enqueue(message);
                    }
                }
            }
            catch (Exception e)
            {
                EvmevoDebug.LogError("Got exception handling message: '" + msg + "' exception: " + e);
            }
        }

        // this is a 'callback' that gets triggered from native-code when 'simpleRunLoop' is set to true
        [AOT.MonoPInvokeCallback(typeof(EvmevoNative.OnMessageEvent))]
        private static void OnMessagesWaiting(IntPtr userData)
        {
            try
            {
                // Only raises the flag; the fetch and dispatch wait for the next Run.
                _messagesArePending = true;
            }
            catch (Exception e)
            {
                EvmevoDebug.LogError("Got exception handling on-message: " + e);
            }
        }
    }
}
