/*
 * Keeps three transfer settings and loads them from, or saves them to, Settings.ini in a fixed
 * folder under the machine-wide application data directory, creating that folder if needed.
 * ReadSettings and WriteSettings share the same path, the "General" section and the key names. Any
 * exception is swallowed, so on failure the fields keep their previous or default values.
 */
using System;

namespace MMTransfer
{
    public class TAppSettings
    {
        public bool m_bUseSDKAccelerator;
        /// <summary>
        /// Kept between 2 and 60 once ReadSettings has run.
        /// </summary>
        public int m_iReceiveDataTimeOutS;
        /// <summary>
        /// Kept between 1 and 10000 once ReadSettings has run.
        /// </summary>
        public int m_iG2xxxProfileCount;
        /// <summary>
        /// These defaults stay in effect when the file cannot be read.
        /// </summary>
        public TAppSettings()
        {
            m_bUseSDKAccelerator = false;
            m_iReceiveDataTimeOutS = 10;
            m_iG2xxxProfileCount = 1;
        }
        ~TAppSettings()
        {
        }

        /// <summary>
        /// Each field's current value is passed as the fallback argument of its read, and both
        /// numbers are then clamped into range.
        /// </summary>
        public void ReadSettings()
        {
            CIniFile Ini = null;
            try
            {
                String sIniDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\EVDARIA Technologies\\MMTransfer\\";
                // Create the folder if it does not exist.
                if (!System.IO.Directory.Exists(sIniDir))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(sIniDir);
                    }
                    catch
                    {
                        // If the folder cannot be created, the method stops and all three fields
                        // stay unchanged.
                        return;
                    }
                }

                Ini = new CIniFile(sIniDir + "Settings.ini");
                if (Ini == null)
                    return;
                String sSection = "General";
                String sKey;
                sKey = "Use SDK accelerator with used sensor";
                m_bUseSDKAccelerator = Ini.ReadBool(sSection, sKey, m_bUseSDKAccelerator);
                sKey = "Timeout for receiving data in seconds";
                m_iReceiveDataTimeOutS = Ini.ReadInteger(sSection, sKey, m_iReceiveDataTimeOutS);
                // For example, a stored 0 becomes 2 and a stored 120 becomes 60.
                if (m_iReceiveDataTimeOutS < 2)
                    m_iReceiveDataTimeOutS = 2;
                else if (m_iReceiveDataTimeOutS > 60)
                    m_iReceiveDataTimeOutS = 60;
                sKey = "G2xxx profile count in profile mode";
                m_iG2xxxProfileCount = Ini.ReadInteger(sSection, sKey, m_iG2xxxProfileCount);
                // For example, a stored -5 becomes 1 and a stored 50000 becomes 10000.
                if (m_iG2xxxProfileCount < 1)
                    m_iG2xxxProfileCount = 1;
                else if (m_iG2xxxProfileCount > 10000)
                    m_iG2xxxProfileCount = 10000;
            }
            catch
            {
            }

            Ini = null;

        }

        /// <summary>
        /// Writes the fields exactly as they are, with no clamping, so out-of-range values set in
        /// code are saved as given.
        /// </summary>
        public void WriteSettings()
        {
            CIniFile Ini = null;
            try {
                String sIniDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\EVDARIA Technologies\\MMTransfer\\";
                // Create the folder if it does not exist.
                if (!System.IO.Directory.Exists(sIniDir))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(sIniDir);
                    }
                    catch
                    {
                        return;
                    }
                }

                Ini = new CIniFile(sIniDir + "Settings.ini");
                if (Ini == null)
                    return;
                String sSection = "General";
                String sKey;
                sKey = "Use SDK accelerator with used sensor";
                Ini.WriteBool(sSection, sKey, m_bUseSDKAccelerator);
                sKey = "Timeout for receiving data in seconds";
                Ini.WriteInteger(sSection, sKey, m_iReceiveDataTimeOutS);
                sKey = "G2xxx profile count in profile mode";
                Ini.WriteInteger(sSection, sKey, m_iG2xxxProfileCount);
            }
            catch
            {
            }

            Ini = null;


        }
    }
}
