/*
 * Wraps the GoSdk sensor API so the rest of the program can find, select, start and read one G2 or
 * G3 sensor through calls that return bool. Initialize builds the libraries, a GoSystem with a
 * health handler, a list of connected G2/G3 sensors and an accelerator. ConnectExt then records
 * one serial in UsedSensorSerial, enables its data and installs OnData, and StartSensorExt checks
 * the setup and starts the sensor. The static OnData and OnSystemHealth callbacks reach the object
 * through SDKInstance, fill SDKTransferData while GetNextImage is set, then stop acquisition and
 * raise events. Failures land in separate ErrorInfo records per thread, which the
 * GetLast*ErrorString methods turn into text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MMTransfer.Ressources;
using Lmi3d.GoSdk;
using Lmi3d.GoSdk.Messages;
using Lmi3d.GoSdk.Outputs;
using Lmi3d.Zen;
using System.Threading;



namespace MMTransfer
{
    /// <summary>
    /// The static fields SDKInstance, UsedSensorSerial, GetNextImage, SDKTransferData,
    /// LastOnHealthProcessingDropsCount and the OnData and OnHealth error records are shared by all
    /// instances and by the SDK callback threads. Constructing another object sets SDKInstance back
    /// to null and replaces the static error records, so the callbacks stop doing work until
    /// SDKInstance is assigned again.
    /// </summary>
    internal class Gocator_SDK
    {
        //==========Properties==============
        public static Gocator_SDK SDKInstance = null;
        /// <summary>
        /// Zero means that no sensor is selected. ConnectExt refuses while it is non-zero, and
        /// StartSensorExt, StopAcquisitionExt and UsedSensorIsG2xxx refuse while it is zero.
        /// UpdateSensorList refuses while a sensor is selected. ConnectExt writes it only after all
        /// its steps succeed, and OnSystemHealth compares it with the sender id of each health data
        /// set.
        /// </summary>
        public static Lmi3d.Zen.K32u UsedSensorSerial = 0;  //Used Gocator selection for Connect etc.
        /// <summary>
        /// OnData drops every data set while this is false. It clears the flag after it has stopped
        /// acquisition at the end of a capture, and also in its exception handlers, so the flag
        /// going back to false marks the end of one requested capture.
        /// </summary>
        public static bool GetNextImage = false;        //For the OnData callback. If GetNextImage = true: Store next image set in SDKTransferData
        /// <summary>
        /// OnData returns without touching anything while this is null. StartSensorExt calls
        /// ResetData on it before starting the sensor, so it has to be assigned before
        /// StartSensorExt is used.
        /// </summary>
        public static DataSet SDKTransferData = null;   //Used to store data from the OnData callback and for data transfer

        //Event handling and delegates
        public event OnDataSDKAddLogMessage_Delagate m_OnDataSDKAddLogMessage_Event;
        /// <summary>
        /// Receives every log line this class produces, from the caller's thread, from the list
        /// update thread and from the SDK callback threads. Each call site tests the event for null
        /// first, so leaving it unsubscribed only drops the text.
        /// </summary>
        public delegate void OnDataSDKAddLogMessage_Delagate(string stMessage);
        public event OnHealthSDKUsedSensorIsPresent_Delagate m_OnHealthUsedSensorPresent_Event;
        /// <summary>
        /// OnSystemHealth raises this once per batch of the used sensor's health data set. The
        /// argument becomes true once the processing-drop counter in that set has risen above the
        /// last value seen, and it stays true for the remaining batches of the same set.
        /// </summary>
        public delegate void OnHealthSDKUsedSensorIsPresent_Delagate(bool bDropsOccured);
        public event OnDataDataPresent_Delagate m_OnDataDataPresent_Event;
        /// <summary>
        /// Raised by OnData when a capture ends, with true if a surface or a complete set of
        /// profiles arrived. An empty result that came together with an exposure-end event is not
        /// reported; OnData then waits for the next data set instead.
        /// </summary>
        public delegate void OnDataDataPresent_Delagate(bool bDataValid);

        //==========Variables==============
        //Initialization
        private bool m_bInit; //True if class is initialized
        /// <summary>
        /// Initialize calls Deinitialize first, which cancels, disconnects and drops this object,
        /// so each Initialize builds a fresh GoSystem in ConstructLibs and registers the health
        /// handler on it again.
        /// </summary>
        private Lmi3d.GoSdk.GoSystem m_System; //Include, to enable updates etc.

        //Error infos, to distinguish Sub-Threads
        private ErrorInfo m_SDKLastErrorInfo;
        /// <summary>
        /// Static because OnData is static and runs on an SDK thread. Keeping it apart from
        /// m_SDKLastErrorInfo stops a callback failure from overwriting the outcome of a call in
        /// progress on the caller's thread; GetLastOnDataErrorString reads it.
        /// </summary>
        private static ErrorInfo m_SDKLastErrorInfoOnData;
        /// <summary>
        /// Written only by OnSystemHealth, which is static, and read through
        /// GetLastOnHealthErrorString; kept apart for the same reason as the OnData record.
        /// </summary>
        private static ErrorInfo m_SDKLastErrorInfoOnHealth;
        /// <summary>
        /// -1 means that no reading has been taken yet. The first processing-drop value seen
        /// becomes the baseline, and only later rises count as drops. ConnectExt sets it back to -1
        /// so that a newly selected sensor gets its own baseline. Example: readings 7, 7, 9 give
        /// baseline 7, then no report, then a drop report with count 9.
        /// </summary>
        private static long LastOnHealthProcessingDropsCount = -1;
        /// <summary>
        /// Written by UpdateSensorList when it is called with bUseThreadErrorInfo true, and by
        /// UpdateSensorList_Thread_Start; read by GetLastThreadErrorString. This keeps a background
        /// search from overwriting the error of a call made meanwhile on the caller's thread.
        /// </summary>
        private ErrorInfo m_SDKLastErrorInfoThread;

        //SDK infos
        private Lmi3d.Zen.KVersion m_SDKVersion;
        private Lmi3d.Zen.KVersion m_SDKProtocolVersion;
        /// <summary>
        /// Null before Initialize and after Deinitialize. It holds only sensors that were online,
        /// could be connected, then reached Ready or Running and belong to the G2 or G3 family.
        /// Indices are valid only until the next rebuild, so the public per-sensor calls take a
        /// serial and map it to an index again through GetListIndexToSerial.
        /// </summary>
        private List<SensorStruct> m_SensorStructList;  //List of all connected Gocators
        /// <summary>
        /// Created in Initialize after the sensor list, and only while it is still null;
        /// Deinitialize leaves it in place, so a later Initialize reuses the same object.
        /// ConnectExt, DisconnectExt, DisconnectAllSensors and SensorIsAccelerated call it without
        /// a null test.
        /// </summary>
        private Lmi3d.GoSdk.GoAccelerator m_Accelerator;

        //Variables used in the OnData event handler.
        private bool m_bLockOnDataSensor;               //True if the OnData function currently processes a sensor data set
        /// <summary>
        /// Cleared at the start of each OnData pass that stores a requested set, and set when that
        /// set contains an ExposureEnd event; the end of the pass uses it to decide whether an
        /// empty result gives back its timestamp slot.
        /// </summary>
        private bool m_bExposureEndEventOccured;
        /// <summary>
        /// True when the current OnData pass copied any surface, intensity or profile data into
        /// SDKTransferData.
        /// </summary>
        private bool m_bOnData_DataReceived;
        /// <summary>
        /// Number of profiles gathered into one image for profile messages, and the length of the
        /// timestamp array. StartSensorExt sets it from its argument; the constructor sets 1.
        /// </summary>
        private int m_iG2xxxProfileCount;

        // For initialization and update sensor list in a thread
        private Thread m_UpdateListThread;              //Thread to update the list of all connected sensors 
        /// <summary>
        /// Result of the last background search, written by UpdateSensorList_Thread and returned by
        /// UpdateSensorList_Thread_Finished.
        /// </summary>
        private bool m_bUpdateListThread_Success;
        /// <summary>
        /// True when the background search produced a different set of serials; returned by
        /// UpdateSensorList_Thread_ListChanged.
        /// </summary>
        private bool m_bUpdateListThread_ListChanged;
        /// <summary>
        /// While true, most public calls fail with UpdateListIsRunning and both callbacks drop
        /// their data, because the list they index is being cleared and rebuilt.
        /// </summary>
        private bool m_bUpdateListThread_IsRunning;
        /// <summary>
        /// Guard inside StopSensor: a StopSensor call that arrives while another one is in progress
        /// returns true at once without touching the sensor.
        /// </summary>
        private bool m_bStopIsRunning = false;

        //==========Methods=================
        //Constructor and destructor
        public Gocator_SDK()
        {
            //Init the class variables
            SDKInstance = null;
            m_bInit = false;
            m_System = null;
            m_OnDataSDKAddLogMessage_Event = null;
            m_OnHealthUsedSensorPresent_Event = null;
            m_OnDataDataPresent_Event = null;
            // The OnData and OnHealth records are static, so constructing an object replaces the
            // records that the callbacks write to.
            m_SDKLastErrorInfo = new ErrorInfo();
            m_SDKLastErrorInfoOnData = new ErrorInfo();
            m_SDKLastErrorInfoOnHealth = new ErrorInfo();
            m_SDKLastErrorInfoThread = new ErrorInfo();
            ResetLastError();
            ResetLastOnDataError();
            ResetLastOnHealthError();
            // ResetLastErrorStruct takes the record as out, so the thread record is overwritten in
            // place with Ok values.
            ResetLastErrorStruct(out m_SDKLastErrorInfoThread);

            // -1 makes the first health reading after construction a baseline rather than a drop.
            LastOnHealthProcessingDropsCount = -1;

            m_bLockOnDataSensor = false;
            // With 1, a profile capture is one profile high unless StartSensorExt passes another
            // count.
            m_iG2xxxProfileCount = 1;

            m_SDKVersion = KVersion.Parse("0.0.0.0");
            m_SDKProtocolVersion = KVersion.Parse("0.0.0.0");
            m_UpdateListThread = null;
            m_bUpdateListThread_Success = false;
            m_bUpdateListThread_ListChanged = false;
            m_bUpdateListThread_IsRunning = false;
            m_bStopIsRunning = false;
            m_SensorStructList = null;
            m_Accelerator = null;
        }
        /// <summary>
        /// Runs Deinitialize from the finalizer thread, so the thread abort, sensor disconnects and
        /// GoSystem teardown also happen when the object is collected without an explicit call.
        /// </summary>
        ~Gocator_SDK()
        {
            Deinitialize();
        }

        //Functions to call the sensor with extended error informations
        public bool Initialize()
        {
            // Starts from a clean state: errors cleared, any running list search aborted, all
            // sensors disconnected, and the list and GoSystem dropped.
            ResetLastError();
            Deinitialize();
            // Clears the StopSensor guard so that a new session cannot start with stops blocked.
            m_bStopIsRunning = false;
            // Each following step runs only if all earlier ones succeeded; the first failure
            // leaves its error in m_SDKLastErrorInfo and m_bInit false.
            bool bInitOk = true;

            if (m_SensorStructList == null)
            {
                m_SensorStructList = new List<SensorStruct>();
            }
            if (m_SensorStructList == null)
            {
                bInitOk = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_Initialize;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Alloc;
            }

            //Lib constructors
            if (bInitOk == true)
            {
                // Has to come before the sensor search, because CreateG2G3xxxSensorListAndConnect
                // calls Refresh on the GoSystem created here.
                bInitOk = ConstructLibs();
            }

            //Sensor List
            if (bInitOk == true)
            {
                bool ListChanged = false;
                // The list builder writes its errors straight into m_SDKLastErrorInfo through the
                // out parameter and does not test m_bInit, which is still false at this point; a
                // first build has no use for ListChanged.
                bInitOk = CreateG2G3xxxSensorListAndConnect(out ListChanged, out m_SDKLastErrorInfo);
            }

            //Create accelerator instance if needed
            if (bInitOk == true && m_Accelerator == null)
            {
                try
                {
                    // ConnectExt later attaches sensors to this accelerator and starts it;
                    // SensorIsAccelerated and DisconnectExt query it.
                    m_Accelerator = new GoAccelerator();
                }
                catch (Exception exc)
                {
                    bInitOk = false;
                    m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_Initialize;
                    m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                    m_SDKLastErrorInfo.m_ExceptionMessageLast = exc.Message;
                }
            }

            // The public methods test this flag, so after a failed Initialize they answer NoInit
            // until a later Initialize succeeds.
            m_bInit = bInitOk;
            return m_bInit;
        }
        public void Deinitialize()
        {
            // A running list search is aborted first, because ClearSensorList below empties the
            // list that the thread reads and fills. Join waits at most 2000 ms, and the reference
            // is dropped whether or not the thread has ended.
            if (m_UpdateListThread != null)
            {
                if (m_UpdateListThread.IsAlive)
                {

                    m_UpdateListThread.Abort();
                    m_UpdateListThread.Join(2000);
                }
                m_UpdateListThread = null;
            }
            // ClearSensorList stops, detaches and disconnects each connected sensor before it
            // empties the list; its result is not used here.
            ClearSensorList();

            if (m_SensorStructList != null)
            {
                m_SensorStructList.Clear();
            }
            m_SensorStructList = null;
            // Without the list the other calls must refuse with NoInit until Initialize.
            m_bInit = false;

            if (m_System != null)
            {
                // Cancel comes before Disconnect on the GoSystem; the object is dropped
                // afterwards, so the next Initialize constructs a new one.
                m_System.Cancel();
                m_System.Disconnect();
            }
            m_System = null;
            return;
        }

        /// <summary>
        /// Text for the last failure on the caller's thread. Each public call resets this record
        /// first, so the text describes only the most recent call.
        /// </summary>
        public string GetLastErrorString()
        {
            return (GetLastErrorString(m_SDKLastErrorInfo));
        }

        /// <summary>
        /// Text for the last failure inside the OnData callback; OnData resets it only for sets
        /// that pass its early filters.
        /// </summary>
        public string GetLastOnDataErrorString()
        {
            return (GetLastErrorString(m_SDKLastErrorInfoOnData));
        }

        /// <summary>
        /// Text for the last failure inside OnSystemHealth.
        /// </summary>
        public string GetLastOnHealthErrorString()
        {
            return (GetLastErrorString(m_SDKLastErrorInfoOnHealth));
        }

        /// <summary>
        /// Text for the last failure of the background list search or of its start.
        /// </summary>
        public string GetLastThreadErrorString()
        {
            return (GetLastErrorString(m_SDKLastErrorInfoThread));
        }

        /// <summary>
        /// Does not test m_bInit: before ConstructLibs has run, both strings read 0.0.0.0.
        /// </summary>
        public void GetSystemInfo(out string stSDKVersion, out string stProtocolVersion)
        {
            ResetLastError();
            stSDKVersion = m_SDKVersion.Format();
            stProtocolVersion = m_SDKProtocolVersion.Format();
        }

        /// <summary>
        /// Fails instead of answering while a search runs, because the count would describe a list
        /// that is being rebuilt. Indices 0 to SensorCount - 1 are then valid for GetSensorSerial.
        /// </summary>
        public bool GetSensorCount(out int SensorCount)
        {
            SensorCount = 0;
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_GetSensorCount;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_GetSensorCount;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            bool bRet = true;

            try
            {
                SensorCount = m_SensorStructList.Count;
            }
            catch (Exception exc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_GetSensorCount;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = exc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Maps a list position to a serial; the other per-sensor calls take the serial. Example:
        /// with 2 sensors, indices 0 and 1 succeed, while 2 or -1 fail with IndexOutOfRange.
        /// </summary>
        public bool GetSensorSerial(int iListIndex, out K32u Serial)
        {
            Serial = 0;
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_GetSensorSerial;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_GetSensorSerial;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            if (iListIndex < 0 || iListIndex >= m_SensorStructList.Count)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_GetSensorSerial;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.IndexOutOfRange;
                return false;
            }

            Serial = m_SensorStructList[iListIndex].m_SerialNumber;

            return true;
        }

        /// <summary>
        /// Returns the IsCompatible result stored when the list was built, not a fresh query to the
        /// sensor.
        /// </summary>
        public bool SensorProtocolValid(K32u Serial, out bool ValidProtocol)
        {
            ValidProtocol = false;
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ProtocolValid;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ProtocolValid;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                // GetListIndexToSerial has already set SerialNotPresent or Exception as the
                // sub-error; only the function code is replaced, so the message names this call.
                // The other per-sensor calls below follow the same pattern.
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ProtocolValid;
                return false;
            }

            ValidProtocol = m_SensorStructList[iListIndex].m_ProtocolCompatibleWithSDK;
            return true;
        }

        /// <summary>
        /// The address fields come from the Address call made while the list was built, not from a
        /// new read.
        /// </summary>
        public bool SensorGetIpInfoString(K32u Serial, out string IPInfo)
        {
            IPInfo = "";
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetIpInfoString;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetIpInfoString;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetIpInfoString;
                return false;
            }

            // Produces one line with two spaces between the fields, in the form "IP: x  Gateway: y
            // Mask: z  Use DHCP: True".
            IPInfo = "IP: " + m_SensorStructList[iListIndex].m_AdressInfo.Address.ToString()
                + "  Gateway: " + m_SensorStructList[iListIndex].m_AdressInfo.Gateway.ToString()
                + "  Mask: " + m_SensorStructList[iListIndex].m_AdressInfo.Mask.ToString()
                + "  Use DHCP: " + m_SensorStructList[iListIndex].m_AdressInfo.UseDhcp.ToString();
            return true;
        }

        /// <summary>
        /// Returns the model name stored when the list was built.
        /// </summary>
        public bool SensorGetModelName(K32u Serial, out string ModelName)
        {
            ModelName = "";
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetModelName;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetModelName;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetModelName;
                return false;
            }

            ModelName = m_SensorStructList[iListIndex].m_Model;
            return true;
        }

        /// <summary>
        /// Both strings come from the list entry and are formatted with KVersion.Format.
        /// </summary>
        public bool SensorGetVersionInfo(K32u Serial, out string stFirmwareVersion, out string stProtocolVersion)
        {
            stFirmwareVersion = "";
            stProtocolVersion = "";
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetVersionInfo;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetVersionInfo;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorGetVersionInfo;
                return false;
            }

            stFirmwareVersion = m_SensorStructList[iListIndex].m_FirmwareVersion.Format();
            stProtocolVersion = m_SensorStructList[iListIndex].m_ProtocolVersion.Format();

            return true;
        }

        /// <summary>
        /// IdenticalVersion is true only when the SDK version equals the sensor's firmware version
        /// in every part; ConnectExt makes the same comparison to decide whether the accelerator
        /// may be used.
        /// </summary>
        public bool MatchOfSDKandFirmware(K32u Serial, out bool IdenticalVersion)
        {
            IdenticalVersion = false;
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                return true;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                return false;
            }

            bool bRet = true;
            try
            {
                IdenticalVersion = (m_SDKVersion == m_SensorStructList[iListIndex].m_FirmwareVersion);
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }
          
            return bRet;
        }

        /// <summary>
        /// Accelerated is true if the sensor was already on an accelerator when it was listed, or
        /// if this object's accelerator is running; the second test is not tied to this sensor.
        /// </summary>
        public bool SensorIsAccelerated(K32u Serial, out bool Accelerated)
        {
            Accelerated = false;
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                return true;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                return false;
            }

            bool bRet = true;
            try
            {
                Accelerated = m_SensorStructList[iListIndex].m_bAcceleratedExternal;
                Accelerated = Accelerated || m_Accelerator.IsRunning;
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }


            return bRet;
        }

        /// <summary>
        /// Returns only the IsAccelerator state captured when the list was built; unlike
        /// SensorIsAccelerated it ignores this object's accelerator.
        /// </summary>
        public bool SensorIsAcceleratedViaExtApp(K32u Serial, out bool Accelerated)
        {
            Accelerated = false;
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                return false;
            }

            bool bRet = true;
            try
            {
                Accelerated = m_SensorStructList[iListIndex].m_bAcceleratedExternal;
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }


            return bRet;
        }

        /// <summary>
        /// Selects one listed sensor as the used sensor. Only one can be selected at a time: while
        /// UsedSensorSerial is non-zero, the call fails with ConnectedSensorExists until
        /// DisconnectExt clears it.
        /// </summary>
        public bool ConnectExt(K32u Serial, bool bUseSDKAccelerator)
        {
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ConnectExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ConnectExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            if (UsedSensorSerial.Value != 0)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ConnectExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.ConnectedSensorExists;
                return false;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ConnectExt;
                return false;
            }

            bool bRet = true;

            try
            {
                if (m_OnDataSDKAddLogMessage_Event != null)
                {
                    string stInfo = " with SDK acceleration";
                    if (bUseSDKAccelerator == false)
                    {
                        stInfo = " without SDK acceleration";
                    }
                    m_OnDataSDKAddLogMessage_Event("ConnectExt: Set following serial as used sensor: " + Serial.Value.ToString() + stInfo);
                }

                // Any difference between the SDK and firmware versions, even in the last part,
                // turns the request into a direct connection and logs it; ConnectExt still
                // continues and can succeed.
                if(bUseSDKAccelerator == true)
                {
                    //g2 sensors only run with the SDK accelerator with matching sdk and firmware version
                    if (m_SDKVersion != m_SensorStructList[iListIndex].m_FirmwareVersion)
                    {
                        bUseSDKAccelerator = false;
                        if (m_OnDataSDKAddLogMessage_Event != null)
                        {
                            m_OnDataSDKAddLogMessage_Event("ConnectExt: SDK version does not match with the sensor firmware version. SDK Acceleration will not be used!");
                        }
                    }
                }

                // A sensor that was already on an accelerator when it was listed is left as it is.
                // Otherwise it is reconnected through the accelerator only if acceleration is
                // still wanted and the accelerator is not yet running.
                if (m_SensorStructList[iListIndex].m_Sensor.States.IsAccelerator == false )
                {
                    if (m_Accelerator.IsRunning == false && bUseSDKAccelerator == true)
                    {
                        bRet = ReconnectSensorWithAccelerator(iListIndex);
                    }
                }
                if (bRet == true)
                {
                    // Order: data is enabled, then OnData is installed, then the drop baseline is
                    // reset, and the serial is recorded last, so UsedSensorSerial is set only once
                    // the whole chain has succeeded.
                    bRet = EnableDataTransfer(iListIndex, true);
                }
                if (bRet == true)
                {
                    bRet = SetDataHandler(iListIndex, true);
                }
                if (bRet == true)
                {
                    // Makes OnSystemHealth take the next reading from this sensor as a fresh
                    // baseline, instead of comparing it with a count left from a previous sensor.
                    LastOnHealthProcessingDropsCount = -1;
                }
                if (bRet == true)
                {
                    // From here on, OnSystemHealth handles this sensor's health data and the
                    // start, stop and family calls know which sensor to use.
                    UsedSensorSerial.Value = Serial.Value;
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ConnectExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Undoes ConnectExt in reverse order: data off, handler removed, and, if the sensor is
        /// attached to the accelerator, a direct reconnect.
        /// </summary>
        public bool DisconnectExt(K32u Serial)
        {
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_DisconnectExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_DisconnectExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            int iListIndex = -1;
            if (GetListIndexToSerial(Serial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_DisconnectExt;
                return false;
            }

            bool bRet = true;

            try
            {
                if (bRet == true)
                {
                    bRet = EnableDataTransfer(iListIndex, false);
                }
                if (bRet == true)
                {
                    bRet = SetDataHandler(iListIndex, false);
                }
                // This test reads the accelerator's attachment state, not bRet, so it is made
                // whatever the earlier steps returned.
                if (m_Accelerator.IsAttached(m_SensorStructList[iListIndex].m_Sensor) == true)
                {
                    bRet = ReconnectSensorWithoutAccelerator(iListIndex);
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_DisconnectExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            // Cleared after the steps whether they succeeded or not, so a following ConnectExt or
            // UpdateSensorList is not blocked; the NoInit, list-running and unknown-serial paths
            // return earlier and leave it unchanged.
            UsedSensorSerial.Value = 0;

            return bRet;
        }

        //Updating the sensor list is running in a thread, since the sensor discovery is sometimes a little bit time consuming. 
        //Additionally, range ping may need more than one second up to minutes.
        public bool UpdateSensorList_Thread_Start()
        {
            bool bRet = true;
            try
            {
                // Uses the thread record, so m_SDKLastErrorInfo keeps the outcome of the caller's
                // previous call.
                ResetLastErrorStruct(out m_SDKLastErrorInfoThread);

                // A search that is still running is aborted and given 2000 ms to end; if it has
                // not ended by then, the new search is refused with UpdateListIsRunning.
                if (m_UpdateListThread != null)
                {
                    if (m_UpdateListThread.IsAlive == true)
                    {
                        m_UpdateListThread.Abort();
                        if (m_UpdateListThread.Join(2000) == false)
                        {
                            //Thread is still alive. Return false to indicate error.
                            m_SDKLastErrorInfoThread.m_FuncErrorLast = FuncErrorCode.GocSDK_UpdateSensorList_Thread_Start;
                            m_SDKLastErrorInfoThread.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                            return false;
                        }
                        else
                        {
                            m_UpdateListThread = null;
                        }
                    }
                    else
                    {
                        m_UpdateListThread = null;
                    }
                }
                // A background thread does not keep the process alive at exit. The apartment state
                // can be set only before Start, which is why it is set here.
                m_UpdateListThread = new System.Threading.Thread(UpdateSensorList_Thread);
                m_UpdateListThread.IsBackground = true;
                m_UpdateListThread.SetApartmentState(ApartmentState.STA);
                // Set before the start, so a poll right after this call cannot see the search as
                // finished before the thread has begun.
                m_bUpdateListThread_IsRunning = true;
                m_UpdateListThread.Start();
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfoThread.m_FuncErrorLast = FuncErrorCode.GocSDK_UpdateSensorList_Thread_Start;
                m_SDKLastErrorInfoThread.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfoThread.m_LastError = KExc.Status;
                m_SDKLastErrorInfoThread.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// IsFinished stays false from UpdateSensorList_Thread_Start until the thread's last line.
        /// The return value is the search result and means something only once IsFinished is true.
        /// </summary>
        public bool UpdateSensorList_Thread_Finished(out bool IsFinished)
        {
            IsFinished = !m_bUpdateListThread_IsRunning;
            return m_bUpdateListThread_Success;
        }

        /// <summary>
        /// True when the last finished search produced a set of serials different from the one
        /// before it.
        /// </summary>
        public bool UpdateSensorList_Thread_ListChanged()
        {
            return m_bUpdateListThread_ListChanged;
        }

        /// <summary>
        /// Runs on the background thread and reaches the object only through SDKInstance. Passing
        /// true makes UpdateSensorList write its errors to the thread record rather than to
        /// m_SDKLastErrorInfo.
        /// </summary>
        private static void UpdateSensorList_Thread()
        {
            SDKInstance.m_bUpdateListThread_Success = true;
            SDKInstance.m_bUpdateListThread_ListChanged = false;
            SDKInstance.m_bUpdateListThread_IsRunning = true;
            try
            {
                try
                {
                    SDKInstance.m_bUpdateListThread_Success = SDKInstance.UpdateSensorList(out SDKInstance.m_bUpdateListThread_ListChanged, true);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    //Ignore exception. Is used to stop the sensor search thread.
                    //Deinitialize, set bool and return.
                    SDKInstance.m_bUpdateListThread_Success = false;
                    SDKInstance.m_bUpdateListThread_ListChanged = false;
                }
            }
            catch (KException)
            {
                SDKInstance.m_bUpdateListThread_Success = false;
                SDKInstance.m_bUpdateListThread_ListChanged = false;
            }

            // Cleared last, after the success and change flags have been written, so a poller that
            // sees the search finished also sees its final result.
            SDKInstance.m_bUpdateListThread_IsRunning = false;
            return;
        }

        public bool UpdateSensorList(out bool ListChanged, bool bUseThreadErrorInfo)
        {
            // A reference and not a copy of the struct, so the errors land in the field that
            // GetLastErrorString or GetLastThreadErrorString reads.
            ref ErrorInfo Errors = ref m_SDKLastErrorInfo;

            if(bUseThreadErrorInfo == true)
            {
                Errors = ref m_SDKLastErrorInfoThread;
            }

            // Resets whichever record Errors refers to.
            ResetLastErrorStruct(out Errors);
            ListChanged = false;

            if (m_bInit == false)
            {
                Errors.m_FuncErrorLast = FuncErrorCode.GocSDK_UpdateSensorList;
                Errors.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }

            // The list cannot be rebuilt while a sensor is selected, because the rebuild
            // disconnects every sensor, including the one in use.
            if (UsedSensorSerial.Value != 0)
            {
                Errors.m_FuncErrorLast = FuncErrorCode.GocSDK_UpdateSensorList;
                Errors.m_SubErrorLast = SubErrorCode.ConnectedSensorExists;
                return false;
            }

            bool bRet = true;

            try
            {
                // Passing the ref local as the out argument makes the list builder write straight
                // into the chosen field.
                bRet = CreateG2G3xxxSensorListAndConnect(out ListChanged, out Errors);
            }
            catch (KException KExc)
            {
                bRet = false;
                Errors.m_FuncErrorLast = FuncErrorCode.GocSDK_UpdateSensorList;
                Errors.m_SubErrorLast = SubErrorCode.Exception;
                Errors.m_LastError = KExc.Status;
                Errors.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;

        }

        /// <summary>
        /// Starts the used sensor after its setup has been checked. CheckErrorFlags and
        /// CheckWarningFlags are bit sets filled by CheckSetAquireMode; any error bit stops the
        /// start with InvalidSettings, while warning bits are only passed back.
        /// </summary>
        public bool StartSensorExt(int iG2xxxProfileCount, out int CheckErrorFlags, out int CheckWarningFlags)
        {
            CheckErrorFlags = 0;
            CheckWarningFlags = 0;
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StartSensorExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }


            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StartSensorExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            if (UsedSensorSerial.Value == 0)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StartSensorExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoSensorConnected;
                return false;
            }
            int iListIndex = -1;
            if (GetListIndexToSerial(UsedSensorSerial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StartSensorExt;
                return false;
            }

            bool bRet = true;

            try
            {
                //Call check for profile count
                m_iG2xxxProfileCount = iG2xxxProfileCount;

                bRet = CheckSetAquireMode(iListIndex, out CheckErrorFlags, out CheckWarningFlags);

                // Example: a G2 sensor in a scan mode other than Profile or Surface sets
                // ScanModeProfileSurface, so the flags are non-zero and the start is refused
                // although the check itself ran without an error.
                if (bRet == true && CheckErrorFlags != 0)
                {
                    m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StartSensorExt;
                    m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.InvalidSettings;
                    bRet = false;
                }

                if (bRet == true)
                {
                    //Create a new dataset
                    SDKTransferData.ResetData();
                }


                if (bRet == true)
                {
                    bRet = StartSensor(iListIndex);
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StartSensorExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }
        /// <summary>
        /// Also called by OnData once a capture ends, so it can run on an SDK callback thread; its
        /// errors then land in m_SDKLastErrorInfo, which OnData reads back for its log line.
        /// </summary>
        public bool StopAcquisitionExt()
        {
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StopAcquisitionExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }


            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StopAcquisitionExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            if (UsedSensorSerial.Value == 0)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StopAcquisitionExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoSensorConnected;
                return false;
            }
            int iListIndex = -1;
            if (GetListIndexToSerial(UsedSensorSerial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StopAcquisitionExt;
                return false;
            }

            bool bRet = true;

            try
            {
                // A second stop that arrives while StopSensor is busy returns true without acting,
                // because of the m_bStopIsRunning guard.
                bRet = StopSensor(iListIndex);
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StopAcquisitionExt;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Reads Family from the sensor object now rather than from a stored value; false covers G3
        /// sensors, the only other family kept in the list.
        /// </summary>
        public bool UsedSensorIsG2xxx(out bool IsG2xxx)
        {
            IsG2xxx = false;
            ResetLastError();

            if (m_bInit == false)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_UsedSensorIsG2xxx;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoInit;
                return false;
            }


            if (m_bUpdateListThread_IsRunning == true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_UsedSensorIsG2xxx;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.UpdateListIsRunning;
                return false;
            }

            if (UsedSensorSerial.Value == 0)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_UsedSensorIsG2xxx;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NoSensorConnected;
                return false;
            }
            int iListIndex = -1;
            if (GetListIndexToSerial(UsedSensorSerial, out iListIndex) != true)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_UsedSensorIsG2xxx;
                return false;
            }

            bool bRet = true;

            try
            {
                IsG2xxx = m_SensorStructList[iListIndex].m_Sensor.Family == GoFamily.TypeG2xxx;
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_UsedSensorIsG2xxx;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        //Private functions
        private bool GetListIndexToSerial(K32u Serial, out int ListIndex)
        {
            // Linear search that returns the first position whose serial matches. On a miss it
            // sets SerialNotPresent in m_SDKLastErrorInfo, and the callers then replace only the
            // function code.
            ListIndex = -1;
            bool bRet = true;
            try
            {
                for (int i = 0; i < m_SensorStructList.Count; i++)
                {
                    if (Serial == m_SensorStructList[i].m_SerialNumber)
                    {
                        ListIndex = i;
                        break;
                    }
                }
                if (ListIndex < 0)
                {
                    bRet = false;
                    m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_GetListIndexToSerial;
                    m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.SerialNotPresent;
                }
            }
            catch (Exception exc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_GetListIndexToSerial;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = exc.Message;
            }
            return bRet;
        }

        /// <summary>
        /// Builds the function text, a space and the sub-error text, then adds the exception
        /// message for SubErrorCode.Exception and the KStatus when it is not Ok. Example: NoInit in
        /// GetSensorCount gives the SDKGetSensorCount text, a space and the NoInit text.
        /// </summary>
        private string GetLastErrorString(ErrorInfo strErrorInfo)
        {
            string stRet = "";

            //Func
            switch (strErrorInfo.m_FuncErrorLast)
            {
                case FuncErrorCode.GocSDK_Initialize:
                    stRet = ErrorMessages.SDKInit;
                    break;
                case FuncErrorCode.GocSDK_ConstructLibs:
                    stRet = ErrorMessages.SDKConstruct;
                    break;
                case FuncErrorCode.GocSDK_CreateSensorListAndConnect:
                    stRet = ErrorMessages.SDKCreateSensorListAndConnect;
                    break;
                case FuncErrorCode.GocSDK_DisconnectAllSensors:
                    stRet = ErrorMessages.SDKDisconnectAll;
                    break;
                case FuncErrorCode.GocSDK_ClearSensorList:
                    stRet = ErrorMessages.SDKClearSensorList;
                    break;
                case FuncErrorCode.GocSDK_GetSensorCount:
                    stRet = ErrorMessages.SDKGetSensorCount;
                    break;
                case FuncErrorCode.GocSDK_GetSensorSerial:
                    stRet = ErrorMessages.SDKGetSensorSerial;
                    break;
                case FuncErrorCode.GocSDK_GetListIndexToSerial:
                    stRet = ErrorMessages.SDKGetListIndexToSerial;
                    break;
                case FuncErrorCode.GocSDK_SensorGetIpInfoString:
                    stRet = ErrorMessages.SDKSensorGetIpInfoString;
                    break;
                case FuncErrorCode.GocSDK_SensorGetModelName:
                    stRet = ErrorMessages.SDKSensorGetModelName;
                    break;
                case FuncErrorCode.GocSDK_SensorGetVersionInfo:
                    stRet = ErrorMessages.SDKSensorGetVersionInfo;
                    break;
                case FuncErrorCode.GocSDK_SensorIsAcceleratedViaExtApp:
                    stRet = ErrorMessages.SDKSensorIsAcceleratedViaExtApp;
                    break;
                case FuncErrorCode.GocSDK_DisconnectExt:
                    stRet = ErrorMessages.SDKSensorDisconnectExt;
                    break;
                case FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator:
                    stRet = ErrorMessages.SDKReconnectSensorWithAccelerator;
                    break;
                case FuncErrorCode.GocSDK_ConnectExt:
                    stRet = ErrorMessages.SDKSensorConnectExt;
                    break;
                case FuncErrorCode.GocSDK_OnData:
                    stRet = ErrorMessages.SDKOnData;
                    break;
                case FuncErrorCode.GocSDK_EnableDataTransfer:
                    stRet = ErrorMessages.SDKEnableDataTransfer;
                    break;
                case FuncErrorCode.GocSDK_SetDataHandler:
                    stRet = ErrorMessages.SDKSetDataHandler;
                    break;
                case FuncErrorCode.GocSDK_OnHealth:
                    stRet = ErrorMessages.SDKOnHealth;
                    break;
                case FuncErrorCode.GocSDK_ReconnectSensorWithoutAccelerator:
                    stRet = ErrorMessages.SDKReconnectSensorWithoutAccelerator;
                    break;
                case FuncErrorCode.GocSDK_UpdateSensorList:
                    stRet = ErrorMessages.SDKUpdateSensorList;
                    break;
                case FuncErrorCode.GocSDK_StartSensorExt:
                    stRet = ErrorMessages.SDKStartSensorExt;
                    break;
                case FuncErrorCode.GocSDK_StartSensor:
                    stRet = ErrorMessages.SDKStartSensor;
                    break;
                case FuncErrorCode.GocSDK_SystemRefresh:
                    stRet = ErrorMessages.SDKSystemRefresh;
                    break;
                case FuncErrorCode.GocSDK_CheckSetSurfaceAquire:
                    stRet = ErrorMessages.SDKCheckSetSurfaceAquire;
                    break;
                case FuncErrorCode.GocSDK_SensorStop:
                    stRet = ErrorMessages.SDKSensorStop;
                    break;
                case FuncErrorCode.GocSDK_StopAcquisitionExt:
                    stRet = ErrorMessages.SDKStopAcquisitionExt;
                    break;
                case FuncErrorCode.GocSDK_StopSensor:
                    stRet = ErrorMessages.SDKStopSensor;
                    break;
                case FuncErrorCode.GocSDK_UpdateSensorList_Thread_Start:
                    stRet = ErrorMessages.SDKUpdateSensorList_Thread_Start;
                    break;
                case FuncErrorCode.GocSDK_UsedSensorIsG2xxx:
                    stRet = ErrorMessages.SDKUsedSensorIsG2xxx;
                    break;
                case FuncErrorCode.GocSDK_WaitForEqualState:
                    stRet = ErrorMessages.SDKWaitForEqualState;
                    break;
                case FuncErrorCode.GocSDK_FlushSensor:
                    stRet = ErrorMessages.SDKFlushSensor;
                    break;
                case FuncErrorCode.GocSDK_CheckAcquireMode:
                    stRet = ErrorMessages.SDKCheckAcquireMode;
                    break;
                // A record with an Ok function code returns the Ok text at once, so a reset record
                // never shows a sub-error, exception text or status.
                case FuncErrorCode.Ok:
                    return ErrorMessages.SDKOk;
                default:
                    stRet = ErrorMessages.SDKUnknown;
                    break;
            }

            //Sub
            switch (strErrorInfo.m_SubErrorLast)
            {
                case SubErrorCode.Ok:
                    stRet = stRet + " " + SubErrorMessages.Ok;
                    break;
                case SubErrorCode.OtherInstanceExists:
                    stRet = stRet + " " + SubErrorMessages.OtherInstanceExists;
                    break;
                case SubErrorCode.MountainsNotInstalled:
                    stRet = stRet + " " + SubErrorMessages.MountainsNotInstalled;
                    break;
                case SubErrorCode.Alloc:
                    stRet = stRet + " " + SubErrorMessages.Alloc;
                    break;
                case SubErrorCode.NoInit:
                    stRet = stRet + " " + SubErrorMessages.NoInit;
                    break;
                case SubErrorCode.IndexOutOfRange:
                    stRet = stRet + " " + SubErrorMessages.IndexOutOfRange;
                    break;
                case SubErrorCode.SerialNotPresent:
                    stRet = stRet + " " + SubErrorMessages.SerialNotPresent;
                    break;
                case SubErrorCode.ConnectedSensorExists:
                    stRet = stRet + " " + SubErrorMessages.ConnectedSensorExists;
                    break;
                case SubErrorCode.NoSensorConnected:
                    stRet = stRet + " " + SubErrorMessages.NoSensorConnected;
                    break;
                case SubErrorCode.NotRunning:
                    stRet = stRet + " " + SubErrorMessages.NotRunning;
                    break;
                case SubErrorCode.UpdateListIsRunning:
                    stRet = stRet + " " + SubErrorMessages.UpdateListIsRunning;
                    break;
                case SubErrorCode.UniformSpacingNotAvailable:
                    stRet = stRet + " " + SubErrorMessages.UniformSpacingNotAvailable;
                    break;
                case SubErrorCode.InvalidSettings:
                    stRet = stRet + " " + SubErrorMessages.InvalidSettings;
                    break;
                case SubErrorCode.ExceptionFlush:
                    stRet = stRet + " " + SubErrorMessages.ExceptionFlush;
                    break;
                case SubErrorCode.ExceptionAccessViolationStartAccelerator:
                    stRet = stRet + " " + SubErrorMessages.ExceptionAccessViolationStartAccelerator;
                    break;
                case SubErrorCode.ExceptionAccessViolationConnect:
                    stRet = stRet + " " + SubErrorMessages.ExceptionAccessViolationConnect;
                    break;
                case SubErrorCode.ExceptionAccessViolationAttachAccelerator:
                    stRet = stRet + " " + SubErrorMessages.ExceptionAccessViolationAttachAccelerator;
                    break;
                case SubErrorCode.ExceptionAccessViolationDisconnect:
                    stRet = stRet + " " + SubErrorMessages.ExceptionAccessViolationDisconnect;
                    break;
                case SubErrorCode.ExceptionAccessViolation:
                    stRet = stRet + " " + SubErrorMessages.ExceptionAccessViolation;
                    break;
                case SubErrorCode.Exception:
                    stRet = stRet + " " + SubErrorMessages.Exception;
                    break;
                case SubErrorCode.TimeOut:
                    stRet = SubErrorMessages.TimeOut;
                    break;
                default:
                    stRet = stRet + SubErrorMessages.UnknownErrorCode + ((int)strErrorInfo.m_SubErrorLast).ToString();
                    break;
            }
            if (strErrorInfo.m_SubErrorLast == SubErrorCode.Exception)
            {
                stRet = stRet + " " + strErrorInfo.m_ExceptionMessageLast;
            }

            // m_LastError is set only from KException.Status in this class, so this part appears
            // only after an SDK exception.
            if (strErrorInfo.m_LastError != KStatus.Ok)
            {
                stRet = stRet + " " + General.SDKStateError + " " + strErrorInfo.m_LastError.ToString();
            }

            return stRet;
        }

        /// <summary>
        /// Called first in most public methods, so the record holds only the outcome of the latest
        /// call.
        /// </summary>
        private void ResetLastError()
        {
            m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.Ok;
            m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Ok;
            m_SDKLastErrorInfo.m_LastError = KStatus.Ok;
            m_SDKLastErrorInfo.m_ExceptionMessageLast = "";
        }

        /// <summary>
        /// Static because OnData, its only other user, is static.
        /// </summary>
        private static void ResetLastOnDataError()
        {
            m_SDKLastErrorInfoOnData.m_FuncErrorLast = FuncErrorCode.Ok;
            m_SDKLastErrorInfoOnData.m_SubErrorLast = SubErrorCode.Ok;
            m_SDKLastErrorInfoOnData.m_LastError = KStatus.Ok;
            m_SDKLastErrorInfoOnData.m_ExceptionMessageLast = "";
        }

        private static void ResetLastOnHealthError()
        {
            m_SDKLastErrorInfoOnHealth.m_FuncErrorLast = FuncErrorCode.Ok;
            m_SDKLastErrorInfoOnHealth.m_SubErrorLast = SubErrorCode.Ok;
            m_SDKLastErrorInfoOnHealth.m_LastError = KStatus.Ok;
            m_SDKLastErrorInfoOnHealth.m_ExceptionMessageLast = "";
        }

        /// <summary>
        /// Takes the record as out, so it works on any ErrorInfo field, including the one that the
        /// ref local in UpdateSensorList refers to.
        /// </summary>
        private static void ResetLastErrorStruct(out ErrorInfo strErrorInfo)
        {
            strErrorInfo.m_FuncErrorLast = FuncErrorCode.Ok;
            strErrorInfo.m_SubErrorLast = SubErrorCode.Ok;
            strErrorInfo.m_LastError = KStatus.Ok;
            strErrorInfo.m_ExceptionMessageLast = "";
        }

        private bool ConstructLibs()
        {
            try
            {
                // KApiLib is constructed before GoSdkLib, and both before the first GoSystem.
                KApiLib.Construct();
                GoSdkLib.Construct();

                if (m_System == null)
                {
                    m_System = new GoSystem();
                }
                if (m_System == null)
                {
                    m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ConstructLibs;
                    m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Alloc;
                    return false;
                }

                m_SDKVersion = m_System.SdkVersion();
                m_SDKProtocolVersion = m_System.ProtocolVersion();
                // The health handler is installed on the system, not on a single sensor, so
                // OnSystemHealth receives health data from all sensors and keeps only the used
                // one's by comparing sender ids.
                m_System.SetHealthHandler(new GoSystem.DataFx(OnSystemHealth));

                return true;
            }
            catch (KException KExc)
            {
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ConstructLibs;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }
            // Reached only after a KException; the error is already recorded.
            return false;
        }

        /// <summary>
        /// Rebuilds the list from scratch. It records the old serials, disconnects and clears all
        /// entries, refreshes the GoSystem, connects each online sensor, keeps the G2/G3 ones that
        /// reach Ready or Running, then compares old and new serials to set ListChanged.
        /// </summary>
        private bool CreateG2G3xxxSensorListAndConnect(out bool ListChanged, out ErrorInfo strErrorInfo)
        {  
            ListChanged = false;
            ResetLastErrorStruct(out strErrorInfo);

            //Get current list: Serial numbers
            List<K32u> ListSerialOld = null;
            bool bRet;
            try
            {
                // Copies of the serials are taken because the list entries are cleared next.
                ListSerialOld = new List<K32u>();
                
                for (int i = 0; i < m_SensorStructList.Count; i++)
                {
                    ListSerialOld.Add(new K32u(m_SensorStructList[i].m_SerialNumber.Value));
                }
            }
            catch (KException KExc)
            {
                strErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_CreateSensorListAndConnect;
                strErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                strErrorInfo.m_LastError = KExc.Status;
                strErrorInfo.m_ExceptionMessageLast = KExc.Message;
                ListChanged = false;
                return false;
            }

            //Delete current list
            bRet = ClearSensorList();
            // After a failed clear some entries may be gone, so ListChanged is reported true;
            // ClearSensorList records its own error in m_SDKLastErrorInfo.
            if (bRet == false)
            {
                ListChanged = true;
                return bRet;
            }

            //Search for Gocators
            try
            {
                // The list is already empty when Refresh fails, so ListChanged is reported true.
                m_System.Refresh();
            }
            catch (KException KExc)
            {
                bRet = false;
                strErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SystemRefresh;
                strErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                strErrorInfo.m_LastError = KExc.Status;
                strErrorInfo.m_ExceptionMessageLast = KExc.Message;
                ListChanged = true;
                return false;
            }


            //Create new list of sensors
            try
            {
                long i;
                // The count is read once. Sensors that the system lists but that are not accepted
                // are skipped and get no entry.
                long Count = m_System.SensorCount;
                for (i = 0; i < Count; i++)
                {
                    bool bInitCurrentSensor = true;
                    SensorStruct SimpleSensor = new SensorStruct();
                    SimpleSensor.m_Sensor = m_System.GetSensor(i);
                    if (SimpleSensor.m_Sensor != null)
                    {
                        //ping address
                        SimpleSensor.m_AdressInfo = SimpleSensor.m_Sensor.Address();

                        //Connect to the online sensors
                        if (SimpleSensor.m_Sensor.State == GoState.Online)
                        {
                            try
                            {
                                // A sensor that cannot be connected is logged with its id and
                                // KStatus and skipped; the loop goes on with the next one.
                                SimpleSensor.m_Sensor.Connect();
                            }
                            catch (KException KExc)
                            {
                                bInitCurrentSensor = false;       
                                if (m_OnDataSDKAddLogMessage_Event != null)
                                {
                                    m_OnDataSDKAddLogMessage_Event("List sensors: Connecting with serial " + SimpleSensor.m_Sensor.Id.ToString()
                                        + " is failed! Skipped! Exception messafe: " + KExc.Message + ";   KStatus: " + KExc.Status.ToString());
                                }
                                continue;
                            }
                            //Check current sensor state. Must be ready or running after connecting.
                            if (SimpleSensor.m_Sensor.State != GoState.Ready &&
                                SimpleSensor.m_Sensor.State != GoState.Running)
                            {
                                // Connected but neither Ready nor Running: the sensor is
                                // disconnected again and dropped without a log line.
                                bInitCurrentSensor = false;
                                SimpleSensor.m_Sensor.Disconnect();
                            }
                            //Check whether it is an G2 or G3 sensor - if not, skip the sensor
                            else if (SimpleSensor.m_Sensor.Family != GoFamily.TypeG2xxx
                                && SimpleSensor.m_Sensor.Family != GoFamily.TypeG3xxx)
                            {
                                bInitCurrentSensor = false;
                                if (m_OnDataSDKAddLogMessage_Event != null)
                                {
                                    m_OnDataSDKAddLogMessage_Event("Serial " + SimpleSensor.m_Sensor.Id.ToString() + " is no G2xxx or G3xxx sensor! Skipped!");
                                }
                                // Sensors of other families are disconnected so that they are not
                                // left connected while absent from the list.
                                SimpleSensor.m_Sensor.Disconnect();
                                continue;
                            }
                            else
                            {
                                // These values are stored here, and the later per-sensor queries
                                // answer from this entry rather than asking the sensor again.
                                SimpleSensor.m_Model = SimpleSensor.m_Sensor.Model;
                                SimpleSensor.m_bAcceleratedExternal = SimpleSensor.m_Sensor.States.IsAccelerator;
                                // The sensor Id becomes the serial used as the key by
                                // GetListIndexToSerial and UsedSensorSerial.
                                SimpleSensor.m_SerialNumber = (K32u)SimpleSensor.m_Sensor.Id;
                                SimpleSensor.m_FirmwareVersion = SimpleSensor.m_Sensor.FirmwareVersion;
                                SimpleSensor.m_ProtocolVersion = SimpleSensor.m_Sensor.ProtocolVersion;
                                SimpleSensor.m_ProtocolCompatibleWithSDK = (KBool)SimpleSensor.m_Sensor.IsCompatible();
                            }
                        }
                        else
                        {
                            //Could be offline or error.
                            bInitCurrentSensor = false;
                            if (m_OnDataSDKAddLogMessage_Event != null)
                            {
                                // Sensors that are not Online, such as ones already connected
                                // elsewhere or in an error state, are logged and skipped.
                                m_OnDataSDKAddLogMessage_Event("List sensors: Sensor with serial " + SimpleSensor.m_Sensor.Id.ToString() + " is not online! Skipped!");
                            }
                        }

                        // Only accepted sensors get an entry, so list indices are dense from 0.
                        if (bInitCurrentSensor == true)
                        {
                            //initialize the sensor
                            SimpleSensor.m_bInit = true;
                            // An empty entry is added and then filled from the local struct
                            // through Assign.
                            m_SensorStructList.Add(new SensorStruct());
                            m_SensorStructList[m_SensorStructList.Count - 1].Assign(SimpleSensor);
                        }
                    }
                }

                //Check list for changes
                bRet = true;
                // Change test: different counts mean a change; with equal counts, every new serial
                // must appear among the old ones. Example: old {A, B} and new {B, C} have the same
                // size, but C is not in the old list, so ListChanged is true; old {A, B} and new
                // {B, A} count as unchanged.
                if (m_SensorStructList.Count != ListSerialOld.Count)
                {
                    bRet = false;
                }
                if (bRet == true)
                {
                    int iSizeOldList = ListSerialOld.Count;
                    for(int i2=0; i2< iSizeOldList; i2++)
                    {
                        bool bFoundOld = false;
                        for(int i3 = 0; i3< iSizeOldList; i3++)
                        {
                            if(m_SensorStructList[i2].m_SerialNumber == ListSerialOld[i3])
                            {
                                bFoundOld = true;
                                break;
                            }
                        }
                        if(bFoundOld == false)
                        {
                            bRet = false;
                            break;
                        }
                    }
                }
                // bRet is reused here to mean "same list"; the method itself reports success with
                // true.
                ListChanged = !bRet;

                return true;
            }
            catch (KException KExc)
            {
                bRet = false;
                strErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_CreateSensorListAndConnect;
                strErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                strErrorInfo.m_LastError = KExc.Status;
                strErrorInfo.m_ExceptionMessageLast = KExc.Message;
                ListChanged = true;
                // On an exception, part of the new list may already exist, so it is cleared and
                // ListChanged is reported true.
                ClearSensorList();
                return false;
            }
            
        }

        /// <summary>
        /// Sensors are disconnected before the list is emptied, because the entries hold the sensor
        /// objects needed for Stop, EnableData and Disconnect.
        /// </summary>
        private bool ClearSensorList()
        {
            //Call disconnect function to disconnect and delete the accelerator object
            bool bRet = DisconnectAllSensors();
            try
            {
                if (m_SensorStructList != null)
                {
                    m_SensorStructList.Clear();
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ClearSensorList;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }
            return bRet;
        }

        /// <summary>
        /// Each sensor has its own try, so one failing sensor does not stop the others from being
        /// disconnected; only the last failure stays in m_SDKLastErrorInfo.
        /// </summary>
        private bool DisconnectAllSensors()
        {
            //Deinit all initialized sensors in the list
            bool bRet = true;
            try
            {
                if (m_SensorStructList != null)
                {
                    for(int i = 0; i < m_SensorStructList.Count; i++)
                    {
                        try
                        {
                            // Per connected sensor: stop it if it runs, switch data off, remove
                            // the handler, stop the accelerator and detach the sensor if it is
                            // attached, then disconnect.
                            if (m_SensorStructList[i].m_Sensor.IsConnected() == true)
                            {
                                if(m_SensorStructList[i].m_Sensor.State == GoState.Running)
                                {
                                    m_SensorStructList[i].m_Sensor.Stop();
                                }
                                m_SensorStructList[i].m_Sensor.EnableData(false);
                                m_SensorStructList[i].m_Sensor.SetDataHandler(null);
                                if (m_Accelerator.IsAttached(m_SensorStructList[i].m_Sensor) == true)
                                {
                                    if (m_Accelerator.IsRunning == true)
                                    {
                                        m_Accelerator.Stop();
                                    }
                                    m_Accelerator.Detach(m_SensorStructList[i].m_Sensor);
                                }
                                m_SensorStructList[i].m_Sensor.Disconnect();
                            }
                        }
                        catch (KException KExc)
                        {
                            bRet = false;
                            m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_DisconnectAllSensors;
                            m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                            m_SDKLastErrorInfo.m_LastError = KExc.Status;
                            m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
                        }
                    }
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_DisconnectAllSensors;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Polls the sensor state every 10 ms until it equals TargetState or iTimeOutMS has passed.
        /// On a time-out it returns false with SubErrorCode.TimeOut, and StateReached stays false.
        /// Example: with 5000 ms and the sensor reaching Online after 120 ms, it returns true after
        /// about 12 polls.
        /// </summary>
        private bool WaitForEqualState(int ListIndex, GoState TargetState, int iTimeOutMS, out bool StateReached, out GoState LastStateBeforeTimeOut)
        {
            //Wait until the sensor state reaches the target state or a time-out occurs
            bool bRet = true;
            StateReached = false;
            LastStateBeforeTimeOut = GoState.Unresponsive;

            try
            {
                // The deadline is taken from UTC, so local clock changes such as daylight saving
                // do not stretch or shorten it.
                DateTime dtCurrentStartTime = DateTime.UtcNow;
                dtCurrentStartTime = dtCurrentStartTime.AddMilliseconds(iTimeOutMS);
                while (StateReached == false && bRet == true)
                {
                    LastStateBeforeTimeOut = m_SensorStructList[ListIndex].m_Sensor.State;
                    if (LastStateBeforeTimeOut == TargetState)
                    {
                        StateReached = true;
                    }
                    if (StateReached == false)
                    {
                        Thread.Sleep(10);
                        // The deadline is checked after the sleep and the state is not read again,
                        // so the last reading is taken up to 10 ms before the time-out is
                        // declared.
                        if (DateTime.UtcNow > dtCurrentStartTime)
                        {
                            bRet = false;
                            m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_WaitForEqualState;
                            m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.TimeOut;
                            m_SDKLastErrorInfo.m_ExceptionMessageLast = "Last sensor state: " + LastStateBeforeTimeOut.ToString();
                            break;
                        }
                    }
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_WaitForEqualState;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
                bRet = false;
            }
            catch (System.AccessViolationException AExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_WaitForEqualState;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.ExceptionAccessViolation;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = AExc.Message;
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Moves a sensor from a direct connection to the accelerator: disconnect, wait up to 5000
        /// ms for Online, attach, wait again up to 5000 ms, connect, then start the accelerator if
        /// it is idle. Each stage runs only if all earlier ones succeeded, and each has its own
        /// catch so that the sub-error names the stage that failed.
        /// </summary>
        private bool ReconnectSensorWithAccelerator(int ListIndex)
        {
            bool bRet = true;
            try
            {
                try
                {
                    m_SensorStructList[ListIndex].m_Sensor.Disconnect();
                }
                catch (System.AccessViolationException AExc)
                {
                    bRet = false;
                    //Only catch the exception to be able to set the return value and the error info properly
                    m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator;
                    m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.ExceptionAccessViolationDisconnect;
                    m_SDKLastErrorInfo.m_ExceptionMessageLast = AExc.Message;
                }
                try
                {
                    if (bRet == true)
                    {
                        bool bOnlineReached = false;
                        GoState LastState;
                        // Online, the state the list builder requires before it connects, has to
                        // be reached again before the sensor is attached.
                        bRet = WaitForEqualState(ListIndex, GoState.Online, 5000, out bOnlineReached, out LastState);
                        if (bRet == false)
                        {
                            m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator;
                        }
                    }

                    if (bRet == true)
                    {
                        m_Accelerator.Attach(m_SensorStructList[ListIndex].m_Sensor);
                    }
                }
                catch (System.AccessViolationException AExc)
                {
                    bRet = false;
                    //Only catch the exception to be able to set the return value and the error info properly
                    m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator;
                    m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.ExceptionAccessViolationAttachAccelerator;
                    m_SDKLastErrorInfo.m_ExceptionMessageLast = AExc.Message;
                }
                try
                {
                    if (bRet == true)
                    {
                        bool bOnlineReached = false;
                        GoState LastState;
                        bRet = WaitForEqualState(ListIndex, GoState.Online, 5000, out bOnlineReached, out LastState);
                        if (bRet == false)
                        {
                            m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator;
                        }
                    }
                    if (bRet == true)
                    {
                        m_SensorStructList[ListIndex].m_Sensor.Connect();
                    }
                }
                catch (System.AccessViolationException AExc)
                {
                    bRet = false;
                    //Only catch the exception to be able to set the return value and the error info properly
                    m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator;
                    m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.ExceptionAccessViolationConnect;
                    m_SDKLastErrorInfo.m_ExceptionMessageLast = AExc.Message;
                }

                // Started only after the sensor has been connected; one accelerator is shared, so
                // an accelerator that is already running is left as it is.
                if(bRet == true)
                {
                    if(m_Accelerator.IsRunning == false)
                    {
                        try
                        {
                            m_Accelerator.Start();
                        }
                        catch (System.AccessViolationException AExc)
                        {
                            bRet = false;
                            m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator;
                            m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.ExceptionAccessViolationStartAccelerator;
                            m_SDKLastErrorInfo.m_ExceptionMessageLast = AExc.Message;
                        }
                    }
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }
            catch (System.AccessViolationException AExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithAccelerator;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.ExceptionAccessViolation;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = AExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Reverse path: detach, stop the accelerator if it runs, disconnect, wait up to 5000 ms
        /// for Online, then connect directly. A sensor that is not attached is left alone, and the
        /// call returns true.
        /// </summary>
        private bool ReconnectSensorWithoutAccelerator(int ListIndex)
        {
            bool bRet = true;
            try
            {
                if (m_Accelerator.IsAttached(m_SensorStructList[ListIndex].m_Sensor) == true)
                {
                    m_Accelerator.Detach(m_SensorStructList[ListIndex].m_Sensor);
                    if (m_Accelerator.IsRunning == true)
                    {
                        m_Accelerator.Stop();
                    }
                    m_SensorStructList[ListIndex].m_Sensor.Disconnect();
                    
                    bool bOnlineReached = false;
                    GoState LastState;
                    bRet = WaitForEqualState(ListIndex, GoState.Online, 5000, out bOnlineReached, out LastState);
                    if (bRet == false)
                    {
                        m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithoutAccelerator;
                    }

                    if (bRet == true)
                    {
                        m_SensorStructList[ListIndex].m_Sensor.Connect();
                    }
                } 

            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_ReconnectSensorWithoutAccelerator;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Switches the sensor's data stream: ConnectExt turns it on before installing OnData, and
        /// DisconnectExt turns it off before removing the handler.
        /// </summary>
        private bool EnableDataTransfer(int ListIndex, bool Enable)
        {
            bool bRet = true;

            try
            {
                m_SensorStructList[ListIndex].m_Sensor.EnableData(Enable);
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_EnableDataTransfer;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Installs the static OnData as the sensor's data callback, or removes it by passing null;
        /// OnData then finds this object through SDKInstance.
        /// </summary>
        private bool SetDataHandler(int ListIndex, bool Activate)
        {
            bool bRet = true;

            try
            {
                if (Activate == true)
                {
                    m_SensorStructList[ListIndex].m_Sensor.SetDataHandler(new GoSensor.DataFx(OnData));
                }
                else
                {
                    m_SensorStructList[ListIndex].m_Sensor.SetDataHandler(null);
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_SetDataHandler;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Refreshes the sensor, then checks its setup and first Ethernet output and returns the
        /// problems as bits. The return value says only whether the check ran without an SDK
        /// exception; StartSensorExt refuses any error bit but lets the trigger warning bit
        /// through.
        /// </summary>
        private bool CheckSetAquireMode(int ListIndex, out int CheckErrorFlags, out int CheckWarningFlags)
        {
            bool bRet = true;
            CheckErrorFlags = 0;
            CheckWarningFlags = 0;

            try
            {
                //Check and update settings
                m_SensorStructList[ListIndex].m_Sensor.Refresh();
                // Read after the Refresh above, so Setup reflects settings changed on the sensor
                // since the list was built.
                GoSetup Setup = m_SensorStructList[ListIndex].m_Sensor.Setup;

                bool bG3Sensor = (m_SensorStructList[ListIndex].m_Sensor.Family == GoFamily.TypeG3xxx);

                //Check whether the scanmode supports building a 3D image
                if (Setup.ScanMode != GoMode.Profile
                    && Setup.ScanMode != GoMode.Surface)
                {
                    // Which bit is set depends on the family: G3 gets ScanModeSurface and G2 gets
                    // ScanModeProfileSurface; the source checks further down test the same bit.
                    if (bG3Sensor == true)
                    {
                        CheckErrorFlags = CheckErrorFlags | (int)CheckAquire_ErrorBits.ScanModeSurface;
                    }
                    else
                    {
                        CheckErrorFlags = CheckErrorFlags | (int)CheckAquire_ErrorBits.ScanModeProfileSurface;
                    }
                    
                }
                //Only go on checking the settings, if the scanmode is right. Otherwise the "source don't exists" can be confusing.
                if (CheckErrorFlags == 0)
                {
                    //Check whether the uniform spacing is enabled or not
                    if (Setup.UniformSpacingAvailable == true &&
                        Setup.UniformSpacingEnabled == false)
                    {
                        // Example: uniform spacing that is available but disabled sets
                        // UniformSpacing; a sensor without the spacing option is not flagged.
                        CheckErrorFlags = CheckErrorFlags | (int)CheckAquire_ErrorBits.UniformSpacing;
                    }
                }
                //Check whether the data source is enabled on the used protocol port
                if (m_SensorStructList[ListIndex].m_Sensor.Output.EthernetCount > 0)
                {
                    // A Protocol value of 0 on the first Ethernet output is the only one accepted;
                    // any other value, or no Ethernet output at all, sets OutputGocator.
                    if (m_SensorStructList[ListIndex].m_Sensor.Output.GetEthernetAt(0).Protocol != 0)
                    {
                        CheckErrorFlags = CheckErrorFlags | (int)CheckAquire_ErrorBits.OutputGocator;
                    }
                }
                else
                {
                    CheckErrorFlags = CheckErrorFlags | (int)CheckAquire_ErrorBits.OutputGocator;
                }

                // The source checks need the first Ethernet output, so they run only when
                // OutputGocator is clear.
                if ((CheckErrorFlags & (int)CheckAquire_ErrorBits.OutputGocator) == 0)
                {
                    GoEthernet OutEthernetSettings = m_SensorStructList[ListIndex].m_Sensor.Output.GetEthernetAt(0);
                    if (bG3Sensor == true)
                    {
                        //Check whether the needed surface data source is output in ethernet
                        if ((CheckErrorFlags & (int)CheckAquire_ErrorBits.ScanModeSurface) == 0)
                        {
                            // A G3 needs at least one Surface source on that output, and this is
                            // checked only when its scan mode was accepted.
                            if (OutEthernetSettings.GetSourceCount(GoOutputSource.Surface) <= 0)
                            {                                
                                CheckErrorFlags = CheckErrorFlags | (int)CheckAquire_ErrorBits.OutputSurface;
                            }
                        }

                    }
                    else
                    {
                        //Check whether the needed profile or surface data source is output in ethernet
                        if ((CheckErrorFlags & (int)CheckAquire_ErrorBits.ScanModeProfileSurface) == 0)
                        {
                            long TestProfileDataSource = OutEthernetSettings.GetSourceCount(GoOutputSource.Profile);
                            long TestSurfaceDataSource = OutEthernetSettings.GetSourceCount(GoOutputSource.Surface);
                            // For G2 the required source follows the scan mode: Profile mode needs
                            // a Profile source, Surface mode a Surface source.
                            if (Setup.ScanMode == GoMode.Profile)
                            {
                                if (TestProfileDataSource <= 0)
                                {
                                    CheckErrorFlags = CheckErrorFlags | (int)CheckAquire_ErrorBits.OutputProfile;
                                }
                            }
                            else if (Setup.ScanMode == GoMode.Surface)
                            {
                                if (TestSurfaceDataSource <= 0)
                                {
                                    CheckErrorFlags = CheckErrorFlags | (int)CheckAquire_ErrorBits.OutputSurface;
                                }
                            }
                        }
                    }    
                }               
                //G3 sensors only runs in the sensor mode (not j50)
                //Bugfix V1.0.5.1  Reason: Corruption may occur under certain circumstances. https://lmi3d.zendesk.com/hc/en-us/articles/360024911431-GoSDK-version-3-10-Released?mobile_site=true
                if (bG3Sensor == true)
                {
                    //Check trigger settings
                    if(Setup.TriggerSource != GoTriggerSource.Software)
                    {
                        // Only a warning: a G3 that is not on software trigger still starts, but
                        // StartSensor sends its first trigger only to software-triggered G3
                        // sensors.
                        CheckWarningFlags = CheckWarningFlags | (int)CheckAquire_WarningBits.TriggerSourceG3Software;
                    }
                }            
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_CheckAcquireMode;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// Does nothing when the sensor is already running. Otherwise it starts the sensor and, for
        /// a G3 on software trigger, sends one Trigger right after Start.
        /// </summary>
        private bool StartSensor(int ListIndex)
        {
            bool bRet = true;
            try
            {
                if (m_SensorStructList[ListIndex].m_Sensor.State != GoState.Running)
                {
                    m_SensorStructList[ListIndex].m_Sensor.Start();

                    //At the moment, G3 sensors can only work in a purely trigger comand driven mode, not in j50 mode. Bugfix V1.0.5.1 (December 2017)
                    if (m_SensorStructList[ListIndex].m_Sensor.Family == GoFamily.TypeG3xxx && m_SensorStructList[ListIndex].m_Sensor.Setup.TriggerSource == GoTriggerSource.Software)
                    {
                        //Start sensor with the first sensor trigger, if its a software triggered G3!
                        m_SensorStructList[ListIndex].m_Sensor.Trigger();
                    }
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StartSensor;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }

            return bRet;
        }

        /// <summary>
        /// A running sensor is stopped, Ready counts as already stopped, and any other state fails
        /// with NotRunning. The guard makes a stop that arrives during another stop, such as
        /// OnData's stop overlapping one from the caller's thread, return true at once.
        /// </summary>
        private bool StopSensor(int ListIndex)
        {
            if(m_bStopIsRunning == true)
            {
                return true;
            }
            m_bStopIsRunning = true;

            bool bRet = true;
            try
            {
                if (m_SensorStructList[ListIndex].m_Sensor.State == GoState.Running)
                {
                    m_SensorStructList[ListIndex].m_Sensor.Stop();  
                }
                else if (m_SensorStructList[ListIndex].m_Sensor.State == GoState.Ready)
                {
                    //Everything is fine
                    bRet = true;
                }
                else
                {
                    bRet = false;
                    m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StopSensor;
                    m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.NotRunning;
                }
            }
            catch (KException KExc)
            {
                bRet = false;
                m_SDKLastErrorInfo.m_FuncErrorLast = FuncErrorCode.GocSDK_StopSensor;
                m_SDKLastErrorInfo.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfo.m_LastError = KExc.Status;
                m_SDKLastErrorInfo.m_ExceptionMessageLast = KExc.Message;
            }
            // Cleared on every path after the guard check, including after a KException, because
            // the catch does not return.
            m_bStopIsRunning = false;
            return bRet;
        }

        //Is static, because it has not to be called from Gocator_SDK.SDKInstance
        private static void OnSystemHealth(Lmi3d.Zen.KObject Data)
        {

            try
            {
                if (SDKInstance == null)
                {
                    return;
                }
                if (UsedSensorSerial.Value == 0)
                {
                    //Return is no sensor is used
                    return;
                }
                // Health data is ignored while there is no object, no used sensor or a running
                // list rebuild, and also when the set is null or comes from another sensor.
                if (SDKInstance.m_bUpdateListThread_IsRunning == true)
                {
                    return;
                }
                // Reset only after the first filters, so a skipped message leaves the last health
                // error readable.
                ResetLastOnHealthError();
                GoDataSet dataSet = (GoDataSet)Data;
                if (dataSet == null)
                {
                    return;
                }
                if (UsedSensorSerial.Value != (uint)dataSet.SenderId)
                {
                    return;
                }
                // Once any batch in this data set shows a rise, this stays true for the rest of
                // the set, so later batches also report true.
                bool IndicatorFound = false;

                //Loop through batches
                for (uint b = 0; b < dataSet.Count; ++b)
                {
                    GoHealthMsg msg = (GoHealthMsg)dataSet.Get(b);
                    //Loop through indicators within batch
                    for (uint j = 0; j < msg.Count; ++j)
                    {
                        GoIndicator i = msg.Get(j);
                        if (i.id == (uint)GoHealthDiscrete.GocHealthProcessingDrops)
                        {
                            // i.value equals the number of profiles dropped by Gocator sensor since Gocator sensor 
                            // started or reset with GoSensor.FlushSensor().
                            // note: Actual value may not be zero even at sensor start up.
                            long iCurrentDropCount = i.value;

                            // The first reading after ConnectExt only sets the baseline and logs
                            // it. A higher value logs a drop error and sets IndicatorFound. An
                            // equal or lower value just becomes the new baseline, so a counter
                            // that has been reset is taken up silently.
                            if (LastOnHealthProcessingDropsCount == -1)
                            {
                                LastOnHealthProcessingDropsCount = iCurrentDropCount;
                                if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                                {
                                    SDKInstance.m_OnDataSDKAddLogMessage_Event("Processing drop init count: " + iCurrentDropCount.ToString());
                                }
                            }
                            else if (LastOnHealthProcessingDropsCount < iCurrentDropCount)
                            {
                                IndicatorFound = true;

                                if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                                {
                                    SDKInstance.m_OnDataSDKAddLogMessage_Event("Error: Processing drops detected; Count: " + iCurrentDropCount.ToString());
                                }
                                LastOnHealthProcessingDropsCount = iCurrentDropCount;
                            }
                            else
                            {
                                LastOnHealthProcessingDropsCount = iCurrentDropCount;
                            }
                        }
                    }

                    //Postmessage
                    if(SDKInstance != null)
                    {
                        if (SDKInstance.m_OnHealthUsedSensorPresent_Event != null)
                        {
                            SDKInstance.m_OnHealthUsedSensorPresent_Event(IndicatorFound);
                        }
                    }

                }
            }
            catch (KException KExc)
            {
                // Failures go to the static health record and are logged; nothing is rethrown into
                // the SDK thread.
                m_SDKLastErrorInfoOnHealth.m_FuncErrorLast = FuncErrorCode.GocSDK_OnHealth;
                m_SDKLastErrorInfoOnHealth.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfoOnHealth.m_LastError = KExc.Status;
                m_SDKLastErrorInfoOnHealth.m_ExceptionMessageLast = KExc.Message;

                if (SDKInstance != null)
                {
                    if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                    {
                        SDKInstance.m_OnDataSDKAddLogMessage_Event("OnHealth: " + SDKInstance.GetLastOnHealthErrorString());
                    }
                }
            }
        }

        //OnData of the sensor class as a static function - to pass it as delegate to the sensor
        //See also https://www.codeproject.com/Articles/18604/C-NET-Delegates-from-Static-to-Anonymous :
        // "Static method delegates are useful to create a delegate if you do not have an instance for your Non-Static method"
        private static void OnData(GoDataSet dataSet)
        {
            try
            {
                //Catch all cases, that needs to return immediatly
                if (SDKInstance == null)
                {
                    return;
                }
                if (SDKTransferData == null)
                {
                    return;
                }
                // Data that arrives while the list is rebuilt is dropped, since m_SensorStructList
                // and the used sensor's entry may be gone.
                if (SDKInstance.m_bUpdateListThread_IsRunning == true)
                {
                    return;
                }
                // Keeps a second data set from being handled while one is still being stored; such
                // a set is dropped, not queued.
                if (SDKInstance.m_bLockOnDataSensor == true)
                {
                    return;
                }

                ResetLastOnDataError();

                // When no image is requested, the set is ignored entirely. The lock is taken only
                // for requested sets and released on the normal exits and in both catch blocks.
                if (GetNextImage == true)
                {
                    //Lock OnData
                    SDKInstance.m_bLockOnDataSensor = true;
                    SDKInstance.m_bExposureEndEventOccured = false;
                    SDKInstance.m_bOnData_DataReceived = false;
                    GoDataMsg dataObj;

                    if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                    {
                        SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData started");
                    }
                    // Messages are handled in set order: stamps and events only update the
                    // timestamp array and flags, while surface, intensity and profile messages
                    // fill SDKTransferData.
                    for (uint k = 0; k < dataSet.Count; ++k)
                    {
                        dataObj = (GoDataMsg)dataSet.Get(k);
                        switch (dataObj.MessageType)
                        {
                            case GoDataMessageType.Stamp:
                                //Time stamp
                                GoStampMsg stampMsg = (GoStampMsg)dataObj;
                                for (uint i = 0; i < stampMsg.Count; ++i)
                                {
                                    GoStamp Stamp = stampMsg.Get(i);
                                    // The timestamp array is created on first use with
                                    // m_iG2xxxProfileCount slots and filled in arrival order.
                                    // Example: a raw Timestamp of 2048 is stored as 2048 / 1024.0
                                    // = 2.0.
                                    if (SDKTransferData.arrTimeStamp == null)
                                    {
                                        SDKTransferData.arrTimeStamp = new double[SDKInstance.m_iG2xxxProfileCount];
                                        SDKTransferData.TimeStampCurrentIndex = 0;
                                    }
                                    SDKTransferData.arrTimeStamp[SDKTransferData.TimeStampCurrentIndex++] = Stamp.Timestamp / 1024.0;
                                    if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                                    {
                                        SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData-Stamp: Frame Index: " + Stamp.FrameIndex.ToString() + ";  Time Stamp = " + Stamp.Timestamp.ToString());
                                    }
                                }
                                continue;
                            case GoDataMessageType.Event:
                                GoEventMsg eventMsg = (GoEventMsg)dataObj;
                                // Only ExposureEnd events count; the flag decides at the end of
                                // the pass whether an empty result is retried.
                                if (eventMsg.EventType == GoEventType.ExposureEnd)
                                {
                                    SDKInstance.m_bExposureEndEventOccured = true;
                                    if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                                    {
                                        SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData-Exposure end event occured");
                                    }
                                }
                                continue;
                            //Safe global header data of surface and intensity class and profile and z depth map intensity class
                            case GoDataMessageType.UniformSurface:
                                {
                                    GoUniformSurfaceMsg surfaceMsg = (GoUniformSurfaceMsg)dataObj;


                                    // Header values are scaled as they are copied: exposure and
                                    // offsets are divided by 1000.0, resolutions by 1000000.0.
                                    // Example: an XResolution of 50000 becomes 0.05 and an XOffset
                                    // of -25000 becomes -25.0.
                                    SDKTransferData.SensorSerialNumber = Gocator_SDK.UsedSensorSerial.Value;
                                    SDKTransferData.ExposureTimeMS = surfaceMsg.Exposure / 1000.0;
                                    SDKTransferData.XResolutionMM = surfaceMsg.XResolution / 1000000.0;
                                    SDKTransferData.YResolutionMM = surfaceMsg.YResolution / 1000000.0;
                                    SDKTransferData.ZResolutionMM = surfaceMsg.ZResolution / 1000000.0;
                                    SDKTransferData.XOffsetMM = surfaceMsg.XOffset / 1000.0;
                                    SDKTransferData.YOffsetMM = surfaceMsg.YOffset / 1000.0;
                                    SDKTransferData.ZOffsetMM = surfaceMsg.ZOffset / 1000.0;
                                    SDKTransferData.DataWidth = (int)surfaceMsg.Width;
                                    SDKTransferData.DataHeight = (int)surfaceMsg.Length;

                                    //Get outsourced data
                                    long ArraySize = surfaceMsg.Width * surfaceMsg.Length;
                                    IntPtr MessajeData = surfaceMsg.Data;
                                    SDKTransferData.arrSurface = new short[ArraySize];
                                    Marshal.Copy(MessajeData, SDKTransferData.arrSurface, 0, SDKTransferData.arrSurface.Length);

                                    // DataValid is what the end of the pass uses to recognise a
                                    // finished surface capture.
                                    SDKTransferData.DataValid = true;

                                    SDKInstance.m_bOnData_DataReceived = true;

                                    if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                                    {
                                        SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData-Surface added");
                                    }
                                    continue;
                                }
                            case GoDataMessageType.SurfaceIntensity:
                                {
                                    GoSurfaceIntensityMsg surfaceMsg = (GoSurfaceIntensityMsg)dataObj;

                                    long iIntensityArraySize = surfaceMsg.Width * surfaceMsg.Length;
                                    // Intensity is taken only after a surface has arrived in the
                                    // same capture, and only if width, length, X/Y resolution and
                                    // X/Y offset match it exactly, so both arrays share one grid;
                                    // a mismatching message is skipped without an error.
                                    if (SDKTransferData.arrSurface == null)
                                    {
                                        continue;
                                    }
                                    if (SDKTransferData.DataWidth != surfaceMsg.Width
                                        || SDKTransferData.DataHeight != surfaceMsg.Length
                                        || SDKTransferData.XResolutionMM != (surfaceMsg.XResolution / 1000000.0)
                                        || SDKTransferData.YResolutionMM != (surfaceMsg.YResolution / 1000000.0)
                                        || SDKTransferData.XOffsetMM != (surfaceMsg.XOffset / 1000.0)
                                        || SDKTransferData.YOffsetMM != (surfaceMsg.YOffset / 1000.0))
                                    {
                                        continue;
                                    }

                                    SDKTransferData.ZResolutionIntensity = 1.0;

                                    //Get outsourced data
                                    IntPtr MessajeData = surfaceMsg.Data;
                                    // One byte per point, the same count as the surface array.
                                    SDKTransferData.arrIntensity = new Byte[iIntensityArraySize];
                                    Marshal.Copy(MessajeData, SDKTransferData.arrIntensity, 0, SDKTransferData.arrIntensity.Length);

                                    SDKTransferData.IntensityValid = true;

                                    SDKInstance.m_bOnData_DataReceived = true;

                                    if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                                    {
                                        SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData-Intensity added");
                                    }
                                    continue;
                                }
                            //G2F or G3F
                            case GoDataMessageType.UniformProfile:
                                GoUniformProfileMsg uniformProfileMsg = (GoUniformProfileMsg)dataObj;

                                for (uint i = 0; i < uniformProfileMsg.Count; ++i)
                                {
                                    // Once the profile set is complete, further profiles are
                                    // ignored, so at most DataHeight rows are stored.
                                    if (SDKTransferData.ProfileDataValid == true)
                                    {
                                        break;
                                    }

                                    // The header of the first profile fixes the geometry for the
                                    // whole capture: Y values are 0 and DataHeight is the
                                    // requested profile count.
                                    if (SDKTransferData.ProfileDataInitialized == false)
                                    {
                                        SDKTransferData.SensorSerialNumber = Gocator_SDK.UsedSensorSerial.Value;
                                        SDKTransferData.ExposureTimeMS = uniformProfileMsg.Exposure / 1000.0;
                                        SDKTransferData.XResolutionMM = uniformProfileMsg.XResolution / 1000000.0;
                                        SDKTransferData.YResolutionMM = 0;      //No display of Y-Resolution. Is continuously alligned
                                        SDKTransferData.ZResolutionMM = uniformProfileMsg.ZResolution / 1000000.0;
                                        SDKTransferData.XOffsetMM = uniformProfileMsg.XOffset / 1000.0;
                                        SDKTransferData.YOffsetMM = 0;          //No display of Y-Resolution. Is continuously alligned
                                        SDKTransferData.ZOffsetMM = uniformProfileMsg.ZOffset / 1000.0;
                                        SDKTransferData.DataWidth = (int)uniformProfileMsg.Width;
                                        SDKTransferData.DataHeight = SDKInstance.m_iG2xxxProfileCount;
                                    }
                                    //Init Array
                                    if (SDKTransferData.ProfileDataInitialized == false)
                                    {
                                        // X and Z arrays hold DataWidth * DataHeight values, one
                                        // row per profile. Example: width 1280 and 100 profiles
                                        // give 128000 entries each.
                                        SDKTransferData.arrProfileX = new short[SDKTransferData.DataWidth * SDKTransferData.DataHeight];
                                        SDKTransferData.arrProfileZ = new short[SDKTransferData.DataWidth * SDKTransferData.DataHeight];

                                        SDKTransferData.ProfileDataInitialized = true;
                                    }

                                    //Get depth data details
                                    short[] arrDepth = new short[SDKTransferData.DataWidth];
                                    Marshal.Copy(uniformProfileMsg.Data, arrDepth, 0, arrDepth.Length);

                                    // Row r starts at r * DataWidth, and X is simply the column
                                    // index. Example: with width 1280, the third profile (index 2)
                                    // fills entries 2560 to 3839.
                                    long iRowStart = SDKTransferData.ProfileCurrentIndex * SDKTransferData.DataWidth;
                                    for (uint j = 0; j < SDKTransferData.DataWidth; j++)
                                    {
                                        SDKTransferData.arrProfileX[iRowStart + j] = (short)j;
                                        SDKTransferData.arrProfileZ[iRowStart + j] = arrDepth[j];
                                    }
                                    // After the increment, the set becomes valid exactly when the
                                    // counter reaches DataHeight; with DataHeight 3, the third
                                    // profile completes it.
                                    SDKTransferData.ProfileCurrentIndex++;
                                    //Set profile valid after the last profile is added.
                                    SDKTransferData.ProfileDataValid = (SDKTransferData.ProfileCurrentIndex == SDKTransferData.DataHeight);
                                    SDKTransferData.ProfileHasEquidistantX = true;
                                    SDKInstance.m_bOnData_DataReceived = true;

                                    if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                                    {
                                        SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData-ResampledProfile added, Index: " + SDKTransferData.ProfileCurrentIndex.ToString());
                                    }
                                }
                                continue;
                            default:
                                continue;
                        }
                    }
                    if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                    {
                        SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData finished");
                    }
                    //Estimate issues with high expospure time of lase profile scanner
                    //I.e., on profile value is not enough for data export: Set DateTime.Current to empty
                    if (SDKTransferData.ProfileDataInitialized == true && SDKTransferData.ProfileDataValid == false)
                    {
                        // Profile capture not yet complete: the pass ends without an event and
                        // GetNextImage stays set, so later sets keep filling rows. If this set
                        // brought no data but had an exposure end, the timestamp index is moved
                        // back by one.
                        if (!SDKInstance.m_bOnData_DataReceived)
                        {
                            if (SDKInstance.m_bExposureEndEventOccured == true)
                            {
                                SDKTransferData.TimeStampCurrentIndex--;
                            }
                        }
                    }
                    else
                    {   //Data is valid or event accures that valid data is empty due to exposure time or no laser line is detected.
                        // The capture is complete or nothing usable arrived: report it, stop the
                        // sensor and clear GetNextImage.
                        if (SDKInstance.m_OnDataDataPresent_Event != null)
                        {
                            bool DataValid = SDKTransferData.DataValid || SDKTransferData.ProfileDataValid;
                            if (DataValid == false)
                            {
                                // An empty result with an exposure end is not treated as final:
                                // its timestamp slot is given back, the lock is dropped and the
                                // method returns, so the next set is tried. This branch sits
                                // inside the subscriber test, so without a subscriber an empty
                                // result ends the capture.
                                if (SDKInstance.m_bExposureEndEventOccured == true)
                                {
                                    if (SDKTransferData.TimeStampCurrentIndex > 0)
                                    {
                                        SDKTransferData.TimeStampCurrentIndex--;
                                    }
                                    SDKInstance.m_bLockOnDataSensor = false;
                                    return;
                                }
                            }
                            SDKInstance.m_OnDataDataPresent_Event(DataValid);

                        }
                        // Stops the sensor from this SDK thread through StopAcquisitionExt, which
                        // resets m_SDKLastErrorInfo; a failure is only logged.
                        if (SDKInstance.StopAcquisitionExt() == false)
                        {
                            if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                            {
                                SDKInstance.m_OnDataSDKAddLogMessage_Event("Error on stopping sensor in OnData: " + SDKInstance.GetLastErrorString());
                            }
                        }
                        // Cleared after the stop, so no further set is stored until GetNextImage
                        // is set again.
                        GetNextImage = false;
                    }
                    SDKInstance.m_bLockOnDataSensor = false;
                }
            }
            catch (KException KExc)
            {
                // An SDK error ends the capture request and frees the lock, so the next request
                // starts fresh; SDKTransferData keeps whatever was already stored.
                m_SDKLastErrorInfoOnData.m_FuncErrorLast = FuncErrorCode.GocSDK_OnData;
                m_SDKLastErrorInfoOnData.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfoOnData.m_LastError = KExc.Status;
                m_SDKLastErrorInfoOnData.m_ExceptionMessageLast = KExc.Message;

                if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                {
                    SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData: " + SDKInstance.GetLastOnDataErrorString());
                }
                GetNextImage = false;
                SDKInstance.m_bLockOnDataSensor = false;
            }
            catch (InvalidCastException CastExc)
            {
                // Raised by the message casts when a message does not have the expected class; it
                // is handled like an SDK error but records no KStatus.
                m_SDKLastErrorInfoOnData.m_FuncErrorLast = FuncErrorCode.GocSDK_OnData;
                m_SDKLastErrorInfoOnData.m_SubErrorLast = SubErrorCode.Exception;
                m_SDKLastErrorInfoOnData.m_ExceptionMessageLast = CastExc.Message;

                if (SDKInstance.m_OnDataSDKAddLogMessage_Event != null)
                {
                    SDKInstance.m_OnDataSDKAddLogMessage_Event("OnData: " + CastExc.Message);
                }
                GetNextImage = false;
                SDKInstance.m_bLockOnDataSensor = false;
            }
        }
    }
}
