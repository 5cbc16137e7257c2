/*
 * Sends six-byte command frames carrying an address byte to a device, over either a TCP socket or
 * the serial port COM1. One shared instance holds both links. Connect opens the TCP link that
 * SendCommand writes to and reopens when needed. TComConnect or Send232Command opens COM1 at 9600
 * baud, 8 data bits, no parity and one stop bit. Both send methods build the same frame.
 */
using System;
using System.Net.Sockets;
using System.IO.Ports;

namespace Tordevo.Device
{
    public class Dvd
    {
        //基本单例代码
        private static readonly Dvd instance = new Dvd();

        private Dvd() { }

        /// <summary>
        /// Returns the single instance created when the class loads; the private constructor allows
        /// no other.
        /// </summary>
        public static Dvd GetInstance()
        {
            return instance;
        }

        //IP管理
        private string ipAddr;
        private int port = 8000;
        private static Socket socket = null;

        public bool Connect(string ipAddr, int port)
        {
            this.ipAddr = ipAddr;
            this.port = port;
            // Any earlier socket is closed first, so a repeated call replaces the link rather than
            // keeping two open.
            socket?.Close();
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                if (!(socket.Connected))
                {
                    socket.Connect(ipAddr, port);
                }
                return true;
            }
            catch
            {
                // A failed connect leaves a closed socket, so the next SendCommand goes down its
                // reconnect path.
                socket.Close();
                return false;
            }
        }

        public bool DisConnect()
        {
            try
            {
                // If Connect was never called, socket is null, and the resulting exception makes
                // this return false.
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                socket.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #region
        static SerialPort sp = new SerialPort();
        public bool TComConnect()
        {
            try
            {
                if (!sp.IsOpen)
                {
                    sp.PortName = "COM1";
                    sp.BaudRate = 9600;
                    sp.StopBits = StopBits.One;
                    sp.Parity = Parity.None;
                    sp.DataBits = 8;
                    sp.Open();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        public bool SendCommand(int addr)
        {
            byte lead1 = 0x50, lead2 = 0xfa, flag = 0x1, content = 0, checkCode;
            // The check byte is the XOR of flag, address and content; for address 5 it is 1 ^ 5 ^
            // 0 = 4, giving 0x50 0xFA 0x01 0x05 0x00 0x04.
            checkCode = (byte)(flag ^ addr ^ content);

            //校验码
            byte[] sendMsg = new byte[6] { lead1, lead2, flag, (byte)addr, content, checkCode };

            if (socket != null && socket.Connected)
            {
                socket.Send(sendMsg);
                return true;
            }
            else
            {
                // Reconnects only when Connect was called earlier with an address; the port is the
                // one last passed to Connect.
                if (ipAddr != null)
                {
                    socket.Close();
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Errors from this reconnect or send are not caught and reach the caller.
                    socket.Connect(ipAddr, port);
                    socket.Send(sendMsg);
                    return true;
                }
                return false;
            }
        }

        public bool Send232Command(int addr)
        {
            byte lead1 = 0x50, lead2 = 0xfa, flag = 0x1, content = 0, checkCode;
            checkCode = (byte)(flag ^ addr ^ content);

            //校验码
            byte[] sendMsg = new byte[6] { lead1, lead2, flag, (byte)addr, content, checkCode };

            if (sp.IsOpen)
            {
                sp.Write(sendMsg, 0, sendMsg.Length);
                return true;
            }
            else
            {
                // Unlike in TComConnect, a failure to open or write here is not caught and throws
                // to the caller.
                sp.PortName = "COM1";
                sp.BaudRate = 9600;
                sp.StopBits = StopBits.One;
                sp.Parity = Parity.None;
                sp.DataBits = 8;
                sp.Open();
                sp.Write(sendMsg, 0, sendMsg.Length);
                return true;
            }
        }
    }
}
