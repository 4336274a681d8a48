/*
 * Appends text lines to a log file named by day. Init stores the directory and builds the file
 * name once, from the current year, month and day plus the given name. Later writes reuse that
 * name, so the file changes only when Init is called again. Each write first recreates the
 * directory if it has gone missing, then opens the file, seeks to its end and appends UTF-8 bytes
 * followed by CRLF. Writes return false until Init has succeeded.
 */
using System;
using System.IO;
using System.Text;

namespace MMTransfer
{
    public class TLogFile
    {
        bool m_bInit;
        string m_stDirName;
        string m_stFileName;

        public TLogFile()
        {
            m_bInit = false;
            m_stDirName = "";
            m_stFileName = "";
        }

        ~TLogFile()
        {
        }

        void Deinit()
        {
            m_bInit = false;
            m_stDirName = "";
            m_stFileName = "";
        }

        public string GetFileName()
        {
            // Directory and file name are joined with no separator, so callers must pass a
            // directory that already ends in one.
            return m_stDirName + m_stFileName;
        }

        public bool Init(string stDirName, string stFileName)
        {
            bool bRet = true;
            try
            {
                if (m_bInit)
                {
                    // Uninitialize first
                    Deinit();
                }

                // 1. Make sure logging directory exists
                if (!System.IO.Directory.Exists(stDirName))
                {
                    // Try to create the directory.
                    try
                    {
                        System.IO.Directory.CreateDirectory(stDirName);
                    }
                    catch
                    {

                        // If the directory cannot be created, false is returned and m_bInit stays
                        // false, so later writes refuse to run.
                        return false;
                    }
                }

                // 2. Create logfilename with time
                m_stDirName = stDirName;
                m_stFileName = "";
                DateTime dt = DateTime.Now;
                m_stFileName += dt.Year.ToString();
                // Month and day are padded to two digits. For example, the 5th of month 3 gives
                // <year>0305_<stFileName>.log.
                if (dt.Month < 10) m_stFileName += "0";
                m_stFileName += dt.Month.ToString();
                if (dt.Day < 10) m_stFileName += "0";
                m_stFileName += dt.Day.ToString();
                m_stFileName +=  "_" + stFileName + ".log";
            }
            catch
            {
                bRet = false;
            }

            m_bInit = bRet;
            return bRet;
        }

        public bool WriteIntoLogFileBlankLine()
        {
            if (!m_bInit)
            {
                return false;
            }

            bool bRet = true;

            // 1. Make sure logging directory exists
            if (!System.IO.Directory.Exists(m_stDirName))
            {
                // Try to create the directory.
                try
                {
                    System.IO.Directory.CreateDirectory(m_stDirName);
                }
                catch
                {

                    return false;
                }
            }

            // 2. Write
            string strPath = m_stDirName + m_stFileName;

            // 2. Write
            if (bRet)
            {
                try
                {
                    // OpenWrite opens an existing file without truncating it, or creates a new
                    // one. The seek to the end turns each write into an append.
                    using (FileStream stream = File.OpenWrite(strPath))
                    {
                        stream.Seek(0, SeekOrigin.End);

                        // write new line into the logfile
                        string stMessage = "\r\n";
                        // GetBytes does not emit the byte-order mark even though the encoding is
                        // created with it, so appended lines carry no BOM.
                        byte[] info = new UTF8Encoding(true).GetBytes(stMessage);
                        stream.Write(info, 0, info.Length);
                    }
                }
                catch
                {
                    // Any open or write error, such as the file being locked by another process,
                    // is reported only as false.
                    bRet = false;
                }
            }

            return bRet;
        }

        public bool WriteIntoLogFile(string stMessage)
        {
            if (!m_bInit)
            {
                return false;
            }

            bool bRet = true;

            // 1. Make sure logging directory exists
            if (!System.IO.Directory.Exists(m_stDirName))
            {
                // Try to create the directory.
                try
                {
                    System.IO.Directory.CreateDirectory(m_stDirName);
                }
                catch
                {

                    return false;
                }
            }

            // 2. Write
            string strPath = m_stDirName + m_stFileName;

            // 2. Write
            if (bRet)
            {
                try
                {
                    using (FileStream stream = File.OpenWrite(strPath))
                    {
                        stream.Seek(0, SeekOrigin.End);

                        // write string into the logfile
                        string msg = stMessage;
                        // Exactly one CRLF is appended, so a message that already ends in a
                        // newline leaves a blank line.
                        msg += "\r\n";
                        byte[] info = new UTF8Encoding(true).GetBytes(msg);
                        stream.Write(info, 0, info.Length);
                    }
                }
                catch
                {
                    bRet = false;
                }
            }

            return bRet;
        }

    }
}
