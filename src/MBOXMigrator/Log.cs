/*
 * Appends one line per call to a text file in the desktop's SyriRa/MBOXMigrator folder, creating
 * the folder when it is absent; error entries go to a separate file with the local time in front.
 */
using System;
using System.IO;

namespace MacMBoxExport
{
    // SavingLog.txt and ErrorLog.txt in ~/Desktop/SyriRa/MBOXMigrator, the log that OnExportComplete opens.
    public static class Log
    {
        static readonly object LogLock = new object();

        public static void WriteLog(string strLog)
        {
            Write("SavingLog.txt", strLog);
        }

        public static void WriteErrorLog(string strLog)
        {
            Write("ErrorLog.txt", DateTime.Now.ToString() + strLog);
        }

        static void Write(string strFileName, string strLog)
        {
            // One process-wide lock serializes appends to both files, so lines from concurrent
            // callers don't interleave.
            lock (LogLock)
            {
                try
                {
                    string strFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.Create) + "/SyriRa/MBOXMigrator";
                    Directory.CreateDirectory(strFolder);
                    File.AppendAllText(strFolder + "/" + strFileName, strLog + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    // Any failure is written to standard error and swallowed, so a logging call
                    // never throws to its caller.
                    Console.Error.WriteLine(string.Format("{0} exception caught", ex) + " in Log.Write");
                }
            }
        }
    }
}
