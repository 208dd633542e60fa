/*
 * Throttles actions per security with token buckets. Each named queue draws from one shared global
 * bucket and its own per-security bucket, so a call goes through only when both have a token.
 * Callers either ask TryConsume for an immediate slot or hand an action to Queue, which stores it
 * under an increasing id and wakes a background thread. That thread, started by Initialize, runs
 * the oldest queued action whose buckets are ready, or else sleeps until the shortest wait ends or
 * the event is set. Game events rebuild, retune or empty the queues, and queue and bucket state is
 * read and changed under SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CALLANIX.Managers
{
    /// <summary>
    /// Holds at most Capacity tokens and gains one every RefillMilliseconds; Bucket is the current
    /// count.
    /// </summary>
    class TokenBucket
    {
        public int Capacity;
        public int RefillMilliseconds;
        public int Bucket;
        public DateTime LastUpdate;

        public TokenBucket(int eventspersecond)
        {
            if (eventspersecond <= 0)
                eventspersecond = 1;
            Capacity = Bucket = eventspersecond;
            // For example, 3 events per second gives Convert.ToInt32(333.33) = 333 ms per token;
            // zero or negative rates are treated as 1, giving 1000 ms.
            RefillMilliseconds = Convert.ToInt32(1000.0 / eventspersecond);
        }

        /// <summary>
        /// The token count is not trimmed here; if it is above the new Capacity, the next Refill
        /// lowers it through Math.Min.
        /// </summary>
        public void UpdateEventsPerSecond(int eventspersecond)
        {
            if (eventspersecond <= 0)
                eventspersecond = 1;
            Capacity = eventspersecond;
            RefillMilliseconds = Convert.ToInt32(1000.0 / eventspersecond);
        }

        public void Refill(DateTime now)
        {
            // The first refill, or one after the clock moved back, only starts the clock and adds
            // no tokens.
            if (LastUpdate == default(DateTime) || now < LastUpdate)
                LastUpdate = now;
            // Only whole intervals count: with 200 ms per token and 450 ms elapsed, 2 tokens are
            // added and LastUpdate moves ahead 400 ms, so the other 50 ms carry over to the next
            // refill.
            int iterations = Convert.ToInt32(Math.Floor(now.Subtract(LastUpdate).TotalMilliseconds / RefillMilliseconds));
            Bucket = Math.Min(Capacity, Bucket + iterations);
            LastUpdate = LastUpdate.Add(TimeSpan.FromMilliseconds(RefillMilliseconds * iterations));
        }

        public bool IsEnoughTokens(int tokens)
        {
            return tokens <= Bucket;
        }

        /// <summary>
        /// Measured from LastUpdate, so it assumes Refill was just called with the same now. With
        /// 200 ms per token, 0 tokens and LastUpdate 50 ms ago, asking for 1 gives 150 ms.
        /// </summary>
        public TimeSpan GetTimeUntilEnoughTokens(int tokens, DateTime now)
        {
            if (tokens > Bucket)
                return LastUpdate.Add(TimeSpan.FromMilliseconds(RefillMilliseconds * (tokens - Bucket))).Subtract(now);
            else
                return TimeSpan.Zero;
        }

        /// <summary>
        /// No bounds check; TokenBucketArray.TryConsume takes tokens only after every bucket has
        /// passed IsEnoughTokens.
        /// </summary>
        public void TakeTokens(int tokens)
        {
            Bucket -= tokens;
        }
    }

    class TokenBucketArray
    {
        /// <summary>
        /// The constructor adds a base bucket, so this list is never empty, which the Max calls
        /// below rely on.
        /// </summary>
        public List<TokenBucket> Buckets = new List<TokenBucket>();

        public TokenBucketArray(TokenBucket basebucket)
        {
            Buckets.Add(basebucket);
        }

        public void AddTokenBucket(TokenBucket bucket)
        {
            Buckets.Add(bucket);
        }

        public void ResetAll(DateTime now)
        {
            foreach (var item in Buckets)
            {
                item.LastUpdate = now;
                item.Bucket = item.Capacity;
            }
        }

        /// <summary>
        /// A bucket shared by several arrays can be refilled by each of them, because each refill
        /// counts only the time since that bucket's own LastUpdate.
        /// </summary>
        void RefillAll(DateTime now)
        {
            foreach (var item in Buckets)
                item.Refill(now);
        }

        /// <summary>
        /// All or nothing: if any bucket is short, nothing is taken and wait is the longest of
        /// their waits.
        /// </summary>
        public bool TryConsume(int tokens, out TimeSpan wait)
        {
            var now = DateTime.Now;
            RefillAll(now);
            var unavailable = Buckets.Where(bucket => !bucket.IsEnoughTokens(tokens)).ToArray();
            if (unavailable.Length > 0)
            {
                wait = unavailable.Select(bucket => bucket.GetTimeUntilEnoughTokens(tokens, now)).Max();
                return false;
            }
            else
            {
                List<TimeSpan> list = new List<TimeSpan>();
                foreach (var bucket in Buckets)
                {
                    bucket.TakeTokens(tokens);
                    // After a success, wait is how long until every bucket could give the same
                    // amount again; it is zero if all still have enough.
                    list.Add(bucket.GetTimeUntilEnoughTokens(tokens, now));
                }
                wait = list.Max();
                return true;
            }
        }

        public TimeSpan GetTimeUntilEnoughTokens(int tokens)
        {
            var now = DateTime.Now;
            RefillAll(now);
            return Buckets.Select(bucket => bucket.GetTimeUntilEnoughTokens(tokens, now)).Max();
        }
    }

    /// <summary>
    /// Items live in two places: ItemQueue keeps the arrival order and ItemDetails holds the live
    /// entries. Removing an item drops only its dictionary entry, and Peek later discards the
    /// leftover id.
    /// </summary>
    class ThrottledQueue
    {
        public TokenBucketArray Bucket;
        public Queue<int> ItemQueue = new Queue<int>();
        public Dictionary<int, Action> ItemDetails = new Dictionary<int, Action>();

        public ThrottledQueue(TokenBucket globalbucket, int orderspersecond)
        {
            Bucket = new TokenBucketArray(globalbucket);
            // The per-security bucket is added last, which is how callers find it at Buckets[Count
            // - 1].
            Bucket.AddTokenBucket(new TokenBucket(orderspersecond));
        }

        public bool TryConsume(int tokens, out TimeSpan wait)
        {
            return Bucket.TryConsume(tokens, out wait);
        }

        public void Enqueue(int id, Action action)
        {
            ItemQueue.Enqueue(id);
            ItemDetails.Add(id, action);
        }

        /// <summary>
        /// Expects Peek to have run first so the head id is live; a removed id left at the head
        /// would make the dictionary lookup throw.
        /// </summary>
        public Action Dequeue()
        {
            int id = ItemQueue.Dequeue();
            var action = ItemDetails[id];
            ItemDetails.Remove(id);
            return action;
        }

        public int Count()
        {
            // Counted from the dictionary so removed items are excluded even while their ids
            // remain in ItemQueue.
            return ItemDetails.Count;
        }

        public int? Peek()
        {
            while (ItemQueue.Count > 0)
            {
                var id = ItemQueue.Peek();
                if (ItemDetails.ContainsKey(id))
                    return id;
                ItemQueue.Dequeue();
            }
            return null;
        }

        public void Remove(int id)
        {
            if (ItemDetails.ContainsKey(id))
                ItemDetails.Remove(id);
        }

        public void RemoveAll()
        {
            ItemQueue.Clear();
            ItemDetails.Clear();
        }
    }

    public static class RateLimitManager
    {
        static TokenBucket GlobalBucket;
        static Dictionary<string, ThrottledQueue> NamedQueues = new Dictionary<string, ThrottledQueue>();
        static object SyncRoot = new object();
        /// <summary>
        /// Queue increments before use, so the first id handed out after a reset is 2.
        /// </summary>
        static int QueueId = 1;
        static ManualResetEvent SyncEvent = new ManualResetEvent(false);

        public static void Initialize()
        {
            ThreadPool.QueueUserWorkItem(state => Processor());

            Game.Reset += () =>
            {
                lock (SyncRoot)
                {
                    QueueId = 1;
                    GlobalBucket = new TokenBucket(Game.State.General.APIOrdersPerSecond);
                    NamedQueues.Clear();
                    foreach (var kv in Game.State.Securities)
                    {
                        // A security with a rate of zero or less falls back to the general API
                        // rate.
                        var orderspersecond = kv.Value.Parameters.APIOrdersPerSecond > 0 ? kv.Value.Parameters.APIOrdersPerSecond : Game.State.General.APIOrdersPerSecond;
                        NamedQueues.Add(kv.Key, new ThrottledQueue(GlobalBucket, orderspersecond));
                    }
                    var now = DateTime.Now;
                    foreach (var pair in NamedQueues)
                    {
                        // Because every queue shares GlobalBucket, it gets reset once per queue
                        // with the same time, which leaves it in the same state.
                        pair.Value.Bucket.ResetAll(now);
                    }
                }
            };

            GameManager.StatusUpdated += () =>
            {
                lock (SyncRoot)
                {
                    if (Game.State.Current.Status == GameStatus.None)
                    {
                        RemoveAll();
                    }
                    else if (Game.State.Current.Status == GameStatus.RUN)
                    {
                        SyncEvent.Set();
                    }
                }
            };

            Game.VariablesUpdated += () =>
            {
                lock (SyncRoot)
                {
                    GlobalBucket.UpdateEventsPerSecond(Game.State.General.APIOrdersPerSecond);
                    foreach (var kv in Game.State.Securities)
                    {
                        if (NamedQueues.ContainsKey(kv.Key))
                        {
                            var orderspersecond = kv.Value.Parameters.APIOrdersPerSecond > 0 ? kv.Value.Parameters.APIOrdersPerSecond : Game.State.General.APIOrdersPerSecond;
                            // Only the last bucket, the per-security one, is retuned here; the
                            // global bucket was updated above.
                            NamedQueues[kv.Key].Bucket.Buckets[NamedQueues[kv.Key].Bucket.Buckets.Count - 1].UpdateEventsPerSecond(orderspersecond);
                        }
                    }
                }
            };

            ServiceManager.Disconnected += () =>
            {
                lock (SyncRoot)
                {
                    RemoveAll();
                }
            };
        }

        public static int GetOrdersPerSecond(string name)
        {
            lock (SyncRoot)
            {
                if (!NamedQueues.ContainsKey(name))
                    return 0;
                // Returns the per-security rate, which is always at least 1 because TokenBucket
                // clamps it, so the division in TryConsume cannot hit zero.
                return NamedQueues[name].Bucket.Buckets[NamedQueues[name].Bucket.Buckets.Count - 1].Capacity;
            }
        }

        /// <summary>
        /// Unknown names are always allowed. Known names are refused while anything is queued in
        /// any queue, so a direct call cannot overtake queued work.
        /// </summary>
        public static bool TryConsume(string name, out TimeSpan wait, out bool queueditems)
        {
            lock (SyncRoot)
            {
                if (!NamedQueues.ContainsKey(name))
                {
                    wait = TimeSpan.Zero;
                    queueditems = false;
                    return true;
                }

                // Estimated backlog across all queues: for example, 4 items queued at 2 per second
                // add 4 * 1000 / 2 = 2000 ms.
                int waitms = 0;
                foreach (var q in NamedQueues)
                    waitms += q.Value.Count() * 1000 / GetOrdersPerSecond(q.Key);
                if (waitms > 0)
                {
                    wait = TimeSpan.FromMilliseconds(waitms);
                    queueditems = true;
                    return false;
                }
                else
                {
                    queueditems = false;
                    return NamedQueues[name].TryConsume(1, out wait);
                }
            }
        }

        public static bool IsQueued(int id)
        {
            lock (SyncRoot)
            {
                // Checks the dictionary, so an item removed through Remove reports false even if
                // its id is still in ItemQueue.
                return NamedQueues.Values.Any(q => q.ItemDetails.ContainsKey(id));
            }
        }

        public static void RemoveAll()
        {
            lock (SyncRoot)
            {
                foreach (var pair in NamedQueues)
                {
                    pair.Value.RemoveAll();
                }
            }
        }

        public static void Remove(int id)
        {
            lock (SyncRoot)
            {
                foreach (var pair in NamedQueues)
                {
                    pair.Value.Remove(id);
                }
            }
        }

        public static int Queue(string name, Action action)
        {
            lock (SyncRoot)
            {
                QueueId++;
                if (NamedQueues.ContainsKey(name))
                {
                    NamedQueues[name].Enqueue(QueueId, action);
                    SyncEvent.Set();
                }
                else
                {
                    try
                    {
                        // Names without a queue are run at once on the caller's thread, still
                        // inside the lock, with exceptions discarded; an id is returned anyway.
                        action();
                    }
                    catch
                    {
                    }
                }
                return QueueId;
            }
        }

        public static void Processor()
        {
            // MaxValue means wait on the event with no timeout, zero means loop again at once, and
            // any other value is a timed wait that an earlier Set can cut short.
            TimeSpan tosleep = TimeSpan.MaxValue;
            while (true)
            {
                if (tosleep == TimeSpan.MaxValue)
                    SyncEvent.WaitOne();
                else if (tosleep != TimeSpan.Zero)
                    SyncEvent.WaitOne(tosleep);
                lock (SyncRoot)
                {
                    tosleep = TimeSpan.MaxValue;
                    int oldestid = int.MaxValue;
                    string who = null;
                    // Outside a live session nothing is picked. The event is reset and the thread
                    // waits until the status handler sets it on RUN.
                    if (Game.State.Current.Status == GameStatus.RUN)
                    {
                        foreach (var pair in NamedQueues)
                        {
                            var id = pair.Value.Peek();
                            if (id != null)
                            {
                                var wait = pair.Value.Bucket.GetTimeUntilEnoughTokens(1);
                                tosleep = wait < tosleep ? wait : tosleep;
                                // Because ids increase, the smallest ready id is the oldest ready
                                // item across all securities, so order is first-come among queues
                                // whose buckets allow it.
                                if (wait == TimeSpan.Zero && id < oldestid)
                                {
                                    oldestid = id.Value;
                                    who = pair.Key;
                                }
                            }
                        }
                    }
                    if (who != null)
                    {
                        var action = NamedQueues[who].Dequeue();
                        // The wait above was zero for this queue's buckets, so this takes a token
                        // from the global and per-security bucket.
                        NamedQueues[who].TryConsume(1, out var wait);
                        try
                        {
                            // Runs while holding SyncRoot. Calls from the action back into this
                            // class reenter the lock on the same thread, while other threads wait
                            // until it returns.
                            action();
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Only reached when nothing was run; tosleep is then either MaxValue for
                        // empty queues or the shortest positive wait among queued heads.
                        SyncEvent.Reset();
                    }
                }
            }
        }
    }
}
