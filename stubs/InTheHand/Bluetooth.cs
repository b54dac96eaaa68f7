// Stands in for 32feet.NET (InTheHand.Net): BluetoothClient, BluetoothDeviceInfo, BluetoothAddress, BluetoothService.
// Discovery lists one simulated Miura terminal; Connect gives a duplex pipe whose far end SimulatedMiura serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        readonly ulong value;
        internal BluetoothAddress(ulong value) { this.value = value; }
        public override string ToString() { return value.ToString("X12"); }
        public override bool Equals(object o) { var a = o as BluetoothAddress; return a != null && a.value == value; }
        public override int GetHashCode() { return value.GetHashCode(); }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public string DeviceName { get; internal set; }
        public BluetoothAddress DeviceAddress { get; internal set; }
    }

    public class BluetoothClient : IDisposable
    {
        internal static readonly BluetoothAddress TerminalAddress = new BluetoothAddress(0x0004F3A1B2C3UL);
        internal const string TerminalName = "Miura 123";
        PipeEnd stream;
        SimulatedMiura terminal;

        public BluetoothClient() { }

        /// <summary>
        /// Returns the one fixed simulated terminal at once, with no radio search. 32feet.NET's
        /// DiscoverDevices searches for nearby devices and returns whichever ones answer, possibly
        /// none.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            return new[] { new BluetoothDeviceInfo { DeviceName = TerminalName, DeviceAddress = TerminalAddress } };
        }

        public void Connect(BluetoothAddress address, Guid service)
        {
            if (address == null || !address.Equals(TerminalAddress) || service != Bluetooth.BluetoothService.SerialPort)
                throw new IOException("No Bluetooth device answers at " + address);
            Close();
            var toTerminal = new Pipe();
            var toHost = new Pipe();
            stream = new PipeEnd(toHost, toTerminal);
            terminal = new SimulatedMiura(new PipeEnd(toTerminal, toHost));
            terminal.Start();
        }

        public bool Connected { get { return stream != null && !stream.Closed; } }

        public Stream GetStream()
        {
            if (stream == null) throw new InvalidOperationException("Not connected");
            return stream;
        }

        public void Close()
        {
            if (stream != null) stream.Close();
            if (terminal != null) terminal.Stop();
            stream = null; terminal = null;
        }

        public void Dispose() { Close(); }
    }

    // One direction of the link: a byte queue; Read blocks until bytes come or the writer closes.
    internal class Pipe
    {
        readonly Queue<byte> bytes = new Queue<byte>();
        bool closed;

        public void Write(byte[] b, int off, int n)
        {
            lock (bytes) { if (closed) throw new IOException("Link closed"); for (int i = 0; i < n; i++) bytes.Enqueue(b[off + i]); Monitor.PulseAll(bytes); }
        }

        public int Read(byte[] b, int off, int n)
        {
            lock (bytes)
            {
                while (bytes.Count == 0 && !closed) Monitor.Wait(bytes);
                int k = 0;
                while (k < n && bytes.Count > 0) b[off + k++] = bytes.Dequeue();
                return k;
            }
        }

        public void Close() { lock (bytes) { closed = true; Monitor.PulseAll(bytes); } }
        public bool Closed { get { lock (bytes) return closed; } }
    }

    // One end of the duplex link as a Stream.
    internal class PipeEnd : Stream
    {
        readonly Pipe inbound, outbound;
        public PipeEnd(Pipe inbound, Pipe outbound) { this.inbound = inbound; this.outbound = outbound; }
        public bool Closed { get { return outbound.Closed; } }
        public override int Read(byte[] buffer, int offset, int count) { return inbound.Read(buffer, offset, count); }
        public override void Write(byte[] buffer, int offset, int count) { outbound.Write(buffer, offset, count); }
        public override void Flush() { }
        public override void Close() { inbound.Close(); outbound.Close(); base.Close(); }
        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override long Seek(long o, SeekOrigin s) { throw new NotSupportedException(); }
        public override void SetLength(long v) { throw new NotSupportedException(); }
    }
}
