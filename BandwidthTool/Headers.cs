/// <summary>
/// Groups fixed header and field sizes with unit conversion factors as shared compile-time
/// constants.
/// </summary>
public class Headers
{
    public const int GDPHEADER_SIZE = 6;
    public const int STAMP_SIZE = 62;
    public const int UNIFORM_PROFILE_LEADINGFILED_SIZE = 48;
    public const int UNIFORM_PROFILE_SIZE = 2;
    public const int ETHERNET_FRAME_HEADER_SIZE = 52;
    public const int TCP_HEADER_SIZE = 120;
    public const int BYTES_TO_BITS = 8;
    /// <summary>
    /// Dividing bits per second by this gives decimal megabits per second.
    /// </summary>
    public const int BPS_TO_MBPS = 1000000;

}
