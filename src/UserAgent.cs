/*
 * Hands out user-agent strings at a pace set by a timer. Each elapsed event of _timer sets
 * granted, and Random waits inside a lock on _timer, polling every 10 ms, until it can take that
 * grant; it then returns a string. With FixedAgent set, the caller's index picks an entry from
 * agent, or a built-in default when the index is negative. Otherwise a random entry is drawn from
 * agent, and it is drawn again while it matches any fragment in mobileUserAgent. _timer must be
 * assigned before Random runs, because locking on null throws.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

#endregion

namespace Velnefen.Net
{
    public static partial class UserAgent
    {
        /// <summary>
        /// Source of the pacing grants, and also the lock object that lets only one caller at a
        /// time wait for a grant.
        /// </summary>
        static System.Timers.Timer _timer;
        /// <summary>
        /// Volatile so that the polling loop in Random sees the timer thread's write without
        /// caching it.
        /// </summary>
        static volatile bool granted = false;
        #region properties
        /// <summary>
        /// When true, Random returns the caller-chosen or default agent instead of a random
        /// non-mobile one.
        /// </summary>
        public static bool FixedAgent = false;
        /// <summary>
        /// Copied into _timer.Interval at every elapse, so a change applies from the next period
        /// on.
        /// </summary>
        public static int Interval;
        #endregion

        #region events

        /// <summary>
        /// Runs on a timer thread and opens one grant, which the next waiting caller of Random
        /// consumes.
        /// </summary>
        static void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            _timer.Interval = Interval;
            granted = true;
        }

        /// <summary>
        /// Get UserAgent randomly
        /// </summary>
        /// <returns></returns>
        public static string Random(int index = -1)
        {
            string useragent = string.Empty;
            ////////////////////////////////////////////////////////////////////////////////
            //ThreadSafe
            //ThreadAccess was granted by async timer
            lock (_timer)
            {
                // one caller takes each grant
                while (granted == false) System.Threading.Thread.Sleep(10);
                granted = false;
            }
            ////////////////////////////////////////////////////////////////////////////////
            if (FixedAgent == true)
            {
                // Negative index, including the default -1, selects the built-in agent string.
                if (index < 0)
                {
                    //Default User Agent
                    useragent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.31 (KHTML, like Gecko) Chrome/26.0.1410.64 Safari/537.31";
                }
                else
                {
                    //List's count is changable
                    if (index >= agent.Count)
                    {
                        // An index at or past agent.Count returns this literal instead of
                        // throwing.
                        useragent = "test";
                    }
                    else
                    {
                        // Logs the zero-padded index with its agent; for example, index 7 prints
                        // as "0007".
                        Console.WriteLine(string.Format("{0:D4}   {1}", index, agent[index]));
                        useragent = agent[index];
                    }
                }

            }
            else
            {
                //get user agent randomly
                Random rnd = new Random();
                // Next(Count) yields 0 to Count-1; with an empty list it returns 0, and the
                // indexer then throws ArgumentOutOfRangeException.
                string ua = agent[rnd.Next(agent.Count)];

                //filtering
                while (isMobileUA(ua) == true)
                {
                    ua = agent[rnd.Next(agent.Count)];
                }
                useragent = ua;
            }

            //reset granted
            granted = false;

            return useragent;

        }

        /// <summary>
        /// Case-insensitive substring test: both strings are lowered, and the first fragment found
        /// returns true.
        /// </summary>
        private static bool isMobileUA(string useragent)
        {
            bool ret = false;
            foreach (string ua in mobileUserAgent)
            {
                if (useragent.ToLower().Contains(ua.ToLower()))
                {
                    ret = true;
                    break;
                }

            }
            return ret;
        }
        #endregion
        private static List<string> mobileUserAgent;
        private static List<string> agent;
    }
}
