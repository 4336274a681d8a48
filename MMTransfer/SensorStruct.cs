using Lmi3d.GoSdk;
using Lmi3d.Zen;
using Lmi3d.Zen.Io;

namespace MMTransfer
{
    public class SensorStruct
    {
        public bool m_bInit;
        public GoSensor m_Sensor;
        public K32u m_SerialNumber;
        public KVersion m_FirmwareVersion;
        public KVersion m_ProtocolVersion;
        public KBool m_ProtocolCompatibleWithSDK;
        public GoAddressInfo m_AdressInfo;
        public string m_Model;

        public bool m_bAcceleratedExternal;

        public SensorStruct()
        {
            m_bInit = false;
            m_Sensor = null;
            m_SerialNumber = 0;
            m_FirmwareVersion = KVersion.Parse("0.0.0.0");
            m_ProtocolVersion = KVersion.Parse("0.0.0.0");
            m_ProtocolCompatibleWithSDK = false;
            m_AdressInfo.Address = KIpAddress.Parse("0.0.0.0");
            m_AdressInfo.Gateway = KIpAddress.Parse("0.0.0.0");
            m_AdressInfo.Mask = KIpAddress.Parse("0.0.0.0");
            m_AdressInfo.UseDhcp = false;
            m_Model = "";
            m_bAcceleratedExternal = false;
        }

        /// <summary>
        /// The finalizer only runs Clear, which resets fields and drops the m_Sensor reference
        /// without calling anything on the sensor.
        /// </summary>
        ~SensorStruct()
        {
            Clear();
        }

        public void Clear()
        {
            m_bInit = false;
            m_Sensor = null;
            m_SerialNumber = 0;
            m_FirmwareVersion = KVersion.Parse("0.0.0.0");
            m_ProtocolVersion = KVersion.Parse("0.0.0.0");
            m_ProtocolCompatibleWithSDK = false;
            m_AdressInfo.Address = KIpAddress.Parse("0.0.0.0");
            m_AdressInfo.Gateway = KIpAddress.Parse("0.0.0.0");
            m_AdressInfo.Mask = KIpAddress.Parse("0.0.0.0");
            m_AdressInfo.UseDhcp = false;
            m_Model = "";
        }

        /// <summary>
        /// The m_Sensor reference is copied, not duplicated, so afterwards both instances refer to
        /// the same GoSensor object.
        /// </summary>
        public void Assign(SensorStruct Source)
        {
            m_bInit = Source.m_bInit;
            m_Sensor = Source.m_Sensor;
            m_SerialNumber = Source.m_SerialNumber;
            m_FirmwareVersion = Source.m_FirmwareVersion;
            m_ProtocolVersion = Source.m_ProtocolVersion;
            m_ProtocolCompatibleWithSDK = Source.m_ProtocolCompatibleWithSDK;
            m_AdressInfo = Source.m_AdressInfo;
            m_Model = Source.m_Model;
            m_bAcceleratedExternal = Source.m_bAcceleratedExternal;
        }

    }
}
