/*
 * Runs a window that, once shown, points the shared DPMPathWatcher instance at the folder named on
 * the command line and reports each availability event on the console and in the title. The
 * watcher is torn down when the window closes.
 */
using System;
using System.Windows.Forms;

namespace Zentevik.GALNENIA.SpeechExec.DPMPathWatcher.Example
{
    //-------------------------------------------------------------------------
    /// <summary>
    /// Watches the folder given as the only argument and writes a line each time it becomes
    /// reachable.
    /// </summary>
    public static class Program
    {
        //---------------------------------------------------------------------
        [STAThread]
        public static int Main(String[] args)
        {
            // Any argument count other than one prints usage and exits with code 1. A normal close
            // returns 0.
            if (1 != args.Length)
            {
                Console.WriteLine("usage: mono Example.exe <folder to watch>");
                return 1;
            }

            Form window = new Form();
            window.Text = "Watching " + args[0];
            // Setup waits for Shown so the window already has its handle when it is passed in. The
            // handler is attached before Start, so even a notification from the first check finds
            // a subscriber.
            window.Shown += delegate
            {
                DPMPathWatcher.I.Initialize(args[0], window);
                DPMPathWatcher.I.ManualPathAvailableEvent += delegate
                {
                    Console.WriteLine("available: " + DPMPathWatcher.I.DPMPath);
                    window.Text = "available: " + DPMPathWatcher.I.DPMPath;
                };
                DPMPathWatcher.I.Start();
            };
            window.FormClosed += delegate
            {
                DPMPathWatcher.I.Deinitialize();
            };
            Application.Run(window);
            return 0;
        }
    }
}
