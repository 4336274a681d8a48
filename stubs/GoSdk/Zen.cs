// Stand-in for the sensor maker's .NET SDK (Lmi3d.Zen, Lmi3d.Zen.Io, Lmi3d.GoSdk and its
// Messages and Outputs namespaces). No registry serves the SDK and its sensors are devices, so
// this library holds only the members that the program calls and simulates the sensors described
// in the file that the environment variable GOSDK_SENSORS names (see SensorFile.cs).
using System;
using System.Net;

namespace Lmi3d.Zen
{
    /// <summary>
    /// Core SDK types cut down to what the program uses. KVersion parses up to four dot-separated
    /// integers, leaves missing parts at zero, and compares versions by their formatted text. K32u
    /// and KBool wrap a value with implicit conversions, and KIpAddress wraps IPAddress.
    /// </summary>
    public static class KApiLib
    {
        // The stand-in has no native library to load.
        public static void Construct()
        {
        }
    }

    public class KObject
    {
    }

    public enum KStatus
    {
        Ok = 1,
        Error = 0,
        ErrorNotFound = -999,
        ErrorState = -998,
        ErrorParameter = -997
    }

    public class KException : Exception
    {
        public KStatus Status { get; private set; }

        public KException(KStatus status, string message) : base(message)
        {
            Status = status;
        }
    }

    public class KVersion
    {
        private readonly int[] m_arrParts = new int[4];

        public static KVersion Parse(string stVersion)
        {
            KVersion Version = new KVersion();
            string[] arrParts = stVersion.Split('.');
            if (arrParts.Length > 4)
            {
                throw new KException(KStatus.ErrorParameter, "Invalid version: " + stVersion);
            }
            for (int i = 0; i < arrParts.Length; i++)
            {
                Version.m_arrParts[i] = int.Parse(arrParts[i]);
            }
            return Version;
        }

        public string Format()
        {
            return string.Join(".", m_arrParts);
        }

        public override string ToString()
        {
            return Format();
        }

        public override bool Equals(object obj)
        {
            KVersion Other = obj as KVersion;
            return !ReferenceEquals(Other, null) && Format() == Other.Format();
        }

        public override int GetHashCode()
        {
            return Format().GetHashCode();
        }

        public static bool operator ==(KVersion a, KVersion b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(KVersion a, KVersion b)
        {
            return !(a == b);
        }
    }

    public struct K32u
    {
        public uint Value { get; set; }

        public K32u(uint value)
        {
            Value = value;
        }

        public static implicit operator K32u(int value)
        {
            return new K32u((uint)value);
        }

        public static implicit operator K32u(uint value)
        {
            return new K32u(value);
        }

        public static bool operator ==(K32u a, K32u b)
        {
            return a.Value == b.Value;
        }

        public static bool operator !=(K32u a, K32u b)
        {
            return a.Value != b.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is K32u && ((K32u)obj).Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public struct KBool
    {
        private bool m_bValue;

        public static implicit operator KBool(bool value)
        {
            return new KBool { m_bValue = value };
        }

        public static implicit operator bool(KBool value)
        {
            return value.m_bValue;
        }

        public override string ToString()
        {
            return m_bValue.ToString();
        }
    }
}

namespace Lmi3d.Zen.Io
{
    public class KIpAddress
    {
        private IPAddress m_Address;

        public static KIpAddress Parse(string stAddress)
        {
            return new KIpAddress { m_Address = IPAddress.Parse(stAddress) };
        }

        public override string ToString()
        {
            return m_Address.ToString();
        }
    }
}
