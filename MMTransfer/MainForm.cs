/*
 * Runs the main window's start-up, sensor handling and snapshot transfer as a state machine over
 * AppState, driven by the 50 ms timerState tick. Each tick runs one step in ExecuteState, and that
 * step returns or sets the next state; SetGUI then enables the controls for that state. Button
 * handlers do not do any work themselves; they hand a command state to SetCommand, which takes it
 * only while IsIdle holds. SDK events may arrive on other threads, so they reach the form only
 * through the volatile m_bDataPresent flag and through AddLog, which marshals to the UI thread.
 * FormClosing sets m_bClosed, which stops the tick from rearming, and then releases the viewer,
 * the sensor, the SDK and the instance file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Lmi3d.Zen;
using MMTransfer.Ressources;

namespace MMTransfer
{
    /// <summary>
    /// The program's main window. A timer runs the state machine over AppState; the buttons only
    /// set a command state, and only while the machine is idle, so each step runs on the UI thread
    /// one after the other.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Number of days handed to ToolFunc.ClearDirectory_Ext_Log at start-up, once the log file
        /// has been set up.
        /// </summary>
        private const int LOG_DAYS_KEPT = 30;

        /// <summary>
        /// Current step of the state machine; ExecuteState reads and replaces it, and the Quit
        /// button overwrites it directly.
        /// </summary>
        private AppState m_State;
        private ErrorInfo m_LastError;
        private Gocator_SDK m_SDK;
        private MMapControl m_MMap;
        private TAppSettings m_Settings;
        private TLogFile m_LogFile;
        private DataSet m_Data;
        /// <summary>
        /// Serials in the same order as the entries in listBoxSensors, so a list index picks a
        /// serial. When no sensor is found, this list is empty while the list box holds one
        /// placeholder line. For that reason every index check uses this list's Count.
        /// </summary>
        private List<K32u> m_SensorSerials;
        private string m_stDataDir;
        private string m_stInstanceFile;
        /// <summary>
        /// True while the SDK's sensor-list thread runs; it also makes IsIdle false, so no command
        /// can start during a list update.
        /// </summary>
        private bool m_bListUpdatePending;
        /// <summary>
        /// Set once in AllocSDK; while true, the accelerator checkbox stays disabled and
        /// ConnectSerial never asks for the accelerator.
        /// </summary>
        private bool m_bGoEmulatorRunning;
        /// <summary>
        /// Set around the programmatic loading of the checkbox and the numeric field, so their
        /// change handlers do not write the settings back.
        /// </summary>
        private bool m_bGuiUpdating;
        /// <summary>
        /// Set once by FormClosing; it keeps the timer from restarting and keeps AddLog from
        /// posting to a closing form.
        /// </summary>
        private bool m_bClosed;
        /// <summary>
        /// Start time of the current wait for snapshot data, compared with m_iReceiveDataTimeOutS
        /// on each tick.
        /// </summary>
        private DateTime m_dtWaitForDataStart;
        // Set by the SDK's data callback thread, read by the state machine.
        private volatile bool m_bDataPresent;

        public MainForm()
        {
            InitializeComponent();
            // The first tick therefore runs InitDialog, and the start-up chain then moves one
            // state per tick.
            m_State = AppState.Init_Dialog;
            m_Settings = new TAppSettings();
            m_LogFile = new TLogFile();
            m_Data = new DataSet();
            m_SensorSerials = new List<K32u>();
            // Settings, log and instance file share the folder that TAppSettings uses.
            m_stDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EVDARIA Technologies", "MMTransfer");
            // Holds the process id of the running instance, as plain text; see CheckInstance and
            // ReleaseInstance.
            m_stInstanceFile = Path.Combine(m_stDataDir, "MMTransfer.pid");
        }

        #region State machine

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Started on Load rather than in the constructor, so the first step runs after the
            // window exists and has a handle.
            timerState.Start();
        }

        private void timerState_Tick(object sender, EventArgs e)
        {
            // Stopped while a step runs, so a message box inside a step does not start the next.
            timerState.Stop();
            try
            {
                // An exception from a step is logged without a message box, and the state stays as
                // it was, so the same step is tried again on the next tick.
                ExecuteState();
            }
            catch (Exception exc)
            {
                ReportMainError(FuncErrorCode.Main_StateExec, SubErrorCode.Exception, exc.Message, false);
            }
            try
            {
                // Runs after every step, even a failed one, so the controls always match the state
                // that is now current.
                SetGUI();
            }
            catch (Exception exc)
            {
                ReportMainError(FuncErrorCode.Main_StateSetGUI, SubErrorCode.Exception, exc.Message, false);
            }
            // After Quit calls Close, FormClosing has set m_bClosed, so the timer stays stopped
            // and no further step runs.
            if (!m_bClosed)
            {
                timerState.Start();
            }
        }

        private bool IsIdle()
        {
            // Relies on the enum order: every state between IdleMin and IdleMax counts as idle,
            // but only when no list update is pending.
            return m_State >= AppState.IdleMin && m_State <= AppState.IdleMax && !m_bListUpdatePending;
        }

        /// <summary>
        /// A command is taken only in an idle state; otherwise the click is ignored.
        /// </summary>
        private void SetCommand(AppState Command)
        {
            if (IsIdle())
            {
                m_State = Command;
            }
        }

        private void ExecuteState()
        {
            // States with no case here, such as Idle_Connected and Error_Quit, do nothing on a
            // tick; the machine waits in them until a button sets another state.
            switch (m_State)
            {
                case AppState.Init_Dialog:
                    InitDialog();
                    // The next tick writes the wait message to the log before the instance check
                    // and the SDK set-up start.
                    m_State = AppState.ShowWaitForInit;
                    break;
                case AppState.ShowWaitForInit:
                    AddLog(LogLevel.Message, General.WaitForInit);
                    m_State = AppState.Init_CheckInstanceExists;
                    break;
                case AppState.Init_CheckInstanceExists:
                    m_State = CheckInstance();
                    break;
                case AppState.Init_MountainsMap:
                    m_State = InitMountainsMap();
                    break;
                case AppState.Init_AllocSDK:
                    m_State = AllocSDK();
                    break;
                case AppState.Init_InitSDK:
                    m_State = InitSDK();
                    break;
                case AppState.Idle_StartUpdateList:
                    // The thread start result doubles as the pending flag; if the start fails, the
                    // pending flag stays false, and the wait state below then behaves as plain
                    // idle.
                    m_bListUpdatePending = m_SDK.UpdateSensorList_Thread_Start();
                    if (!m_bListUpdatePending)
                    {
                        AddLog(LogLevel.Error, ErrorMessages.StartUpdateListThreadFailure + " " + m_SDK.GetLastThreadErrorString());
                    }
                    m_State = AppState.Idle_WaitForFinishingUpdateList;
                    break;
                case AppState.Idle_WaitForFinishingUpdateList:
                    // When no list update is pending, this state is the idle resting state before
                    // a sensor is connected.
                    if (m_bListUpdatePending)
                    {
                        bool bFinished;
                        bool bSuccess = m_SDK.UpdateSensorList_Thread_Finished(out bFinished);
                        if (bFinished)
                        {
                            m_bListUpdatePending = false;
                            if (!bSuccess)
                            {
                                AddLog(LogLevel.Error, General.ListingFailed + " " + m_SDK.GetLastThreadErrorString());
                            }
                            // The list is rebuilt even after a failed update, so the view shows
                            // whatever the SDK now reports.
                            m_State = AppState.UpdateSensorList;
                        }
                    }
                    break;
                case AppState.UpdateSensorList:
                    UpdateSensorList();
                    // Returns to idle; m_bListUpdatePending was cleared before this step, so
                    // commands are accepted again.
                    m_State = AppState.Idle_WaitForFinishingUpdateList;
                    break;
                case AppState.ConnectWithSelectedListIndex:
                    m_State = Connect();
                    break;
                case AppState.DisconnectUsedSensor:
                    Disconnect();
                    m_State = AppState.Idle_WaitForFinishingUpdateList;
                    break;
                case AppState.Reconnect_AcceleratorChange:
                    // The serial is captured before Disconnect runs, and the same sensor is then
                    // connected with the changed accelerator setting.
                    K32u Serial = Gocator_SDK.UsedSensorSerial;
                    Disconnect();
                    m_State = ConnectSerial(Serial);
                    break;
                case AppState.SnapShot_Release:
                    m_State = ReleaseSnapShot();
                    break;
                case AppState.SnapShot_WaitForDataReceivingFinished:
                    // Polled once per tick. For example, with m_iReceiveDataTimeOutS at 10, the
                    // wait gives up on the first tick that comes more than 10 s after
                    // ReleaseSnapShot stored its start time.
                    if (m_bDataPresent)
                    {
                        m_State = AppState.SnapShot_TransformDataToMountainsFormatAndShow;
                    }
                    else if ((DateTime.Now - m_dtWaitForDataStart).TotalSeconds > m_Settings.m_iReceiveDataTimeOutS)
                    {
                        // A timeout still goes through SnapShot_StopAcqusition, so the acquisition
                        // is stopped before the machine returns to Idle_Connected.
                        AddLog(LogLevel.Error, General.TimeOutReceive + ": " + ErrorMessages.TimeOut);
                        m_State = AppState.SnapShot_StopAcqusition;
                    }
                    break;
                case AppState.SnapShot_TransformDataToMountainsFormatAndShow:
                    m_State = ShowData();
                    break;
                case AppState.SnapShot_DataReceiveFailed:
                    AddLog(LogLevel.Error, ErrorMessages.DataReceivingFailed + ": " + SubErrorMessages.NoDataForMM);
                    m_State = AppState.SnapShot_StopAcqusition;
                    break;
                case AppState.SnapShot_StopAcqusition:
                    // Cleared before the acquisition is stopped; ReleaseSnapShot sets it to true
                    // when a snapshot starts.
                    Gocator_SDK.GetNextImage = false;
                    if (!m_SDK.StopAcquisitionExt())
                    {
                        AddLog(LogLevel.Error, ErrorMessages.StopAcquisition + " " + m_SDK.GetLastErrorString());
                    }
                    m_State = AppState.Idle_Connected;
                    break;
                case AppState.SaveLogFileAs:
                    SaveLogFileAs();
                    // A nonzero UsedSensorSerial is read as a connected sensor, so the machine
                    // returns to the idle state it was in before saving.
                    m_State = Gocator_SDK.UsedSensorSerial.Value != 0 ? AppState.Idle_Connected : AppState.Idle_WaitForFinishingUpdateList;
                    break;
                case AppState.Quit:
                    // Close raises FormClosing, which does the whole shutdown; the state stays
                    // Quit.
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Called after every tick; it only changes the enabled state of controls. It returns early
        /// once closing has begun, because the controls may already be disposed.
        /// </summary>
        private void SetGUI()
        {
            if (m_bClosed)
            {
                return;
            }
            bool bIdle = IsIdle();
            bool bConnected = m_State == AppState.Idle_Connected;
            btnUpdateList.Enabled = bIdle && !bConnected;
            // Connect also needs an index that maps to a real serial; this keeps the no-sensor
            // placeholder line from being used for a connection.
            btnConnect.Enabled = bIdle && !bConnected && listBoxSensors.SelectedIndex >= 0 && listBoxSensors.SelectedIndex < m_SensorSerials.Count;
            btnDisconnect.Enabled = bIdle && bConnected;
            btnSnapshot.Enabled = bIdle && bConnected;
            checkBoxUseAccelerator.Enabled = bIdle && !m_bGoEmulatorRunning;
            numericProfileCount.Enabled = bIdle;
            btnSaveLogFileAs.Enabled = bIdle;
            btnBandwidthTool.Enabled = bIdle;
            listBoxSensors.Enabled = bIdle && !bConnected;
            string stState = General.State + " " + GetStateText(m_State);
            // The label is only set when its text changes, rather than on every 50 ms tick.
            if (labelState.Text != stState)
            {
                labelState.Text = stState;
            }
        }

        private static string GetStateText(AppState State)
        {
            switch (State)
            {
                case AppState.Init_Dialog: return General.State_InitDialog;
                case AppState.ShowWaitForInit: return General.State_ShowWaitForInit;
                case AppState.Init_CheckInstanceExists: return General.State_InitCheckInstanceExists;
                case AppState.Init_MountainsMap: return General.State_InitMountainsMap;
                case AppState.Init_AllocSDK: return General.State_InitAllocSDK;
                case AppState.Init_InitSDK: return General.State_InitInitSDK;
                case AppState.UpdateSensorList: return General.State_UpdateSensorList;
                case AppState.ConnectWithSelectedListIndex: return General.State_ConnectWithSelectedListIndex;
                case AppState.DisconnectUsedSensor: return General.State_DisconnectUsedSensor;
                case AppState.SnapShot_Release: return General.State_SnapShot_Release;
                case AppState.SnapShot_WaitForDataReceivingFinished: return General.State_WaitForDataReceivingCompleted;
                case AppState.SnapShot_TransformDataToMountainsFormatAndShow: return General.State_TransformDataToMountainsFormat;
                case AppState.SnapShot_DataReceiveFailed: return General.State_DataReceiveFailed;
                case AppState.SnapShot_StopAcqusition: return General.State_StopAcqusition;
                case AppState.Reconnect_AcceleratorChange: return General.State_Reconnect_AcceleratorChange;
                case AppState.SaveLogFileAs: return General.State_SaveLogFileAs;
                case AppState.Idle_StartUpdateList: return General.State_Idle_StartUpdateList;
                case AppState.Idle_WaitForFinishingUpdateList: return General.State_Idle_WaitForFinishingUpdateList;
                case AppState.Idle_Connected: return General.State_Idle_Connected;
                case AppState.Error_Quit: return General.State_ErrorQuit;
                case AppState.Quit: return General.Quit;
                // States with no text of their own show their enum name.
                default: return State.ToString();
            }
        }

        #endregion State machine

        #region Start-up

        private void InitDialog()
        {
            btnCommandBar.Text = General.HideCommandBar;
            btnLogShowHide.Text = General.LogFileShowHide;
            btnUpdateList.Text = General.UpdateList;
            btnConnect.Text = General.Connect;
            btnDisconnect.Text = General.Disconnect;
            checkBoxUseAccelerator.Text = General.UseAccelerator;
            labelProfileCount.Text = General.ProfileCount;
            btnSnapshot.Text = General.SnapshotMountainsMap;
            btnSaveLogFileAs.Text = General.SaveLogFileAs;
            btnQuit.Text = General.Quit;
            labelSensorCount.Text = General.AvailSensorCount + ": 0";

            // Settings are read before the controls take their values from them. The
            // m_bGuiUpdating guard stops the change handlers from writing the settings straight
            // back.
            m_Settings.ReadSettings();
            m_bGuiUpdating = true;
            checkBoxUseAccelerator.Checked = m_Settings.m_bUseSDKAccelerator;
            numericProfileCount.Value = m_Settings.m_iG2xxxProfileCount;
            m_bGuiUpdating = false;

            string stLogDir = Path.Combine(m_stDataDir, "Log") + Path.DirectorySeparatorChar;
            // The old log files are only cleared when the log file has been set up in that folder.
            if (m_LogFile.Init(stLogDir, "MMTransfer"))
            {
                ToolFunc.ClearDirectory_Ext_Log(stLogDir, LOG_DAYS_KEPT);
            }
        }

        /// <summary>
        /// One instance only: the instance file holds the process id of the running instance. A
        /// named mutex or the process names would not show another Mono process here.
        /// </summary>
        private AppState CheckInstance()
        {
            try
            {
                int iOwnId = Process.GetCurrentProcess().Id;
                int iOtherId;
                // A second instance quits only if the file holds a different id and that process
                // still runs. For example, the file holds 1234, the own id is 5678 and process
                // 1234 is alive: the result is Quit. If the file is missing, unreadable as a
                // number or left behind by an ended process, this instance takes over the file.
                if (File.Exists(m_stInstanceFile) && int.TryParse(File.ReadAllText(m_stInstanceFile).Trim(), out iOtherId) && iOtherId != iOwnId && IsProcessRunning(iOtherId))
                {
                    AddLog(LogLevel.Error, General.ProgInstanceCheck);
                    MessageBox.Show(General.ProgInstanceCheck, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return AppState.Quit;
                }
                // The folder may not exist yet on first start, and WriteAllText would fail without
                // it.
                Directory.CreateDirectory(m_stDataDir);
                File.WriteAllText(m_stInstanceFile, iOwnId.ToString());
                return AppState.Init_MountainsMap;
            }
            catch (Exception exc)
            {
                ReportMainError(FuncErrorCode.Main_CheckOpenInstance, SubErrorCode.Exception, exc.Message, true);
                return AppState.Error_Quit;
            }
        }

        private static bool IsProcessRunning(int iProcessId)
        {
            try
            {
                return !Process.GetProcessById(iProcessId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private AppState InitMountainsMap()
        {
            try
            {
                // Without the viewer installed, nothing can be shown, so the start-up ends in
                // Error_Quit.
                if (!MMapControl.IsMMapInstalled)
                {
                    ReportMainError(FuncErrorCode.Main_MountainsInit, SubErrorCode.MountainsNotInstalled, "", true);
                    return AppState.Error_Quit;
                }
                m_MMap = new MMapControl();
                m_MMap.Dock = DockStyle.Fill;
                panelViewer.Controls.Add(m_MMap);
                // TitleChanged is static, so FormClosing unsubscribes from it again.
                MMapControl.TitleChanged += MMap_TitleChanged;
                string stVersion;
                m_MMap.MountainsControl_GetVersionString(out stVersion);
                labelVersions.Text = General.MMapVersion + ": " + stVersion;
                AddLog(LogLevel.Message, General.MMInitialized + " " + General.MMapVersion + ": " + stVersion);
                return AppState.Init_AllocSDK;
            }
            catch (Exception exc)
            {
                ReportMainError(FuncErrorCode.Main_MountainsInit, SubErrorCode.Exception, exc.Message, true);
                return AppState.Error_Quit;
            }
        }

        private AppState AllocSDK()
        {
            try
            {
                m_SDK = new Gocator_SDK();
                // The constructor clears SDKInstance; the list thread and the callbacks need it.
                Gocator_SDK.SDKInstance = m_SDK;
                // Snapshot data arrives in this shared DataSet; ShowData later copies it into
                // m_Data.
                Gocator_SDK.SDKTransferData = new DataSet();
                m_SDK.m_OnDataSDKAddLogMessage_Event += SDK_AddLogMessage;
                m_SDK.m_OnHealthUsedSensorPresent_Event += SDK_HealthDrops;
                m_SDK.m_OnDataDataPresent_Event += SDK_DataPresent;
            }
            catch (Exception exc)
            {
                ReportMainError(FuncErrorCode.Main_Init, SubErrorCode.Alloc, ErrorMessages.SDKAllocException + " " + exc.Message, true);
                return AppState.Error_Quit;
            }
            try
            {
                // A failure here is logged but is not fatal; m_bGoEmulatorRunning then stays
                // false, and the start-up goes on.
                m_bGoEmulatorRunning = Process.GetProcessesByName("GoEmulator").Length > 0;
                if (m_bGoEmulatorRunning)
                {
                    AddLog(LogLevel.Warning, General.GoEmulatorExists_AcceleratorDisabled);
                }
            }
            catch (Exception exc)
            {
                ReportMainError(FuncErrorCode.Main_CheckForOpenGoEmulatorInstance, SubErrorCode.Exception, exc.Message, false);
            }
            return AppState.Init_InitSDK;
        }

        private AppState InitSDK()
        {
            AddLog(LogLevel.Message, General.InitSDK);
            if (!m_SDK.Initialize())
            {
                ReportMainError(FuncErrorCode.Main_Init, SubErrorCode.Ok, m_SDK.GetLastErrorString(), true);
                return AppState.Error_Quit;
            }
            string stSDKVersion, stProtocolVersion;
            m_SDK.GetSystemInfo(out stSDKVersion, out stProtocolVersion);
            // The SDK and protocol lines are put in front of the viewer version line, which
            // InitMountainsMap wrote first, so the label ends with three lines.
            labelVersions.Text = General.SDKVersion + ": " + stSDKVersion + "\r\n" + General.ProtocolVersion + ": " + stProtocolVersion + "\r\n" + labelVersions.Text;
            AddLog(LogLevel.Message, General.SDKVersion + ": " + stSDKVersion + "; " + General.ProtocolVersion + ": " + stProtocolVersion);
            return AppState.Idle_StartUpdateList;
        }

        #endregion Start-up

        #region Sensors

        private void UpdateSensorList()
        {
            // Items.Clear may change the selection; ShowSensorDetails then sees an index outside
            // m_SensorSerials and returns.
            listBoxSensors.Items.Clear();
            m_SensorSerials.Clear();
            int iCount;
            if (!m_SDK.GetSensorCount(out iCount))
            {
                ReportMainError(FuncErrorCode.Main_UpdateSensorListSDK, SubErrorCode.Ok, m_SDK.GetLastErrorString(), false);
                return;
            }
            try
            {
                for (int i = 0; i < iCount; i++)
                {
                    K32u Serial;
                    string stModel, stIpInfo;
                    // The serial and its list line are only added when all three queries succeed.
                    // This keeps list indexes and m_SensorSerials in step, and a failing sensor is
                    // just left out.
                    if (m_SDK.GetSensorSerial(i, out Serial) && m_SDK.SensorGetModelName(Serial, out stModel) && m_SDK.SensorGetIpInfoString(Serial, out stIpInfo))
                    {
                        m_SensorSerials.Add(Serial);
                        listBoxSensors.Items.Add(Serial.Value + "   " + stModel + "   " + stIpInfo);
                    }
                    else
                    {
                        ReportMainError(FuncErrorCode.Main_UpdateSensorListSDK, SubErrorCode.Ok, m_SDK.GetLastErrorString(), false);
                    }
                }
                labelSensorCount.Text = General.AvailSensorCount + ": " + m_SensorSerials.Count;
                if (m_SensorSerials.Count == 0)
                {
                    // This placeholder line has no serial behind it; checks against
                    // m_SensorSerials.Count keep it from being used.
                    listBoxSensors.Items.Add(General.NoSensorFound);
                    labelSensorDetails.Text = General.NoSensorFound;
                    AddLog(LogLevel.Warning, General.NoSensorFound);
                }
                else
                {
                    // Selecting the first sensor raises SelectedIndexChanged, which fills the
                    // details label. The pending flag is already false at this point, so the
                    // details are read.
                    listBoxSensors.SelectedIndex = 0;
                }
                AddLog(LogLevel.Message, General.UpdateSensorListFinished + " " + General.AvailSensorCount + ": " + m_SensorSerials.Count);
            }
            catch (Exception exc)
            {
                ReportMainError(FuncErrorCode.Main_UpdateSensorListGUI, SubErrorCode.Exception, exc.Message, false);
            }
        }

        private void ShowSensorDetails()
        {
            int iIndex = listBoxSensors.SelectedIndex;
            // Skipped while the sensor-list thread runs, and for the placeholder line or when
            // nothing is selected.
            if (iIndex < 0 || iIndex >= m_SensorSerials.Count || m_bListUpdatePending)
            {
                return;
            }
            K32u Serial = m_SensorSerials[iIndex];
            string stModel, stFirmware, stProtocol;
            bool bProtocolValid, bIdentical, bAccelerated;
            // The queries run in turn and stop at the first failure; the label then shows that SDK
            // error instead of partial details.
            if (m_SDK.SensorGetModelName(Serial, out stModel) && m_SDK.SensorGetVersionInfo(Serial, out stFirmware, out stProtocol)
                && m_SDK.SensorProtocolValid(Serial, out bProtocolValid) && m_SDK.MatchOfSDKandFirmware(Serial, out bIdentical)
                && m_SDK.SensorIsAcceleratedViaExtApp(Serial, out bAccelerated))
            {
                labelSensorDetails.Text = General.SerialNo + ": " + Serial.Value + "\r\n"
                    + General.ModelName + ": " + stModel + "\r\n"
                    + General.FirmwareVersion + ": " + stFirmware + "\r\n"
                    + General.SensorProtocolVersion + ": " + stProtocol + "\r\n"
                    + General.SensorHasValidProtocol + " " + YesNo(bProtocolValid) + "\r\n"
                    + General.Firmware + " = " + General.SDKVersion + ": " + YesNo(bIdentical) + "\r\n"
                    + General.AcceleratedExt + ": " + YesNo(bAccelerated);
            }
            else
            {
                labelSensorDetails.Text = m_SDK.GetLastErrorString();
            }
        }

        private static string YesNo(bool bValue)
        {
            return bValue ? General.Yes : General.No;
        }

        private AppState Connect()
        {
            int iIndex = listBoxSensors.SelectedIndex;
            // Catches the case where the selection points at the placeholder line or at nothing;
            // the machine then goes back to idle.
            if (iIndex < 0 || iIndex >= m_SensorSerials.Count)
            {
                AddLog(LogLevel.Error, General.ConnectFailure + ": " + General.NoSensorPresent);
                return AppState.Idle_WaitForFinishingUpdateList;
            }
            return ConnectSerial(m_SensorSerials[iIndex]);
        }

        private AppState ConnectSerial(K32u Serial)
        {
            // A running GoEmulator keeps the accelerator from being used.
            bool bUseAccelerator = m_Settings.m_bUseSDKAccelerator && !m_bGoEmulatorRunning;
            AddLog(LogLevel.Message, General.ConnectingWith + " " + General.SerialNo + " " + Serial.Value);
            // On failure, the machine returns to the list-wait idle state rather than to
            // Idle_Connected.
            if (!m_SDK.ConnectExt(Serial, bUseAccelerator))
            {
                AddLog(LogLevel.Error, General.ConnectFailure + ": " + m_SDK.GetLastErrorString());
                return AppState.Idle_WaitForFinishingUpdateList;
            }
            AddLog(LogLevel.Message, General.ConnectSuccess + ": " + General.ConnectedWith + " " + Serial.Value);
            return AppState.Idle_Connected;
        }

        private void Disconnect()
        {
            AddLog(LogLevel.Message, General.Disconnecting + " " + Gocator_SDK.UsedSensorSerial.Value);
            // The sensor is taken from Gocator_SDK.UsedSensorSerial, not from the list selection.
            if (m_SDK.DisconnectExt(Gocator_SDK.UsedSensorSerial))
            {
                AddLog(LogLevel.Message, General.DisconnectSuccess);
            }
            else
            {
                AddLog(LogLevel.Error, General.DisconnectFailure + ": " + m_SDK.GetLastErrorString());
            }
        }

        #endregion Sensors

        #region Snapshot

        private AppState ReleaseSnapShot()
        {
            bool bIsG2xxx;
            if (!m_SDK.UsedSensorIsG2xxx(out bIsG2xxx))
            {
                AddLog(LogLevel.Error, ErrorMessages.FailedToStartSensor + m_SDK.GetLastErrorString());
                return AppState.Idle_Connected;
            }
            // Cleared before the sensor starts, so a flag left from an earlier snapshot cannot end
            // the new wait at once.
            m_bDataPresent = false;
            int iErrorFlags, iWarningFlags;
            // Sensors for which UsedSensorIsG2xxx reports true get the profile count from the
            // settings (1 to 10000, the range set on the numeric field); all others get 1. The
            // check flags are reported even when the start fails.
            bool bStarted = m_SDK.StartSensorExt(bIsG2xxx ? m_Settings.m_iG2xxxProfileCount : 1, out iErrorFlags, out iWarningFlags);
            ReportCheckFlags(iErrorFlags, iWarningFlags);
            if (!bStarted)
            {
                AddLog(LogLevel.Error, ErrorMessages.FailedToStartSensor + m_SDK.GetLastErrorString());
                return AppState.Idle_Connected;
            }
            // Arms the SDK to take the next image and starts the clock for the timeout in
            // SnapShot_WaitForDataReceivingFinished.
            Gocator_SDK.GetNextImage = true;
            m_dtWaitForDataStart = DateTime.Now;
            return AppState.SnapShot_WaitForDataReceivingFinished;
        }

        /// <summary>
        /// Logs each failed settings check and shows what to change on the sensor.
        /// </summary>
        private void ReportCheckFlags(int iErrorFlags, int iWarningFlags)
        {
            var Checks = new[]
            {
                Tuple.Create((int)CheckAquire_ErrorBits.ScanModeSurface, ErrorMessages.ScanModeNotSurfaceLog, General.ActivateScanModeSurface),
                Tuple.Create((int)CheckAquire_ErrorBits.ScanModeProfileSurface, ErrorMessages.ScanModeNotProfileSurfaceLog, General.ActivateScanModeProfileSurface),
                Tuple.Create((int)CheckAquire_ErrorBits.UniformSpacing, ErrorMessages.UniformSpacingNotActiveLog, General.ActivateUniformSpacing),
                Tuple.Create((int)CheckAquire_ErrorBits.OutputGocator, ErrorMessages.GocatorProtocolNotActiveLog, General.ActivateOutputEthernetGocator),
                Tuple.Create((int)CheckAquire_ErrorBits.OutputSurface, ErrorMessages.NoSurfaceOutputActiveLog, General.ActivateSurfaceOutput),
                Tuple.Create((int)CheckAquire_ErrorBits.OutputProfile, ErrorMessages.NoProfileOutputActiveLog, General.ActivateProfileOutput)
            };
            // Collects the hint of each set error bit, separated by blank lines, and adds the
            // trigger recommendation if the warning bit is set.
            string stShow = "";
            foreach (var Check in Checks)
            {
                if ((iErrorFlags & Check.Item1) != 0)
                {
                    AddLog(LogLevel.Error, Check.Item2);
                    stShow += Check.Item3 + "\r\n\r\n";
                }
            }
            if ((iWarningFlags & (int)CheckAquire_WarningBits.TriggerSourceG3Software) != 0)
            {
                AddLog(LogLevel.Warning, General.RecommendedActivateSoftwareTrigger);
                stShow += General.RecommendedActivateSoftwareTrigger;
            }
            if (stShow != "")
            {
                // Trim removes the trailing blank lines. For example, with the UniformSpacing and
                // OutputProfile bits set, there are two log lines, one box with two hints and an
                // error icon. With only the warning bit set, the box shows the recommendation with
                // a warning icon.
                MessageBox.Show(stShow.Trim(), General.Settings, MessageBoxButtons.OK, iErrorFlags != 0 ? MessageBoxIcon.Error : MessageBoxIcon.Warning);
            }
        }

        private AppState ShowData()
        {
            try
            {
                // The SDK's shared DataSet is copied into m_Data first, so the viewer works on a
                // copy of its own.
                if (!m_Data.Assign(Gocator_SDK.SDKTransferData))
                {
                    AddLog(LogLevel.Error, ErrorMessages.DataReceivingFailed + ": " + SubErrorMessages.CopyData);
                    return AppState.SnapShot_StopAcqusition;
                }
                // Surface data takes precedence. Profile data with DataHeight 5 becomes a profile
                // series, and with DataHeight 1 it becomes a single profile. When neither surface
                // nor profile data is valid, the machine goes to SnapShot_DataReceiveFailed.
                if (m_Data.DataValid)
                {
                    if (m_Data.IntensityValid)
                    {
                        m_MMap.AddSurfaceWithIntensity(m_Data);
                    }
                    else
                    {
                        m_MMap.AddSurface(m_Data);
                    }
                }
                else if (m_Data.ProfileDataValid)
                {
                    if (m_Data.DataHeight > 1)
                    {
                        m_MMap.AddEquidistantProfileSeries(m_Data);
                    }
                    else
                    {
                        m_MMap.AddEquidistantProfile(m_Data);
                    }
                }
                else
                {
                    return AppState.SnapShot_DataReceiveFailed;
                }
                AddLog(LogLevel.Message, General.State_ShowDataInMountainsMap + ": " + m_Data.DataWidth + " x " + m_Data.DataHeight);
                return AppState.Idle_Connected;
            }
            catch (Exception exc)
            {
                ReportMainError(FuncErrorCode.Main_TransformDataIntoMountainsFormat, SubErrorCode.Exception, exc.Message, false);
                return AppState.SnapShot_StopAcqusition;
            }
        }

        #endregion Snapshot

        #region Log and errors

        /// <summary>
        /// Adds a line to the log view and the daily log file; callable from any thread.
        /// </summary>
        private void AddLog(LogLevel Level, string stText)
        {
            string stLine = ToolFunc.GetCurrentDataTimeString() + ToolFunc.GetMessageTypeString(Level) + stText;
            // SDK events call this from their own threads; the line is then posted to the UI
            // thread. Once closing has begun, or before the window has a handle, the line is not
            // written.
            if (InvokeRequired)
            {
                if (!m_bClosed && IsHandleCreated)
                {
                    BeginInvoke((Action)(() => AddLogLine(stLine)));
                }
                return;
            }
            AddLogLine(stLine);
        }

        private void AddLogLine(string stLine)
        {
            try
            {
                m_LogFile.WriteIntoLogFile(stLine);
                if (!listBoxLog.IsDisposed)
                {
                    listBoxLog.Items.Add(stLine);
                    // Scrolls the view so that the newest line is visible.
                    listBoxLog.TopIndex = listBoxLog.Items.Count - 1;
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(General.ExceptionAddLogView + " " + exc.Message);
            }
        }

        /// <summary>
        /// Logs a Main_* error with its texts; a fatal one is also shown, and then only Quit is
        /// left.
        /// </summary>
        private void ReportMainError(FuncErrorCode Func, SubErrorCode Sub, string stDetail, bool bShow)
        {
            // Keeps the last error in m_LastError before building the text; the text is the
            // function text, then the sub-error text for the two handled sub codes, then the
            // detail.
            m_LastError.m_FuncErrorLast = Func;
            m_LastError.m_SubErrorLast = Sub;
            m_LastError.m_ExceptionMessageLast = stDetail;
            string stText = GetMainErrorText(Func);
            if (Sub == SubErrorCode.MountainsNotInstalled)
            {
                stText += " " + SubErrorMessages.MountainsNotInstalled;
            }
            else if (Sub == SubErrorCode.Exception)
            {
                stText += " " + SubErrorMessages.Exception;
            }
            // Callers pass an empty detail when there is nothing to add, such as for a viewer that
            // is not installed.
            if (stDetail != "")
            {
                stText += " " + stDetail;
            }
            AddLog(LogLevel.Error, stText);
            if (bShow)
            {
                MessageBox.Show(stText, General.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static string GetMainErrorText(FuncErrorCode Func)
        {
            switch (Func)
            {
                case FuncErrorCode.Main_Init: return ErrorMessages.Init;
                case FuncErrorCode.Main_CheckOpenInstance: return ErrorMessages.CheckOpenInstance;
                case FuncErrorCode.Main_MountainsInit: return ErrorMessages.MountainsInit;
                case FuncErrorCode.Main_UpdateSensorListSDK: return ErrorMessages.UpdateSensorListSDK;
                case FuncErrorCode.Main_UpdateSensorListGUI: return ErrorMessages.UpdateSensorListGUI;
                case FuncErrorCode.Main_StateExec: return ErrorMessages.StateExec;
                case FuncErrorCode.Main_StateSetGUI: return ErrorMessages.StateSetGUI;
                case FuncErrorCode.Main_TransformDataIntoMountainsFormat: return ErrorMessages.TransformDataIntoMountainsFormat;
                case FuncErrorCode.Main_SaveLogFile: return ErrorMessages.SaveLogFile;
                case FuncErrorCode.Main_CheckForOpenGoEmulatorInstance: return ErrorMessages.CheckForOpenGoEmulatorInstance;
                // Function codes without a text of their own fall back to the unknown-SDK text.
                default: return ErrorMessages.SDKUnknown;
            }
        }

        private void SaveLogFileAs()
        {
            using (SaveFileDialog Dialog = new SaveFileDialog())
            {
                Dialog.Filter = General.Log_FileFilter;
                Dialog.Title = General.SaveLogFileAs;
                // If the dialog is cancelled, nothing is copied, and ExecuteState still returns to
                // the idle state.
                if (Dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // Copies the current log file and overwrites any file already at the chosen
                    // name.
                    File.Copy(m_LogFile.GetFileName(), Dialog.FileName, true);
                }
                catch (Exception exc)
                {
                    ReportMainError(FuncErrorCode.Main_SaveLogFile, SubErrorCode.Exception, exc.Message, true);
                }
            }
        }

        #endregion Log and errors

        #region SDK and viewer events

        private void SDK_AddLogMessage(string stMessage)
        {
            AddLog(LogLevel.Message, stMessage);
        }

        private void SDK_HealthDrops(bool bDropsOccured)
        {
            if (bDropsOccured)
            {
                AddLog(LogLevel.Warning, General.DropsDetected + ". " + ErrorMessages.ReduceData);
            }
        }

        private void SDK_DataPresent(bool bDataValid)
        {
            // Only marks that data arrived; ShowData judges validity from the copied DataSet's own
            // flags.
            m_bDataPresent = true;
        }

        private void MMap_TitleChanged(object sender, MMapControl.StrEventArgs e)
        {
            // Raised through the static MMapControl.TitleChanged event that was subscribed in
            // InitMountainsMap.
            Text = "MMTransfer - " + e.Title;
        }

        #endregion SDK and viewer events

        #region Controls

        private void btnUpdateList_Click(object sender, EventArgs e)
        {
            SetCommand(AppState.Idle_StartUpdateList);
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            SetCommand(AppState.ConnectWithSelectedListIndex);
        }

        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            SetCommand(AppState.DisconnectUsedSensor);
        }

        private void btnSnapshot_Click(object sender, EventArgs e)
        {
            SetCommand(AppState.SnapShot_Release);
        }

        private void btnSaveLogFileAs_Click(object sender, EventArgs e)
        {
            SetCommand(AppState.SaveLogFileAs);
        }

        private void btnQuit_Click(object sender, EventArgs e)
        {
            // Quit is taken in every state, also after a fatal start-up error.
            m_State = AppState.Quit;
        }

        private void btnBandwidthTool_Click(object sender, EventArgs e)
        {
            // Opens a new window on each click without going through the state machine; SetGUI
            // only allows the button while idle.
            new BandwidthTool.bandwidthConfig().Show();
        }

        private void listBoxSensors_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowSensorDetails();
        }

        private void checkBoxUseAccelerator_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bGuiUpdating)
            {
                return;
            }
            // The setting is saved at once, before any reconnect, so ConnectSerial reads the new
            // value.
            m_Settings.m_bUseSDKAccelerator = checkBoxUseAccelerator.Checked;
            m_Settings.WriteSettings();
            // A connected sensor is connected again with the new setting.
            if (m_State == AppState.Idle_Connected)
            {
                SetCommand(AppState.Reconnect_AcceleratorChange);
            }
        }

        private void numericProfileCount_ValueChanged(object sender, EventArgs e)
        {
            if (m_bGuiUpdating)
            {
                return;
            }
            // The value is saved at once; the next ReleaseSnapShot uses it for sensors that
            // UsedSensorIsG2xxx reports true for. The designer range is 1 to 10000.
            m_Settings.m_iG2xxxProfileCount = (int)numericProfileCount.Value;
            m_Settings.WriteSettings();
        }

        private void btnCommandBar_Click(object sender, EventArgs e)
        {
            panelCommands.Visible = !panelCommands.Visible;
            btnCommandBar.Text = panelCommands.Visible ? General.HideCommandBar : General.ShowCommandBar;
        }

        private void btnLogShowHide_Click(object sender, EventArgs e)
        {
            listBoxLog.Visible = !listBoxLog.Visible;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Guards against running the shutdown twice, for example when Close is called again
            // while the form is closing.
            if (m_bClosed)
            {
                return;
            }
            m_bClosed = true;
            // Stopped first, so no state step runs while the viewer and the SDK are being
            // released.
            timerState.Stop();
            // Gives the viewer a chance to save a modified document before the window goes away.
            if (m_MMap != null && m_MMap.UnsavedDocument)
            {
                m_MMap.SaveModifiedDocument();
            }
            MMapControl.TitleChanged -= MMap_TitleChanged;
            if (m_SDK != null)
            {
                // A nonzero UsedSensorSerial is read as a connected sensor, which is disconnected
                // before the SDK is deinitialized.
                if (Gocator_SDK.UsedSensorSerial.Value != 0)
                {
                    Disconnect();
                }
                m_SDK.Deinitialize();
            }
            // The instance file is released last, after the settings are written, so a new
            // instance cannot start until this shutdown is done.
            m_Settings.WriteSettings();
            ReleaseInstance();
        }

        private void ReleaseInstance()
        {
            try
            {
                // Only the instance that wrote the file removes it.
                if (File.Exists(m_stInstanceFile) && File.ReadAllText(m_stInstanceFile).Trim() == Process.GetCurrentProcess().Id.ToString())
                {
                    File.Delete(m_stInstanceFile);
                }
            }
            catch (Exception exc)
            {
                // Written to the error console because the log view may already be gone at this
                // point.
                Console.Error.WriteLine(ErrorMessages.CheckOpenInstance + " " + exc.Message);
            }
        }

        #endregion Controls
    }
}
