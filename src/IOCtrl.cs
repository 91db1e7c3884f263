/*
 * Manages one printer connection at a time over USB, a COM port or TCP/IP through native
 * IOCtrl.dll calls, with an optional managed SerialPort path for COM. Open closes any previous
 * connection, records the connection type and stores the native handle in shared static state.
 * Write and Close use that state to pick the matching native routine. A handle below 1 means
 * failure, and 0 means no handle is held.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace P038_ODM_utility
{
    static class IOCtrl
    {
        static public bool _isOpen = false;
        public static bool isOpen { get { return _isOpen; } }

        /// <summary>
        /// Runs once before first use of the class, so the network layer is initialised before any
        /// Open(IOType.Net) call.
        /// </summary>
        static IOCtrl()
        {
            InitNetSev();
        }

        /// <summary>
        /// Native handle returned by OpenComA, OpenUsb or ConnectNetPortByIp; Close resets it to 0.
        /// </summary>
        static int fs = 0;
        /// <summary>
        /// Connection type of the current or last connection, read by Write and Close to choose the
        /// native call.
        /// </summary>
        static IOType iOType=IOType.USB;
        #region dll
        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int OpenComA(byte[] sendBuffer,int BaudRate);//open COM

        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int WriteCom(int hCom, byte[] sendBuffer, int bufferSize);

        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int CloseCom(int hCom);

        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int OpenUsb();

        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int CloseUsb(int hUsb);

        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int WriteUsb(int hUsb, byte[] sendBuffer, int bufferSize);


        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int InitNetSev();

        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int ConnectNetPortByIp( byte[] ip, int port = 9100, int Timeout = 5000);
        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int WriteToNetPort(int fs, byte[] SendBuf, int SendBufSize);
        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int CloseNetPor(int fs);
        [DllImport("IOCtrl.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        static extern int CloseNetServ();
        #endregion

        /// <summary>
        /// 打印机连接方式
        /// </summary>
        public enum IOType { USB, COM, Net };

        /// <summary>
        /// True routes COM traffic through the DLL; false uses serialPort, which must be assigned
        /// before Open is called.
        /// </summary>
        static bool useDLLCom = true;
        static public SerialPort serialPort = null;
        /// <summary>
        /// Releases the handle that matches iOType, then clears fs and the open flag whatever the
        /// outcome, so it is harmless to call when nothing is open.
        /// </summary>
        public static bool Close()
        {
            if(isOpen) //端口已打开
            {
                switch(iOType)
                {
                    case IOType.COM:
                        if(useDLLCom)
                        {
                            CloseCom(fs); break;
                        }
                        else
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }

                        }
                        break;
                    case IOType.USB:
                        // A break outside the if ends the case whether or not a handle exists.
                        if(fs>0)
                            CloseUsb(fs); break;
                    case IOType.Net:
                        if(fs>0)
                            CloseNetPor(fs); break;
                }
            }
            fs = 0;
            _isOpen = false;
            return true;
        }

        /// <summary>
        /// 打开端口
        /// </summary>
        /// <param name="iot">端口类型</param>
        /// <param name="ioPar">端口号/IP地址</param>
        /// <param name="baud">波特率</param>
        /// <param name="handshake">是否开启COM流控制</param>
        /// <returns>是否成功</returns>
        public static bool Open(IOType iot, string ioPar="USB", int baud=19200,Handshake handshake=Handshake.None)
        {
            // Any earlier connection is released first, so switching type or port never leaves a
            // handle held.
            Close();
            iOType = iot;
            switch (iot)
            {
                case IOType.COM:
                    if (useDLLCom)
                    {
                        // Ports numbered 10 or above need the \\.\ device prefix, so "COM12"
                        // becomes \\.\COM12 while "COM3" stays as given. A name whose remainder is
                        // not an integer makes int.Parse throw.
                        if (int.Parse(ioPar.Replace("COM", ""), System.Globalization.NumberStyles.Integer) >= 10)
                        {
                            ioPar = @"\\.\" + ioPar;
                        }
                        List<byte> comName = new List<byte>();
                        foreach (var c in Encoding.ASCII.GetBytes(ioPar)) comName.Add(c);
                        // The native call expects a null-terminated ASCII string.
                        comName.Add(0);
                        fs = OpenComA(comName.ToArray(), baud);
                        if (fs < 1) { return false; }
                    }
                    else
                    {
                        serialPort.PortName = ioPar;
                        serialPort.BaudRate = baud;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.Handshake = handshake;

                        try
                        {
                            serialPort.Open();
                            // The flag follows the port's actual state, even though the method
                            // still ends by returning true.
                            _isOpen = serialPort.IsOpen;
                        } catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.ToString());
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            // The error is shown to the user, any half-opened port is closed, and
                            // false is returned.
                            return _isOpen = false;
                        }  
                    }
                    break;
                case IOType.USB:
                    fs = OpenUsb();
                    if (fs < 1) { return false; }
                    break;
                case IOType.Net:
                    IPAddress iPAddress;
                    // Only literal IP addresses are accepted, so a host name fails here before any
                    // native call.
                    if(!IPAddress.TryParse(ioPar, out iPAddress)) { return false; }
                    // The port and timeout are left at the declared defaults of 9100 and 5000 ms,
                    // and the address is sent null-terminated.
                    fs = ConnectNetPortByIp(Encoding.ASCII.GetBytes(ioPar + "\0"));
                    if (fs < 1) { return false; }
                    break;
            }
            // Reached only when the selected path succeeded. On failure Close has already left
            // _isOpen false.
            return _isOpen = true;
        }

        /// <summary>
        /// Sends the whole buffer over the current connection and returns -1 when nothing is open.
        /// Otherwise it returns the native call's result, or, on the SerialPort path, the buffer
        /// length on success and -1 on an exception.
        /// </summary>
        public static int Write( byte[] data)
        {
            int rs = 0;
            if (!isOpen) { return -1; }
            switch (iOType)
            {
                case IOType.COM:
                    if (useDLLCom)
                    { rs= WriteCom(fs, data, data.Length); }
                    else
                    {
                        try
                        {
                            serialPort.Write(data, 0, data.Length);
                            rs = data.Length;
                        }
                        catch (Exception)
                        {
                            rs = -1;
                        }
                    }
                    break;
                case IOType.Net:
                    rs = WriteToNetPort(fs, data, data.Length);
                    break;
                case IOType.USB:
                    rs = WriteUsb(fs, data, data.Length);
                    break;
            }
            return rs;

        }

    }
}
