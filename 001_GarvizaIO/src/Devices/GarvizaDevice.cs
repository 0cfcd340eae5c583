using System.Collections.Generic;
using System.Xml.Serialization;
using Garviza.IO.Communication;
using Garviza.IO.Measurement.OldMeasurement;

namespace Garviza.IO.Devices
{
    /// <summary>
    /// A device on the bus: its address and the protocol that reaches it.
    /// </summary>
    public class GarvizaDevice
    {
        protected byte address;
        protected GarvizaProtocol garvizaCom;

        public byte Address
        {
            get { return address; }
            set { address = value; }
        }

        [XmlIgnore]
        public GarvizaProtocol GarvizaCom
        {
            get { return garvizaCom; }
            set { garvizaCom = value; }
        }
    }

    /// <summary>
    /// A device as a measurement sees it.
    /// </summary>
    public interface IDevice
    {
        string ID { get; }
        string Name { get; }
        bool Online { get; set; }
        List<IConnection> Connections { get; }
        void prepareXmlSerialisation();
        void finishXmlDeserialisation();
    }

    public delegate void DeviceDelegate(Device d);
}
