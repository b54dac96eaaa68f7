/*
 * Carries the terminal driver's bytes over a Bluetooth serial port link held in two fields, a
 * client and its stream. LoadDevices discovers devices with its own short-lived client.
 * OpenConnection first closes any earlier link and then fills both fields, and read and write use
 * the stream until CloseConnection closes and nulls them. A failed open also goes through
 * CloseConnection, so it leaves both fields null and returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace Banking
{
    /// <summary>
    /// The Miura driver's link to the terminal: the serial port service of a Bluetooth device.
    /// </summary>
    public class BlueToothCommsProvider : melnolia.common.router.util.CommsProvider
    {
        private BluetoothClient mClient = null;
        private Stream mStream = null;

        public List<BluetoothDeviceInfo> LoadDevices()
        {
            using (BluetoothClient pClient = new BluetoothClient())
            {
                return pClient.DiscoverDevices().ToList();
            }
        }

        public bool OpenConnection(BluetoothDeviceInfo pDevice)
        {
            try
            {
                CloseConnection();
                mClient = new BluetoothClient();
                mClient.Connect(pDevice.DeviceAddress, BluetoothService.SerialPort);
                mStream = mClient.GetStream();
                return mClient.Connected;
            }
            catch
            {
                CloseConnection();
                return false;
            }
        }

        public void CloseConnection()
        {
            if (mStream != null)
                mStream.Close();
            if (mClient != null)
                mClient.Close();

            mStream = null;
            mClient = null;
        }

        public int read(byte[] b)
        {
            return read(b, 0, b.Length);
        }

        /// <summary>
        /// Blocks until len bytes are read; fewer only when the link is closed.
        /// </summary>
        public int read(byte[] b, int start, int len)
        {
            int pRead = 0;
            // Taken into a local so that if CloseConnection nulls the field meanwhile, the loop
            // keeps using the same object, and its failure ends in the catch below.
            Stream pStream = mStream;

            try
            {
                while (pStream != null && pRead < len)
                {
                    int pCount = pStream.Read(b, start + pRead, len - pRead);
                    // A count of 0 means the stream ended: asking for 10 bytes when only 4 arrive
                    // before the end returns 4.
                    if (pCount <= 0)
                        break;
                    pRead += pCount;
                }
            }
            catch (Exception)
            {
            }

            // the link is closed: don't let the driver's read loop spin
            if (pRead < len)
                System.Threading.Thread.Sleep(100);

            return pRead;
        }

        public void write(byte[] b)
        {
            write(b, 0, b.Length);
        }

        public void write(byte[] b, int start, int len)
        {
            // Unlike read, which answers a missing link with a short count, write throws.
            if (mStream == null)
                throw new IOException("Not connected to the device");

            mStream.Write(b, start, len);
            mStream.Flush();
        }
    }
}
