/*
 * Wraps one .ini file path, reading and writing typed values through the kernel32 private-profile
 * functions and deleting keys or sections by editing the file's raw bytes. Strings, numbers and
 * flags are read with GetPrivateProfileString or GetPrivateProfileInt, and numbers and flags are
 * written as text with WritePrivateProfileString. DeleteKey and EraseSection instead load the
 * whole file and find byte spans with GetSection, GetNextSection and GetKeyLine, all built on
 * GetLine's carriage-return line splitter. They then copy everything except that span into a
 * smaller array and write it back. One 65535-byte buffer is shared by every ReadString call on an
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Text;
using mountainsLib;


namespace MMTransfer
{
    //Class to config .ini file.
    public class CIniFile
    {
        /// <summary>
        /// Fills byReturn with the value's bytes and returns how many were copied; the instance
        /// method of the same name supplies the shared buffer and its size.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern uint ReadString(String stSec, String stKey, string stDefault, byte[] byReturn, uint dwSize, String stFileName);

        /// <summary>
        /// Read interge value from .ini
        /// </summary>
        /// <param name="stSec">section name</param>
        /// <param name="stKey">key name</param>
        /// <param name="nDefault">value when value is not exsited</param>
        /// <param name="stFileName">path of .ini</param>
        /// <returns>interge value</returns>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileInt")]
        private static extern uint ReadInteger(String stSec, String stKey, int nDefault, String stFileName);

        /// <summary>
        /// Write string to .ini
        /// </summary>
        /// <param name="stSec">section name</param>
        /// <param name="stKey">key name</param>
        /// <param name="stValue">string value</param>
        /// <param name="stFileName">path of .ini</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern int WriteString(String stSec, String stKey, String stValue, String stFileName);

        /// <summary>
        /// Fills byReturn with the section's entries as null-separated "key=value" strings and
        /// returns the count of bytes copied, 0 when nothing was found.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSection")]
        private static extern uint ReadSection(String stSec, byte[] byReturn, uint dwSize, String stFileName);

        /// <summary>
        /// Fills byReturn with every section name, each ended by a null, and returns the count of
        /// bytes copied.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSectionNames")]
        private static extern uint ReadSectionNames(byte[] byReturn, uint dwSize, String stFileName);

        /// <summary>
        /// Path handed to every profile call and to the raw file read and write.
        /// </summary>
        private String m_stFileName;
        /// <summary>
        /// Shared by all ReadString calls, so a value longer than 65535 bytes comes back cut short.
        /// </summary>
        private byte[] m_byBuffer;
        /// <summary>
        /// Captured once at construction; StringToDouble uses it, so a later change of the thread
        /// culture is not seen.
        /// </summary>
        private String m_stDecimalSeparator;

        //Constructor
        public CIniFile(String stFileName)
        {
            m_stFileName = stFileName;
            m_byBuffer = new byte[65535];
            m_stDecimalSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        public static CIniFile Create(String stFileName)
        {
            return new CIniFile(stFileName);
        }

        /// <summary>
        /// An empty section or key returns stDefault without touching the file; otherwise the API
        /// itself falls back to stDefault when the key is absent.
        /// </summary>
        public String ReadString(String stSec, String stKey, String stDefault)
        {
            //reject invalid argument
            if (stSec == "" || stKey == "" || m_byBuffer == null)
            {
                return stDefault;
            }
            // nSize counts the bytes copied without the terminating null, so decoding stops before
            // it.
            uint nSize = ReadString(stSec, stKey, stDefault, m_byBuffer, 65535, m_stFileName);
            // The bytes are in the system's ANSI code page, which Encoding.Default decodes.
            return Encoding.Default.GetString(m_byBuffer, 0, (int)Math.Min(nSize, 65535));
        }

        public double ReadFloat(String stSec, String stKey, double dDefault)
        {
            if (stSec == "" || stKey == "")
            {
                return dDefault;
            }
            double dValue;
            //try decimal number.
            String st = ReadString(stSec, stKey, "");
            if (!StringToDouble(st, out dValue))
            {
                return dDefault;
            }
            return dValue;
        }

        public int ReadInteger(String stSec, String stKey, int nDefault)
        {
            if (stSec == "" || stKey == "")
            {
                return nDefault;
            }
            // The API returns an unsigned value, and this cast turns it back into a signed int.
            return (int)ReadInteger(stSec, stKey, nDefault, m_stFileName);
        }

        public bool ReadBool(String stSec, String stKey, bool bDefault)
        {
            if (stSec == "" || stKey == "")
            {
                return bDefault;
            }

            // The default is passed as 1 or 0, so a missing key returns bDefault; any nonzero
            // number, for example "2", reads as true.
            return (this.ReadInteger(stSec, stKey, bDefault ? 1 : 0) != 0);
        }

        public void WriteString(String stSec, String stKey, String stValue)
        {
            if (stSec == "" || stKey == "")
            {
                return;
            }
            WriteString(stSec, stKey, stValue, m_stFileName);
        }

        public void WriteFloat(String stSec, String stKey, double dValue)
        {
            if (stSec == "" || stKey == "")
            {
                return;
            }
            // ToString uses the current culture, so in a comma culture 3.5 is stored as "3,5";
            // ReadFloat's separator swap reads either form back.
            this.WriteString(stSec, stKey, dValue.ToString());
        }

        public void WriteInteger(String stSec, String stKey, int nValue)
        {
            if (stSec == "" || stKey == "")
            {
                return;
            }
            this.WriteString(stSec, stKey, nValue.ToString());
        }

        public void WriteBool(String stSec, String stKey, bool bValue)
        {
            if (stSec == "" || stKey == "")
            {
                return;
            }
            // Stored as "1" or "0", the form ReadBool expects.
            WriteInteger(stSec, stKey, (bValue ? 1 : 0));
        }

        /// <summary>
        /// Fills stItemList with whole "key=value" entries, not bare keys. Returns false for an
        /// empty name, a missing or empty file, or a section with no entries; with a null list it
        /// only reports whether entries exist.
        /// </summary>
        public bool ReadSection(String stSec, List<string> stItemList)
        {
            //reject invalid argument.
            if (stSec == "")
            {
                return false;
            }
            //get file length.
            //file not exsit.
            if (!File.Exists(m_stFileName))
            {
                return false;
            }
            FileInfo fi = new FileInfo(m_stFileName);
            if (fi == null || fi.Length <= 0)
            {
                return false;
            }
            // The buffer is sized to the whole file, which is at least as long as any one
            // section's text.
            uint nSize = (uint)fi.Length;
            byte[] byBuffer = new byte[nSize];
            if (byBuffer == null)
            {
                return false;
            }

            //read buffer
            uint nReturn = ReadSection(stSec, byBuffer, nSize, m_stFileName);
            if (nReturn == 0)
            {
                return false;
            }

            //Key list
            if (stItemList != null)
            {
                //clear last data.
                stItemList.Clear();
                String stKey = "";
                // The values are in the system's ANSI code page, as in ReadString.
                String stText = Encoding.Default.GetString(byBuffer, 0, (int)Math.Min(nReturn, nSize));
                // Each null ends one entry; a last piece with no null after it is added after the
                // loop.
                for (int i = 0; i < stText.Length; i++)
                {
                    if (stText[i] != '\0')
                    {
                        stKey += stText[i].ToString();
                        continue;
                    }
                    else
                    {
                        stItemList.Add(stKey);
                        stKey = "";
                        continue;
                    }
                }
                if (stKey.Length > 0)
                {
                    stItemList.Add(stKey);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns only the text after each entry's first '=': "Port=5" gives "5", while "Name="
        /// and lines without '=' are dropped, so the list can be shorter than the section.
        /// </summary>
        public bool ReadSectionValues(String stSec, List<string> stItemList)
        {
            if (stSec == "")
            {
                return false;
            }
            List<string> stKeyList = new List<string>();
            if (stKeyList == null)
            {
                return false;
            }
            //Key list with size.
            if (!this.ReadSection(stSec, stKeyList))
            {
                return false;
            }
            if (stItemList != null)
            {
                stItemList.Clear();
                foreach (String str in stKeyList)
                {
                    String stItem = str;
                    //Find "=".
                    int nPos = stItem.IndexOf("=");
                    if (nPos >= 0)
                    {
                        stItem = stItem.Substring(nPos + 1);
                    }
                    else
                    {
                        stItem = "";
                    }
                    if (stItem.Length > 0)
                    {
                        stItemList.Add(stItem);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills stItemList with section names; false when the file is missing or empty or the API
        /// copies nothing.
        /// </summary>
        public bool ReadSections(List<string> stItemList)
        {
            //get file length.
            //file not exsit.
            if (!File.Exists(m_stFileName))
            {
                return false;
            }
            FileInfo fi = new FileInfo(m_stFileName);
            if (fi == null || fi.Length <= 0)
            {
                return false;
            }
            uint nSize = (uint)fi.Length;
            byte[] byBuffer = new byte[nSize];
            if (byBuffer == null)
            {
                return false;
            }

            //read buffer
            uint nReturn = ReadSectionNames(byBuffer, nSize, m_stFileName);
            if (nReturn == 0)
            {
                return false;
            }

            //Key list
            if (stItemList != null)
            {
                //clear last data.
                stItemList.Clear();
                String stKey = "";
                // Each byte is mapped straight to a char, not decoded with Encoding.Default as in
                // ReadSection.
                for (uint i = 0; i < nReturn && i < nSize; i++)
                {
                    if (byBuffer[i] != 0)
                    {
                        stKey += ((char)byBuffer[i]).ToString();
                        continue;
                    }
                    else
                    {
                        stItemList.Add(stKey);
                        stKey = "";
                        continue;
                    }
                }
                if (stKey.Length > 0)
                {
                    stItemList.Add(stKey);
                }
            }
            return true;
        }

        /// <summary>
        /// Example: for "[A]\r\nk=1\r\n[B]\r\n" (15 bytes), DeleteKey("A","k") gets nStart 4 (the
        /// LF after "[A]"), nEnd 9, and removes bytes 4 to 8, leaving "[A]\r\n[B]\r\n". Nothing
        /// happens when the file, section or key is not found.
        /// </summary>
        public void DeleteKey(String stSec, String stKey)
        {
            byte[] byBuffer = ReadIniFile();
            if (byBuffer == null)
            {
                return;
            }
            int nStart = GetSection(byBuffer, stSec, true);
            if (nStart < 0)
            {
                return;
            }
            // -1 means no later header, so the key search runs to the end of the file.
            int nEnd = GetNextSection(byBuffer, nStart);
            if (nEnd < nStart)
            {
                nEnd = byBuffer.Length;
            }
            // On success nStart and nEnd are narrowed from the whole section to the key's line
            // span.
            if (!GetKeyLine(byBuffer, stKey, ref nStart, ref nEnd))
            {
                return;
            }
                      
            // A removal that would empty the file or remove nothing is not written.
            int nSize = byBuffer.Length - (nEnd - nStart);
            if (nSize < 1 || nSize >= byBuffer.Length)
            {
                return;
            }
            byte[] byNewBuffer = new byte[nSize];
            if (byNewBuffer == null)
            {
                return;
            }

            int j = 0;
            // j walks the old buffer and jumps from nStart to nEnd once, so the span [nStart,
            // nEnd) is skipped.
            for (int i = 0; i < byNewBuffer.Length; i++)
            {
                //remove specified key 
                if (j == nStart)
                {
                    j = nEnd;
                }
                if (j < byBuffer.Length)
                {
                    byNewBuffer[i] = byBuffer[j];
                }
                else
                {                    
                    byBuffer[i] = (byte)' ';
                }
                j++;
            }
            WriteIniFile(byNewBuffer);
        }

        /// <summary>
        /// Removes the bytes from the header's line start up to the next header, or to the end of
        /// the file when none follows. If that span is the whole file, nSize is 0 and the file is
        /// left unchanged.
        /// </summary>
        public void EraseSection(String stSec)
        {
            byte[] byBuffer = ReadIniFile();
            if (byBuffer == null)
            {
                return;
            }
            int nStart = GetSection(byBuffer, stSec, false);
            if (nStart < 0)
            {
                return;
            }
            // The search for the next header starts stSec.Length bytes past nStart.
            int nEnd = GetNextSection(byBuffer, nStart + stSec.Length);
            if (nEnd < nStart)
            {
                nEnd = byBuffer.Length;
            }
            int nSize = byBuffer.Length - (nEnd - nStart);
            if (nSize < 1 || nSize >= byBuffer.Length)
            {
                return;
            }
            byte[] byNewBuffer = new byte[nSize];
            if (byNewBuffer == null)
            {
                return;
            }
            // Same skip-copy as in DeleteKey: [nStart, nEnd) is left out.
            int j = 0;
            for (int i = 0; i < byNewBuffer.Length; i++)
            {
                //remove specified section 
                if (j == nStart)
                {
                    j = nEnd;
                }
                if (j < byBuffer.Length)
                {
                    byNewBuffer[i] = byBuffer[j];
                }
                else
                {                    
                    byBuffer[i] = (byte)' ';
                }
                j++;
            }
            WriteIniFile(byNewBuffer);
        }

        /// <summary>
        /// Swaps the first occurrence of the other separator for the current one. In a comma
        /// culture "3.5" becomes "3,5"; in a dot culture "3,5" becomes "3.5"; both parse to 3.5.
        /// </summary>
        private unsafe bool StringToDouble(String stDouble, out double dValue)
        {
            dValue = 0;
            if (stDouble == "")
            {
                return false;
            }
            // The separator to replace is '.' when the culture uses ',' and ',' otherwise.
            char cDeciaml = m_stDecimalSeparator[0] == ',' ? '.' : ',';
            int nPos = stDouble.IndexOf(cDeciaml);
            //replace with the current decimal separator
            if (nPos >= 0)
            {
                char[] chChar = stDouble.ToCharArray();
                fixed (char* p = &chChar[nPos])
                {
                    *p = m_stDecimalSeparator[0];
                }
                stDouble = "";
                for (int i = 0; i < chChar.Length; i++)
                {
                    stDouble += chChar[i].ToString();
                }
            }
            try
            {
                // Parses with the current culture; any exception gives false and 0.
                dValue = Convert.ToDouble(stDouble);
            }
            catch (Exception)
            {
                dValue = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null for an empty or missing path, which makes DeleteKey and EraseSection return
        /// without writing.
        /// </summary>
        private byte[] ReadIniFile()
        {
            if (m_stFileName == "" || !File.Exists(m_stFileName))
            {
                return null;
            }
            return File.ReadAllBytes(m_stFileName);
        }

        /// <summary>
        /// Replaces the whole file with byBuffer.
        /// </summary>
        private void WriteIniFile(byte[] byBuffer)
        {
            if (m_stFileName == "")
            {
                return;
            }
            File.WriteAllBytes(m_stFileName, byBuffer);
        }

        //Carriage return and line feed is end.
        private unsafe String GetLine(byte* pbyBuffer, ref int nLength)
        {
            // Reads one line from at most nLength bytes and sets nLength to the bytes consumed, up
            // to and including the CR of a CR-LF pair. The LF is left as the next line's first
            // byte, where it is skipped as whitespace. Blanks are dropped until the first
            // non-blank after '=', then kept: "  Port = 5 x\r\n" gives "Port=5 x" and nLength 13.
            // A lone CR is skipped, and a bare LF does not end a line.
            if (pbyBuffer == null || nLength < 1)
            {
                return "";
            }
            String stLine = "";
            int i = 0;
            bool bValue = false;
            bool bBegin = false;
            for (int j = 0; j < nLength; j++)
            {
                //if not carriage return. 
                if ((char)(*pbyBuffer) != 13)
                {
                    //if begin is true, fetch charactors when char is not carriage return.
                    if (bBegin)
                    {
                        stLine += ((char)(*pbyBuffer)).ToString();
                    }
                    else
                    {
                        //append not white space character.
                        if (!Char.IsWhiteSpace((char)(*pbyBuffer)))
                        {
                            stLine += ((char)(*pbyBuffer)).ToString();
                            //last charactor is '='
                            if (bValue)
                            {
                                bBegin = true;
                            }
                            //set bValue
                            if ((char)(*pbyBuffer) == '=')
                            {
                                bValue = true;
                            }
                        }
                    }
                }
                //carriage return + line feed
                else if (j < nLength - 1 && pbyBuffer[1] == 10)
                {
                    i++;//At the end of carriage return
                    ++pbyBuffer;
                    break;
                }
                i++;//At the end of carriage return
                ++pbyBuffer;
            }
            nLength = i;
            return stLine.Trim();
        }

        //Get Section
        /// <param name="bAfter">Section position. true:end, false:begin</param>
        /// <returns>Section position from the index of file</returns>
        private unsafe int GetSection(byte[] byBuffer, String stSec, bool bAfter)
        {
            // An empty file has no first byte to fix and no section.
            if (byBuffer == null || byBuffer.Length == 0 || stSec == "")
            {
                return -1;
            }
            // Matching is by prefix of the compacted line, so "[Main] ; note" still matches
            // "[Main]".
            stSec = '[' + stSec + ']';
            int i = 0;
            fixed (byte* p = &byBuffer[0])
            {
                byte* pbyPos = p;
                while (i < byBuffer.Length)
                {
                    int nLength = byBuffer.Length - i;
                    String line = GetLine(pbyPos, ref nLength);
                    if (line.IndexOf(stSec) == 0)
                    {
                        // With bAfter, the offset is just past the header's CR: for "[A]\r\n" at
                        // offset 0 it is 4, the LF.
                        return bAfter ? i + nLength : i;
                    }
                    i += nLength;
                    pbyPos += nLength;
                }
            }
            return -1;
        }

        private unsafe int GetNextSection(byte[] byBuffer, int nIndexStart)
        {
            // Returns the offset of the first line at or after nIndexStart whose text begins with
            // '[', or -1 if none.
            if (byBuffer == null || nIndexStart < 0 || nIndexStart >= byBuffer.Length - 1)
            {
                return -1;
            }
            int i = nIndexStart;
            fixed (byte* p = &byBuffer[nIndexStart])
            {
                byte* pbyPos = p;
                while (i < byBuffer.Length)
                {
                    int nLength = byBuffer.Length - i;
                    String line = GetLine(pbyPos, ref nLength);
                    if (line.IndexOf('[') == 0)
                    {
                        return i;
                    }
                    i += nLength;
                    pbyPos += nLength;
                }
            }
            return -1;
        }

        private unsafe bool GetKeyLine(byte[] byBuffer, String stKey, ref int nIndexStart, ref int nIndexEnd)
        {
            // Searches [nIndexStart, nIndexEnd) for the key's line and, when found, rewrites both
            // refs to that line's span.
            if (byBuffer == null || stKey == "" || nIndexStart < 0 || nIndexStart >= byBuffer.Length - 1 || nIndexEnd < 0 || nIndexEnd > byBuffer.Length || nIndexEnd <= nIndexStart)
            {
                return false;
            }
            int i = nIndexStart;
            fixed (byte* p = &byBuffer[nIndexStart])
            {
                byte* pbyPos = p;
                // Lines starting at or past nIndexEnd are not examined, so a key with the same
                // name in a later section is not matched.
                while (i < nIndexEnd && i < byBuffer.Length)
                {
                    int nLength = byBuffer.Length - i;
                    String line = GetLine(pbyPos, ref nLength);
                    // GetLine strips the blanks before '=', so the key's line begins with "key=";
                    // a longer key such as "PortB=1" does not match "Port".
                    if (line.IndexOf(stKey + "=") == 0)
                    {
                        nIndexStart = i;
                        nIndexEnd = nIndexStart + nLength;
                        return true;
                    }
                    i += nLength;
                    pbyPos += nLength;
                }
            }
            return false;
        }
    }
}
