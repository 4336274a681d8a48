/*
 * Bit values describing acquisition-setting errors.
 */
namespace MMTransfer
{
    public enum CheckAquire_ErrorBits
    {
        /// <summary>
        /// Each value is a distinct power of two, so UniformSpacing|OutputSurface gives 36.
        /// </summary>
        OK = 0,
        ScanModeSurface = 1,
        ScanModeProfileSurface = 2,
        UniformSpacing = 4,
        OutputGocator = 16,
        OutputSurface = 32,
        OutputProfile = 64
    }
}
