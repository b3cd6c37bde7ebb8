/*
 * Batches user-update elements into nested transactions and sends them to a SmartFox server one at
 * a time. Start and End calls nest: the first Start creates the active transaction, Add appends
 * elements to it, and only the End that brings depth back to zero sends it. Send puts a
 * transaction on the wire only when nothing is awaiting a response, otherwise it joins a FIFO
 * queue that Update and OnResponse drain. Update times the pending request, flagging network
 * issues after 12 seconds and killing the connection after 20, and a failed server response also
 * kills it; Discard clears all of this state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


namespace Requests
{
    /// <summary>
    /// Handles a stack of transactions
    /// </summary>
    public class UpdateUserTransactionStack
    {
        private const string LogTag = "Transactions";

        private Queue<UpdateUserTransaction> transactionSendQueue;
        /// <summary>
        /// Set from Time.realtimeSinceStartup when a send succeeds and compared against both
        /// timeouts.
        /// </summary>
        private float lastTransactionSendTime;              //Time since startup that we last sent a transation

        /// <summary>
        /// Non-null from a successful send until its response or Discard; while set, nothing else
        /// is sent.
        /// </summary>
        private UpdateUserTransaction transactionAwaitingResponse;  //Most recent transaction we've sent up
        private UpdateUserTransaction activeTransaction;            //Transaction in progress, represents full depth of stack
        private int currTransactionStackDepth;                      //Depth of the transaction 
        private List<string> currTransactionStackDebugNames;        //Names of everything in the transaction depth

        private const float SendTimeoutInSeconds = 20.0f;           //If we take longer than this without a response, kill connection
        private const float NetworkIssuesTimeoutInSeconds = 12.0f;  //If we take longer than this without a response, notify user
        /// <summary>
        /// Set once the connection is killed, so Update stops timing and does not kill it again;
        /// only Discard clears it.
        /// </summary>
        private bool hasGivenUp;

        /// <summary>
        /// Callbacks keyed by transaction object, run once when that transaction's response arrives
        /// and then removed.
        /// </summary>
        private Dictionary<UpdateUserTransaction, Action> transactionCallback;

        /// <summary>
        /// Whether the transaction awaiting a response has been waiting long enough to indicate network issues
        /// </summary>
        public bool IsExperiencingNetworkIssues { get; private set; }


        /// <summary>
        /// Last name still in the list, or "None" when it is empty.
        /// </summary>
        private string LastTransactionDebugName
        {
            get
            {
                if (currTransactionStackDebugNames.Count > 0)
                {
                    return currTransactionStackDebugNames[currTransactionStackDebugNames.Count - 1];
                }

                return "None";
            }
        }

        /// <summary>
        /// Whether we currently are trying to complete a transaction
        /// </summary>
        public bool HasTransactionInProgress { get { return activeTransaction != null || IsWaitingOnServer; } }
        /// <summary>
        /// Whether we're currently waiting on the server for a response
        /// </summary>
        public bool IsWaitingOnServer { get { return transactionAwaitingResponse != null; } }

        public UpdateUserTransactionStack()
        {
            transactionAwaitingResponse = null;
            transactionSendQueue = new Queue<UpdateUserTransaction>();
            activeTransaction = null;
            currTransactionStackDepth = 0;
            currTransactionStackDebugNames = new List<string>();
            hasGivenUp = false;
            transactionCallback = new Dictionary<UpdateUserTransaction, Action>();
        }

        /// <summary>
        /// Updates the send queue of the transaction stack
        /// </summary>
        internal void Update()
        {
            // Each frame retries the head of the queue, but only when nothing is in flight and the
            // head reports it can send.
            if (this.transactionSendQueue.Count > 0 &&
                this.transactionAwaitingResponse == null)
            {
                UpdateUserTransaction queuedTransaction = this.transactionSendQueue.Peek();
                if (queuedTransaction.IsAbleToSend)
                {
                    this.Send(this.transactionSendQueue.Dequeue());
                }
            }

            // Cleared every frame and recomputed only while a response is pending, so it drops
            // back to false once the response arrives.
            this.IsExperiencingNetworkIssues = false;
            if (transactionAwaitingResponse != null)
            {
                if (hasGivenUp)
                {
                    return;
                }

                // Example: sent at 100.0s, the flag turns on at 112.0s and the connection is
                // killed at 120.0s.
                float timeBetweenSendAndResponse = (Time.realtimeSinceStartup - lastTransactionSendTime);

                IsExperiencingNetworkIssues = timeBetweenSendAndResponse >= NetworkIssuesTimeoutInSeconds;

                if (timeBetweenSendAndResponse >= SendTimeoutInSeconds)
                {
                    Debug.LogError("[Transactions] Timed while waiting to send transaction=" + this.transactionAwaitingResponse.DebugName + ", killing connection");
                    Singleton<GameCore>.Instance.SmartFox.KillConnection();
                    hasGivenUp = true;
                }
            }
        }


        /// <summary>
        /// Starts a new transaction
        /// </summary>
        /// <param name="sf">SmartFox2X instance</param>
        /// <param name="debugTransactionName">Name of the transaction being pushed onto the stack (Used for debugging)</param>
        /// <returns>Whether a transaction was successfully started</returns>
        public bool Start(Sfs2X.SmartFox sf, string debugTransactionName, Action callback = null)
        {
            // A null SmartFox refuses the start before any state changes, so no End is owed.
            if (sf == null)
            {
                return false;
            }

            // Every Start pushes a name and deepens the stack, nested ones included, so each needs
            // a matching End.
            this.currTransactionStackDebugNames.Add(debugTransactionName);
            this.currTransactionStackDepth += 1;

            // Only the outermost Start is logged.
            if (this.currTransactionStackDepth <= 1)
            {
                Log.TrackInfo(LogTag, "Starting new transaction="  + debugTransactionName + " at depth=" + this.currTransactionStackDepth);
            }

            // Nested Starts reuse the outer transaction, so all their elements go out together in
            // one send.
            if (this.activeTransaction == null)
            {
                this.activeTransaction = new UpdateUserTransaction(sf, OnResponse, debugTransactionName);
            }

            // A nested callback replaces an earlier one for the same transaction, so only the last
            // one given runs.
            if (callback != null)
            {
                if (transactionCallback.ContainsKey(this.activeTransaction))
                {
                    transactionCallback[this.activeTransaction] = callback;
                }
                else
                {
                    transactionCallback.Add(this.activeTransaction,callback);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a transaction element to the end of the latest transaction being built
        /// </summary>
        /// <param name="sf">SmartFox2X instance</param>
        /// <param name="e">Transaction Element data we want to send</param>
        /// <returns>Whether the element was successfully added</returns>
        public bool Add(Sfs2X.SmartFox sf, TransactionElement e)
        {
            // A null element is rejected before any transaction is started.
            if (e == null)
            {
                return false;
            }

            bool wasImplicitTransactionStart = false;

            // With no Start in effect the element is wrapped in its own Start/End pair named
            // "Unknown", so it is sent or queued as a one-element transaction right away.
            if (activeTransaction == null)
            {
                string elementType = e.GetType().Name;
                wasImplicitTransactionStart = true;
                Debug.LogWarning("[Transactions] Starting an unaccounted for transaction!");

                if (!Start(sf, "Unknown"))
                {
                    Debug.LogError("[Transactions] Transaction element " + elementType + " was not added, could not begin new transaction\n" + e);
                    return false;
                }
            }

            // Removal of superseded elements runs before the add, even when the add then fails.
            activeTransaction.RemoveAnySupersededBy(e);

            bool success = activeTransaction.AddElement(e);
            if (!success)
            {
                string elementType = e.GetType().Name;

                Debug.LogError("[Transactions] Failed to add element=" + elementType + " to transaction=" + this.LastTransactionDebugName + " at depth=" + this.currTransactionStackDepth);
            }

            // The implicit transaction is closed whether or not the add succeeded.
            if (wasImplicitTransactionStart)
            {
                this.End("Unknown");
            }

            return success;
        }

        /// <summary>
        /// Flags a transaction as complete for a given name (name for tracking & debugging only, not used to find transaction element itself)
        /// </summary>
        public bool End(string debugTransactionName)
        {
            // Ending with nothing active logs and returns false without touching depth.
            if (this.activeTransaction == null)
            {
                Debug.LogError("[Transactions] A transaction was ended without a transaction being started");
                return false;
            }

            // Names are removed by value, so an End name that was never pushed leaves the list as
            // is while depth still drops.
            this.currTransactionStackDebugNames.Remove(debugTransactionName);
            this.currTransactionStackDepth -= 1;

            if (this.currTransactionStackDepth < 0)
            {
                Debug.LogError("[Transactions] A transaction was ended more times than a transaction was started");
            }

            // Reaching zero or below ends the whole stack: the transaction is sent unless empty,
            // and depth, names and the active transaction reset.
            if (this.currTransactionStackDepth <= 0)
            {
                if (activeTransaction.ElementCount <= 0)
                {
                    Log.TrackInfo("[Transactions] Ending and ignoring empty transaction=" + debugTransactionName);
                }
                else
                {
                    this.Send(activeTransaction);
                }

                this.currTransactionStackDepth = 0;
                this.currTransactionStackDebugNames.Clear();

                this.activeTransaction = null;
            }

            return true;
        }

        /// <summary>
        /// Discards all transactions & resots state
        /// </summary>
        public void Discard()
        {
            // Drops queued and in-flight transactions and all callbacks without running them, and
            // re-arms the timeout by clearing hasGivenUp.
            transactionSendQueue.Clear();
            transactionAwaitingResponse = null;
            activeTransaction = null;
            currTransactionStackDepth = 0;
            currTransactionStackDebugNames.Clear();
            hasGivenUp = false;

            transactionCallback.Clear();
        }

        public void Debug_ForceEnd()
        {
            // Calls End until depth reaches zero, which sends whatever was built; with no active
            // transaction it does nothing.
            while (this.activeTransaction != null)
            {
                End("Debug_ForceEnd");
            }
        }

        /// <summary>
        /// Returns a displayable output of our stack state
        /// </summary>
        public string Trace()
        {
            StringBuilder builder = new StringBuilder();

            if (activeTransaction != null)
            {
                // Sizes are shown in kilobytes of 1000 bytes, so 2500 bytes prints as 2.5KB.
                builder.AppendFormat("Current transaction: {0} ({1:F1}KB)", this.activeTransaction.DebugName, (float)this.activeTransaction.SizeInBytes / 1000.0f);
                builder.AppendFormat("\nElement count = {0}", this.activeTransaction.ElementCount);
                builder.AppendFormat("\nDepth = {0}", this.currTransactionStackDepth);
                foreach (TransactionElement e in activeTransaction.Elements)
                {
                    builder.AppendFormat("\n   {0}", e.ElementType);
                }

                builder.AppendFormat("\nNames in stack:");
                foreach (string debugName in this.currTransactionStackDebugNames)
                {
                    builder.AppendFormat("\n   {0}", debugName);
                }

            }
            else
            {
                builder.Append("No current transaction");
            }

            string transactionAwaitingResponseName = (transactionAwaitingResponse != null) ? transactionAwaitingResponse.DebugName : "none";
            // Seconds left before the 20s kill; it goes negative once the timeout has passed.
            float responseTimerProgress = (transactionAwaitingResponse != null) ? (SendTimeoutInSeconds - (Time.realtimeSinceStartup - lastTransactionSendTime)) : 0.0f;
            long transactionAwaitingResponseSizeInBytes = (transactionAwaitingResponse != null) ? transactionAwaitingResponse.SizeInBytes : 0;
            builder.AppendFormat("\nAwaiting response for: {0} ({1:F1}s until timeout, {2:F1}KB)\n", transactionAwaitingResponseName, 
                                 responseTimerProgress, transactionAwaitingResponseSizeInBytes / 1000.0f);

            builder.AppendFormat("\nSend queue length = " + transactionSendQueue.Count);
            int i = 0;
            foreach(UpdateUserTransaction outstanding in transactionSendQueue)
            {
                builder.AppendFormat("\n     [{0}] {1}", i, outstanding.DebugName);
                i++;
            }

            return builder.ToString();
        }

        private void Send(UpdateUserTransaction transaction)
        {
            if (transaction == null)
            {
                return;
            }

            // Empty transactions are neither sent nor queued.
            if (transaction.ElementCount <= 0)
            {
                return;
            }

            // Only one transaction may be in flight; anything else, including one not yet able to
            // send, goes to the back of the queue.
            if (this.transactionAwaitingResponse == null && transaction.IsAbleToSend)
            {
                // On a failed send the transaction is logged and dropped, not queued.
                if (transaction.Send(null))
                {
                    string sendMessage = string.Format("Sent transaction={0} with {1} element(s) ({2:F1}KB)", transaction.DebugName, transaction.ElementCount, transaction.SizeInBytes / 1000.0f);
                    Log.TrackInfo(LogTag, sendMessage);
                    int i = 0;
                    foreach(TransactionElement el in transaction.Elements)
                    {
                        Log.TrackInfo(LogTag, "Sent element " + i + "=\n" + el.ToString());
                        i++;
                    }

                    // Marking it in flight starts the timeout clock checked by Update.
                    this.transactionAwaitingResponse = transaction;
                    this.lastTransactionSendTime = Time.realtimeSinceStartup;
                }
                else
                {
                    string errorMsg = string.Format("[Transactions] Failed to send transaction={0} with {1} element(s) to server ({2:F1}KB)", transaction.DebugName, transaction.ElementCount, transaction.SizeInBytes / 1000.0f);
                    Debug.LogError(errorMsg);
                }
            }
            else
            {
                string queueingMessage = "Queueing up transaction=" + transaction.DebugName + " with " + transaction.ElementCount + " element(s)";
                Log.TrackInfo(LogTag, queueingMessage);
                this.transactionSendQueue.Enqueue(transaction);
            }

        }

        private void OnResponse(TransactionResponse response)
        {
            // A failure returns before clearing transactionAwaitingResponse, so sending stays
            // blocked until Discard.
            if (!response.Success)
            {
                Debug.LogError("[Transactions] Server responded with failure while processing transaction=" + response.Transaction.DebugName + ", killing connection");
                Singleton<GameCore>.Instance.SmartFox.KillConnection();
                hasGivenUp = true; 
                return;
            }

            if (transactionAwaitingResponse != null)
            {
                string receivedMessage = string.Format("Received response to transaction={0} with {1} element(s) ({2:F1}KB)", transactionAwaitingResponse.DebugName, transactionAwaitingResponse.ElementCount, transactionAwaitingResponse.SizeInBytes / 1000.0f);
                Log.TrackInfo(LogTag, receivedMessage);

                // The callback runs before the in-flight slot is cleared, so during the callback
                // IsWaitingOnServer is still true.
                if (transactionCallback.ContainsKey(transactionAwaitingResponse))
                {
                    Debug.Log("Have callback for transaction");
                    transactionCallback[transactionAwaitingResponse]();
                    transactionCallback.Remove(transactionAwaitingResponse);
                }

                this.transactionAwaitingResponse = null;
            }

            // Sends the next queued transaction at once instead of waiting for the next Update.
            if (transactionSendQueue.Count > 0 && transactionSendQueue.Peek().IsAbleToSend)
            {
                this.Send(transactionSendQueue.Dequeue());
            }
        }
    }
}
