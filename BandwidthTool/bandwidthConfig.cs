/*
 * Runs a Windows Forms session against one sensor through GoSdk: Connect finds the sensor by id,
 * connects, stops it and registers onHealth and onData on the shared GoSystem, and Start then
 * begins a timed run. Health messages drive everything after that: onHealth shows the live
 * Ethernet rate, stops the run on Ethernet or trigger drops above the limit or at the completion
 * time, and on processing drops lowers Globals.tRate and calls autoConfig. autoConfig pushes the
 * new transmit limit through setTransmitRate, which launches a hidden PowerShell web request, and
 * then restarts the sensor. Once the limit falls below the minimum, it resets the limit to 100 and
 * either ends the run or calls decreaseFramerate and restarts. The Globals flags toAdjust,
 * complete, toEndConfigue and displayBox, together with start, tRate and fRate, are the state
 * shared between the UI thread and the health callback, while btn_testTheo_Click separately
 * estimates the needed bandwidth from the sensor setup.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Lmi3d.GoSdk;
using Lmi3d.GoSdk.Messages;
using k = Lmi3d.Zen;
using kApi = Lmi3d.Zen.Io;

namespace BandwidthTool
{

    /// <summary>
    /// Form for one sensor session: connects by id, shows the live Ethernet output rate, estimates
    /// the required bandwidth, and runs the transmit-limit and frame-rate reduction test. Run state
    /// is shared with the health handler through Globals.
    /// </summary>
    public class bandwidthConfig : Form
    {
        /// <summary>
        /// Static, so every window in the process shares one field, and each new window's
        /// constructor replaces it with a fresh GoSystem.
        /// </summary>
        private static Lmi3d.GoSdk.GoSystem SystemInstance;
        private static Lmi3d.GoSdk.GoAccelerator AcceleratorInstance;
        /// <summary>
        /// Null until Connect succeeds; the run, reset and calculate handlers all use it, and their
        /// buttons are enabled only after Connect.
        /// </summary>
        private Lmi3d.GoSdk.GoSensor sensor;
        /// <summary>
        /// Re-read from sensor.Setup before each frame-rate read or write, so it reflects the
        /// sensor at that moment.
        /// </summary>
        private Lmi3d.GoSdk.GoSetup setup;
        public string sensor_Ip;
        public string sensor_Id;
        public bool stop;
        private System.ComponentModel.IContainer components;
        private Button btn_connect;
        private Button btn_disconnect;
        private Button btn_start;
        private Button btn_stop;
        private TextBox txt_IP;
        private TextBox txt_Id;
        private Label lbl_sensorIp;
        private Label lbl_Id;
        private TextBox txt_framerateReduction;
        private Label lbl_framerateReduction;
        private CheckBox checkBoxAccelerator;
        private TextBox txt_accelWebPort;
        private Label lbl_accelWebPort;
        private TextBox txt_output;
        private Label lbl_timer;
        private Label lbl_timeDiff;
        private CheckBox checkBox_TransmitOnly;
        private System.Windows.Forms.Timer timer1;
        private Button btn_reset;
        private Label lbl_percent;
        private TextBox txt_theoBandwidth;
        private Label lbl_theoBandwidth;
        private Button btn_testTheo;
        private TextBox txt_ethernetRate;
        private Label lbl_gocatorBandwidth;
        private Label label1;
        private Label label2;

        /// <summary>
        /// The controls must exist before InitSettings disables them, so InitializeComponent runs
        /// first; the SDK libraries must be constructed before the GoSystem.
        /// </summary>
        public bandwidthConfig()
        {
            InitializeComponent();
            InitGoSDK();
            InitSettings();
        }

        /// <summary>
        /// Runs once per window, so each new window constructs both libraries again and replaces
        /// the shared GoSystem.
        /// </summary>
        private void InitGoSDK()
        {
            // KApiLib is constructed first, then GoSdkLib, and both before the GoSystem created
            // below.
            k.KApiLib.Construct();
            Lmi3d.GoSdk.GoSdkLib.Construct();

            SystemInstance = new Lmi3d.GoSdk.GoSystem();
        }

        private void InitSettings()
        {
            // Only Connect and the option boxes are usable until a sensor is connected.
            btn_stop.Enabled = false;
            btn_disconnect.Enabled = false;
            btn_start.Enabled = false;
            btn_reset.Enabled = false;
            btn_testTheo.Enabled = false;

            // The box is enabled here but hidden by the designer, so it stays unticked unless set
            // from code.
            checkBoxAccelerator.Enabled = true;

            txt_framerateReduction.Enabled = false;
            // Globals outlives the window; a new window's unticked box means frame-rate reduction.
            Globals.configOption = 0;
            // The IP, theoretical-bandwidth and Ethernet-rate boxes only show values that the code
            // writes into them, so they are disabled for typing.
            txt_IP.Enabled = false;
            txt_accelWebPort.Enabled = false;
            txt_theoBandwidth.Enabled = false;
            txt_ethernetRate.Enabled = false;
        }

        /// <summary>
        /// Refreshes discovery, connects by id, shows the IP, leaves the sensor stopped and
        /// registers the callbacks; if any step throws, the message box reports it, the buttons
        /// keep their state and the steps already done are not undone.
        /// </summary>
        private void btn_connect_Click(object sender, EventArgs e)
        {
            try
            {
                // Refreshing first lists sensors that appeared since the last lookup before
                // searching by id.
                SystemInstance.Refresh();

                // Non-numeric or out-of-range id text throws, and the catch below reports it.
                UInt32 id = UInt32.Parse(txt_Id.Text);
                sensor = SystemInstance.FindSensorById(id);
                sensor.Connect();

                kApi.KIpAddress ipAddress = sensor.Address().Address;
                // setTransmitRate later reads this text back to build the request URI.
                txt_IP.Text = ipAddress.ToString();

                // The sensor is left stopped after connecting; a run begins only from Start.
                sensor.Stop();

                txt_accelWebPort.Text = string.Empty;
                // When acceleration is not active, the port text stays empty.
                if (sensor.AccelerationState == GoAcceleratorState.ACCELERATION_ACTIVE)

                    txt_accelWebPort.Text = sensor.AccelerationPortInfo.WebPort.ToString();
                // Setup sensor data handlers for health and spot messages.
                SystemInstance.SetHealthHandler(onHealth);
                // onHealth drives the whole adjustment test; onData only reads stamp messages.
                SystemInstance.SetDataHandler(onData);
                //turn on sensor callback
                SystemInstance.EnableData(true);
                // The frame-rate reduction field is editable only when the frame rate may also be
                // reduced.
                if (checkBox_TransmitOnly.Checked == false)
                {
                    txt_framerateReduction.Enabled = true;
                }
                else
                {
                    txt_framerateReduction.Enabled = false;
                }
                // Locked while connected, because Disconnect reads it to decide whether to detach
                // an accelerator.
                checkBoxAccelerator.Enabled = false;
                btn_start.Enabled = true;
                btn_connect.Enabled = false;
                btn_disconnect.Enabled = true;
                btn_reset.Enabled = true;
                btn_testTheo.Enabled = true;

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Puts the buttons back in their pre-connect state, then stops, clears and disconnects the
        /// sensor only if one is connected.
        /// </summary>
        private void btn_disconnect_Click(object sender, EventArgs e)
        {

            // These controls are reset even when no sensor is connected.
            checkBoxAccelerator.Enabled = true;
            btn_connect.Enabled = true;

            btn_start.Enabled = false;
            txt_framerateReduction.Enabled = false;
            btn_testTheo.Enabled = false;


            if (sensor == null)
                return;

            // These early returns leave btn_disconnect and btn_reset as they were.
            if (!sensor.IsConnected())
                return;

            // Stop sensor and clear callbacks.
            sensor.Stop();
            sensor.EnableData(false);
            sensor.SetDataHandler(null);

            // Disconnect sensor to perform setup.
            sensor.Disconnect();

            // Detach accelerator
            if (checkBoxAccelerator.Checked)
                AcceleratorInstance.Detach(sensor);

            // Enable setup controls.
            checkBoxAccelerator.Enabled = true;
            btn_connect.Enabled = true;
            btn_disconnect.Enabled = false;
            btn_reset.Enabled = false;

        }

        /// <summary>
        /// Walks each message in a data set and, for stamp messages, reads each timestamp in turn;
        /// other message types fall through the switch.
        /// </summary>
        public void onData(k.KObject data)
        {
            // Get the data set.
            GoDataSet dataSet = (GoDataSet)data;

            // For each message in the set...
            for (uint i = 0; i < dataSet.Count; ++i)
            {
                // Get the data message.
                GoDataMsg dataObj = (GoDataMsg)dataSet.Get((int)i);

                switch (dataObj.MessageType)
                {

                    // Stamp message
                    case GoDataMessageType.STAMP:

                        GoStampMsg stampMsg = (GoStampMsg)dataObj;

                        for (uint j = 0; j < stampMsg.Count; ++j)
                        {
                            UInt64 timestamp = stampMsg.Get((int)j);

                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Called for each health data set: it updates elapsed time, checks for completion, then
        /// scans every indicator of every health message for processing, Ethernet and trigger drops
        /// and for the output rate.
        /// </summary>
        public void onHealth(k.KObject data)
        {
            Lmi3d.GoSdk.Messages.GoDataSet dataSet = (GoDataSet)data;

            // Elapsed time is measured from Globals.start, which Start and every autoConfig step
            // reset, so the 1800 seconds run from the last adjustment and not from the first
            // start.
            Globals.timeDiff = DateTime.Now - Globals.start;
            // Copied to a local so the lambda below captures a fixed value.
            double totalTime = Globals.timeDiff.TotalSeconds;

            // Control updates go through Invoke so they run on the UI thread.
            lbl_timeDiff.Invoke(
              (Action)(() => lbl_timeDiff.Text = totalTime.ToString())
              );
            //test is done after 30 minutes
            if (totalTime >= Constants.CompletionTime && Globals.displayBox == true)
            {
                // Invoke waits while btn_stop_Click runs on the UI thread, which stops the sensor
                // and clears displayBox and complete.
                btn_stop.Invoke(
              (Action)(() => btn_stop.PerformClick())
              );
                // Cleared before the blocking message box so later health messages skip this
                // branch.
                Globals.displayBox = false;
                MessageBox.Show("Completed...");
            }

            // For each dataset...
            for (uint i = 0; i < dataSet.Count; ++i)
            {
                GoHealthMsg healthMsg = (GoHealthMsg)dataSet.Get((int)i);

                // For each indicator...
                for (uint j = 0; j < healthMsg.Count; ++j)
                {
                    GoIndicator indi = healthMsg.Get((int)j);

                    // Every processing-drop indicator is logged to the console, whatever its
                    // value.
                    if (indi.id == Constants.ProcessingDropID)
                    {
                        Console.WriteLine(" Indicator[{0}]: Id:{1} Instance:{2} Value{3}", j, indi.id, indi.instance, indi.value);
                    }
                    //if processing drop occurs after collection is complete readjust the framerate and bandwidth
                    if (indi.id == Constants.ProcessingDropID && indi.value > Constants.Drop_Limit && sensor.State == GoSensorState.SENSOR_RUNNING && Globals.complete == false)
                    {
                        // Set first so that later processing-drop indicators, in this message or
                        // the next ones, skip this branch until the adjustment that follows, or
                        // Stop, clears it again.
                        Globals.complete = true;

                        // The indicator value is stored as a uint whether or not the adjustment
                        // goes on.
                        Globals.processingDrops = (uint)indi.value;
                        Globals.toAdjust = true;
                        // Each processing-drop event lowers the transmit limit by one step;
                        // autoConfig resets it to 100 once it falls below 20.
                        Globals.tRate -= Globals.tRate_Reduction;
                        // Runs inside this callback, so the stop, the rate request and the restart
                        // all happen before the loop moves to the next indicator.
                        autoConfig();
                    }
                    //if ethernet drop occurs during collection stop and quit, can't fix during collection
                    //lower bandwidth than theoretical is being sent, network issue
                    if (indi.id == Constants.EtherntDropID)
                    {
                        // The count is recorded every time this indicator appears, even below the
                        // limit.
                        Globals.ethernetDrops = (uint)indi.value;
                        if (indi.value > Constants.Drop_Limit && sensor.State == GoSensorState.SENSOR_RUNNING && Globals.displayBox == true)
                        {
                            // Set before the stop so that a step already in autoConfig does not
                            // start the sensor again.
                            Globals.toEndConfigue = true;
                            btn_stop.Invoke(
                                (Action)(() => btn_stop.PerformClick())
                                );
                            Globals.displayBox = false;
                            MessageBox.Show("Ethernet drops detected. Stopping sensor. Please check network speed.");
                        }

                    }
                    //if trigger drop occurs during collection stop and quit, can't fix during collection
                    //lower trigger drop indicates lower framerate than theoretically should be allowed
                    //if trigger rate ends up too low configuration will not work
                    if (indi.id == Constants.TriggerDropID)
                    {
                        // Unlike the Ethernet branch, this one does not set toEndConfigue before
                        // stopping.
                        Globals.triggerDrops = (uint)indi.value;
                        if (indi.value > Constants.Drop_Limit && sensor.State == GoSensorState.SENSOR_RUNNING && Globals.displayBox == true)
                        {
                            btn_stop.Invoke(
                                (Action)(() => btn_stop.PerformClick())
                                );
                            Globals.displayBox = false;
                            MessageBox.Show("Trigger drops detected. Stopping sensor. Please check trigger speed and spacing.");
                        }
                    }
                    //ethernet rate indicator gets current output rate from sensor in bytes, want to convert to megabits
                    if (indi.id == 21004)
                    {
                        // The raw rate is kept in Globals; only the converted value is shown.
                        Globals.ethernetRate = indi.value;
                        // Bytes per second to megabits per second. Example: 12,500,000 bytes/s
                        // shows as 100.
                        double temp = (Globals.ethernetRate * Headers.BYTES_TO_BITS) / Headers.BPS_TO_MBPS;
                        txt_ethernetRate.Invoke(
                        (Action)(() => txt_ethernetRate.Text = String.Format("{0:0.00}", temp))
                        );
                    }

                }
            }
        }

        /// <summary>
        /// Reads the current frame rate, parses the reduction percent, locks the run settings,
        /// resets the run flags and timer, then starts the sensor; a parse or sensor error shows a
        /// message before any button changes.
        /// </summary>
        private void btn_start_Click(object sender, EventArgs e)
        {
            try
            {
                
                // A sensor left running is stopped before its setup is read.
                sensor.Stop();

                var startingMsg = new StringBuilder();
                startingMsg.Append("Starting to configure. Framerate - ");
                //get the current frame rate and transmit rate
                setup = sensor.Setup;
                Globals.fRate = setup.FrameRate;
                startingMsg.Append(Globals.fRate.ToString());
                startingMsg.Append(" Transmitrate - ");
                // tRate comes from Globals and is not read from the sensor, so after an earlier
                // run it holds the last reduced value unless Reset was used.
                startingMsg.Append(Globals.tRate.ToString());
                startingMsg.AppendLine("\n");

                //determine the reduction rate
                Globals.reductionRate = 1 - (double.Parse(txt_framerateReduction.Text) * 0.01);

                //update the text box
                txt_output.Invoke(
                              (Action)(() => txt_output.Text = string.Empty)
                              );

                // The parse above turns the percent into a multiplier: text 10 gives 0.9, and the
                // 0 written by the transmit-only box gives 1.
                txt_output.Invoke(
                              (Action)(() => txt_output.Text = startingMsg.ToString())
                              );
                // Safe to clear here because Invoke waits until the box text has been built from
                // the builder.
                startingMsg.Clear();
                // Enable callback
                SystemInstance.EnableData(true);

                //update buttons and other fields
                btn_start.Enabled = false;
                // The reduction field and transmit-only box are locked so configOption and
                // reductionRate cannot change mid-run.
                btn_disconnect.Enabled = false;
                btn_stop.Enabled = true;
                btn_reset.Enabled = false;
                txt_framerateReduction.Enabled = false;
                checkBox_TransmitOnly.Enabled = false;

                //reset detail is complete variable
                Globals.toEndConfigue = false;

                //get the time
                Globals.start = DateTime.Now;
                // Allows each end-of-run message to be shown once per run.
                Globals.displayBox = true;

                btn_stop.Enabled = true;
                btn_start.Enabled = false;
                // Start sensor.
                sensor.Start();


            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Runs from the button or through PerformClick from onHealth and autoConfig; it restores
        /// the idle controls and flags before stopping the sensor.
        /// </summary>
        private void btn_stop_Click(object sender, EventArgs e)
        {
            try
            {
                //change buttons
                btn_stop.Enabled = false;
                btn_start.Enabled = true;
                btn_disconnect.Enabled = true;
                btn_reset.Enabled = true;
                // Same rule as Connect: the reduction field is editable only when frame-rate
                // reduction is allowed.
                if (checkBox_TransmitOnly.Checked == false)
                {
                    txt_framerateReduction.Enabled = true;
                }
                else
                {
                    txt_framerateReduction.Enabled = false;
                }
                // Unlocked again so the mode can change between runs.
                checkBox_TransmitOnly.Enabled = true;

                // Suppresses the end-of-run messages in onHealth after a manual or automatic stop.
                Globals.displayBox = false;
       
                btn_start.Enabled = true;
                btn_stop.Enabled = false;
                // Lets the next processing-drop event in a new run begin adjusting again.
                Globals.complete = false;

                // Stop sensor.
                sensor.Stop();

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        //stops gocator, sets transmit rate to desired rate
        public void setTransmitRate(int rate)
        {
            // Stops the sensor, checks the IP and port text, and launches a hidden PowerShell that
            // sends an HTTP request setting TransmitLimit; it returns as soon as PowerShell starts
            // and does not wait for the request.
            try
            {
                sensor.Stop();
                // Runs on the health callback thread during a run, so the controls are read on the
                // UI thread.
                string ipText = (string)txt_IP.Invoke((Func<string>)(() => txt_IP.Text));
                string webPortText = (string)txt_accelWebPort.Invoke((Func<string>)(() => txt_accelWebPort.Text));
                IPAddress parsedAddress;
                // An empty port text passes the digit check, since All is true when there are no
                // characters.
                if (!IPAddress.TryParse(ipText, out parsedAddress) || !webPortText.All(char.IsDigit))
                {
                    // On invalid input the sensor has already been stopped and stays stopped;
                    // autoConfig, when it is the caller, still goes on afterwards.
                    MessageBox.Show("Invalid sensor address or web port.");
                    return;
                }
                string invokeWeb = @"-noprofile -command ""Invoke-WebRequest -UseBasicParsing -Uri http://";
                // The ampersand is quoted so PowerShell takes it as part of the URI and not as an
                // operator.
                string setRate = "/variables.cgi?set=TransmitLimit'&'value=";
                string rateAsString = rate.ToString();
                string args = "";
                // For rate 90 the URI ends in /variables.cgi?set=TransmitLimit'&'value=90, and the
                // final quote closes the -command string opened in invokeWeb.
                args = invokeWeb + ipText + ':' + webPortText + setRate + rateAsString + "\"";
                // Disposing releases the process handle only; PowerShell runs on by itself.
                using (Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "powershell.exe",
                        Arguments = args,
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                })
                {
                    // A failure to launch powershell.exe throws and is reported by the catch
                    // below.
                    process.Start();
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// Called from onHealth after tRate has been lowered, and run on that callback thread; the
        /// first branch applies the new limit and restarts, and the second branch handles a limit
        /// below the minimum.
        /// </summary>
        public void autoConfig()
        {
            try
            {
                //reset elapsed time global var
                Globals.start = DateTime.Now;

                if (Globals.tRate >= Constants.MinTransmitRate)
                {
                    // The header is written only when the rate equals 90, which is the first step
                    // down from 100 when the step is 10.
                    if (Globals.tRate == 90)
                    {
                        Globals.sb.Clear();
                        Globals.sb.Append("Reducing transmit rate to...");
                        txt_output.Invoke(
                        (Action)(() => txt_output.Text += Globals.sb.ToString())
                        );

                    }
                    // The body runs at most once per call, because toAdjust is cleared inside it.
                    while (Globals.toAdjust)
                    {
                        // setTransmitRate stops the sensor, so the restart below is what resumes
                        // collection.
                        setTransmitRate(Globals.tRate);
                        Console.WriteLine("Reduced transmit rate {0}", Globals.tRate);
                        Globals.sb.Clear();
                        Globals.sb.Append(Globals.tRate);

                        Globals.toAdjust = false;

                        txt_output.Invoke(
                        (Action)(() => txt_output.Text += Globals.sb.ToString() + "...")
                        );
                        // Moving the caret to the end and scrolling keeps the newest text in view.
                        txt_output.Invoke((Action)(() => txt_output.SelectionStart = txt_output.Text.Length));
                        txt_output.Invoke((Action)(() => txt_output.ScrollToCaret()));

                        //if it's not already decided that configuration is over, start sensor
                        if (!Globals.toEndConfigue)
                        {
                            sensor.Start();
                        }
                      
                        // Cleared so the next processing drop after the restart can lower the rate
                        // again.
                        Globals.complete = false;
                    }
                }
                //if adjusted transmit rate hits a value less than 20
                else
                {
                    // Once the limit is below 20, it goes back to 100 and the next action depends
                    // on configOption: 1 ends the run, 0 lowers the frame rate and continues.
                    sensor.Stop();
                    // The sensor is stopped at this point, so the reset and the frame-rate change
                    // apply to an idle sensor.
                    Globals.sb.Clear();
                    Globals.sb.AppendLine("\n");
                    Globals.sb.Append("Resetting transmit rate back to 100");
                    txt_output.Invoke(
                    (Action)(() => txt_output.Text += Globals.sb.ToString())
                    );
                    Globals.tRate = Constants.MaxTransmitRate;
                    // For option 0, decreaseFramerate clears this again; for option 1 it stays
                    // set.
                    Globals.toAdjust = true;
                    setTransmitRate(Globals.tRate);
                    //configure transmit rate only, stop sensor and string builder
                    if (Globals.configOption == 1)
                    {
                        Globals.sb.Clear();
                        Globals.sb.AppendLine();
                        Globals.sb.Append("Unable to run at current framerate. Transmit rate has been reset back to 100");
                        Globals.sb.AppendLine("\n");
                        txt_output.Invoke(
                        (Action)(() => txt_output.Text += Globals.sb.ToString())
                        );
                        txt_output.Invoke((Action)(() => txt_output.SelectionStart = txt_output.Text.Length));
                        txt_output.Invoke((Action)(() => txt_output.ScrollToCaret()));
                        // Set before the stop, as in onHealth; Stop then clears displayBox, so the
                        // completion message is not shown for this run.
                        Globals.toEndConfigue = true;
                        btn_stop.Invoke(
                        (Action)(() => btn_stop.PerformClick())
                        );
                    }
                    //framerate reduction option on, reduce framerate back
                    if (Globals.configOption == 0)
                    {
                        // decreaseFramerate stops the sensor and writes the lower rate, so the
                        // setup is re-read to show the value the sensor now holds.
                        decreaseFramerate();
                        setup = sensor.Setup;
                        Globals.fRate = setup.FrameRate;
                        Globals.sb.Clear();
                        Globals.sb.AppendLine("\n");
                        Globals.sb.Append("Framerate decreased...Current frame rate: ");
                        Globals.sb.Append(Globals.fRate);
                        Globals.sb.AppendLine("\n");
                        txt_output.Invoke(
                        (Action)(() => txt_output.Text += Globals.sb.ToString())
                        );
                        txt_output.Invoke((Action)(() => txt_output.SelectionStart = txt_output.Text.Length));
                        txt_output.Invoke((Action)(() => txt_output.ScrollToCaret()));
                        //start sensor back up

                        sensor.Start();
                    }

                }
             }
            catch(Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
        /// <summary>
        /// Stops the sensor, multiplies its current frame rate by reductionRate, writes it back and
        /// flushes, leaving the restart to the caller; errors are reported in a message box.
        /// </summary>
        public void decreaseFramerate()
        {
            try
            {
                sensor.Stop();
                setup = sensor.Setup;
                Globals.fRate = setup.FrameRate;
                // Multiplicative, so repeated steps compound. Example: 500 becomes 450, then 405
                // at a 10% reduction.
                Globals.fRate *= Globals.reductionRate;
                setup.FrameRate = Globals.fRate;

                // Called after the write so the changed setup is sent before autoConfig restarts
                // the sensor.
                sensor.Flush();
                // Both flags are cleared, so the next processing drop after restart begins a new
                // transmit-limit step.
                Globals.toAdjust = false;
                Globals.complete = false;
             
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

    

        /// <summary>
        /// The port field is editable only while the box is ticked; the designer hides both the box
        /// and the field.
        /// </summary>
        private void checkBoxAccelerator_CheckedChanged(object sender, EventArgs e)
        {
            if(checkBoxAccelerator.Checked)
            {
                txt_accelWebPort.Enabled = true;
                
            }
            else
            {
                txt_accelWebPort.Enabled = false;
            }
            
        }

        private void checkBox_TransmitOnly_CheckedChanged(object sender, EventArgs e)
        {
           
            // configOption follows the box, connected or not. The reduction field is editable
            // only while a sensor is connected (Connect disabled); Connect enables it otherwise.
            if (checkBox_TransmitOnly.Checked == false)
            {
                // Before any connection Connect is enabled, so this gives false; while connected
                // it gives true.
                txt_framerateReduction.Enabled = btn_connect.Enabled == false;
                Globals.configOption = 0;
            }

            else
            {
                txt_framerateReduction.Enabled = false;
               // Writing 0 makes a later Start compute a reductionRate of 1.
               txt_framerateReduction.Text = "0";
                Globals.configOption = 1;

            }
        }

        /// <summary>
        /// Shows the wall-clock time once per second.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            lbl_timer.Text = DateTime.Now.ToString();
        }

        /// <summary>
        /// Available only while connected and not running; setTransmitRate stops the sensor before
        /// it sends the request.
        /// </summary>
        private void btn_reset_Click(object sender, EventArgs e)
        {
            // Sets the sensor's transmit limit back to 100 without starting or stopping a run.
            Globals.tRate = Constants.MaxTransmitRate;
            setTransmitRate(Globals.tRate);
            // The box is emptied first, so only this message remains.
            Globals.sb.Clear();
            Globals.sb.Append("Transmit rate has been reset to 100");
            txt_output.Invoke(
            (Action)(() => txt_output.Text = string.Empty)
            );
            txt_output.Invoke(
            (Action)(() => txt_output.Text += Globals.sb.ToString())
            );
        }

        /// <summary>
        /// Estimates the number of sensors from their X offsets, builds a per-frame byte count from
        /// the region width, point spacing and header bytes, and turns it into Mbps at the current
        /// frame rate.
        /// </summary>
        private void btn_testTheo_Click(object sender, EventArgs e)
        {
            GoTransform gTransform = sensor.Transform;
            GoSetup goSetup = sensor.Setup;
            
            double activeWidth = goSetup.GetActiveAreaWidthLimitMax(GoRole.MAIN);
            double transX = 0;
            // First holds the buddy count for the loop, then is reused for the estimated sensor
            // count.
            double sensorCount = sensor.BuddiesCount();

            // The loop is inclusive, so it covers role 0 plus one role per buddy.
            for (int i=0; i<=sensorCount; i++)
            {
                transX += Math.Abs(gTransform.GetX((GoRole)i));
            }

            // Example: two sensors at X offsets 0 and 100 with active width 100 give transX 200,
            // so sensorCount is 2.
            transX += activeWidth;
            //calculate number of sensors
            sensorCount = transX/activeWidth;

            // calculates data size profile in bytes
            double sWidth = sensorCount * goSetup.GetTransformedDataRegionWidth(GoRole.MAIN) ;
            double spaceCoord = goSetup.GetSpacingIntervalSystemValue(GoRole.MAIN);

            //IP and UDP header sizes in bytes
            double ipAdd =  81 + 16 + 19 + (sensorCount * Headers.ETHERNET_FRAME_HEADER_SIZE) + (sensorCount * Headers.TCP_HEADER_SIZE);
            // Estimated frame size in bytes: each point is counted as two bytes, plus fixed and
            // per-sensor header bytes. Example: region width 100 per sensor, two sensors and
            // spacing 0.1 give 2000 points and 4000 bytes; ipAdd = 116 + 2 * 172 = 460, so
            // dataSize is 4460.
            double dataSize = (((sWidth / spaceCoord) * Headers.UNIFORM_PROFILE_SIZE) + ipAdd);

            // Bytes per frame times frames per second times 8, divided by 1,000,000, gives Mbps.
            // Example: 4460 bytes at 1000 Hz is 35.68 Mbps, and 38.18 after the 1.07 factor below.
            double bandwidth = (dataSize * goSetup.FrameRate * Headers.BYTES_TO_BITS )  / Headers.BPS_TO_MBPS;


            //apply protocol overhead calculation, no sure actual number
            bandwidth = bandwidth * 1.07;
            // Shown with two decimals, as Mbps.
            txt_theoBandwidth.Text = String.Format("{0:0.00}", bandwidth);
        }

        /// <summary>
        /// The designer container holds the timer, so disposing it here stops the ticks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the reduction field starts at 10, the timer ticks every 1000 ms, and
        /// the accelerator box, port field and label, and lbl_timeDiff are hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(bandwidthConfig));
            this.btn_connect = new System.Windows.Forms.Button();
            this.btn_disconnect = new System.Windows.Forms.Button();
            this.btn_start = new System.Windows.Forms.Button();
            this.btn_stop = new System.Windows.Forms.Button();
            this.txt_IP = new System.Windows.Forms.TextBox();
            this.txt_Id = new System.Windows.Forms.TextBox();
            this.lbl_sensorIp = new System.Windows.Forms.Label();
            this.lbl_Id = new System.Windows.Forms.Label();
            this.txt_framerateReduction = new System.Windows.Forms.TextBox();
            this.lbl_framerateReduction = new System.Windows.Forms.Label();
            this.checkBoxAccelerator = new System.Windows.Forms.CheckBox();
            this.txt_accelWebPort = new System.Windows.Forms.TextBox();
            this.lbl_accelWebPort = new System.Windows.Forms.Label();
            this.txt_output = new System.Windows.Forms.TextBox();
            this.lbl_timer = new System.Windows.Forms.Label();
            this.lbl_timeDiff = new System.Windows.Forms.Label();
            this.checkBox_TransmitOnly = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.btn_reset = new System.Windows.Forms.Button();
            this.lbl_percent = new System.Windows.Forms.Label();
            this.txt_theoBandwidth = new System.Windows.Forms.TextBox();
            this.lbl_theoBandwidth = new System.Windows.Forms.Label();
            this.btn_testTheo = new System.Windows.Forms.Button();
            this.txt_ethernetRate = new System.Windows.Forms.TextBox();
            this.lbl_gocatorBandwidth = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btn_connect
            // 
            this.btn_connect.Location = new System.Drawing.Point(188, 22);
            this.btn_connect.Margin = new System.Windows.Forms.Padding(2);
            this.btn_connect.Name = "btn_connect";
            this.btn_connect.Size = new System.Drawing.Size(70, 23);
            this.btn_connect.TabIndex = 5;
            this.btn_connect.Text = "Connect";
            this.btn_connect.UseVisualStyleBackColor = true;
            this.btn_connect.Click += new System.EventHandler(this.btn_connect_Click);
            // 
            // btn_disconnect
            // 
            this.btn_disconnect.Location = new System.Drawing.Point(278, 22);
            this.btn_disconnect.Margin = new System.Windows.Forms.Padding(2);
            this.btn_disconnect.Name = "btn_disconnect";
            this.btn_disconnect.Size = new System.Drawing.Size(70, 23);
            this.btn_disconnect.TabIndex = 6;
            this.btn_disconnect.Text = "Disconnect";
            this.btn_disconnect.UseVisualStyleBackColor = true;
            this.btn_disconnect.Click += new System.EventHandler(this.btn_disconnect_Click);
            // 
            // btn_start
            // 
            this.btn_start.Location = new System.Drawing.Point(188, 58);
            this.btn_start.Margin = new System.Windows.Forms.Padding(2);
            this.btn_start.Name = "btn_start";
            this.btn_start.Size = new System.Drawing.Size(70, 23);
            this.btn_start.TabIndex = 7;
            this.btn_start.Text = "Start";
            this.btn_start.UseVisualStyleBackColor = true;
            this.btn_start.Click += new System.EventHandler(this.btn_start_Click);
            // 
            // btn_stop
            // 
            this.btn_stop.Location = new System.Drawing.Point(278, 58);
            this.btn_stop.Margin = new System.Windows.Forms.Padding(2);
            this.btn_stop.Name = "btn_stop";
            this.btn_stop.Size = new System.Drawing.Size(70, 23);
            this.btn_stop.TabIndex = 8;
            this.btn_stop.Text = "Stop";
            this.btn_stop.UseVisualStyleBackColor = true;
            this.btn_stop.Click += new System.EventHandler(this.btn_stop_Click);
            // 
            // txt_IP
            // 
            this.txt_IP.Location = new System.Drawing.Point(10, 99);
            this.txt_IP.Margin = new System.Windows.Forms.Padding(2);
            this.txt_IP.Name = "txt_IP";
            this.txt_IP.Size = new System.Drawing.Size(102, 20);
            this.txt_IP.TabIndex = 2;
            // 
            // txt_Id
            // 
            this.txt_Id.Location = new System.Drawing.Point(10, 25);
            this.txt_Id.Margin = new System.Windows.Forms.Padding(2);
            this.txt_Id.Name = "txt_Id";
            this.txt_Id.Size = new System.Drawing.Size(102, 20);
            this.txt_Id.TabIndex = 0;
            // 
            // lbl_sensorIp
            // 
            this.lbl_sensorIp.AutoSize = true;
            this.lbl_sensorIp.Location = new System.Drawing.Point(8, 83);
            this.lbl_sensorIp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_sensorIp.Name = "lbl_sensorIp";
            this.lbl_sensorIp.Size = new System.Drawing.Size(53, 13);
            this.lbl_sensorIp.TabIndex = 7;
            this.lbl_sensorIp.Text = "Sensor IP";
            // 
            // lbl_Id
            // 
            this.lbl_Id.AutoSize = true;
            this.lbl_Id.Location = new System.Drawing.Point(8, 11);
            this.lbl_Id.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_Id.Name = "lbl_Id";
            this.lbl_Id.Size = new System.Drawing.Size(16, 13);
            this.lbl_Id.TabIndex = 8;
            this.lbl_Id.Text = "Id";
            // 
            // txt_framerateReduction
            // 
            this.txt_framerateReduction.Location = new System.Drawing.Point(10, 62);
            this.txt_framerateReduction.Margin = new System.Windows.Forms.Padding(2);
            this.txt_framerateReduction.Name = "txt_framerateReduction";
            this.txt_framerateReduction.Size = new System.Drawing.Size(102, 20);
            this.txt_framerateReduction.TabIndex = 1;
            this.txt_framerateReduction.Text = "10";
            // 
            // lbl_framerateReduction
            // 
            this.lbl_framerateReduction.AutoSize = true;
            this.lbl_framerateReduction.Location = new System.Drawing.Point(8, 46);
            this.lbl_framerateReduction.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_framerateReduction.Name = "lbl_framerateReduction";
            this.lbl_framerateReduction.Size = new System.Drawing.Size(114, 13);
            this.lbl_framerateReduction.TabIndex = 10;
            this.lbl_framerateReduction.Text = "Frame Rate Reduction";
            // 
            // checkBoxAccelerator
            // 
            this.checkBoxAccelerator.AutoSize = true;
            this.checkBoxAccelerator.Location = new System.Drawing.Point(12, 291);
            this.checkBoxAccelerator.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxAccelerator.Name = "checkBoxAccelerator";
            this.checkBoxAccelerator.Size = new System.Drawing.Size(116, 17);
            this.checkBoxAccelerator.TabIndex = 13;
            this.checkBoxAccelerator.Text = "Enable Accelerator";
            this.checkBoxAccelerator.UseVisualStyleBackColor = true;
            this.checkBoxAccelerator.Visible = false;
            this.checkBoxAccelerator.CheckedChanged += new System.EventHandler(this.checkBoxAccelerator_CheckedChanged);
            // 
            // txt_accelWebPort
            // 
            this.txt_accelWebPort.Location = new System.Drawing.Point(10, 327);
            this.txt_accelWebPort.Margin = new System.Windows.Forms.Padding(2);
            this.txt_accelWebPort.Name = "txt_accelWebPort";
            this.txt_accelWebPort.Size = new System.Drawing.Size(102, 20);
            this.txt_accelWebPort.TabIndex = 14;
            this.txt_accelWebPort.Visible = false;
            // 
            // lbl_accelWebPort
            // 
            this.lbl_accelWebPort.AutoSize = true;
            this.lbl_accelWebPort.Location = new System.Drawing.Point(8, 310);
            this.lbl_accelWebPort.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_accelWebPort.Name = "lbl_accelWebPort";
            this.lbl_accelWebPort.Size = new System.Drawing.Size(109, 13);
            this.lbl_accelWebPort.TabIndex = 15;
            this.lbl_accelWebPort.Text = "Accelerator Web Port";
            this.lbl_accelWebPort.Visible = false;
            // 
            // txt_output
            // 
            this.txt_output.Location = new System.Drawing.Point(188, 118);
            this.txt_output.Margin = new System.Windows.Forms.Padding(2);
            this.txt_output.Multiline = true;
            this.txt_output.Name = "txt_output";
            this.txt_output.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txt_output.Size = new System.Drawing.Size(278, 123);
            this.txt_output.TabIndex = 10;
            // 
            // lbl_timer
            // 
            this.lbl_timer.AutoSize = true;
            this.lbl_timer.Location = new System.Drawing.Point(8, 248);
            this.lbl_timer.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_timer.Name = "lbl_timer";
            this.lbl_timer.Size = new System.Drawing.Size(32, 13);
            this.lbl_timer.TabIndex = 18;
            this.lbl_timer.Text = "_time";
            // 
            // lbl_timeDiff
            // 
            this.lbl_timeDiff.AutoSize = true;
            this.lbl_timeDiff.Location = new System.Drawing.Point(407, 360);
            this.lbl_timeDiff.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_timeDiff.Name = "lbl_timeDiff";
            this.lbl_timeDiff.Size = new System.Drawing.Size(68, 13);
            this.lbl_timeDiff.TabIndex = 19;
            this.lbl_timeDiff.Text = "_debug.label";
            this.lbl_timeDiff.Visible = false;
            // 
            // checkBox_TransmitOnly
            // 
            this.checkBox_TransmitOnly.AutoSize = true;
            this.checkBox_TransmitOnly.Location = new System.Drawing.Point(188, 96);
            this.checkBox_TransmitOnly.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox_TransmitOnly.Name = "checkBox_TransmitOnly";
            this.checkBox_TransmitOnly.Size = new System.Drawing.Size(153, 17);
            this.checkBox_TransmitOnly.TabIndex = 9;
            this.checkBox_TransmitOnly.Text = "Configure transmit rate only";
            this.checkBox_TransmitOnly.UseVisualStyleBackColor = true;
            this.checkBox_TransmitOnly.CheckedChanged += new System.EventHandler(this.checkBox_TransmitOnly_CheckedChanged);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // btn_reset
            // 
            this.btn_reset.Location = new System.Drawing.Point(339, 245);
            this.btn_reset.Margin = new System.Windows.Forms.Padding(2);
            this.btn_reset.Name = "btn_reset";
            this.btn_reset.Size = new System.Drawing.Size(125, 23);
            this.btn_reset.TabIndex = 12;
            this.btn_reset.Text = "Reset Transmit Rate";
            this.btn_reset.UseVisualStyleBackColor = true;
            this.btn_reset.Click += new System.EventHandler(this.btn_reset_Click);
            // 
            // lbl_percent
            // 
            this.lbl_percent.AutoSize = true;
            this.lbl_percent.Location = new System.Drawing.Point(116, 64);
            this.lbl_percent.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_percent.Name = "lbl_percent";
            this.lbl_percent.Size = new System.Drawing.Size(15, 13);
            this.lbl_percent.TabIndex = 22;
            this.lbl_percent.Text = "%";
            // 
            // txt_theoBandwidth
            // 
            this.txt_theoBandwidth.Location = new System.Drawing.Point(10, 179);
            this.txt_theoBandwidth.Margin = new System.Windows.Forms.Padding(2);
            this.txt_theoBandwidth.Name = "txt_theoBandwidth";
            this.txt_theoBandwidth.Size = new System.Drawing.Size(102, 20);
            this.txt_theoBandwidth.TabIndex = 4;
            // 
            // lbl_theoBandwidth
            // 
            this.lbl_theoBandwidth.AutoSize = true;
            this.lbl_theoBandwidth.Location = new System.Drawing.Point(8, 162);
            this.lbl_theoBandwidth.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_theoBandwidth.Name = "lbl_theoBandwidth";
            this.lbl_theoBandwidth.Size = new System.Drawing.Size(113, 13);
            this.lbl_theoBandwidth.TabIndex = 24;
            this.lbl_theoBandwidth.Text = "Theoretical Bandwidth";
            // 
            // btn_testTheo
            // 
            this.btn_testTheo.Location = new System.Drawing.Point(10, 203);
            this.btn_testTheo.Margin = new System.Windows.Forms.Padding(2);
            this.btn_testTheo.Name = "btn_testTheo";
            this.btn_testTheo.Size = new System.Drawing.Size(102, 23);
            this.btn_testTheo.TabIndex = 11;
            this.btn_testTheo.Text = "Calculate";
            this.btn_testTheo.UseVisualStyleBackColor = true;
            this.btn_testTheo.Click += new System.EventHandler(this.btn_testTheo_Click);
            // 
            // txt_ethernetRate
            // 
            this.txt_ethernetRate.Location = new System.Drawing.Point(10, 139);
            this.txt_ethernetRate.Margin = new System.Windows.Forms.Padding(2);
            this.txt_ethernetRate.Name = "txt_ethernetRate";
            this.txt_ethernetRate.Size = new System.Drawing.Size(102, 20);
            this.txt_ethernetRate.TabIndex = 3;
            // 
            // lbl_gocatorBandwidth
            // 
            this.lbl_gocatorBandwidth.AutoSize = true;
            this.lbl_gocatorBandwidth.Location = new System.Drawing.Point(8, 123);
            this.lbl_gocatorBandwidth.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_gocatorBandwidth.Name = "lbl_gocatorBandwidth";
            this.lbl_gocatorBandwidth.Size = new System.Drawing.Size(98, 13);
            this.lbl_gocatorBandwidth.TabIndex = 27;
            this.lbl_gocatorBandwidth.Text = "Gocator Bandwidth";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(116, 142);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 28;
            this.label1.Text = "Mbps";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(116, 182);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(33, 13);
            this.label2.TabIndex = 29;
            this.label2.Text = "Mbps";
            // 
            // bandwidthConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 278);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbl_gocatorBandwidth);
            this.Controls.Add(this.txt_ethernetRate);
            this.Controls.Add(this.btn_testTheo);
            this.Controls.Add(this.lbl_theoBandwidth);
            this.Controls.Add(this.txt_theoBandwidth);
            this.Controls.Add(this.lbl_percent);
            this.Controls.Add(this.btn_reset);
            this.Controls.Add(this.checkBox_TransmitOnly);
            this.Controls.Add(this.lbl_timeDiff);
            this.Controls.Add(this.lbl_timer);
            this.Controls.Add(this.txt_output);
            this.Controls.Add(this.lbl_accelWebPort);
            this.Controls.Add(this.txt_accelWebPort);
            this.Controls.Add(this.checkBoxAccelerator);
            this.Controls.Add(this.lbl_framerateReduction);
            this.Controls.Add(this.txt_framerateReduction);
            this.Controls.Add(this.lbl_Id);
            this.Controls.Add(this.lbl_sensorIp);
            this.Controls.Add(this.txt_Id);
            this.Controls.Add(this.txt_IP);
            this.Controls.Add(this.btn_stop);
            this.Controls.Add(this.btn_start);
            this.Controls.Add(this.btn_disconnect);
            this.Controls.Add(this.btn_connect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "bandwidthConfig";
            this.Text = "Bandwidth Tool";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

}
