// Part of the sensor SDK stand-in (see Zen.cs): reads the sensor file that GOSDK_SENSORS names.
// Format: "key=value" lines; "[sdk]" holds the stand-in's own versions, each "[sensor]" starts
// one sensor. Lines starting with '#' are comments. A sensor's "data" file holds rows of 16-bit
// heights separated by spaces (-32768 = no data); rows after a line "intensity" are intensities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lmi3d.Zen;
using Lmi3d.GoSdk.Messages;
using Lmi3d.GoSdk.Outputs;

namespace Lmi3d.GoSdk
{
    /// <summary>
    /// Holds key=value settings, read case-insensitively through typed getters that fall back to
    /// defaults. It loads the height and intensity rows once, on first access, and gives empty
    /// arrays when no data file is named. SensorFile.Read builds one configuration per [sensor]
    /// section and skips keys that come before any section. It also sets the SDK and protocol
    /// versions from the [sdk] section, or to zero without one.
    /// </summary>
    internal class SensorConfig
    {
        private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly string m_stDir;
        private short[][] m_arrHeights;
        private byte[][] m_arrIntensity;

        public SensorConfig(string stDir)
        {
            m_stDir = stDir;
        }

        public void Set(string stKey, string stValue)
        {
            m_Values[stKey] = stValue;
        }

        public string Text(string stKey, string stDefault)
        {
            string stValue;
            return m_Values.TryGetValue(stKey, out stValue) ? stValue : stDefault;
        }

        public double Number(string stKey)
        {
            return double.Parse(Text(stKey, "0"), CultureInfo.InvariantCulture);
        }

        public bool Flag(string stKey)
        {
            string stValue = Text(stKey, "0").ToLowerInvariant();
            return stValue == "1" || stValue == "true" || stValue == "yes";
        }

        public T Enum<T>(string stKey, T Default) where T : struct
        {
            return (T)System.Enum.Parse(typeof(T), Text(stKey, Default.ToString()), true);
        }

        public uint Id { get { return uint.Parse(Text("id", "0")); } }

        public bool Outputs(GoOutputSource Source)
        {
            return Text("output", "").Split(',').Any(s => s.Trim().Equals(Source.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        public short[][] Heights { get { LoadData(); return m_arrHeights; } }

        public byte[][] Intensity { get { LoadData(); return m_arrIntensity; } }

        public List<GoIndicator> Health()
        {
            List<GoIndicator> Indicators = new List<GoIndicator>();
            foreach (string stPair in Text("health", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] arrPair = stPair.Split(':');
                Indicators.Add(new GoIndicator { id = uint.Parse(arrPair[0].Trim()), instance = 0, value = long.Parse(arrPair[1].Trim()) });
            }
            return Indicators;
        }

        private void LoadData()
        {
            if (m_arrHeights != null)
            {
                return;
            }
            List<short[]> Heights = new List<short[]>();
            List<byte[]> Intensity = new List<byte[]>();
            bool bIntensity = false;
            string stFile = Text("data", "");
            if (stFile != "")
            {
                foreach (string stLine in File.ReadAllLines(Path.Combine(m_stDir, stFile)))
                {
                    string stRow = stLine.Trim();
                    if (stRow == "" || stRow.StartsWith("#"))
                    {
                        continue;
                    }
                    if (stRow.Equals("intensity", StringComparison.OrdinalIgnoreCase))
                    {
                        bIntensity = true;
                        continue;
                    }
                    string[] arrValues = stRow.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (bIntensity)
                    {
                        Intensity.Add(arrValues.Select(byte.Parse).ToArray());
                    }
                    else
                    {
                        Heights.Add(arrValues.Select(short.Parse).ToArray());
                    }
                }
            }
            m_arrIntensity = Intensity.ToArray();
            m_arrHeights = Heights.ToArray();
        }
    }

    internal static class SensorFile
    {
        public static KVersion SdkVersion = KVersion.Parse("0.0.0.0");
        public static KVersion ProtocolVersion = KVersion.Parse("0.0.0.0");

        /// <summary>
        /// Reads the file anew on each call, so a changed value (a health indicator, a setting)
        /// is seen at the next refresh. No variable or no file means no sensors.
        /// </summary>
        public static List<SensorConfig> Read()
        {
            List<SensorConfig> Sensors = new List<SensorConfig>();
            string stFile = Environment.GetEnvironmentVariable("GOSDK_SENSORS");
            if (string.IsNullOrEmpty(stFile) || !File.Exists(stFile))
            {
                return Sensors;
            }
            string stDir = Path.GetDirectoryName(Path.GetFullPath(stFile));
            SensorConfig Sdk = new SensorConfig(stDir);
            SensorConfig Current = null;
            foreach (string stLine in File.ReadAllLines(stFile))
            {
                string stText = stLine.Trim();
                if (stText == "" || stText.StartsWith("#"))
                {
                    continue;
                }
                if (stText.Equals("[sensor]", StringComparison.OrdinalIgnoreCase))
                {
                    Current = new SensorConfig(stDir);
                    Sensors.Add(Current);
                    continue;
                }
                if (stText.Equals("[sdk]", StringComparison.OrdinalIgnoreCase))
                {
                    Current = Sdk;
                    continue;
                }
                int iPos = stText.IndexOf('=');
                if (iPos > 0 && Current != null)
                {
                    Current.Set(stText.Substring(0, iPos).Trim(), stText.Substring(iPos + 1).Trim());
                }
            }
            SdkVersion = KVersion.Parse(Sdk.Text("version", "0.0.0.0"));
            ProtocolVersion = KVersion.Parse(Sdk.Text("protocol", "0.0.0.0"));
            return Sensors;
        }
    }
}
