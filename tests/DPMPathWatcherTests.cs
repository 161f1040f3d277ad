/*
 * Tests the process-wide DPMPathWatcher instance by pointing it at folders under a fresh temporary
 * root and counting ManualPathAvailableEvent raises. The events are expected on the form's thread,
 * so Wait pumps messages with Application.DoEvents while polling the counter. The constructor
 * subscribes. Dispose stops the watcher, unsubscribes and removes the folders, so no test inherits
 * running checks or a handler. The waits span several seconds to leave room for the watcher's
 * check interval.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Zentevik.GALNENIA.SpeechExec.DPMPathWatcher.Tests
{
    //-------------------------------------------------------------------------
    public class DPMPathWatcherTests : IDisposable
    {
        // One instance a process, and Deinitialize clears I for good: kept before any test runs.
        private static readonly DPMPathWatcher m_Watcher = DPMPathWatcher.I;
        // DPMPath lower-cases paths, so the test folders lie under a lower-case path.
        private readonly String m_sRoot = Path.Combine(Path.GetTempPath(), 
                                                       "dpmwatch" + Guid.NewGuid().ToString("N"));
        private readonly Form m_form = new Form();
        /// <summary>
        /// xUnit builds a new class instance for every test, so this count starts at zero in each
        /// test.
        /// </summary>
        private int m_nRaised;
        /// <summary>
        /// Stays true only while every raise runs on the thread that owns the form's handle; one
        /// off-thread raise clears it for the rest of the test.
        /// </summary>
        private bool m_bOnFormThread = true;

        //---------------------------------------------------------------------
        public DPMPathWatcherTests()
        {
            // Showing the form creates its handle, which lets InvokeRequired tell the form's
            // thread from any other.
            m_form.Show();
            m_Watcher.ManualPathAvailableEvent += OnManualPathAvailable;
        }

        //---------------------------------------------------------------------
        public void Dispose()
        {
            m_Watcher.Stop();
            m_Watcher.ManualPathAvailableEvent -= OnManualPathAvailable;
            m_form.Dispose();
            // Some tests never create the root, so it is checked before the recursive delete.
            if (Directory.Exists(m_sRoot))
            {
                Directory.Delete(m_sRoot, true);
            }
        }

        //---------------------------------------------------------------------
        private void OnManualPathAvailable()
        {
            m_nRaised++;
            m_bOnFormThread &= !m_form.InvokeRequired;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Pumps the form's messages until nCount events are raised or nMilliseconds pass.
        /// </summary>
        private int Wait(int nCount, int nMilliseconds)
        {
            // Polls every 20 ms. Wait(2, 2500) returns as soon as a second event is counted, or
            // otherwise returns the count after 2.5 s, which lets tests assert that nothing more
            // arrived.
            DateTime end = DateTime.Now.AddMilliseconds(nMilliseconds);
            while (m_nRaised < nCount && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return m_nRaised;
        }

        //---------------------------------------------------------------------
        [Fact]
        public void RaisesOnTheFormThreadEachTimeTheFolderBecomesReachable()
        {
            String sFolder = Path.Combine(m_sRoot, "watched");
            m_Watcher.Initialize(sFolder, m_form);
            m_Watcher.Start();
            // The folder does not exist yet, so no event may come.
            Assert.Equal(0, Wait(1, 2500));

            Directory.CreateDirectory(sFolder);
            Assert.Equal(1, Wait(1, 5000));
            // Asking for a second event while the folder stays in place checks that the event
            // fires once per appearance, not on every check.
            Assert.Equal(1, Wait(2, 2500));

            Directory.Delete(sFolder);
            // Removing the folder raises nothing, while creating it again must raise the second
            // event.
            Assert.Equal(1, Wait(2, 2500));
            Directory.CreateDirectory(sFolder);
            Assert.Equal(2, Wait(2, 5000));
            Assert.True(m_bOnFormThread);
        }

        //---------------------------------------------------------------------
        [Fact]
        public void KeepsWatchingBeforeTheFormIsShown()
        {
            String sFolder = Path.Combine(m_sRoot, "unshown");
            using (Form unshown = new Form())
            {
                // No handle yet, so the form reports that no invoke is required.
                m_Watcher.Initialize(sFolder, unshown);
                m_Watcher.Start();
                Assert.Equal(0, Wait(1, 2500));

                Directory.CreateDirectory(sFolder);
                Assert.Equal(1, Wait(1, 5000));
            }
        }

        //---------------------------------------------------------------------
        [Fact]
        public void ChangingDPMPathRearmsOnlyForAnotherFolder()
        {
            String sFolder = Path.Combine(m_sRoot, "first");
            String sOther = Path.Combine(m_sRoot, "second");
            Directory.CreateDirectory(sFolder);
            Directory.CreateDirectory(sOther);
            m_Watcher.Initialize(sFolder, m_form);
            m_Watcher.Start();
            // Whether this first check raises depends on the tests before: count from after it.
            Wait(1, 2500);
            // Counting restarts here, so the assertions below cover only the path changes.
            m_nRaised = 0;

            // Same folder in upper case: the getter returns the lower-cased path, and since the
            // folder is unchanged no new event is expected.
            m_Watcher.DPMPath = sFolder.ToUpper();
            Assert.Equal(sFolder, m_Watcher.DPMPath);
            Assert.Equal(0, Wait(1, 2500));

            // Switching to a different, already existing folder is expected to raise within the
            // timeout.
            m_Watcher.DPMPath = sOther;
            Assert.Equal(1, Wait(1, 5000));
        }

        //---------------------------------------------------------------------
        [Fact]
        public void StopPausesAndStartResumesTheChecks()
        {
            String sFolder = Path.Combine(m_sRoot, "paused");
            m_Watcher.Initialize(sFolder, m_form);
            m_Watcher.Start();
            // One check sees the folder missing; stopped halfway to the next one.
            Wait(1, 1500);
            // Stopped while the folder is still missing, so creating it must raise nothing until
            // Start resumes the checks.
            m_Watcher.Stop();

            Directory.CreateDirectory(sFolder);
            Assert.Equal(0, Wait(1, 2500));

            m_Watcher.Start();
            Assert.Equal(1, Wait(1, 5000));
        }

        //---------------------------------------------------------------------
        [Fact]
        public void DeinitializeClearsTheInstanceAndASecondCallReturns()
        {
            m_Watcher.Initialize(m_sRoot, m_form);
            m_Watcher.Deinitialize();
            Assert.Null(DPMPathWatcher.I);
            m_Watcher.Deinitialize();
        }

        //---------------------------------------------------------------------
        [Fact]
        public void InitializeWithANullPathThrowsToTheCaller()
        {
            // The exception reaches the test unwrapped, as a NullReferenceException.
            Assert.Throws<NullReferenceException>(() => m_Watcher.Initialize(null, m_form));
        }
    }
}
