/*
 * Holds Form1's shared state, the handlers that open and close the reader link over a serial port
 * or TCP, and static helpers for hex conversion, CRC checking, return-code text, logging and IP
 * conversion. Each reader call stores its return code in fCmdRet and passes fComAdr and
 * frmcomportindex by reference, so the values filled in by the open call reach every later call.
 * Connected and Disconnected log the outcome from fCmdRet and switch which open and close buttons
 * are enabled. Form1_Load starts the device library with a callback that appends each reported
 * module to DevList.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using UHF;

namespace UHFReader288Demo
{
    /// <summary>
    /// Form1's state, its start, the reader connection handlers and the helpers the other parts call.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// Both open handlers reset this to 0xFF before opening, then pass it by reference so the
        /// library can write back the reader's address.
        /// </summary>
        private byte fComAdr = 0xFF;
        private int fCmdRet = 0;
        private int frmcomportindex = 0;
        private int total_tagnum = 0;
        private int total_time = 0;
        private int CommunicationTime = 0;
        private byte fBaud = 5;
        private string fInventory_EPC_List = "";
        private string ReadTypes = "";
        private bool fIsInventoryScan = false;
        private bool fIsBuffScan = false;
        private bool toStopThread = false;
        private bool SeriaATflag = false;
        private Thread ReadThread, listenThread, clientThread;
        private double fdminfre, fdmaxfre;
        private List<DeviceClass> DevList = new List<DeviceClass>();
        private DeviceClass SelectedDevice;
        private Socket newsock, m_client;
        private TcpClientTable tcplist = new TcpClientTable();
        // Size of the receive buffer for each TCP test connection.
        private const int RecvBufferSize = 1024;

        /// <summary>The TCP test server's connected clients, one slot each.</summary>
        private class TcpClientTable
        {
            /// <summary>
            /// The three arrays are parallel: one index holds one client's address, port and
            /// socket, for up to 100 clients.
            /// </summary>
            public string[] ip = new string[100];
            public int[] port = new int[100];
            public Socket[] tempSocket = new Socket[100];
        }

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The callback runs once for each device the library reports and wraps its handle in a
            // DeviceClass, which reads the device's name, IP and MAC.
            DevControl.tagErrorCode result = DevControl.DM_Init(dev => DevList.Add(new DeviceClass(dev)));
            if (result != DevControl.tagErrorCode.OK)
                WriteLog(lrtxtLog, ErrorHandling.HandleError(result), 1);
        }

        private void btConnect232_Click(object sender, EventArgs e)
        {
            byte baud = (byte)ComboBox_baud2.SelectedIndex;
            // Maps the combo index to the library's baud code: indices 0 to 2 stay as they are,
            // and 3 and 4 become 5 and 6, so 57600bps gives 5, the value fBaud starts with.
            if (baud > 2)
                baud = (byte)(baud + 2);
            fComAdr = 0xFF;
            // The combo lists COM1 to COM9 in order, so index 0 is port 1.
            fCmdRet = RWDev.OpenComPort(ComboBox_COM.SelectedIndex + 1, ref fComAdr, baud, ref frmcomportindex);
            Connected(fCmdRet == 0, "Connect reader on " + ComboBox_COM.Text, btDisConnect232);
        }

        private void btDisConnect232_Click(object sender, EventArgs e)
        {
            fCmdRet = RWDev.CloseComPort(frmcomportindex);
            Disconnected();
        }

        private void btConnectTcp_Click(object sender, EventArgs e)
        {
            int port;
            // A non-numeric port leaves port at 0, and 0 is passed to OpenNetPort as is.
            int.TryParse(tb_Port.Text, out port);
            fComAdr = 0xFF;
            fCmdRet = RWDev.OpenNetPort(ipServerIP.IpAddressStr, port, ref fComAdr, ref frmcomportindex);
            Connected(fCmdRet == 0, "Connect reader on " + ipServerIP.IpAddressStr + ":" + tb_Port.Text, btDisConnectTcp);
        }

        private void btDisConnectTcp_Click(object sender, EventArgs e)
        {
            fCmdRet = RWDev.CloseNetPort(frmcomportindex);
            Disconnected();
        }

        private void Connected(bool ok, string what, Button disconnect)
        {
            if (!ok)
            {
                WriteLog(lrtxtLog, what + " failed: " + GetReturnCodeDesc(fCmdRet), 1);
                return;
            }
            WriteLog(lrtxtLog, what + " success ", 0);
            // After a successful open, both open buttons are disabled so only one link is opened
            // at a time, and only the matching close button is enabled.
            btConnect232.Enabled = btConnectTcp.Enabled = false;
            disconnect.Enabled = true;
        }

        private void Disconnected()
        {
            if (fCmdRet != 0)
                WriteLog(lrtxtLog, "Disconnect reader failed: " + GetReturnCodeDesc(fCmdRet), 1);
            else
                WriteLog(lrtxtLog, "Disconnect reader success ", 0);
            // The handle and buttons are reset even when the close call fails.
            frmcomportindex = 0;
            btConnect232.Enabled = btConnectTcp.Enabled = true;
            btDisConnect232.Enabled = btDisConnectTcp.Enabled = false;
        }

        private void btGetRfPower_Click(object sender, EventArgs e)
        {
            byte power = 0;
            fCmdRet = RWDev.GetRfPower(ref fComAdr, ref power, frmcomportindex);
            if (fCmdRet != 0)
            {
                WriteLog(lrtxtLog, "Get power failed: " + GetReturnCodeDesc(fCmdRet), 1);
                return;
            }
            // The combo lists 0 to 30 in order, so the returned dBm is used directly as its index.
            ComboBox_PowerDbm.SelectedIndex = power;
            WriteLog(lrtxtLog, "Get power success ", 0);
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        public static byte[] HexStringToByteArray(string s)
        {
            // Each byte takes two hex digits, and an odd trailing digit is dropped: "A1B" gives
            // {0xA1}. Convert.ToByte throws FormatException on a non-hex pair.
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
            return buffer;
        }

        /// <summary>
        /// True when the frame's last two bytes are the CRC-16 (preset 0xFFFF, reflected polynomial
        /// 0x8408) of the bytes before them, low byte first.
        /// </summary>
        public static bool CheckCRC(string frame)
        {
            byte[] data = HexStringToByteArray(frame);
            // Fewer than three bytes cannot hold at least one data byte plus the two CRC bytes.
            if (data.Length < 3)
                return false;
            int crc = 0xFFFF;
            for (int n = 0; n < data.Length - 2; n++)
            {
                crc ^= data[n];
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
            // The second-to-last byte must equal the CRC's low byte and the last byte its high
            // byte.
            return data[data.Length - 2] == (crc & 0xFF) && data[data.Length - 1] == (crc >> 8);
        }

        public static string GetReturnCodeDesc(int cmdRet)
        {
            switch (cmdRet)
            {
                case 0x00: return "Success";
                case 0x01: return "Data returned";
                case 0x30: return "Communication error: no answer from the reader";
                case 0x35: return "Port already open";
                case 0x36: return "Invalid port or address";
                case 0x37: return "Port not open";
                case 0x38: return "Baud rate does not match the reader's";
                case 0xFF: return "Parameter error";
                // Unknown codes are shown as two-digit upper-case hex, so 5 gives "Unknown error
                // 0x05".
                default: return "Unknown error 0x" + Convert.ToString(cmdRet, 16).PadLeft(2, '0').ToUpper();
            }
        }

        /// <summary>Appends a time-stamped line to the log; type 1 is an error, shown in red.</summary>
        public void WriteLog(RichTextBox log, string text, int type)
        {
            // The caret moves to the end first so the colour applies only to the appended line.
            log.SelectionStart = log.TextLength;
            log.SelectionLength = 0;
            log.SelectionColor = type == 1 ? System.Drawing.Color.Red : System.Drawing.Color.Black;
            log.AppendText(DateTime.Now.ToString("HH:mm:ss ") + text + Environment.NewLine);
            log.ScrollToCaret();
        }

        public static IPAddress getIPAddress(uint ip)
        {
            return new IPAddress(new byte[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip });
        }
    }
}
