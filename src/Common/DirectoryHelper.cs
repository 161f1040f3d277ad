using System;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    //-------------------------------------------------------------------------
    public static class DirectoryHelper
    {
        //---------------------------------------------------------------------
        /// <summary>
        /// True when the folder exists and can be reached, false otherwise (also for an empty path).
        /// </summary>
        public static bool isPathAccessible(String sPath)
        {
            return System.IO.Directory.Exists(sPath);
        }
    }
}
