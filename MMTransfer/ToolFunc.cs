/*
 * Static helpers for building log lines and pruning old logs. They produce a fixed-width timestamp
 * column, a fixed-width message-type column, and a cleanup of aged .log files in one directory.
 * The two string helpers return a resource error text followed by the exception instead of
 * throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MMTransfer
{
    public class ToolFunc
    {
        public static string GetCurrentDataTimeString()
        {
            string stRet = "";

            try
            {
                DateTime dt;

                // 1. Aktuelle Systemdatum/zeit ausgeben (wichtig!)
                dt = DateTime.Now;
                // DateTime.ToString uses the current culture, so the date layout varies by system.
                // Milliseconds are appended zero-padded to three digits, so 7 becomes ".007". The
                // result is padded with spaces to at least 30 characters.
                stRet += dt.ToString();
                string stInt = dt.Millisecond.ToString();
                while (stInt.Length < 3)
                {
                    stInt = "0" + stInt;
                }
                stRet += ("." + stInt);

                while (stRet.Length < 30)
                {
                    stRet += " ";
                }

                return stRet;
            }
            catch (Exception e)
            {
                stRet = MMTransfer.Ressources.ErrorMessages.ExceptionDateTime + " " + e.ToString();
                return stRet;
            }
        }

        public static string GetMessageTypeString(LogLevel eLogLevel)
        {
            string stRet = "";

            try
            {
                if (eLogLevel == LogLevel.Message)
                {
                    stRet = MMTransfer.Ressources.General.Information;
                }
                else if (eLogLevel == LogLevel.Warning)
                {
                    stRet = MMTransfer.Ressources.General.Warning;
                }
                else if (eLogLevel == LogLevel.Error)
                {
                    stRet = "!!!! " + MMTransfer.Ressources.General.Error + " !!!!";
                }

                // Pads to 20 characters; a level other than the three handled gives 20 spaces.
                while (stRet.Length < 20)
                {
                    stRet += " ";
                }
                return stRet;
            }
            catch (Exception e)
            {
                stRet = MMTransfer.Ressources.ErrorMessages.ExceptionMessageType + " " + e.ToString();
                return stRet;
            }
        }

        public static void ClearDirectory_Ext_Log(string stDirectory, int iDaysOld)
        {
            // An age of zero or less returns without deleting anything.
            if (iDaysOld < 1)
            {
                return;
            }

            // This is built outside the try, so an exception from the DirectoryInfo constructor,
            // for example for a null path, reaches the caller.
            DirectoryInfo d = new DirectoryInfo(stDirectory);

            try
            {
                foreach (var file in d.EnumerateFiles("*.log", SearchOption.TopDirectoryOnly))
                {
                    // Per file, only UnauthorizedAccessException is skipped. Any other error, such
                    // as an IOException from a file in use, ends the whole loop through the outer
                    // catch-all.
                    try
                    {
                        DateTime DaysOld = DateTime.Now;
                        DaysOld = DaysOld.AddDays(-iDaysOld);
                        // Files last written before now minus iDaysOld days are deleted. With 7, a
                        // file written 8 days ago is deleted and one written 6 days ago is kept.
                        if (file.LastWriteTime < DaysOld)
                        {
                            File.Delete(file.FullName);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }
            catch (UnauthorizedAccessException)
            {
                // to be catched, if there is no right to read the directory
            }
            catch (System.IO.PathTooLongException)
            {
                // to be catched, if the filename (complete path plus filename) is too long
            }
            catch
            {
            }
        }
    }
}
