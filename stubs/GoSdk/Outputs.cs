// Part of the sensor SDK stand-in (see Zen.cs): a sensor's output settings, from its sensor file.
namespace Lmi3d.GoSdk.Outputs
{
    /// <summary>
    /// Output settings read from a sensor's configuration; GetEthernetAt ignores its index,
    /// wrapping the same settings.
    /// </summary>
    public enum GoEthernetProtocol
    {
        Gocator = 0,
        Modbus = 1,
        EthernetIp = 2,
        Ascii = 3
    }

    public class GoOutput
    {
        private readonly SensorConfig m_Config;

        internal GoOutput(SensorConfig Config)
        {
            m_Config = Config;
        }

        public long EthernetCount { get { return (long)m_Config.Number("ethernet.count"); } }

        public GoEthernet GetEthernetAt(int iIndex)
        {
            return new GoEthernet(m_Config);
        }
    }

    public class GoEthernet
    {
        private readonly SensorConfig m_Config;

        internal GoEthernet(SensorConfig Config)
        {
            m_Config = Config;
        }

        public GoEthernetProtocol Protocol { get { return m_Config.Enum("ethernet.protocol", GoEthernetProtocol.Gocator); } }

        public long GetSourceCount(GoOutputSource Source)
        {
            return m_Config.Outputs(Source) ? 1 : 0;
        }
    }
}
