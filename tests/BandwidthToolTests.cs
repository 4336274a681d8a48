/*
 * Drives the bandwidth tool window against the sample sensors and checks its buttons, fields,
 * message boxes and output text. The constructor first puts back settings that an earlier test may
 * have changed (the sensor file, the static transmit rate and the profile sensor's frame rate),
 * then captures the console and opens the window. Dispose undoes this, stopping and disconnecting
 * an open connection before it closes the window. The helpers click a button and then wait for its
 * effect, read control texts, and read the sensor's state through the tool's private connection.
 * Transmit limits are checked in the console text that the sensor side prints.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BandwidthTool;
using Lmi3d.GoSdk;
using Xunit;

namespace MMTransfer.Tests
{
    /// <summary>
    /// The Bandwidth Tool window as the main window opens it, with the sample sensors; the
    /// transmit-limit requests go through PowerShell to the sensor stand-in's web interface.
    /// </summary>
    public class BandwidthToolTests : IDisposable
    {
        private readonly bandwidthConfig m_Tool;
        /// <summary>
        /// Collects everything printed to the console during a test; Printed searches this whole
        /// accumulated text, so it proves that a line appeared but not in which order or how often.
        /// </summary>
        private readonly StringWriter m_Out = new StringWriter();
        /// <summary>
        /// Kept so that Dispose can give the console back its own writer before the next test
        /// redirects it again.
        /// </summary>
        private readonly TextWriter m_OldOut = Console.Out;

        public BandwidthToolTests()
        {
            // Reloads the sample sensor file, so settings and health values that a test changed do
            // not carry over into the next one.
            Sensors.UseSample();
            // Globals.tRate is static and B6_TransmitRateOnlyEndsTheRun sets it to 30, so each
            // test puts it back to 100, the rate that B5 expects in the output.
            Globals.tRate = 100;
            // A frame rate that a run lowered stays set on the sensor; each test starts anew.
            GoSystem System = new GoSystem();
            System.Refresh();
            System.FindSensorById(Sensors.Profile).Setup.FrameRate = 100;
            // The sensor stand-in prints each transmit limit it receives.
            Console.SetOut(TextWriter.Synchronized(m_Out));
            m_Tool = Ui.Run(() =>
            {
                bandwidthConfig Tool = new bandwidthConfig();
                Tool.Show();
                return Tool;
            });
        }

        public void Dispose()
        {
            Console.SetOut(m_OldOut);
            Ui.Run(() =>
            {
                // A disabled connect button means the tool still holds a connection; stop and
                // disconnect are clicked before closing, so the next test finds the sensor
                // released.
                if (!Get<Button>("btn_connect").Enabled)
                {
                    Get<Button>("btn_stop").PerformClick();
                    Get<Button>("btn_disconnect").PerformClick();
                }
                m_Tool.Close();
            });
        }

        private T Get<T>(string stName) where T : Control
        {
            return Ui.Find<T>(m_Tool, stName);
        }

        private string Text(string stName)
        {
            return Ui.Run(() => Get<Control>(stName).Text);
        }

        private void Click(string stButton)
        {
            // The click is posted rather than run, and the caller waits for its effect afterwards;
            // when a click raises a message box, as a bad id does in B1, the test closes that box
            // next.
            Ui.Post(() => Get<Button>(stButton).PerformClick());
        }

        private void Connect(uint Id)
        {
            Ui.Run(() => Get<TextBox>("txt_Id").Text = Id.ToString());
            Click("btn_connect");
            // The connect button turning disabled is the sign that a connection is open.
            Assert.True(Ui.WaitFor(() => !Get<Button>("btn_connect").Enabled));
        }

        /// <summary>
        /// The state of the sensor as the tool's own connection sees it.
        /// </summary>
        private GoState SensorState()
        {
            // Reads the tool's private field named sensor by reflection; if that field is renamed,
            // GetField returns null and these tests fail with a null reference at run time.
            return ((GoSensor)typeof(bandwidthConfig).GetField("sensor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_Tool)).State;
        }

        private void Start()
        {
            Click("btn_start");
            Assert.True(Ui.WaitFor(() => Get<Button>("btn_stop").Enabled));
        }

        private bool Printed(string stText)
        {
            // Allows up to 30 s because each transmit limit reaches the sensor only after the
            // request has gone out.
            return Ui.WaitFor(() => m_Out.ToString().Contains(stText), 30000);
        }

        [Fact]
        public void B1_B2_ConnectShowsTheAddressAndDisconnectResets()
        {
            Connect(Sensors.Surface);
            Assert.Equal("127.0.0.1", Text("txt_IP"));
            // The surface sensor reports an accelerator web port of 8090, while the profile sensor
            // connected at the end leaves this field empty.
            Assert.Equal("8090", Text("txt_accelWebPort"));
            Assert.True(Ui.Run(() => Get<Button>("btn_start").Enabled));

            Click("btn_disconnect");
            Assert.True(Ui.WaitFor(() => Get<Button>("btn_connect").Enabled && !Get<Button>("btn_start").Enabled && !Get<Button>("btn_disconnect").Enabled));
            // Disconnecting in the tool leaves the sensor Online, as seen through the tool's own
            // field.
            Assert.Equal(GoState.Online, SensorState());

            // A second connect after a disconnect must work and must clear the surface sensor's
            // port.
            Connect(Sensors.Profile);
            Assert.Equal("127.0.0.1", Text("txt_IP"));
            Assert.Equal("", Text("txt_accelWebPort"));
        }

        [Fact]
        public void B1_ABadIdIsReportedAndChangesNothing()
        {
            // "abc" is not a number and "5" is no sensor of the sample list; each must raise a
            // message box, leave the IP empty and leave only the connect button usable.
            foreach (string stId in new[] { "abc", "5" })
            {
                Ui.Run(() => Get<TextBox>("txt_Id").Text = stId);
                Click("btn_connect");
                Assert.NotNull(Ui.CloseMessageBox());
                Assert.Equal("", Text("txt_IP"));
                Assert.True(Ui.Run(() => Get<Button>("btn_connect").Enabled && !Get<Button>("btn_start").Enabled));
            }
        }

        [Fact]
        public void B3_EthernetRateFollowsTheIndicatorOfItsOwnSensor()
        {
            // The main window's SDK connects every listed sensor, so the profile sensor at
            // 30 Mbps too; the tool hears only the sensor that it connected.
            Gocator_SDK SDK = new Gocator_SDK();
            Gocator_SDK.SDKInstance = SDK;
            try
            {
                Assert.True(SDK.Initialize(), SDK.GetLastErrorString());
                Connect(Sensors.Surface);
                Assert.True(Ui.WaitFor(() => Get<TextBox>("txt_ethernetRate").Text == "10.00"));
                // Only the surface sensor's indicators change, and the shown rate must follow them
                // from 10.00 to 20.00.
                Sensors.Set(Sensors.Surface, "health", "21000:0,21004:2500000");
                Assert.True(Ui.WaitFor(() => Get<TextBox>("txt_ethernetRate").Text == "20.00"));
                // Two more health rounds of both sensors.
                System.Threading.Thread.Sleep(2500);
                Assert.Equal("20.00", Text("txt_ethernetRate"));
            }
            finally
            {
                // Deinitialize runs in finally, so the SDK is shut down even when an assertion
                // fails.
                SDK.Deinitialize();
            }
        }

        [Fact]
        public void B4_CalculateGivesTheTheoreticalBandwidth()
        {
            Connect(Sensors.Profile);
            Click("btn_testTheo");
            // Two sensors' worth (60 mm buddy offset + 120 mm width over 120 mm) of 100 mm at
            // 0.05 mm: 6000 bytes + 374 header bytes at 100 Hz, plus 7 %.
            Assert.True(Ui.WaitFor(() => Get<TextBox>("txt_theoBandwidth").Text == "5.46"));
        }

        [Fact]
        public void B5_StartAndStopARun()
        {
            Connect(Sensors.Profile);
            Start();
            // The constructor's resets of the transmit rate and the frame rate show up here as 100
            // and 100.
            Assert.StartsWith("Starting to configure. Framerate - 100 Transmitrate - 100", Text("txt_output"));
            // A started run puts the sensor into Running, and stopping it leaves it Ready, as read
            // through the tool's own connection.
            Assert.Equal(GoState.Running, SensorState());
            Click("btn_stop");
            Assert.True(Ui.WaitFor(() => Get<Button>("btn_start").Enabled));
            Assert.Equal(GoState.Ready, SensorState());
        }

        [Fact]
        public void B6_ProcessingDropsLowerTheTransmitLimitThenTheFrameRate()
        {
            // The box ticked and unticked again before connecting: the frame rate is reduced.
            Ui.Run(() => Get<CheckBox>("checkBox_TransmitOnly").Checked = true);
            Ui.Run(() => Get<CheckBox>("checkBox_TransmitOnly").Checked = false);
            Connect(Sensors.Profile);
            // The frame-rate reduction box is usable because the transmit-only box ended unticked.
            Assert.True(Ui.Run(() => Get<TextBox>("txt_framerateReduction").Enabled));
            Ui.Run(() => Get<TextBox>("txt_framerateReduction").Text = "10");
            Start();
            // One reading of the profile sensor starts the sequence: the transmit limit drops in
            // steps of 10 from 100 to 20, is reset to 100, and then the frame rate drops by the 10
            // typed above, so 100 − 10 = 90.
            Sensors.Set(Sensors.Profile, "health", "21000:10");
            Assert.True(Printed("TransmitLimit=90"));
            Assert.True(Printed("TransmitLimit=80"));
            // The frame-rate message may take up to 30 s, and the output text is passed as the
            // failure message to show how far the run got.
            Assert.True(Ui.WaitFor(() => Get<TextBox>("txt_output").Text.Contains("Framerate decreased...Current frame rate: 90"), 30000), Text("txt_output"));
            string stOutput = Text("txt_output");
            Assert.Contains("Reducing transmit rate to...90...80...70...60...50...40...30...20...", stOutput);
            Assert.Contains("Resetting transmit rate back to 100", stOutput);
            Assert.True(Printed("TransmitLimit=100"));
        }

        [Fact]
        public void B6_TransmitRateOnlyEndsTheRun()
        {
            Ui.Run(() => Get<CheckBox>("checkBox_TransmitOnly").Checked = true);
            // With only the transmit rate allowed to change and a starting rate of 30, the run
            // must end with the "Unable to run" message and never lower the frame rate.
            Globals.tRate = 30;
            Connect(Sensors.Profile);
            Start();
            Sensors.Set(Sensors.Profile, "health", "21000:10");
            Assert.True(Ui.WaitFor(() => Get<TextBox>("txt_output").Text.Contains("Unable to run at current framerate"), 30000), Text("txt_output"));
            Assert.True(Ui.WaitFor(() => Get<Button>("btn_start").Enabled));
            Assert.DoesNotContain("Framerate decreased", Text("txt_output"));
        }

        [Fact]
        public void B7_EthernetAndTriggerDropsStopTheRun()
        {
            Connect(Sensors.Profile);
            // Each indicator is paired with the start of the message box text that its drops must
            // raise.
            foreach (var Drop in new[] { Tuple.Create("21005", "Ethernet drops detected"), Tuple.Create("21010", "Trigger drops detected") })
            {
                // Setting health replaces the whole value, so this clears the previous round's
                // drop reading before the next run starts.
                Sensors.Set(Sensors.Profile, "health", "21000:0");
                Start();
                Sensors.Set(Sensors.Profile, "health", Drop.Item1 + ":9");
                Assert.StartsWith(Drop.Item2, Ui.CloseMessageBox());
                Assert.True(Ui.WaitFor(() => Get<Button>("btn_start").Enabled));
                // After each drop the run is stopped and the sensor is Ready, so the next round
                // can start again.
                Assert.Equal(GoState.Ready, SensorState());
            }
        }

        [Fact]
        public void B8_TheRunCompletesAfter1800Seconds()
        {
            Connect(Sensors.Profile);
            Start();
            // Moving the static start time 1800 s back makes the run reach its end at once instead
            // of after half an hour.
            Globals.start = DateTime.Now.AddSeconds(-1800);
            Assert.Equal("Completed...", Ui.CloseMessageBox());
            Assert.True(Ui.WaitFor(() => Get<Button>("btn_start").Enabled));
        }

        [Fact]
        public void B9_ResetTransmitRate()
        {
            Connect(Sensors.Surface);
            Click("btn_reset");
            // The reset must reach the sensor, which prints the new limit, and must also be
            // reported in the output box.
            Assert.True(Printed("TransmitLimit=100"));
            Assert.Equal("Transmit rate has been reset to 100", Text("txt_output"));
        }

        [Fact]
        public void B10_TheClockShowsTheTime()
        {
            // Allows the clock label up to 3 s to show text that parses as a date or time.
            Assert.True(Ui.WaitFor(() => DateTime.TryParse(Get<Label>("lbl_timer").Text, out _), 3000));
        }
    }
}
