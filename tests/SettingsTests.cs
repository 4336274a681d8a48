/*
 * Exercises CIniFile writes, reads, section listing and deletion, and TAppSettings reading and
 * writing its settings file. Each CIniFile test starts from a file in a directory of its own made
 * by NewIni, so tests never see each other's keys. The last test instead uses the fixed settings
 * path under the common application data folder: it seeds out-of-range values, checks that they
 * are clamped, and deletes the file once its assertions pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace MMTransfer.Tests
{
    /// <summary>
    /// CIniFile over the profile API stand-in, and TAppSettings on top of it.
    /// </summary>
    public class SettingsTests
    {
        private static CIniFile NewIni()
        {
            // A GUID name makes a new, empty directory on each call, so the INI file does not
            // exist yet.
            string stDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stDir);
            // Windows separators, as the program builds its paths.
            return new CIniFile(stDir.Replace('/', '\\') + "\\Test.ini");
        }

        [Fact]
        public void ValuesRoundTripAndMissingKeysGiveTheDefault()
        {
            CIniFile Ini = NewIni();
            Ini.WriteString("General", "Name", "Sensor A");
            Ini.WriteInteger("General", "Offset", -5);
            Ini.WriteBool("General", "Enabled", true);
            Ini.WriteFloat("General", "Factor", 2.5);
            // A second write to Name must overwrite the first rather than add a second key; the
            // read below expects only Sensor B.
            Ini.WriteString("General", "Name", "Sensor B");

            // Section and key are given in different case from the write, so the lookup must
            // ignore case.
            Assert.Equal("Sensor B", Ini.ReadString("general", "NAME", ""));
            Assert.Equal(-5, Ini.ReadInteger("General", "Offset", 0));
            Assert.True(Ini.ReadBool("General", "Enabled", false));
            Assert.Equal(2.5, Ini.ReadFloat("General", "Factor", 0));
            Assert.Equal("none", Ini.ReadString("General", "Missing", "none"));
            // A section that was never written gives the default, here 7.
            Assert.Equal(7, Ini.ReadInteger("Other", "Offset", 7));
            // Name holds Sensor B, which is not a number, so the read yields 0 and not the default
            // 7.
            Assert.Equal(0, Ini.ReadInteger("General", "Name", 7));
        }

        [Fact]
        public void SectionsAreListedAndKeysAndSectionsRemoved()
        {
            CIniFile Ini = NewIni();
            Ini.WriteString("First", "A", "1");
            Ini.WriteString("First", "B", "2");
            Ini.WriteString("Second", "C", "3");
            Ini.WriteString("Third", "D", "4");

            List<string> Items = new List<string>();
            // Each listing call replaces the contents of Items rather than adding to them;
            // sections come back in the order they were written.
            Assert.True(Ini.ReadSections(Items));
            Assert.Equal(new[] { "First", "Second", "Third" }, Items);
            Assert.True(Ini.ReadSection("First", Items));
            Assert.Equal(new[] { "A=1", "B=2" }, Items);
            // ReadSection gives key=value pairs, while ReadSectionValues gives the values alone.
            Assert.True(Ini.ReadSectionValues("First", Items));
            Assert.Equal(new[] { "1", "2" }, Items);
            // An absent section reports false.
            Assert.False(Ini.ReadSection("Missing", Items));

            Ini.DeleteKey("First", "A");
            Assert.Equal("gone", Ini.ReadString("First", "A", "gone"));
            Assert.Equal("2", Ini.ReadString("First", "B", ""));

            // Erasing the middle section must leave both of its neighbours, so Third's key D is
            // still readable afterwards.
            Ini.EraseSection("Second");
            Assert.Equal("gone", Ini.ReadString("Second", "C", "gone"));
            Assert.True(Ini.ReadSections(Items));
            Assert.Equal(new[] { "First", "Third" }, Items);
            Assert.Equal("4", Ini.ReadString("Third", "D", ""));
        }

        [Fact]
        public void DeleteKeyTakesOnlyItsOwnKeyAndLeavesAnEmptyFileAlone()
        {
            CIniFile Ini = NewIni();
            // PortB shares the prefix Port, so deleting Port must not remove PortB.
            Ini.WriteString("First", "PortB", "1");
            Ini.WriteString("First", "Port", "2");
            Ini.DeleteKey("First", "Port");
            Assert.Equal("gone", Ini.ReadString("First", "Port", "gone"));
            Assert.Equal("1", Ini.ReadString("First", "PortB", ""));

            // A zero-byte file: deleting a key or a section that it lacks must write nothing, so
            // its length stays 0.
            string stEmpty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllBytes(stEmpty, new byte[0]);
            CIniFile Empty = new CIniFile(stEmpty);
            Empty.DeleteKey("First", "Port");
            Empty.EraseSection("First");
            Assert.Equal(0, new FileInfo(stEmpty).Length);
        }

        [Fact]
        public void AppSettingsAreClampedOnReadAndKeptAcrossWrites()
        {
            // TAppSettings reads this fixed path, so the test writes the file directly before it
            // reads.
            string stIni = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EVDARIA Technologies", "MMTransfer", "Settings.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(stIni));
            // A timeout of 300 seconds and a profile count of 0 are out of range; ReadSettings
            // clamps them to 60 and 1, as asserted below.
            File.WriteAllText(stIni, "[General]\r\nTimeout for receiving data in seconds=300\r\nG2xxx profile count in profile mode=0\r\n");
            TAppSettings Settings = new TAppSettings();
            Settings.ReadSettings();
            Assert.Equal(60, Settings.m_iReceiveDataTimeOutS);
            Assert.Equal(1, Settings.m_iG2xxxProfileCount);

            // One flag is changed and written; a new instance reading the file shows that
            // WriteSettings persisted it.
            Settings.m_bUseSDKAccelerator = true;
            Settings.WriteSettings();
            TAppSettings Again = new TAppSettings();
            Again.ReadSettings();
            Assert.True(Again.m_bUseSDKAccelerator);
            File.Delete(stIni);
        }
    }
}
