/*
 * Runs the whole main window against the sample sensors: start-up, the single-instance check,
 * listing and connecting sensors, snapshots into the viewer, error and timeout reports, the log
 * and command bar, quitting, and opening the bandwidth tool. The constructor reloads the sample
 * sensors, deletes the process id file and writes a settings file with a 2-second receive timeout.
 * Dispose closes any window that is still open. Most tests go through Open, Connect and then
 * Snapshot, each of which waits on the window's private state field. They then check the log list,
 * the viewer's summary text and the files in the program's data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lmi3d.GoSdk;
using MMTransfer.Ressources;
using Xunit;

namespace MMTransfer.Tests
{
    /// <summary>
    /// The main window as Program creates it, with the sample sensors and the stand-ins.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// The folder where the program keeps its settings, logs and process id file, as the tests
        /// below read them.
        /// </summary>
        private static readonly string s_stDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EVDARIA Technologies", "MMTransfer");
        private static readonly string s_stIni = Path.Combine(s_stDataDir, "Settings.ini");
        private MainForm m_Form;

        public MainFormTests()
        {
            Sensors.UseSample();
            Directory.CreateDirectory(s_stDataDir);
            // A process id file left by an earlier window in this same test process would point at
            // a live process, and the new window would refuse to start.
            File.Delete(Path.Combine(s_stDataDir, "MMTransfer.pid"));
            // A 2-second receive timeout keeps the timeout test short; the file is rewritten for
            // every test because M12 deletes it and other tests change it.
            File.WriteAllText(s_stIni, "[General]\r\nTimeout for receiving data in seconds=2\r\n");
        }

        public void Dispose()
        {
            // Closes only a window that the test left open; a window closed by the test or refused
            // at start-up is skipped.
            if (m_Form != null && Ui.Run(() => !m_Form.IsDisposed))
            {
                Ui.Post(() => m_Form.Close());
                if (!Ui.WaitFor(() => m_Form.IsDisposed, 2000))
                {
                    // An unsaved snapshot is offered for saving first.
                    Ui.AnswerFileDialog(null, 2000);
                    Ui.WaitFor(() => m_Form.IsDisposed, 5000);
                }
            }
        }

        /// <summary>
        /// Creates and shows the main window as Program does, without waiting for its start-up.
        /// </summary>
        private void Start()
        {
            m_Form = Ui.Run(() =>
            {
                MainForm Form = new MainForm();
                Form.Show();
                return Form;
            });
        }

        private MainForm Open()
        {
            Start();
            // Start-up counts as done once the window is idle after its first list search and
            // lists at least one sensor; the log serves as the failure message.
            Assert.True(Ui.WaitFor(() => State == AppState.Idle_WaitForFinishingUpdateList && Get<ListBox>("listBoxSensors").Items.Count > 0), Log);
            return m_Form;
        }

        private AppState State
        {
            // Reads the private field m_State by reflection, so renaming it or changing its type
            // breaks every test at run time.
            get { return (AppState)typeof(MainForm).GetField("m_State", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_Form); }
        }

        private T Get<T>(string stName) where T : Control
        {
            return Ui.Find<T>(m_Form, stName);
        }

        private string Log
        {
            get { return Ui.Run(() => string.Join("\n", Get<ListBox>("listBoxLog").Items.Cast<string>())); }
        }

        private string Viewer
        {
            get { return Ui.Run(() => Get<Control>("MountainsControl").Text); }
        }

        private void Click(string stButton)
        {
            // Waits for the button to become enabled first, because PerformClick has no effect on
            // a disabled button.
            Assert.True(Ui.WaitFor(() => Get<Button>(stButton).Enabled), stButton + "\n" + Log);
            Ui.Run(() => Get<Button>(stButton).PerformClick());
        }

        private void Connect(int iIndex)
        {
            // The list may still be filling, so the test waits for the entry before selecting it.
            Assert.True(Ui.WaitFor(() => Get<ListBox>("listBoxSensors").Items.Count > iIndex), Log);
            Ui.Run(() => Get<ListBox>("listBoxSensors").SelectedIndex = iIndex);
            Click("btnConnect");
            Assert.True(Ui.WaitFor(() => State == AppState.Idle_Connected), Log);
        }

        private void Snapshot()
        {
            Click("btnSnapshot");
            // Waiting first for the state to leave Idle_Connected makes the second wait see the
            // end of this snapshot and not the state from before it began.
            Assert.True(Ui.WaitFor(() => State != AppState.Idle_Connected));
            Assert.True(Ui.WaitFor(() => State == AppState.Idle_Connected), Log);
        }

        [Fact]
        public void M1_StartUpInitializesEveryPart()
        {
            string stLogDir = Path.Combine(s_stDataDir, "Log");
            Directory.CreateDirectory(stLogDir);
            string stOldLog = Path.Combine(stLogDir, "20000101_MMTransfer.log");
            File.WriteAllText(stOldLog, "old");
            // A log file dated 60 days back must be deleted at start-up.
            File.SetLastWriteTime(stOldLog, DateTime.Now.AddDays(-60));
            Open();

            Assert.Contains(General.MMInitialized, Log);
            string stVersions = Ui.Run(() => Get<Label>("labelVersions").Text);
            Assert.Contains(General.SDKVersion + ": 5.3.19.56", stVersions);
            Assert.Contains(General.ProtocolVersion + ": 5.3.0.0", stVersions);
            // The viewer version only needs to have four numbers, while the SDK and protocol
            // versions are fixed.
            Assert.Matches(General.MMapVersion + @": \d+\.\d+\.\d+\.\d+", stVersions);
            Assert.False(File.Exists(stOldLog));
            // Today's log file, named with the yyyyMMdd date, must hold the end of the first list
            // search, and the process id file must hold this process's id.
            Assert.Contains(General.UpdateSensorListFinished, File.ReadAllText(Path.Combine(stLogDir, DateTime.Now.ToString("yyyyMMdd") + "_MMTransfer.log")));
            Assert.Equal(Process.GetCurrentProcess().Id.ToString(), File.ReadAllText(Path.Combine(s_stDataDir, "MMTransfer.pid")));
        }

        [Fact]
        public void M1_ASecondInstanceIsRefused()
        {
            using (Process Other = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                // Writing the id of a live sleep process into the process id file makes the window
                // find another instance running; it must show the refusal message and close
                // itself.
                File.WriteAllText(Path.Combine(s_stDataDir, "MMTransfer.pid"), Other.Id.ToString());
                Start();
                Assert.Equal(General.ProgInstanceCheck, Ui.CloseMessageBox());
                Assert.True(Ui.WaitFor(() => m_Form.IsDisposed));
                Other.Kill();
            }
        }

        [Fact]
        public void M1_ARunningGoEmulatorDisablesTheAccelerator()
        {
            string stEmulator = Path.Combine(Path.GetTempPath(), "GoEmulator");
            // A copy of sleep under the name GoEmulator gives a process of that name that runs
            // while Open executes.
            File.Copy("/bin/sleep", stEmulator, true);
            using (Process Emulator = Process.Start(new ProcessStartInfo(stEmulator, "30") { UseShellExecute = false }))
            {
                Open();
                Emulator.Kill();
            }
            // Both checks are made after the process was killed, so the message and the disabled
            // box remain from start-up.
            Assert.Contains(General.GoEmulatorExists_AcceleratorDisabled, Log);
            Assert.False(Ui.Run(() => Get<CheckBox>("checkBoxUseAccelerator").Enabled));
        }

        [Fact]
        public void M2_M3_SensorsAreListedWithTheirDetails()
        {
            Open();
            string[] arrItems = Ui.Run(() => Get<ListBox>("listBoxSensors").Items.Cast<string>().ToArray());
            Assert.Equal(2, arrItems.Length);
            // Each entry gives serial, model and address, with the surface sensor listed first.
            Assert.StartsWith("41234   G3210   IP: 127.0.0.1", arrItems[0]);
            Assert.StartsWith("20345   G2340   IP: 127.0.0.1", arrItems[1]);
            Assert.Equal(General.AvailSensorCount + ": 2", Ui.Run(() => Get<Label>("labelSensorCount").Text));

            Ui.Run(() => Get<ListBox>("listBoxSensors").SelectedIndex = 1);
            // Selecting the second entry fills the details label for the profile sensor.
            string stDetails = Ui.Run(() => Get<Label>("labelSensorDetails").Text);
            Assert.Contains(General.ModelName + ": G2340", stDetails);
            Assert.Contains(General.FirmwareVersion + ": 4.8.2.29", stDetails);
            Assert.Contains(General.SensorProtocolVersion + ": 5.3.0.0", stDetails);
            Assert.Contains(General.SensorHasValidProtocol + " " + General.Yes, stDetails);
            Assert.Contains(General.SDKVersion + ": " + General.No, stDetails);
            Assert.Contains(General.AcceleratedExt + ": " + General.No, stDetails);

            // Update list searches again.
            Sensors.Set(Sensors.Profile, "state", "Offline");
            Click("btnUpdateList");
            // With the profile sensor offline one entry remains; the state check ensures the
            // search has ended before the next click.
            Assert.True(Ui.WaitFor(() => Get<ListBox>("listBoxSensors").Items.Count == 1 && State == AppState.Idle_WaitForFinishingUpdateList));
            File.WriteAllText(Sensors.File, "");
            Click("btnUpdateList");
            // An empty sensor file leaves no sensor, which is shown as a single placeholder entry.
            Assert.True(Ui.WaitFor(() => Get<ListBox>("listBoxSensors").Items.Cast<string>().SequenceEqual(new[] { General.NoSensorFound })));
        }

        [Fact]
        public void M4_ConnectAndDisconnect()
        {
            Open();
            Connect(0);
            Assert.Contains(General.ConnectSuccess, Log);
            // Index 0 is the surface sensor; after the disconnect the used serial is back to 0 and
            // the window returns to its idle list state.
            Assert.Equal(Sensors.Surface, Gocator_SDK.UsedSensorSerial.Value);
            Click("btnDisconnect");
            Assert.True(Ui.WaitFor(() => State == AppState.Idle_WaitForFinishingUpdateList));
            Assert.Contains(General.DisconnectSuccess, Log);
            Assert.Equal(0u, Gocator_SDK.UsedSensorSerial.Value);
        }

        [Fact]
        public void M5_UseAcceleratorReconnectsAndIsSaved()
        {
            Open();
            Connect(0);
            Ui.Run(() => Get<CheckBox>("checkBoxUseAccelerator").Checked = true);
            // Ticking the box reconnects the same sensor with acceleration, and the choice is
            // written to the settings file as 1.
            Assert.True(Ui.WaitFor(() => Log.Contains("41234 with SDK acceleration") && State == AppState.Idle_Connected), Log);
            Assert.Contains("Use SDK accelerator with used sensor=1", File.ReadAllText(s_stIni));
        }

        [Fact]
        public void M6_M7_ProfileCountGivesAProfileSeries()
        {
            Open();
            Ui.Run(() => Get<NumericUpDown>("numericProfileCount").Value = 3);
            // The count is written to the settings file before any sensor is connected; the
            // profile sensor at index 1 then yields 3 profiles of 6 points each.
            Assert.Contains("G2xxx profile count in profile mode=3", File.ReadAllText(s_stIni));
            Connect(1);
            Snapshot();
            Assert.Contains("Profiles: 3", Viewer);
            Assert.Contains("Size: 6 x 1", Viewer);
        }

        [Fact]
        public void M7_M11_SnapshotShowsTheSurfaceAndOffersItForSavingOnQuit()
        {
            Open();
            Connect(0);
            Snapshot();
            Assert.Contains("Size: 5 x 4", Viewer);
            // 5 × 4 = 20 points with one missing height give 19 valid points.
            Assert.Contains("Valid points: 19", Viewer);
            Assert.Contains("lowest -120, highest 350", Viewer);
            Assert.Contains("Layer 1: MTX_INTENS", Viewer);
            // The window title carries the new document's title.
            Assert.Matches(@"^MMTransfer - Surface \d+$", Ui.Run(() => m_Form.Text));

            string stSaved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mnt");
            Click("btnQuit");
            // Quitting with an unsaved snapshot asks for a file, and answering with a path saves
            // the document there before the window closes.
            Assert.True(Ui.AnswerFileDialog(stSaved));
            Assert.True(Ui.WaitFor(() => m_Form.IsDisposed));
            Assert.True(File.Exists(stSaved));
        }

        [Fact]
        public void M7_AFailedSettingsCheckIsReported()
        {
            // Set before Open, so that the first connect already finds intensity-only output.
            Sensors.Set(Sensors.Surface, "output", "intensity");
            Open();
            Connect(0);
            Click("btnSnapshot");
            // The failed check shows a message box, and the window returns to Idle_Connected with
            // a log entry.
            Assert.Equal(General.ActivateSurfaceOutput, Ui.CloseMessageBox());
            Assert.True(Ui.WaitFor(() => State == AppState.Idle_Connected));
            Assert.Contains(ErrorMessages.NoSurfaceOutputActiveLog, Log);
        }

        [Fact]
        public void M7_AReceiveTimeoutStopsTheAcquisition()
        {
            // A G2xxx sensor is not triggered by the program, so no frame comes.
            Sensors.Set(Sensors.Profile, "trigger", "Software");
            Open();
            Connect(1);
            Snapshot();
            // After the 2-second timeout from the settings file, frame requests are switched off.
            Assert.Contains(General.TimeOutReceive, Log);
            Assert.False(Gocator_SDK.GetNextImage);
            // The device's state, as a connection of another system sees it.
            GoSystem System = new GoSystem();
            System.Refresh();
            GoSensor Sensor = System.FindSensorById(Sensors.Profile);
            Sensor.Connect();
            // Ready here shows that the timeout stopped the acquisition instead of leaving it
            // running.
            Assert.Equal(GoState.Ready, Sensor.State);
            Sensor.Disconnect();
        }

        [Fact]
        public void M7_NoDataIsReported()
        {
            Sensors.Set(Sensors.Surface, "data", "");
            Open();
            Connect(0);
            Snapshot();
            // With the surface sensor's data emptied, the snapshot must log the receiving failure
            // with the no-data reason.
            Assert.Contains(ErrorMessages.DataReceivingFailed + ": " + SubErrorMessages.NoDataForMM, Log);
        }

        [Fact]
        public void M8_ProcessingDropsAreLogged()
        {
            Open();
            Connect(0);
            // The first health report logs a drop count of 0; raising the indicator afterwards
            // must log the drop warning.
            Assert.True(Ui.WaitFor(() => Log.Contains("Processing drop init count: 0")));
            Sensors.Set(Sensors.Surface, "health", "21000:12");
            Assert.True(Ui.WaitFor(() => Log.Contains(General.DropsDetected + ". " + ErrorMessages.ReduceData)), Log);
        }

        [Fact]
        public void M9_M10_LogAndCommandBarCanBeHiddenAndTheLogSaved()
        {
            Open();
            Click("btnLogShowHide");
            // Each button toggles, so two clicks check both hiding and showing again; while the
            // bar is hidden, its button shows the show label.
            Assert.False(Ui.Run(() => Get<ListBox>("listBoxLog").Visible));
            Click("btnLogShowHide");
            Assert.True(Ui.Run(() => Get<ListBox>("listBoxLog").Visible));
            Click("btnCommandBar");
            Assert.False(Ui.Run(() => Get<Control>("panelCommands").Visible));
            Assert.Equal(General.ShowCommandBar, Ui.Run(() => Get<Button>("btnCommandBar").Text));
            Click("btnCommandBar");
            Assert.True(Ui.Run(() => Get<Control>("panelCommands").Visible));

            string stCopy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            Click("btnSaveLogFileAs");
            Assert.True(Ui.AnswerFileDialog(stCopy));
            // The return to the idle state shows that saving has finished before the copy is read.
            Assert.True(Ui.WaitFor(() => State == AppState.Idle_WaitForFinishingUpdateList));
            // Saved log lines carry the message-type prefix in front of the text.
            string stLine = ToolFunc.GetMessageTypeString(LogLevel.Message) + General.UpdateSensorListFinished;
            Assert.Contains(stLine, File.ReadAllText(stCopy));
        }

        [Fact]
        public void M12_QuitDisconnectsAndSavesTheSettings()
        {
            Open();
            Connect(1);
            // Deleting the settings file after connecting shows that quitting writes it again,
            // with the timeout value read at start-up.
            File.Delete(s_stIni);
            Click("btnQuit");
            Assert.True(Ui.WaitFor(() => m_Form.IsDisposed));
            Assert.Equal(0u, Gocator_SDK.UsedSensorSerial.Value);
            Assert.Contains("Timeout for receiving data in seconds=2", File.ReadAllText(s_stIni));
            // Quitting also disconnects the used sensor and removes the process id file.
            Assert.False(File.Exists(Path.Combine(s_stDataDir, "MMTransfer.pid")));
        }

        [Fact]
        public void M13_BandwidthToolIsOpened()
        {
            Open();
            Click("btnBandwidthTool");
            // Single throws unless exactly one bandwidth tool window is open.
            Form Tool = Ui.Run(() => Application.OpenForms.OfType<BandwidthTool.bandwidthConfig>().Single());
            Ui.Run(() => Tool.Close());
        }
    }
}
