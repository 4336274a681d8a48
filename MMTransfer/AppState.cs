/*
 * Defines the numbered states of the application's state machine, grouped by value: startup steps
 * from 1, sensor and snapshot operations from 100, log saving at 200, idle states from 1000, and
 * two quit states.
 */
namespace MMTransfer
{
    public enum AppState
    {
        Nothing = 0,

        Init_Dialog = 1,
        ShowWaitForInit = 2,
        Init_CheckInstanceExists = 3,
        Init_MountainsMap = 4,
        Init_AllocSDK = 5,
        Init_InitSDK = 6,

        UpdateSensorList = 100,
        ConnectWithSelectedListIndex = 101,
        DisconnectUsedSensor = 102,
        SnapShot_Release = 103,
        SnapShot_WaitForDataReceivingFinished = 104,
        SnapShot_TransformDataToMountainsFormatAndShow = 105,
        SnapShot_DataReceiveFailed = 106,
        SnapShot_StopAcqusition = 107,
        Reconnect_AcceleratorChange = 108,

        SaveLogFileAs = 200,

        /// <summary>
        /// IdleMin and IdleMax alias the first and last idle states (1000 and 1002), so a new idle
        /// state must lie between them or these bounds must move.
        /// </summary>
        IdleMin = 1000,
        Idle_StartUpdateList = IdleMin,
        Idle_WaitForFinishingUpdateList = 1001,
        Idle_Connected = 1002,
        IdleMax = Idle_Connected,

        Quit = 9999,
        Error_Quit = -9999
    }
}
