/*
 * Polls a directory path once a second and raises ManualPathAvailableEvent each time the path
 * becomes reachable after being unreachable, or after the path has been changed. The single
 * instance is reached through I. It is set up by Initialize with the path and a form, then started
 * with Start. On each timer tick the timer stops and CheckPath runs on a thread-pool thread
 * through BeginInvoke. PathCheckedCallback then marshals PathChecked onto the form's thread, which
 * raises the event and restarts the timer. The two threads share the path and two flags.
 */
using System;
using System.Windows.Forms;

using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Common.EventHandling;

namespace Zentevik.GALNENIA.SpeechExec.DPMPathWatcher
{
    //-------------------------------------------------------------------------
    public class DPMPathWatcher
    {
        private const int CHECK_INTERVAL = 1000; // 1 second

        private static DPMPathWatcher m_Instance;
        private System.Timers.Timer m_timer;
        private string m_sDPMPath = "";
        private object m_syncDPMPath = new object();
        /// <summary>
        /// True once a reachable result has been reported for the current path. It is cleared when
        /// the path is unreachable or changed, so the next reachable check reports again.
        /// </summary>
        private bool m_bPreviousCheck;
        private object m_syncPreviousCheck = new object();
        /// <summary>
        /// Pending notification flag, set by CheckPath on a pool thread and then read and cleared
        /// by PathChecked.
        /// </summary>
        private bool m_bPathIsAccessible;
        private object m_syncPathIsAccessible = new object();
        /// <summary>
        /// Form whose thread receives both the timer's Elapsed event and PathChecked, once the
        /// form's handle exists.
        /// </summary>
        private System.Windows.Forms.Form m_syncObj;

        /// <summary>
        /// Raised from PathChecked once for each change of the path from unreachable (or newly set)
        /// to reachable.
        /// </summary>
        public event VoidDelegate ManualPathAvailableEvent;

        static DPMPathWatcher()
        {
            m_Instance = new DPMPathWatcher();
        }

        //---------------------------------------------------------------------
        private DPMPathWatcher()
        {
            Trace.LogEnter("DPMPathWatcher", "DPMPathWatcher");
        }

        //---------------------------------------------------------------------
        public void Initialize(String sDPMPath, System.Windows.Forms.Form syncObj)
        {
            Trace.LogEnter("DPMPathWatcher", "Initialize", "{0}", sDPMPath);

            try
            {
                // The path is stored in lower case so that the DPMPath setter compares paths
                // without regard to case.
                m_sDPMPath = sDPMPath.ToLower();
                m_syncObj = syncObj;

                // Start and Stop use the timer created here, so they must come after Initialize.
                // Called earlier, they only log the exception.
                InitializeTimer();
            }
            catch
            {
                throw;
            }
        }

        //---------------------------------------------------------------------
        public void Deinitialize()
        {
            Trace.LogEnter("DPMPathWatcher", "Deinitialize");

            // A second call returns here because the first call cleared the instance.
            if (null == m_Instance)
            {
                return;
            }

            DeinitializeTimer();

            try
            {
                m_Instance = null;
            }
            catch
            {
                //no rethrow
            }
        }

        //---------------------------------------------------------------------
        public void Start()
        {
            Trace.LogEnter("DPMPathWatcher", "Start");

            try
            {
                // Stopping first restarts the countdown, so the next tick comes a full
                // CHECK_INTERVAL after this call even if the timer was already running.
                m_timer.Stop();
                m_timer.Interval = CHECK_INTERVAL;
                m_timer.Start();
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }
        }

        //---------------------------------------------------------------------
        public void Stop()
        {
            Trace.LogEnter("DPMPathWatcher", "Stop");

            try
            {
                m_timer.Stop();
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }
        }

        //---------------------------------------------------------------------
        public static DPMPathWatcher I
        {
            get { return m_Instance; }
        }

        //---------------------------------------------------------------------
        public String DPMPath
        {
            get 
            {
                bool bLockWasTaken = false;
                String temp;
                try
                {
                    System.Threading.Monitor.Enter(m_syncDPMPath, 
                                                   ref bLockWasTaken);
                    temp = m_sDPMPath;
                }
                finally
                {
                    if (bLockWasTaken)
                    {
                        System.Threading.Monitor.Exit(m_syncDPMPath);
                    }
                }
                return temp;
            }
            set
            {
                String sCheckedPath = value.ToLower();
                // Example: if the stored path is d:\dict, setting D:\Dict lowercases to the same
                // string and changes nothing. A different path resets PreviousCheck, so the first
                // reachable check of the new path raises the event.
                if (DPMPath != sCheckedPath)
                {
                    lock (m_syncDPMPath)
                    {
                        m_sDPMPath = sCheckedPath;
                    }
                    //manual path changed, reset saved check results
                    PreviousCheck = false;
                }
            }
        }

        private bool PreviousCheck
        {
            get
            {
                bool bLockWasTaken = false;
                bool temp;
                try
                {
                    System.Threading.Monitor.Enter(m_syncPreviousCheck, 
                                                   ref bLockWasTaken);
                    temp = m_bPreviousCheck;
                }
                finally
                {
                    if (bLockWasTaken)
                    {
                        System.Threading.Monitor.Exit(m_syncPreviousCheck);
                    }
                }
                return temp;
            }
            set 
            {
                bool bLockWasTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(m_syncPreviousCheck, 
                                                   ref bLockWasTaken);
                    m_bPreviousCheck = value;
                }
                finally
                {
                    if (bLockWasTaken)
                    {
                        System.Threading.Monitor.Exit(m_syncPreviousCheck);
                    }
                }
            }
        }

        private bool PathIsAccessible
        {
            get
            {
                return m_bPathIsAccessible;
            }
            set 
            {
                bool bLockWasTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(m_syncPathIsAccessible, 
                                                   ref bLockWasTaken);
                    m_bPathIsAccessible = value;
                }
                finally
                {
                    if (bLockWasTaken)
                    {
                        System.Threading.Monitor.Exit(m_syncPathIsAccessible);
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        private void InitializeTimer()
        {
            Trace.LogEnter("DPMPathWatcher", "InitializeTimer");

            try
            {
                m_timer = new System.Timers.Timer();
                // The timer repeats by default, but OnTimerElapsed stops it on every tick, so only
                // one check runs at a time.
                m_timer.Elapsed += OnTimerElapsed;
                // With the form as SynchronizingObject, Elapsed is raised on the form's thread
                // once its handle exists.
                m_timer.SynchronizingObject = m_syncObj;
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }
        }

        //---------------------------------------------------------------------
        private void DeinitializeTimer()
        {
            Trace.LogEnter("DPMPathWatcher", "DeinitializeTimer");

            try
            {
                m_timer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimerElapsed);
            }
            catch
            {
				//no rethrow
            }

            try
            {
                m_timer.Dispose();
                m_timer = null;
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }
        }

        //---------------------------------------------------------------------
        private void OnTimerElapsed(	Object sender, 
							        	System.Timers.ElapsedEventArgs e)
        {
            Trace.LogEnter("DPMPathWatcher", "OnTimerElapsed");
            // The timer stays off until PathChecked calls Start, so checks never overlap. Ticks
            // are at least one second plus the check time apart.
            Stop();

            VoidDelegate dlgt = new VoidDelegate(CheckPath);
            // CheckPath runs on a pool thread so that a slow network path does not block the
            // form's thread. The delegate is passed as the state so that the callback can call
            // EndInvoke on it.
            dlgt.BeginInvoke(new AsyncCallback(PathCheckedCallback), dlgt);
        }

        private void CheckPath()
        {
            Trace.LogEnter("DPMPathWatcher", "CheckPath");
            // Example over five ticks (unreachable, reachable, reachable, unreachable, reachable):
            // the flag is set on the second and fifth ticks only. The third tick finds
            // PreviousCheck already true, and the fourth clears it.
            if (DirectoryHelper.isPathAccessible(DPMPath))
            {
                if( !PreviousCheck )
                {
                    PathIsAccessible = true;
                    PreviousCheck = true;
                }
            }
            else
            {
                PreviousCheck = false;
            }
        }

        private void PathCheckedCallback(IAsyncResult result)
        {
            Trace.LogEnter("DPMPathWatcher", "PathCheckedCallback");

            try
            {
                VoidDelegate dlgt = (VoidDelegate)result.AsyncState;
                // EndInvoke rethrows any exception thrown by CheckPath, which is logged here; the
                // timer is still restarted below, so watching goes on.
                try
                {
                    dlgt.EndInvoke(result);
                }
                catch (Exception e)
                {
                    Trace.LogError(e);
                }
                if (m_syncObj.InvokeRequired)
                {
                    // Invoke blocks this pool thread until PathChecked, including the event
                    // handlers, has finished on the form's thread.
                    m_syncObj.Invoke(new VoidDelegate(PathChecked), null);
                }
                else
                {
                    // The form has no handle (not shown yet, or closed), so there is no thread to
                    // pass to; the timer raises Elapsed on a pool thread too in this case.
                    PathChecked();
                }
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }
        }

        private void PathChecked()
        {
            Trace.LogEnter("DPMPathWatcher", "PathChecked");

            // Clearing the flag right after raising the event means one change to reachable yields
            // exactly one event.
            if (PathIsAccessible)
            {
                if (null != ManualPathAvailableEvent)
                {
                    ManualPathAvailableEvent();
                }
                PathIsAccessible = false;
            }

            // Polling resumes only from here, after the event handlers have returned.
            Start();
        }
    }
}
