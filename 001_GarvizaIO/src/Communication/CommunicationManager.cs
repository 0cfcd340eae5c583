/*
 * Keeps one shared registry that maps serial port names and "ip:port" keys to GarvizaProtocol
 * objects, building the serial or TCP communication objects beneath them on demand. The private
 * constructor creates a protocol for every port name that ComPorts reports, then applies timeouts
 * to the cached communication objects. GetKpProtocol(name) is the public entry point: a name
 * containing a colon goes down the TCP path, anything else down the serial path, and results are
 * cached by that name. UpdateComPorts reconciles the cached serial ports with the ones the system
 * reports now.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Garviza.IO.Communication
{
    public class CommunicationManager
    {
        private static CommunicationManager _instance;
        /// <summary>
        /// Keyed by serial port name or by "ip:port"; a key's protocol is reused once stored.
        /// </summary>
        private readonly Dictionary<string, GarvizaProtocol> _garvizaProtocols;
        /// <summary>
        /// Communication objects are shared per port name, so several protocols can wrap the same
        /// SerialCommunication.
        /// </summary>
        private readonly Dictionary<string, SerialCommunication> _comPorts;
        private readonly Dictionary<string, TcpCommunication> _tcpPorts;

        /// <summary>
        /// 单例
        /// </summary>
        public static CommunicationManager Instance
        {
            get { return _instance ?? (_instance = new CommunicationManager()); }
        }
        /***************************************************** 属性 **********************************************/

        private Dictionary<string, TcpCommunication> TcpPorts
        {
            get { return _tcpPorts; }
        }

        /***************************************************** 方法 **********************************************/

        /// <summary>
        /// 私有构造
        /// </summary>
        private CommunicationManager()
        {
            _garvizaProtocols = new Dictionary<string, GarvizaProtocol>();
            _comPorts = new Dictionary<string, SerialCommunication>();
            _tcpPorts = new Dictionary<string, TcpCommunication>();

            // Runs before InitCommunication, so the serial ports this loop creates already exist
            // when timeouts are applied.
            foreach (var name in (new ComPorts()).Names)
            {
                _garvizaProtocols.Add(name, CreateSerialKpProtocol(name));
            }

            // Only serial ports are cached at this point, because _tcpPorts is filled solely
            // through GetKpProtocol(ip, port).
            InitCommunication();
        }

        /// <summary>
        /// 初始化通讯
        /// </summary>
        private void InitCommunication()
        {
            foreach (SerialCommunication objCom in _comPorts.Values)
            {
                objCom.setConfig("readtimeout", 300);
                objCom.setConfig("writetimeout", 300);
            }
            foreach (TcpCommunication objCom in TcpPorts.Values)
            {
                objCom.setConfig("readtimeout", 5000);
                objCom.setConfig("writetimeout", 5000);
            }
        }

        /// <summary>
        /// 根据IP和端口号获取通讯协议
        /// </summary>
        private GarvizaProtocol GetKpProtocol(string ip, int port)
        {
            // A call with ip "host" and port 502 gives the key "host:502", the same format
            // CreateTcpKpProtocol uses.
            var ipPortKey = string.Format("{0}:{1}", ip, port);
            if (!_garvizaProtocols.ContainsKey(ipPortKey))
            {
                _garvizaProtocols.Add(ipPortKey, CreateTcpKpProtocol(ip, port));
            }
            return _garvizaProtocols[ipPortKey];
        }

        /// <summary>
        /// 根据串口名或IP获取对应通讯协议
        /// </summary>
        public GarvizaProtocol GetKpProtocol(string name)
        {
            // An empty or null name yields null.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (name.Contains(":"))
            {
                // Only the text before and after the first colon is used; if the second part is
                // not an integer, TryParse leaves port at 0 and the key becomes "ip:0".
                var arr = name.Split(':');
                int port;
                int.TryParse(arr[1], out port);
                return GetKpProtocol(arr[0], port);
            }
            else
            {
                if (_garvizaProtocols.ContainsKey(name))
                {
                    return _garvizaProtocols[name];
                }

                var kp = CreateSerialKpProtocol(name);

                if (kp == null)
                {
                    // Falls back to the first cached protocol, in enumeration order, whose
                    // Com.Name contains "COM".
                    foreach (var creator in _garvizaProtocols.Values)
                    {
                        if (creator.Com.Name.Contains("COM")) 
                            return creator;
                    }
                }

                _garvizaProtocols.Add(name, kp);
            }
            return _garvizaProtocols[name];
        }

        /// <summary>
        /// 创建TCP协议
        /// </summary>
        private GarvizaProtocol CreateTcpKpProtocol(string ip, int port)
        {
            var ipPortKey = string.Format("{0}:{1}", ip, port);
            if (!_tcpPorts.ContainsKey(ipPortKey))
            {
                var tcpCommunication = new TcpCommunication(ip, port);
                tcpCommunication.setConfig("readtimeout", 5000);
                tcpCommunication.setConfig("writetimeout", 5000);

                _tcpPorts.Add(ipPortKey, tcpCommunication);
            }

            // Each call wraps the shared TcpCommunication in a new GarvizaProtocol; the caching in
            // GetKpProtocol keeps this to one per key.
            return new GarvizaProtocol(_tcpPorts[ipPortKey]);
        }

        /// <summary>
        /// 创建通讯协议
        /// </summary>
        private GarvizaProtocol CreateSerialKpProtocol(string comport)
        {
            // An existing entry is reused, so a port opened twice shares one SerialCommunication.
            if (_comPorts.ContainsKey(comport))
            {
                return new GarvizaProtocol(_comPorts[comport]);
            }

            var com = CreateComPort(comport);
            if (com == null)
            {
                return null;
            }

            var objCom = new SerialCommunication(com);
            if (!_comPorts.ContainsKey(comport))
            {
                _comPorts.Add(comport, objCom);
            }
            return new GarvizaProtocol(_comPorts[comport]);
        }

        /// <summary>
        /// 创建串口通讯
        /// </summary>
        private SerialPort CreateComPort(string comPort)
        {
            // Opens at 9600 baud, 8 data bits, no parity, one stop bit, with DTR and RTS asserted
            // and the same 300 ms timeouts that InitCommunication sets.
            return new SerialPort(comPort, 9600, Parity.None, 8, StopBits.One)
            {
                DtrEnable = true,
                RtsEnable = true,
                ReadTimeout = 300,
                WriteTimeout = 300
            };
        }

        /// <summary>
        /// 更新串口号
        /// </summary>
        public Dictionary<string, List<string>> UpdateComPorts()
        {
            var remove = new List<string>();
            var result = new Dictionary<String, List<string>>()
            {
                {"add", new List<string>()},
                {"remove", new List<string>()}
            };
            // Starts with every cached port marked for removal; each port the system still reports
            // is taken off this list, so what remains has disappeared.
            remove.AddRange(_comPorts.Keys);
            // With COM1 and COM3 cached and the system reporting COM1 and COM4, the result is add
            // [COM4] and remove [COM3].
            foreach (var comport in SerialPort.GetPortNames())
            {
                if (_comPorts.ContainsKey(comport))
                {
                    remove.Remove(comport);
                }
                else
                {
                    // No protocol is created here; a later GetKpProtocol for this name reaches
                    // CreateSerialKpProtocol, which then finds and wraps this entry.
                    _comPorts.Add(comport, new SerialCommunication(CreateComPort(comport)));
                    result["add"].Add(comport);
                }
            }

            foreach (var comPort in remove)
            {
                // Only _comPorts changes here. Protocols already cached in _garvizaProtocols keep
                // the communication object they were built with.
                _comPorts.Remove(comPort);
                result["remove"].Add(comPort);
            }
            return result;
        }
    }
}
