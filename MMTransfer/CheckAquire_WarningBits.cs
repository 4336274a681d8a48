/*
 * Bit values describing acquisition-setting warnings.
 */
namespace MMTransfer
{
    public enum CheckAquire_WarningBits
    {
        OK = 0,
        /// <summary>
        /// 256 lies above every CheckAquire_ErrorBits value, the largest being 64.
        /// </summary>
        TriggerSourceG3Software = 1 << 8
    }
}
