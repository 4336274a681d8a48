namespace MMTransfer
{
    /// <summary>
    /// Holds one point as two signed 16-bit values, each from -32768 to 32767.
    /// </summary>
    public struct GoPoints
    {
        public short x;
        public short y;
    }
}
