/*
 * Identifies which application or SDK-wrapper function reported an error, with Ok as zero and
 * every failure negative; ErrorInfo stores it beside a SubErrorCode that gives the cause.
 */
namespace MMTransfer
{
    public enum FuncErrorCode
    {
        Ok = 0,

        /// <summary>
        /// Main_ codes run from -1 to -10, so a new one fits at -11 without reaching the SDK range.
        /// </summary>
        Main_Init = -1,
        Main_CheckOpenInstance = -2,
        Main_MountainsInit = -3,
        Main_UpdateSensorListSDK = -4,
        Main_UpdateSensorListGUI = -5,
        Main_StateExec = -6,
        Main_StateSetGUI = -7,
        Main_TransformDataIntoMountainsFormat = -8,
        Main_SaveLogFile = -9,
        Main_CheckForOpenGoEmulatorInstance = -10,

        /// <summary>
        /// GocSDK_ codes run contiguously from -100 to -133, so the next free value is -134;
        /// keeping each value unique lets a logged number map back to a single function.
        /// </summary>
        GocSDK_Initialize = -100,
        GocSDK_ConstructLibs = -101,
        GocSDK_CreateSensorListAndConnect = -102,
        GocSDK_DisconnectAllSensors = -103,
        GocSDK_ClearSensorList = -104,
        GocSDK_GetSensorCount = -105,
        GocSDK_GetSensorSerial = -106,
        GocSDK_GetListIndexToSerial = -107,
        GocSDK_ProtocolValid = -108,
        GocSDK_SensorGetIpInfoString = -109,
        GocSDK_SensorGetModelName = -110,
        GocSDK_SensorGetVersionInfo = -111,
        GocSDK_SensorIsAcceleratedViaExtApp = -112,
        GocSDK_DisconnectExt = -113,
        GocSDK_ReconnectSensorWithAccelerator = -114,
        GocSDK_ConnectExt = -115,
        GocSDK_OnData = -116,
        GocSDK_EnableDataTransfer = -117,
        GocSDK_SetDataHandler = -118,
        GocSDK_OnHealth = -119,
        GocSDK_ReconnectSensorWithoutAccelerator = -120,
        GocSDK_UpdateSensorList = -121,
        GocSDK_StartSensorExt = -122,
        GocSDK_StartSensor = -123,
        GocSDK_SystemRefresh = -124,
        GocSDK_CheckSetSurfaceAquire = -125,
        GocSDK_SensorStop = -126,
        GocSDK_StopAcquisitionExt = -127,
        GocSDK_StopSensor = -128,
        GocSDK_UpdateSensorList_Thread_Start = -129,
        GocSDK_UsedSensorIsG2xxx = -130,
        GocSDK_WaitForEqualState = -131,
        GocSDK_FlushSensor = -132,
        GocSDK_CheckAcquireMode = -133
    }
}
