/*
 * Turns each callback from the terminal driver into one timestamped line in the log, tagged with
 * its kind. JSON messages are tagged "Status", and streams are tagged with the data type's name,
 * read to their end and closed with the reader. A request for file data gets BankControl's shared
 * input stream rewound to position 0, so each request reads it from the start; other data types,
 * or no loaded stream, get null.
 */
using System;
using System.IO;
using melnolia.common.router.util;

namespace Banking
{
    /// <summary>
    /// What the Miura driver calls back: status messages and logs go to Device.log beside the program,
    /// the BIN list comes from BankControl.
    /// </summary>
    public class DeviceCallBack : melnolia.common.router.MobilePosCallBack
    {
        private static readonly object mLock = new object();

        public void callBackMethod(string json)
        {
            writeLog("Status", json);
        }

        public Stream callBackFileData(DataType type)
        {
            MemoryStream pStream = BankControl.GetInputStream();
            if (type != DataType.BIN || pStream == null)
                return null;

            pStream.Position = 0;
            return pStream;
        }

        public void callBackFileData(DataType type, Stream stream)
        {
            using (StreamReader pReader = new StreamReader(stream))
            {
                writeLog(type.ToString(), pReader.ReadToEnd());
            }
        }

        private void writeLog(string pKind, string pText)
        {
            try
            {
                // The static lock makes appends from every instance take turns on the one file.
                lock (mLock)
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + pKind + " " + pText + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
