/*
 * Runs a search engine repeatedly over a scheduled item list on its own thread, paced by a timer.
 * Each tick sets a go flag, but only while exactly one command is set. The thread sleeps 10 ms at
 * a time until the flag is set. It then splits the items into batches sized by the engine's
 * ConditionLimitedValue, and on each go calls engine.Do once per batch, with the command as
 * Category and the batch as Keys. Every result is appended to the result pool. Start and Stop
 * switch the timer and the thread's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnefen.Search
{
    public class Worker : IDisposable
    {
        #region members
        /// <summary>
        /// Set by the timer and cleared by the thread after one full pass over the batches.
        /// </summary>
        private bool _myThreadGo;
        /// <summary>
        /// Tick interval in milliseconds, 1000 by default; changed through Interval.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(1000.0);
        private System.Threading.Thread _myThread;
        private State _myThreadStat;
        private ISearch _engine;

        private Records _resultPool = new Records(true);
        private CriticalList _itemList = new CriticalList();
        private CriticalList _cmdList = new CriticalList();

        /// <summary>
        /// Batches of items, each a HashSet, so duplicate items within one batch collapse; built
        /// once per Start in the ready state.
        /// </summary>
        private CriticalList _temperoryWorkspace = new CriticalList();
        #endregion

        public Worker(ISearch engine)
        {
            _timer.Elapsed += _timer_Elapsed;
            this._engine = engine;
            this._itemList.Clear();
            this._cmdList.Clear();

            _myThread = new System.Threading.Thread(ThreadFunction);
        }

        public void Dispose()
        {
            this._myThread.Abort();
            this._timer.Dispose();
            this._itemList.Clear();
            this._cmdList.Clear();
            this._temperoryWorkspace.Clear();
        }

        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Timers.Timer t = sender as System.Timers.Timer;
            // Elapsed can still be raised on a pool thread after the timer was disabled; such
            // ticks are ignored.
            if (!t.Enabled) return;

            // With zero commands or several, the tick does nothing, so no search runs.
            if (this._cmdList.Count != 1)
            {
                Console.WriteLine("[Debug: Not Supported CmdList]");
                return;
            }
            _myThreadGo = true;
        }

        private void ThreadFunction()
        {
            do
            {
                if(!_myThreadGo)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }

                switch (this._myThreadStat)
                {
                    case State.wait:
                        break;
                    case State.ready:
                        // Example: 10 items with a limit of 4 give batches of 4, 4 and 2; a limit
                        // of 0 or less puts all items in one batch. Items added after this point
                        // are not searched until the next Start.
                        int condValue = this._engine.ConditionLimitedValue(this._cmdList[0] as String);
                        if (condValue > 0)
                        {
                            for (int i = 0; i < this._itemList.Count; i += condValue)
                                this._temperoryWorkspace.Add(new HashSet<object>(this._itemList.Skip(i).Take(condValue)));
                        }
                        else
                        {
                            this._temperoryWorkspace.Add(new HashSet<object>(this._itemList));
                        }
                        // The go flag stays set, so the first pass runs right after the batches
                        // are built, without waiting for another tick.
                        this._myThreadStat = State.running;
                        break;
                    case State.running:
                        // Each pass appends, so the pool keeps results from every tick since the
                        // last Start.
                        foreach (var item in this._temperoryWorkspace)
                        {
                            this._resultPool.AddRange(this._engine.Do(new Condition { Category = this._cmdList[0] as String, Keys = (item as HashSet<object>).Cast<String>().ToList() }));
                        }
                        // one pass a tick: wait for the timer's next go
                        _myThreadGo = false;
                        break;
                }
            } while (this._myThreadStat != State.aborted);

            _myThread.Abort();
        }

        #region properties
        public Int32 Interval { set { this._timer.Interval = value; } }
        /// <summary>
        /// Returns false when the timer is already running. A thread that was started before is
        /// joined, which waits until its loop sees the aborted state, including any pass in
        /// progress. Only then are a fresh thread and an empty workspace made. The result pool is
        /// emptied on each Start.
        /// </summary>
        public virtual bool Start()
        {
            bool ret = false;
            if (this._timer.Enabled == true) return ret;

            this._timer.Enabled = ret = true;
            if (this._myThread.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                // restart: wait for the stopped thread, then start a new one on an empty workspace
                this._myThread.Join();
                this._myThread = new System.Threading.Thread(ThreadFunction);
                this._temperoryWorkspace.Clear();
            }
            this._myThreadStat = State.ready;
            this._myThread.Start();

            // refresh result pool
            this._resultPool.Clear();

            return ret;
        }

        /// <summary>
        /// Disabling the timer stops new go flags; the aborted state ends the thread loop after its
        /// current pass.
        /// </summary>
        public virtual void Stop()
        {
            if (!this._timer.Enabled) return;

            this._timer.Enabled = false;
            this._myThreadStat = State.aborted;
        }

        public Records ResultPool
        {
            get { return _resultPool; }
        }

        /// <summary>
        /// Duplicate commands are rejected with false.
        /// </summary>
        public virtual bool SetCommand(String command)
        {
            bool ret = !this._cmdList.Contains(command);
            if(ret)
                this._cmdList.Add(command);
            return ret;
        }

        public virtual bool RevokeCommand(String command)
        {
            bool ret = this._cmdList.Contains(command);
            if (ret)
                this._cmdList.Remove(command);
            return ret;
        }

        public virtual bool AddScheduledItem(Object item)
        {
            this._itemList.Add(item);
            return true;
        }

        public virtual bool AddScheduledItems(IEnumerable<Object> item)
        {
            this._itemList.AddRange(item);
            return true;
        }

        public virtual bool RemoveScheduledItem(Object item)
        {
            this._itemList.Remove(item);
            return true;
        }
        /// <summary>
        /// Immediate runs are not handled here; this always returns false.
        /// </summary>
        public virtual bool DoImmediateItem(Object item)
        {
            return false;
        }
        #endregion
    }
}
