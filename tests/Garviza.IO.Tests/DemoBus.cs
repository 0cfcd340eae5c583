/*
 * Serves demo devices over a loopback TCP listener on a free port. A background thread accepts
 * each connection and starts a serving thread for it. That thread gathers bytes until
 * GarvizaFrame.IsValid accepts them, passes the whole request to each DemoDevice in turn and
 * writes every reply back on the same stream. A device that times out adds nothing to the answer.
 * The assembly attribute runs every test in this assembly one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MitaTix.Shared.Entities.Communication;
using MitaTix.Shared.Entities.Communication.DemoDevices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garviza.IO.Tests
{
    /// <summary>
    /// A bus on a TCP listener at 127.0.0.1 (free port): every frame goes to each demo device,
    /// their answers go back. Corrupt flips a bit of every answer.
    /// </summary>
    internal sealed class DemoBus : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly DemoDevice[] _devices;
        /// <summary>
        /// A public field, so the accept thread can pass it by ref to Interlocked.Increment.
        /// </summary>
        public int Accepted;
        /// <summary>
        /// Read again by every serving thread for each reply, so switching it affects connections
        /// that are already open.
        /// </summary>
        public bool Corrupt;

        public DemoBus(params DemoDevice[] devices)
        {
            _devices = devices;
            // Started in the constructor, so Port is valid and clients can connect as soon as the
            // bus exists.
            _listener.Start();
            // A background thread never keeps the test process alive after the tests end.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public string PortName => "127.0.0.1:" + Port;

        /// <summary>
        /// The file name doubles as the device name and is resolved against the test output folder.
        /// </summary>
        public static DemoDevice Device(string memoryFile) =>
            new DemoDevice(memoryFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, memoryFile));

        private void Accept()
        {
            try
            {
                while (true)
                {
                    // Blocks until a client connects. Dispose stops the listener, which makes this
                    // call throw and ends the loop through the catch.
                    var client = _listener.AcceptTcpClient();
                    Interlocked.Increment(ref Accepted);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var frame = new List<byte>();
                var buffer = new byte[256];
                try
                {
                    int n;
                    // Read returns 0 once the client closes, which ends the loop and disposes the
                    // client.
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        frame.AddRange(buffer.Take(n));
                        var request = frame.ToArray();
                        // An incomplete frame stays in the list, and later reads append to it
                        // until the whole is a valid frame.
                        if (!GarvizaFrame.IsValid(request, request.Length))
                        {
                            continue;
                        }
                        // Cleared so the next request starts empty; buffer is reused below for
                        // each device's reply.
                        frame.Clear();
                        foreach (var device in _devices)
                        {
                            // Each device sees each request, as devices sharing one bus would.
                            device.write(request, 0, request.Length);
                            try
                            {
                                // A device that does not answer throws TimeoutException, which the
                                // empty catch skips before moving to the next device.
                                var k = device.read(buffer, 0, buffer.Length);
                                if (Corrupt)
                                {
                                    // Flips the lowest bit of the reply's last byte, so a 0x12
                                    // there becomes 0x13.
                                    buffer[k - 1] ^= 1;
                                }
                                stream.Write(buffer, 0, k);
                            }
                            catch (TimeoutException)
                            {
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener ends the accept loop; serving threads end when their clients
            // close.
            _listener.Stop();
        }
    }
}
