// Part of the sensor SDK stand-in (see Zen.cs): the data and health messages that a sensor sends.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lmi3d.Zen;

namespace Lmi3d.GoSdk.Messages
{
    /// <summary>
    /// Message types that a simulated sensor delivers. A data set holds messages that are read by
    /// index. Image messages carry a header, and their values are copied into unmanaged memory that
    /// the finalizer frees. Stamp and health messages keep lists that are also read by index.
    /// </summary>
    public enum GoDataMessageType
    {
        Stamp = 0,
        STAMP = Stamp,
        Health = 1,
        Event = 2,
        UniformProfile = 3,
        UniformSurface = 4,
        SurfaceIntensity = 5
    }

    public enum GoEventType
    {
        ExposureBegin = 0,
        ExposureEnd = 1
    }

    public class GoDataSet : KObject
    {
        internal readonly List<KObject> m_Messages = new List<KObject>();

        public uint SenderId { get; internal set; }

        public long Count { get { return m_Messages.Count; } }

        public KObject Get(int iIndex)
        {
            return m_Messages[iIndex];
        }

        public KObject Get(uint iIndex)
        {
            return m_Messages[(int)iIndex];
        }
    }

    public class GoDataMsg : KObject
    {
        private IntPtr m_Data = IntPtr.Zero;

        public GoDataMessageType MessageType { get; internal set; }

        /// <summary>
        /// Unmanaged memory that holds the message's values, as the SDK hands them out; it lives
        /// as long as the message.
        /// </summary>
        public IntPtr Data { get { return m_Data; } }

        internal void SetData(short[] arrValues)
        {
            m_Data = Marshal.AllocHGlobal(arrValues.Length * sizeof(short));
            Marshal.Copy(arrValues, 0, m_Data, arrValues.Length);
        }

        internal void SetData(byte[] arrValues)
        {
            m_Data = Marshal.AllocHGlobal(arrValues.Length);
            Marshal.Copy(arrValues, 0, m_Data, arrValues.Length);
        }

        ~GoDataMsg()
        {
            if (m_Data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_Data);
            }
        }
    }

    public struct GoStamp
    {
        public ulong FrameIndex;
        public ulong Timestamp;
    }

    public class GoStampMsg : GoDataMsg
    {
        internal readonly List<GoStamp> m_Stamps = new List<GoStamp>();

        public long Count { get { return m_Stamps.Count; } }

        /// <summary>
        /// The stamp's timestamp alone.
        /// </summary>
        public UInt64 Get(int iIndex)
        {
            return m_Stamps[iIndex].Timestamp;
        }

        public GoStamp Get(uint iIndex)
        {
            return m_Stamps[(int)iIndex];
        }
    }

    public class GoEventMsg : GoDataMsg
    {
        public GoEventType EventType { get; internal set; }
    }

    /// <summary>
    /// Header of a surface or profile message: resolutions in nm, offsets in µm and exposure in
    /// µs, as the raw messages carry them.
    /// </summary>
    public class GoImageMsg : GoDataMsg
    {
        public long Width { get; internal set; }
        public long Length { get; internal set; }
        public long Exposure { get; internal set; }
        public long XResolution { get; internal set; }
        public long YResolution { get; internal set; }
        public long ZResolution { get; internal set; }
        public int XOffset { get; internal set; }
        public int YOffset { get; internal set; }
        public int ZOffset { get; internal set; }
    }

    public class GoUniformSurfaceMsg : GoImageMsg
    {
    }

    public class GoSurfaceIntensityMsg : GoImageMsg
    {
    }

    public class GoUniformProfileMsg : GoImageMsg
    {
        public long Count { get { return Length; } }
    }

    public struct GoIndicator
    {
        public uint id;
        public uint instance;
        public long value;
    }

    public class GoHealthMsg : GoDataMsg
    {
        internal readonly List<GoIndicator> m_Indicators = new List<GoIndicator>();

        public long Count { get { return m_Indicators.Count; } }

        public GoIndicator Get(int iIndex)
        {
            return m_Indicators[iIndex];
        }

        public GoIndicator Get(uint iIndex)
        {
            return m_Indicators[(int)iIndex];
        }
    }
}
