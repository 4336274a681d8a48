/*
 * Gives each test its own copy of the sample sensor files in a new temp directory, points the
 * GOSDK_SENSORS environment variable at the copy's sensors.txt, and lets the test edit or extend
 * that file afterwards. UseSample must run first, because Set and Append both work on File, which
 * is null until UseSample assigns it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MMTransfer.Tests
{
    /// <summary>
    /// Each test gets its own copy of the sample sensor file, which it may change while the
    /// sensor stand-in runs.
    /// </summary>
    public static class Sensors
    {
        public const uint Surface = 41234;
        public const uint Profile = 20345;
        public static string File { get; private set; }

        public static void UseSample()
        {
            // Four parent steps up from the test binaries' directory reach the stubs/sensors
            // directory, and every file in it is copied, not only sensors.txt.
            string stSample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "sensors");
            string stDir = Path.Combine(Path.GetTempPath(), "sensors-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stDir);
            foreach (string stFile in Directory.GetFiles(stSample))
            {
                System.IO.File.Copy(stFile, Path.Combine(stDir, Path.GetFileName(stFile)));
            }
            File = Path.Combine(stDir, "sensors.txt");
            // Set for the whole process, so code that reads GOSDK_SENSORS later in this process
            // finds the copy.
            Environment.SetEnvironmentVariable("GOSDK_SENSORS", File);
        }

        /// <summary>
        /// Sets a key of one sensor's block.
        /// </summary>
        public static void Set(uint Id, string stKey, string stValue)
        {
            // The lookahead splits before each line that starts with [sensor], so each block keeps
            // its own header and any text before the first header stays in element zero;
            // concatenating the pieces gives back the file unchanged.
            string[] arrBlocks = Regex.Split(System.IO.File.ReadAllText(File), @"(?=^\[sensor\])", RegexOptions.Multiline);
            for (int i = 0; i < arrBlocks.Length; i++)
            {
                // A block matches only on a whole line id=<Id> with trailing whitespace at most,
                // so Id 2 does not match a line id=20345.
                if (Regex.IsMatch(arrBlocks[i], @"^id=" + Id + @"\s*$", RegexOptions.Multiline))
                {
                    // The key is escaped so that its characters match literally, and only an
                    // existing key line is rewritten; a key the block lacks is not added.
                    arrBlocks[i] = Regex.Replace(arrBlocks[i], @"^" + Regex.Escape(stKey) + @"=.*$", stKey + "=" + stValue, RegexOptions.Multiline);
                }
            }
            System.IO.File.WriteAllText(File, string.Concat(arrBlocks));
        }

        public static void Append(string stText)
        {
            // The text is appended without a separator, so the caller must supply any line break
            // or [sensor] header.
            System.IO.File.AppendAllText(File, stText);
        }
    }
}
