// Part of the sensor SDK stand-in (see Zen.cs): the system, its sensors and the accelerator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Lmi3d.Zen;
using Lmi3d.Zen.Io;
using Lmi3d.GoSdk.Messages;
using Lmi3d.GoSdk.Outputs;

namespace Lmi3d.GoSdk
{
    /// <summary>
    /// Imitates the sensor SDK's system, sensors and accelerator, with sensors and their settings
    /// taken from a sensor file that each Refresh rereads, where the real SDK discovers sensors on
    /// the network. Every system keeps its own sensor objects, while per-id device state (state,
    /// runs, frame rate, listener, accelerator) sits in the first object made for that id and is
    /// reached through m_Device. Connect moves the device to Ready and opens a plain TCP listener
    /// that accepts only TransmitLimit requests. Start spawns a frame thread that builds stamp and
    /// profile or surface messages from the file's height rows and hands each frame to the data
    /// handlers of connected objects and their systems. A shared background thread, started by the
    /// first GoSystem, sends each connected sensor's file health indicators to its system's health
    /// handler.
    /// </summary>
    public enum GoState
    {
        Offline = 0,
        Online = 1,
        Incompatible = 2,
        Busy = 3,
        Unresponsive = 4,
        Ready = 5,
        Running = 6
    }

    /// <summary>
    /// The second name under which callers compare a sensor's state.
    /// </summary>
    public static class GoSensorState
    {
        public const GoState SENSOR_RUNNING = GoState.Running;
    }

    public enum GoFamily
    {
        TypeG1xxx = 1,
        TypeG2xxx = 2,
        TypeG3xxx = 3
    }

    public enum GoMode
    {
        Unknown = 0,
        Video = 1,
        Range = 2,
        Profile = 3,
        Surface = 4
    }

    public enum GoTriggerSource
    {
        Time = 0,
        Encoder = 1,
        Input = 2,
        Software = 3
    }

    public enum GoRole
    {
        MAIN = 0,
        BUDDY = 1
    }

    public enum GoOutputSource
    {
        Profile = 0,
        Surface = 1,
        Intensity = 2
    }

    public enum GoAcceleratorState
    {
        ACCELERATION_INACTIVE = 0,
        ACCELERATION_ACTIVE = 1
    }

    public enum GoHealthDiscrete
    {
        GocHealthProcessingDrops = 21000
    }

    public static class GoSdkLib
    {
        /// <summary>
        /// An empty body in this stub, where the real SDK's construct call sets up the library
        /// before any other SDK use.
        /// </summary>
        public static void Construct()
        {
        }
    }

    public struct GoAddressInfo
    {
        public KIpAddress Address;
        public KIpAddress Gateway;
        public KIpAddress Mask;
        public bool UseDhcp;
    }

    public class GoSensorStates
    {
        public bool IsAccelerator { get; internal set; }
    }

    public class GoAccelerationPortInfo
    {
        public int WebPort { get; internal set; }
    }

    public class GoSetup
    {
        private readonly GoSensor m_Sensor;

        internal GoSetup(GoSensor Sensor)
        {
            m_Sensor = Sensor;
        }

        private SensorConfig Config { get { return m_Sensor.m_Config; } }

        public GoMode ScanMode { get { return Config.Enum("scanmode", GoMode.Unknown); } }
        public GoTriggerSource TriggerSource { get { return Config.Enum("trigger", GoTriggerSource.Time); } }
        public bool UniformSpacingAvailable { get { return Config.Flag("uniformspacing.available"); } }
        public bool UniformSpacingEnabled { get { return Config.Flag("uniformspacing.enabled"); } }

        /// <summary>
        /// The file gives the first value; a value set here stays for the rest of the process.
        /// </summary>
        public double FrameRate
        {
            get { return m_Sensor.m_Device.m_dFrameRate > 0 ? m_Sensor.m_Device.m_dFrameRate : Config.Number("framerate"); }
            set { m_Sensor.m_Device.m_dFrameRate = value; }
        }

        public double GetActiveAreaWidthLimitMax(GoRole Role)
        {
            return Config.Number("activewidth");
        }

        public double GetTransformedDataRegionWidth(GoRole Role)
        {
            return Config.Number("regionwidth");
        }

        public double GetSpacingIntervalSystemValue(GoRole Role)
        {
            return Config.Number("spacing");
        }
    }

    public class GoTransform
    {
        private readonly SensorConfig m_Config;

        internal GoTransform(SensorConfig Config)
        {
            m_Config = Config;
        }

        /// <summary>
        /// "xtransform" lists the X offset of each role, main first; a missing role gives 0.
        /// </summary>
        public double GetX(GoRole Role)
        {
            string[] arrValues = m_Config.Text("xtransform", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return (int)Role < arrValues.Length ? double.Parse(arrValues[(int)Role], System.Globalization.CultureInfo.InvariantCulture) : 0;
        }
    }

    public class GoSystem : KObject
    {
        public delegate void DataFx(KObject data);

        // Each GoSystem has its own sensor objects and connections; the sensor's device state is
        // held by the first object made for its id, which s_Sensors keeps.
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<uint, GoSensor> s_Sensors = new Dictionary<uint, GoSensor>();
        private static readonly List<GoSystem> s_Systems = new List<GoSystem>();
        private static Thread s_HealthThread;

        private List<GoSensor> m_Sensors = new List<GoSensor>();
        private DataFx m_HealthFx;
        private DataFx m_DataFx;
        private bool m_bDataEnabled;

        public GoSystem()
        {
            lock (s_Lock)
            {
                s_Systems.Add(this);
                if (s_HealthThread == null)
                {
                    s_HealthThread = new Thread(HealthLoop) { IsBackground = true, Name = "GoSdk health" };
                    s_HealthThread.Start();
                }
            }
        }

        public KVersion SdkVersion()
        {
            SensorFile.Read();
            return SensorFile.SdkVersion;
        }

        public KVersion ProtocolVersion()
        {
            SensorFile.Read();
            return SensorFile.ProtocolVersion;
        }

        public void Refresh()
        {
            List<GoSensor> Sensors = new List<GoSensor>();
            lock (s_Lock)
            {
                foreach (SensorConfig Config in SensorFile.Read())
                {
                    GoSensor Sensor = m_Sensors.FirstOrDefault(s => s.Id == Config.Id);
                    if (Sensor == null)
                    {
                        GoSensor Device;
                        s_Sensors.TryGetValue(Config.Id, out Device);
                        Sensor = new GoSensor(Device);
                        s_Sensors[Config.Id] = Sensor.m_Device;
                    }
                    Sensor.m_Config = Sensor.m_Device.m_Config = Config;
                    Sensors.Add(Sensor);
                }
                m_Sensors = Sensors;
            }
        }

        public long SensorCount { get { return m_Sensors.Count; } }

        public GoSensor GetSensor(long iIndex)
        {
            return m_Sensors[(int)iIndex];
        }

        public GoSensor FindSensorById(uint Id)
        {
            GoSensor Sensor = m_Sensors.FirstOrDefault(s => s.Id == Id);
            if (Sensor == null)
            {
                throw new KException(KStatus.ErrorNotFound, "Sensor " + Id + " not found.");
            }
            return Sensor;
        }

        public void SetHealthHandler(DataFx Handler)
        {
            m_HealthFx = Handler;
        }

        public void SetDataHandler(DataFx Handler)
        {
            m_DataFx = Handler;
        }

        public void EnableData(bool bEnable)
        {
            m_bDataEnabled = bEnable;
        }

        /// <summary>
        /// Does nothing in this stub, unlike the real system, whose Cancel aborts sensor
        /// communication that is under way.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Disconnects this system's sensors; the system hears no more health or data.
        /// </summary>
        public void Disconnect()
        {
            lock (s_Lock)
            {
                s_Systems.Remove(this);
            }
            foreach (GoSensor Sensor in m_Sensors)
            {
                Sensor.Disconnect();
            }
        }

        /// <summary>
        /// A device's frame goes to each object connected to it, and to that object's system.
        /// </summary>
        internal static void SendData(GoSensor Device, GoDataSet DataSet)
        {
            foreach (GoSystem System in Systems())
            {
                foreach (GoSensor Sensor in System.m_Sensors.Where(s => s.m_Device == Device && s.IsConnected()))
                {
                    if (Sensor.m_bDataEnabled && Sensor.m_DataFx != null)
                    {
                        Call(() => Sensor.m_DataFx(DataSet));
                    }
                    if (System.m_bDataEnabled && System.m_DataFx != null)
                    {
                        Call(() => System.m_DataFx(DataSet));
                    }
                }
            }
        }

        private static List<GoSystem> Systems()
        {
            lock (s_Lock)
            {
                return s_Systems.ToList();
            }
        }

        /// <summary>
        /// A callback that throws must not end the stand-in's device threads.
        /// </summary>
        internal static void Call(Action Callback)
        {
            try
            {
                Callback();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GoSdk stand-in: callback failed: " + e.Message);
            }
        }

        /// <summary>
        /// About once a second, each sensor sends the health indicators that the sensor file gives
        /// at that moment to each system that it is connected through.
        /// </summary>
        private static void HealthLoop()
        {
            while (true)
            {
                Thread.Sleep(1000);
                List<SensorConfig> Configs;
                try
                {
                    Configs = SensorFile.Read();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GoSdk stand-in: sensor file: " + e.Message);
                    continue;
                }
                foreach (GoSystem System in Systems())
                foreach (GoSensor Sensor in System.m_Sensors.Where(s => s.IsConnected()))
                {
                    SensorConfig Config = Configs.FirstOrDefault(c => c.Id == Sensor.Id);
                    if (Config == null)
                    {
                        continue;
                    }
                    GoHealthMsg Msg = new GoHealthMsg { MessageType = GoDataMessageType.Health };
                    Msg.m_Indicators.AddRange(Config.Health());
                    GoDataSet DataSet = new GoDataSet { SenderId = Sensor.Id };
                    DataSet.m_Messages.Add(Msg);
                    if (System.m_HealthFx != null)
                    {
                        Call(() => System.m_HealthFx(DataSet));
                    }
                }
            }
        }
    }

    public class GoSensor : KObject
    {
        public delegate void DataFx(GoDataSet data);

        internal SensorConfig m_Config;
        // The object that holds the device's state (frame rate, state, runs, web interface,
        // accelerator), shared by the objects of every system; the first one holds its own.
        internal readonly GoSensor m_Device;
        private int m_iConnections;
        private bool m_bConnected;
        internal double m_dFrameRate;
        private readonly object m_Lock = new object();
        private GoState m_State = GoState.Online;
        internal bool m_bDataEnabled;
        internal DataFx m_DataFx;
        private int m_iRun;
        private SemaphoreSlim m_Triggers;
        private ulong m_iFrameIndex;
        private TcpListener m_WebListener;
        internal GoAccelerator m_Accelerator;

        internal GoSensor(GoSensor Device)
        {
            m_Device = Device ?? this;
        }

        public uint Id { get { return m_Config.Id; } }
        public string Model { get { return m_Config.Text("model", ""); } }
        public GoFamily Family { get { return (GoFamily)Enum.Parse(typeof(GoFamily), "Type" + m_Config.Text("family", "G1xxx"), true); } }
        public KVersion FirmwareVersion { get { return KVersion.Parse(m_Config.Text("firmware", "0.0.0.0")); } }
        public KVersion ProtocolVersion { get { return KVersion.Parse(m_Config.Text("protocol", "0.0.0.0")); } }
        public GoSetup Setup { get { return new GoSetup(this); } }
        public GoTransform Transform { get { return new GoTransform(m_Config); } }
        public GoOutput Output { get { return new GoOutput(m_Config); } }
        public GoSensorStates States { get { return new GoSensorStates { IsAccelerator = m_Config.Flag("externalaccelerator") }; } }
        public GoAccelerationPortInfo AccelerationPortInfo { get { return new GoAccelerationPortInfo { WebPort = WebPort }; } }

        /// <summary>
        /// Active when the file says so, or while an accelerator that runs has this sensor.
        /// </summary>
        public GoAcceleratorState AccelerationState
        {
            get
            {
                bool bActive = m_Config.Flag("accelerator") || (m_Device.m_Accelerator != null && m_Device.m_Accelerator.IsRunning);
                return bActive ? GoAcceleratorState.ACCELERATION_ACTIVE : GoAcceleratorState.ACCELERATION_INACTIVE;
            }
        }

        private int WebPort { get { return (int)m_Config.Number("webport"); } }

        /// <summary>
        /// Until it is connected through this system, a sensor shows the state that the file gives it.
        /// </summary>
        public GoState State
        {
            get
            {
                lock (m_Device.m_Lock)
                {
                    return m_bConnected ? m_Device.m_State : m_Config.Enum("state", GoState.Online);
                }
            }
        }

        public bool IsCompatible()
        {
            return ProtocolVersion == SensorFile.ProtocolVersion;
        }

        public GoAddressInfo Address()
        {
            // The stand-in's sensors sit on the loopback network.
            return new GoAddressInfo
            {
                Address = KIpAddress.Parse(m_Config.Text("address", "127.0.0.1")),
                Gateway = KIpAddress.Parse("0.0.0.0"),
                Mask = KIpAddress.Parse("255.0.0.0"),
                UseDhcp = false
            };
        }

        public long BuddiesCount()
        {
            return (long)m_Config.Number("buddies");
        }

        public bool IsConnected()
        {
            GoState State = this.State;
            return State == GoState.Ready || State == GoState.Running;
        }

        /// <summary>
        /// The device goes Ready and opens its web interface on its first connection; it goes
        /// Online again when its last connection ends.
        /// </summary>
        public void Connect()
        {
            lock (m_Device.m_Lock)
            {
                if (m_bConnected)
                {
                    return;
                }
                if (m_Config.Enum("state", GoState.Online) != GoState.Online)
                {
                    throw new KException(KStatus.ErrorState, "Sensor " + Id + " is not online.");
                }
                m_bConnected = true;
                if (m_Device.m_iConnections++ > 0)
                {
                    return;
                }
                m_Device.m_State = GoState.Ready;
                m_Device.StartWebInterface();
            }
        }

        public void Disconnect()
        {
            lock (m_Device.m_Lock)
            {
                if (!m_bConnected)
                {
                    return;
                }
                m_bConnected = false;
                if (--m_Device.m_iConnections > 0)
                {
                    return;
                }
                m_Device.m_iRun++;
                m_Device.m_State = GoState.Online;
                if (m_Device.m_WebListener != null)
                {
                    m_Device.m_WebListener.Stop();
                    m_Device.m_WebListener = null;
                }
            }
        }

        public void Refresh()
        {
            SensorConfig Config = SensorFile.Read().FirstOrDefault(c => c.Id == Id);
            if (Config != null)
            {
                m_Config = m_Device.m_Config = Config;
            }
        }

        public void EnableData(bool bEnable)
        {
            m_bDataEnabled = bEnable;
        }

        public void SetDataHandler(DataFx Handler)
        {
            m_DataFx = Handler;
        }

        public void Flush()
        {
        }

        /// <summary>
        /// Frames run on a thread of their own; with a software trigger each Trigger releases one
        /// frame, otherwise frames follow at the frame rate.
        /// </summary>
        public void Start()
        {
            if (m_Device != this)
            {
                m_Device.Start();
                return;
            }
            lock (m_Lock)
            {
                if (m_State != GoState.Ready && m_State != GoState.Running)
                {
                    throw new KException(KStatus.ErrorState, "Sensor " + Id + " is not connected.");
                }
                int iRun = ++m_iRun;
                SemaphoreSlim Triggers = new SemaphoreSlim(0);
                m_Triggers = Triggers;
                m_State = GoState.Running;
                new Thread(() => RunFrames(iRun, Triggers)) { IsBackground = true, Name = "GoSdk frames" }.Start();
            }
        }

        /// <summary>
        /// Does not wait for the frame thread, so it may be called from a data callback.
        /// </summary>
        public void Stop()
        {
            if (m_Device != this)
            {
                m_Device.Stop();
                return;
            }
            lock (m_Lock)
            {
                if (m_State == GoState.Running)
                {
                    m_iRun++;
                    m_State = GoState.Ready;
                }
            }
        }

        public void Trigger()
        {
            if (m_Device != this)
            {
                m_Device.Trigger();
                return;
            }
            lock (m_Lock)
            {
                if (m_State == GoState.Running)
                {
                    m_Triggers.Release();
                }
            }
        }

        internal void GoOnline()
        {
            Disconnect();
        }

        private bool IsRun(int iRun)
        {
            lock (m_Lock)
            {
                return iRun == m_iRun && m_State == GoState.Running;
            }
        }

        private void RunFrames(int iRun, SemaphoreSlim Triggers)
        {
            while (IsRun(iRun))
            {
                if (Setup.TriggerSource == GoTriggerSource.Software && !Triggers.Wait(100))
                {
                    continue;
                }
                double dFrameRate = Setup.FrameRate;
                Thread.Sleep(dFrameRate > 0 ? Math.Max(1, (int)(1000 / dFrameRate)) : 1000);
                if (!IsRun(iRun))
                {
                    return;
                }
                GoSystem.SendData(this, MakeFrame(dFrameRate));
            }
        }

        private GoDataSet MakeFrame(double dFrameRate)
        {
            GoDataSet DataSet = new GoDataSet { SenderId = Id };
            ulong iFrame = m_iFrameIndex++;
            GoStampMsg Stamp = new GoStampMsg { MessageType = GoDataMessageType.Stamp };
            Stamp.m_Stamps.Add(new GoStamp { FrameIndex = iFrame, Timestamp = (ulong)(iFrame * 1000000 / Math.Max(dFrameRate, 1)) });
            DataSet.m_Messages.Add(Stamp);

            short[][] arrHeights = m_Config.Heights;
            if (arrHeights.Length == 0)
            {
                return DataSet;
            }
            GoMode Mode = Setup.ScanMode;
            if (Mode == GoMode.Surface && m_Config.Outputs(GoOutputSource.Surface))
            {
                GoUniformSurfaceMsg Surface = Header(new GoUniformSurfaceMsg { MessageType = GoDataMessageType.UniformSurface }, arrHeights.Length);
                Surface.SetData(arrHeights.SelectMany(r => r).ToArray());
                DataSet.m_Messages.Add(Surface);
                byte[][] arrIntensity = m_Config.Intensity;
                if (m_Config.Outputs(GoOutputSource.Intensity) && arrIntensity.Length > 0)
                {
                    GoSurfaceIntensityMsg Intensity = Header(new GoSurfaceIntensityMsg { MessageType = GoDataMessageType.SurfaceIntensity }, arrIntensity.Length);
                    Intensity.Width = arrIntensity[0].Length;
                    Intensity.SetData(arrIntensity.SelectMany(r => r).ToArray());
                    DataSet.m_Messages.Add(Intensity);
                }
            }
            else if (Mode == GoMode.Profile && m_Config.Outputs(GoOutputSource.Profile))
            {
                GoUniformProfileMsg Profile = Header(new GoUniformProfileMsg { MessageType = GoDataMessageType.UniformProfile }, 1);
                Profile.SetData(arrHeights[(int)(iFrame % (ulong)arrHeights.Length)]);
                DataSet.m_Messages.Add(Profile);
            }
            return DataSet;
        }

        private T Header<T>(T Msg, long iLength) where T : GoImageMsg
        {
            Msg.Width = m_Config.Heights[0].Length;
            Msg.Length = iLength;
            Msg.Exposure = (long)m_Config.Number("exposure");
            Msg.XResolution = (long)m_Config.Number("xresolution");
            Msg.YResolution = (long)m_Config.Number("yresolution");
            Msg.ZResolution = (long)m_Config.Number("zresolution");
            Msg.XOffset = (int)m_Config.Number("xoffset");
            Msg.YOffset = (int)m_Config.Number("yoffset");
            Msg.ZOffset = (int)m_Config.Number("zoffset");
            return Msg;
        }

        /// <summary>
        /// The sensor's web interface: GET /variables.cgi?set=TransmitLimit&amp;value=N keeps N
        /// and prints "TransmitLimit=N". It listens on the file's web port, else on 80.
        /// </summary>
        private void StartWebInterface()
        {
            try
            {
                int iPort = WebPort > 0 ? WebPort : 80;
                m_WebListener = new TcpListener(IPAddress.Parse(m_Config.Text("address", "127.0.0.1")), iPort);
                m_WebListener.Start();
                TcpListener Listener = m_WebListener;
                new Thread(() => ServeWeb(Listener)) { IsBackground = true, Name = "GoSdk web" }.Start();
            }
            catch (SocketException e)
            {
                m_WebListener = null;
                Console.Error.WriteLine("GoSdk stand-in: web interface of sensor " + Id + ": " + e.Message);
            }
        }

        internal int TransmitLimit { get; private set; }

        private void ServeWeb(TcpListener Listener)
        {
            while (true)
            {
                TcpClient Client;
                try
                {
                    Client = Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped by Disconnect.
                    return;
                }
                using (Client)
                using (NetworkStream Stream = Client.GetStream())
                {
                    try
                    {
                        string stRequest = new System.IO.StreamReader(Stream, Encoding.ASCII).ReadLine() ?? "";
                        Match Set = Regex.Match(stRequest, @"^GET /variables\.cgi\?set=(\w+)&value=(-?\d+)");
                        string stStatus = "404 Not Found";
                        if (Set.Success && Set.Groups[1].Value == "TransmitLimit")
                        {
                            TransmitLimit = int.Parse(Set.Groups[2].Value);
                            Console.WriteLine("TransmitLimit=" + TransmitLimit);
                            stStatus = "200 OK";
                        }
                        byte[] arrAnswer = Encoding.ASCII.GetBytes("HTTP/1.1 " + stStatus + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        Stream.Write(arrAnswer, 0, arrAnswer.Length);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("GoSdk stand-in: web request: " + e.Message);
                    }
                }
            }
        }
    }

    public class GoAccelerator
    {
        private readonly HashSet<GoSensor> m_Attached = new HashSet<GoSensor>();

        public bool IsRunning { get; private set; }

        /// <summary>
        /// An attached sensor goes Online until it is connected again, now through the accelerator.
        /// </summary>
        public void Attach(GoSensor Sensor)
        {
            m_Attached.Add(Sensor);
            Sensor.m_Device.m_Accelerator = this;
            Sensor.GoOnline();
        }

        public void Detach(GoSensor Sensor)
        {
            m_Attached.Remove(Sensor);
            Sensor.m_Device.m_Accelerator = null;
        }

        public bool IsAttached(GoSensor Sensor)
        {
            return m_Attached.Contains(Sensor);
        }

        /// <summary>
        /// Only sets a flag in this stub, where the real accelerator starts its processing service;
        /// here the flag only makes AccelerationState report active for a sensor attached to this
        /// accelerator.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }
    }
}
