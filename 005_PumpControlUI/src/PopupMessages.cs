/*
 * Shows short text notices in a WPF items control and removes each one five seconds after it was
 * added. Any thread can call AddPopupMessage, which appends to a locked buffer and starts a timer
 * that ticks at once and then every half second. Each tick runs on a pool thread, prunes the
 * buffer under the lock, and posts a copy to the UI context. On the UI thread the displayed items
 * are matched to that copy, and the timer is parked when the copy is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PumpControl_UI
{
    public class PopupMessages
    {

        /// <summary>
        /// Counted from AddPopupMessage, so with the half-second tick an item stays on screen for
        /// about 5 to 5.5 seconds.
        /// </summary>
        private const int MessageLifetimeSeconds = 5;
        private const int MaxNumberOfMessages = 32;
        /// <summary>
        /// The buffer of short messages.
        /// </summary>
        private readonly List<MessageItem> messageBuffer;

        /// <summary>
        /// Timer handling the display of the messages.
        /// May run in a seperate thread.
        /// </summary>
        private Timer _displayTimer;
        /// <summary>
        /// All changes to the items control go through Post on this context, because the timer
        /// callback runs on another thread.
        /// </summary>
        private SynchronizationContext syncContext;

        private System.Windows.Controls.ItemsControl popupMessages;
        public PopupMessages(System.Windows.Controls.ItemsControl popupMessages, SynchronizationContext syncContext)
        {
            this.popupMessages = popupMessages;
            this.syncContext = syncContext;
            messageBuffer = new List<MessageItem>();
            // Created disarmed, with an infinite due time and period, so nothing ticks until the
            // first message arrives.
            _displayTimer = new Timer(DisplayMessages, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Adds a new message to the window.
        /// </summary>
        /// <param name="message"></param>
        public void AddPopupMessage(string message)
        {
            //Invoked from another thread(s) therefore lock access to the list
            lock (messageBuffer)
            {
                // The Id joins the text and its expiry to the millisecond, so sending the same
                // text twice gives two entries. Two identical texts added in the same millisecond
                // share an Id and show as one item.
                var exp = DateTime.Now.AddSeconds(MessageLifetimeSeconds);
                messageBuffer.Add(new MessageItem { Message = message, ExpiryTime = exp, Id = message + exp.ToString("HH:mm:ss.fff") });
            }
            // Called outside the lock, and each call restarts the schedule, so a tick follows at
            // once.
            StartOrResetDisplayTimer();
        }

        /// <summary>
        /// Starts the display timer (if it is not already running) and sets 
        /// the interval to half a second.
        /// </summary>
        private void StartOrResetDisplayTimer()
        {
            //Timer code executes in another thread therefore timer function is not directly displaying data.
            _displayTimer.Change(TimeSpan.Zero, TimeSpan.FromSeconds(0.5));
        }

        /// <summary>
        /// This function is periodically called by the timer.
        /// It removes expired messages and refreshes the items showing the current messages.
        /// </summary>
        /// <param name="state">Not used.</param>
        private void DisplayMessages(object state)
        {
            //Invoked from another thread, lock access to the messageBuffer.
            lock (messageBuffer)
            {
                var currentTime = DateTime.Now;

                //Remove all expired messages.
                messageBuffer.RemoveAll(m => m.ExpiryTime <= currentTime);

                // Remove the oldest messages if the maximum number of messages is reached
                if (messageBuffer.Count > MaxNumberOfMessages)
                {
                    // The buffer keeps insertion order, so with 35 entries left removeCount is 3
                    // and indexes 0 to 2, the oldest, are dropped.
                    int removeCount = messageBuffer.Count - MaxNumberOfMessages;
                    messageBuffer.RemoveRange(0, removeCount);
                }

                // The snapshot is taken under the lock; the posted delegate reads only this copy
                // later on the UI thread.
                var messageBufferCopy = messageBuffer.ToList();//Copy to a local Id's to display, dont change message content!

                syncContext.Post(delegate (object s)
                {

                    {
                        // The timer is stopped here on the UI thread, and the next AddPopupMessage
                        // rearms it.
                        if (messageBufferCopy.Count == 0)
                        {
                            //Increase timer interval to indefinite until new message appears.
                            lock (messageBuffer)
                            {
                                if (messageBuffer.Count == 0)
                                    _displayTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            }

                            //Finally refresh visible content
                            popupMessages.Items.Clear();
                        }
                        else
                        {
                            //Remove messages from the displayed items if no longer in the buffer.
                            for (int i = popupMessages.Items.Count - 1; i >= 0; i--)
                            {
                                // Walking backwards keeps RemoveAt from shifting items that have
                                // not been checked yet.
                                if ((popupMessages.Items[i] as MessageItem) is var item
                                    && !messageBufferCopy.Exists(x => x.Id == item.Id))
                                {
                                    popupMessages.Items.RemoveAt(i);
                                }
                            }

                            //Add new messages to the displayed items if not already there.
                            foreach (var message in messageBufferCopy)
                            {
                                if (!popupMessages.Items.Cast<MessageItem>().Any(x => x.Id == message.Id))
                                {
                                    // Inserting at index 0 while walking from oldest to newest
                                    // leaves the newest message at the top.
                                    popupMessages.Items.Insert(0, new MessageItem { Message = message.Message, ExpiryTime = message.ExpiryTime, Id = message.Id });
                                }
                            }
                        }
                    }
                }

                , null);

            }
        }

        //Used by the buffer
        public class MessageItem
        {
            /// <summary>
            /// The string value of the message associated with the text.
            /// </summary>
            public string Message { get; set; }

            /// <summary>
            /// When does this message expire?
            /// </summary>
            public DateTime ExpiryTime { get; set; }

            /// <summary>
            /// Unique Identification
            /// </summary>
            public string Id { get; set; }

        }
    }
}
