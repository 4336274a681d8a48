/*
 * Checks the SDK wrapper that the main window uses: listing sensors, running a list search,
 * connecting one sensor, taking a surface frame, the settings checks made before acquisition, and
 * health reports. The constructor reloads the sample sensors and installs a fresh wrapper and an
 * empty transfer data set in the static fields that the wrapper's users read. It also collects the
 * wrapper's log messages. Dispose stops frame requests, disconnects the used sensor if there is
 * one and shuts the wrapper down. The tests initialize and connect first, then wait on the
 * wrapper's events through reset events with time limits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Lmi3d.Zen;
using MMTransfer.Ressources;
using Xunit;

namespace MMTransfer.Tests
{
    /// <summary>
    /// Gocator_SDK as the main window uses it, over the sensor SDK stand-in.
    /// </summary>
    public class GocatorSdkTests : IDisposable
    {
        private readonly Gocator_SDK m_SDK;
        private readonly List<string> m_Log = new List<string>();

        public GocatorSdkTests()
        {
            Sensors.UseSample();
            m_SDK = new Gocator_SDK();
            Gocator_SDK.SDKInstance = m_SDK;
            Gocator_SDK.SDKTransferData = new DataSet();
            // Log messages may arrive on other threads, so each add is made under a lock on the
            // list.
            m_SDK.m_OnDataSDKAddLogMessage_Event += s => { lock (m_Log) { m_Log.Add(s); } };
        }

        public void Dispose()
        {
            // GetNextImage is static and would otherwise stay true for whichever test runs next.
            Gocator_SDK.GetNextImage = false;
            // A serial of 0 means that no sensor is in use, which is also what the main-window
            // tests expect after a disconnect.
            if (Gocator_SDK.UsedSensorSerial.Value != 0)
            {
                m_SDK.DisconnectExt(Gocator_SDK.UsedSensorSerial);
            }
            m_SDK.Deinitialize();
        }

        private void InitializeAndConnect(uint Serial)
        {
            Assert.True(m_SDK.Initialize(), m_SDK.GetLastErrorString());
            Assert.True(m_SDK.ConnectExt(Serial, false), m_SDK.GetLastErrorString());
        }

        [Fact]
        public void InitializeListsTheOnlineSensorsOfTheFile()
        {
            // Adds an offline sensor to the sensor file; it must be skipped with a log message, so
            // the count stays at the two sample sensors.
            Sensors.Append("\n[sensor]\nid=99999\nmodel=G2999\nfamily=G2xxx\nstate=Offline\n");
            Assert.True(m_SDK.Initialize(), m_SDK.GetLastErrorString());

            int iCount;
            Assert.True(m_SDK.GetSensorCount(out iCount));
            Assert.Equal(2, iCount);
            K32u Serial;
            string stModel, stIpInfo;
            // Index 0 is the surface sensor, and its model and loopback address are read back
            // through its serial.
            Assert.True(m_SDK.GetSensorSerial(0, out Serial));
            Assert.Equal(Sensors.Surface, Serial.Value);
            Assert.True(m_SDK.SensorGetModelName(Serial, out stModel));
            Assert.Equal("G3210", stModel);
            Assert.True(m_SDK.SensorGetIpInfoString(Serial, out stIpInfo));
            Assert.StartsWith("IP: 127.0.0.1", stIpInfo);
            Assert.Contains(m_Log, s => s.Contains("99999 is not online! Skipped!"));
        }

        [Fact]
        public void AListSearchIsUnfinishedRightAfterItsStart()
        {
            Assert.True(m_SDK.Initialize(), m_SDK.GetLastErrorString());
            Assert.True(m_SDK.UpdateSensorList_Thread_Start());
            bool bFinished;
            // Asked right after the start, the search must still be running; the later wait then
            // needs a call that succeeds and reports the search finished.
            m_SDK.UpdateSensorList_Thread_Finished(out bFinished);
            Assert.False(bFinished);
            Assert.True(Ui.WaitFor(() => m_SDK.UpdateSensorList_Thread_Finished(out bFinished) && bFinished));
        }

        [Fact]
        public void SnapshotOfTheSurfaceSensorFillsTheTransferData()
        {
            InitializeAndConnect(Sensors.Surface);
            ManualResetEvent DataPresent = new ManualResetEvent(false);
            // Signals once a frame has reached the static transfer data set.
            m_SDK.m_OnDataDataPresent_Event += b => DataPresent.Set();
            int iErrors, iWarnings;
            Assert.True(m_SDK.StartSensorExt(1, out iErrors, out iWarnings), m_SDK.GetLastErrorString());
            // Frames are asked for only after the sensor has started, and the wait below allows 10
            // s.
            Gocator_SDK.GetNextImage = true;
            Assert.True(DataPresent.WaitOne(10000));

            DataSet Data = Gocator_SDK.SDKTransferData;
            Assert.True(Data.DataValid && Data.IntensityValid);
            // The sample frame has 5 × 4 = 20 points: index 6 holds the missing-height value
            // Int16.MinValue, and the last index, 19, holds height 350 with intensity 200.
            Assert.Equal(5, Data.DataWidth);
            Assert.Equal(4, Data.DataHeight);
            Assert.Equal(Int16.MinValue, Data.arrSurface[6]);
            Assert.Equal(350, Data.arrSurface[19]);
            Assert.Equal(200, Data.arrIntensity[19]);
            // Resolutions and offsets are compared in one array, in the order X, Y, Z.
            Assert.Equal(new[] { 0.1, 0.2, 0.001, -12.5, 0, 25 }, new[] { Data.XResolutionMM, Data.YResolutionMM, Data.ZResolutionMM, Data.XOffsetMM, Data.YOffsetMM, Data.ZOffsetMM });
            Assert.Equal(5.0, Data.ExposureTimeMS);
        }

        [Fact]
        public void FailedSettingsChecksAreReportedAsBits()
        {
            InitializeAndConnect(Sensors.Surface);
            var Cases = new[]
            {
                Tuple.Create("scanmode", "Range", (int)CheckAquire_ErrorBits.ScanModeSurface),
                Tuple.Create("uniformspacing.enabled", "0", (int)CheckAquire_ErrorBits.UniformSpacing),
                Tuple.Create("ethernet.protocol", "Ascii", (int)CheckAquire_ErrorBits.OutputGocator),
                Tuple.Create("output", "intensity", (int)CheckAquire_ErrorBits.OutputSurface)
            };
            int iErrors, iWarnings;
            // Each case starts from the sample file and breaks one setting, so the error value
            // must be exactly that one bit, and the last error must carry the invalid-settings
            // text.
            foreach (var Case in Cases)
            {
                Sensors.UseSample();
                Sensors.Set(Sensors.Surface, Case.Item1, Case.Item2);
                Assert.False(m_SDK.StartSensorExt(1, out iErrors, out iWarnings));
                Assert.Equal(Case.Item3, iErrors);
                Assert.Contains(SubErrorMessages.InvalidSettings, m_SDK.GetLastErrorString());
            }

            Sensors.UseSample();
            // A time trigger is only a warning: the start succeeds with no error bits, and the
            // acquisition is stopped again before switching sensors.
            Sensors.Set(Sensors.Surface, "trigger", "Time");
            Assert.True(m_SDK.StartSensorExt(1, out iErrors, out iWarnings));
            Assert.Equal(0, iErrors);
            Assert.Equal((int)CheckAquire_WarningBits.TriggerSourceG3Software, iWarnings);
            Assert.True(m_SDK.StopAcquisitionExt());

            Assert.True(m_SDK.DisconnectExt(Gocator_SDK.UsedSensorSerial));
            Assert.True(m_SDK.ConnectExt(Sensors.Profile, false), m_SDK.GetLastErrorString());
            Sensors.Set(Sensors.Profile, "output", "surface");
            Assert.False(m_SDK.StartSensorExt(3, out iErrors, out iWarnings));
            Assert.Equal((int)CheckAquire_ErrorBits.OutputProfile, iErrors);
            // The settings are not reset between these two starts, so the second check runs with
            // both the surface output and range scan mode, yet it expects only the scan-mode bit.
            Sensors.Set(Sensors.Profile, "scanmode", "Range");
            Assert.False(m_SDK.StartSensorExt(3, out iErrors, out iWarnings));
            Assert.Equal((int)CheckAquire_ErrorBits.ScanModeProfileSurface, iErrors);
        }

        [Fact]
        public void ASecondSensorIsNotConnectedWhileOneIsUsed()
        {
            InitializeAndConnect(Sensors.Surface);
            // Only one sensor can be connected at a time; the refused connect must leave the
            // surface sensor as the used one.
            Assert.False(m_SDK.ConnectExt(Sensors.Profile, false));
            Assert.Contains(SubErrorMessages.ConnectedSensorExists, m_SDK.GetLastErrorString());
            Assert.Equal(Sensors.Surface, Gocator_SDK.UsedSensorSerial.Value);
        }

        [Fact]
        public void RisingProcessingDropsAreReported()
        {
            InitializeAndConnect(Sensors.Surface);
            ManualResetEvent Baseline = new ManualResetEvent(false);
            ManualResetEvent Drops = new ManualResetEvent(false);
            // The health event passes true when drops were found; the first report, taken at the
            // sample values, must signal Baseline and not Drops.
            m_SDK.m_OnHealthUsedSensorPresent_Event += b => (b ? Drops : Baseline).Set();
            Assert.True(Baseline.WaitOne(5000));
            Assert.False(Drops.WaitOne(0));
            // Raising the indicators above the baseline must bring a report with drops within 5 s.
            Sensors.Set(Sensors.Surface, "health", "21000:12,21004:1250000,21005:0,21010:0");
            Assert.True(Drops.WaitOne(5000));
        }
    }
}
