/*
 * Gives the cause of a failure, paired in ErrorInfo with the FuncErrorCode of the failing
 * function.
 */
namespace MMTransfer
{
    public enum SubErrorCode
    {
        Ok = 0,
        OtherInstanceExists = -1,
        MountainsNotInstalled = -2,
        Alloc = -3,
        NoInit = -4,
        IndexOutOfRange = -5,
        SerialNotPresent = -6,
        ConnectedSensorExists = -7,
        NoSensorConnected = -8,
        NotRunning = -9,
        UpdateListIsRunning = -10,
        NoData = -11,
        CopyData = -12,
        UniformSpacingNotAvailable = -13,
        TimeOut = -14,
        InvalidSettings = -15,

        /// <summary>
        /// Exception-related causes sit in the separate -9993 to -9999 block, away from the
        /// ordinary causes from -1 to -15, with Exception at -9999 as the general case.
        /// </summary>
        ExceptionFlush = -9993,
        ExceptionAccessViolationStartAccelerator = -9994,
        ExceptionAccessViolationConnect = -9995,
        ExceptionAccessViolationAttachAccelerator = -9996,
        ExceptionAccessViolationDisconnect = -9997,
        ExceptionAccessViolation = -9998,
        Exception = -9999,
    }
}
