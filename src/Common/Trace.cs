/*
 * Builds method-entry and error lines and hands each one to System.Diagnostics.Trace.WriteLine,
 * with class and method joined by a dot, as in "Foo.Bar".
 */
using System;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    //-------------------------------------------------------------------------
    /// <summary>
    /// Writes one line a call through System.Diagnostics.Trace, so that the program's own
    /// trace listeners see it.
    /// </summary>
    public static class Trace
    {
        //---------------------------------------------------------------------
        public static void LogEnter(String sClassName, String sMethodName)
        {
            System.Diagnostics.Trace.WriteLine(sClassName + "." + sMethodName);
        }

        //---------------------------------------------------------------------
        public static void LogEnter(String sClassName, String sMethodName, 
                                    String sFormat, params Object[] args)
        {
            // String.Format throws FormatException when a placeholder points past args, for
            // example "{1}" given one argument.
            System.Diagnostics.Trace.WriteLine(sClassName + "." + sMethodName + ": " + 
                                               String.Format(sFormat, args));
        }

        //---------------------------------------------------------------------
        public static void LogError(Exception e)
        {
            // Concatenation uses the exception's ToString, so the type, message and stack trace
            // all land on one line. A null e yields just "Error: ".
            System.Diagnostics.Trace.WriteLine("Error: " + e);
        }
    }
}
