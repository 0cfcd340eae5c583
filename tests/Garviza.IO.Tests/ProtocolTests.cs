/*
 * Exercises the Garviza request layer against DemoBus, which serves device memory files such as
 * DemoLeoRecordMemory.txt either as an in-process device or over a local TCP port. Raw requests
 * check answer bytes, state the demo device keeps, and failures. The typed F-calls go through
 * GarvizaProtocol and CommunicationManager. The last test checks that a TcpCommunication
 * connection stays open while any owner object holds it.
 */
using System;
using System.IO;
using Garviza.IO.Communication;
using Garviza.IO.Communication.Exceptions;
using Xunit;

namespace Garviza.IO.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Alias so each assertion reads as address, function, data and expected answer length; a
        /// length of 0 means no answer bytes are expected, as the write in the second test shows.
        /// </summary>
        private static byte[] Request(MitaTix.Shared.Entities.Communication.ICommunication com, byte address,
            byte function, byte[] data, int length) => GarvizaProtocol.Request(com, address, function, data, length);

        [Fact]
        public void DemoDeviceAnswersIdentificationSerialBlockAndValue()
        {
            var demo = DemoBus.Device("DemoLeoRecordMemory.txt");

            // Address 250 is answered by the demo device even though it sits at address 1, as
            // F48(250) and F66(250, 0) in the TCP test also show.
            Assert.Equal(new byte[] { 0x0A, 0x02, 0x07, 0x0A }, Request(demo, 250, 48, null, 4));
            // These four bytes read big-endian as 0x0001E240, which is 123456, the value F69(1)
            // returns in the TCP test.
            Assert.Equal(new byte[] { 0x00, 0x01, 0xE2, 0x40 }, Request(demo, 1, 69, null, 4));
            Assert.Equal(new byte[] { 0x0A, 0, 0, 0, 0 }, Request(demo, 1, 100, new byte[] { 2 }, 5));
            // This is the same channel 1 value that F73(1, 1) reads as 1.013 in the TCP test.
            Assert.Equal(new byte[] { 0x3F, 0x81, 0xA9, 0xFC }, Request(demo, 1, 73, new byte[] { 1 }, 4));
        }

        [Fact]
        public void DemoDeviceKeepsWrittenValuesAndNewAddress()
        {
            var demo = DemoBus.Device("DemoLeoRecordMemory.txt");

            // Function 31 writes four bytes to register 0x41 and expects no answer data. Function
            // 30 then reads them back unchanged, so the demo device keeps writes in memory.
            Assert.Empty(Request(demo, 1, 31, new byte[] { 0x41, 0x3F, 0x80, 0, 1 }, 0));
            Assert.Equal(new byte[] { 0x3F, 0x80, 0, 1 }, Request(demo, 1, 30, new byte[] { 0x41 }, 4));

            // Function 66 with data 7 moves the device to address 7 and answers with that address.
            // After that the device is reached only at 7, and address 1 goes unanswered.
            Assert.Equal(7, Request(demo, 1, 66, new byte[] { 7 }, 1)[0]);
            Assert.Equal(7, Request(demo, 7, 66, new byte[] { 0 }, 1)[0]);
            Assert.Throws<TimeoutException>(() => Request(demo, 1, 48, null, 4));
        }

        [Fact]
        public void UnknownRegisterGivesDeviceError()
        {
            var demo = DemoBus.Device("DemoLeoRecordMemory.txt");

            // An unknown register makes the device answer with an error instead of data. That
            // error surfaces as GarvizaDeviceException carrying code 1.
            var ex = Assert.Throws<GarvizaDeviceException>(() => Request(demo, 1, 30, new byte[] { 0xEE }, 4));
            Assert.Equal(1, ex.ErrorCode);
        }

        [Fact]
        public void NoAnswerIsTimeout()
        {
            var demo = DemoBus.Device("DemoLeoRecordMemory.txt");

            // No device sits at address 9, so the request ends in TimeoutException rather than a
            // device error.
            Assert.Throws<TimeoutException>(() => Request(demo, 9, 48, null, 4));
        }

        [Fact]
        public void BadCrcIsCrcException()
        {
            // Corrupt makes the TCP bus spoil its answers, which the protocol must report as
            // crcException.
            using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt")) { Corrupt = true })
            {
                var protocol = new GarvizaProtocol(new TcpCommunication("127.0.0.1", bus.Port));

                Assert.Throws<crcException>(() => protocol.F48(1));
            }
        }

        [Fact]
        public void TcpPathThroughCommunicationManager()
        {
            using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt")))
            {
                // The manager caches one protocol per port name. A second lookup returns the same
                // object, and its Com carries that name.
                var protocol = CommunicationManager.Instance.GetKpProtocol(bus.PortName);

                Assert.Same(protocol, CommunicationManager.Instance.GetKpProtocol(bus.PortName));
                Assert.Equal(bus.PortName, protocol.Com.Name);
                Assert.Equal(new byte[] { 0x0A, 0x02, 0x07, 0x0A }, protocol.F48(250));
                Assert.Equal(1, protocol.F66(250, 0));
                Assert.Equal(123456, protocol.F69(1));
                Assert.Equal(0x31, protocol.F100(1, 3)[1]);
                Assert.Equal(1.013, protocol.F73(1, 1), 5);
                Assert.Equal(10.0, protocol.F30(1, 0x51));
            }
            // A COM-style name yields a SerialCommunication, which is also cached per name.
            var serial = CommunicationManager.Instance.GetKpProtocol("COMTEST");
            Assert.IsType<SerialCommunication>(serial.Com);
            Assert.Same(serial, CommunicationManager.Instance.GetKpProtocol("COMTEST"));
            // no such port here: it does not open, and the refresh reports it gone
            Assert.ThrowsAny<IOException>(() => serial.F48(1));
            // UpdateComPorts returns lists keyed by kind of change; COMTEST appears under remove
            // because no such port exists here.
            Assert.Contains("COMTEST", CommunicationManager.Instance.UpdateComPorts()["remove"]);
        }

        [Fact]
        public void PortStaysOpenWhileAnySenderHoldsIt()
        {
            using (var bus = new DemoBus(DemoBus.Device("DemoLeoRecordMemory.txt")))
            {
                var com = new TcpCommunication("127.0.0.1", bus.Port);
                var protocol = new GarvizaProtocol(com);
                object search = new object(), measurement = new object();

                // Two owner objects open the same connection. Closing one leaves it open, so both
                // F48 calls use the first accepted connection.
                com.open(search);
                com.open(measurement);
                protocol.F48(1);
                com.close(search);
                protocol.F48(1);
                Assert.Equal(1, bus.Accepted);

                // Once the last owner closes, the connection really closes, and the next request
                // opens a second one on the bus.
                com.close(measurement);
                protocol.F48(1);
                Assert.Equal(2, bus.Accepted);
            }
        }
    }
}
