/*
 * Drives several tabs of the reader form. It sends AT command text through RWDev.TransparentCMD to
 * read and set the network module's TCP, IP and MAC settings, and it finds and opens networked
 * devices through DevControl. It runs a small TCP server and a TCP client that show received bytes
 * as hex, and it reads or clears the reader's tag buffer. Every AT handler builds its frame the
 * same way: ASCII text copied into a 100-byte buffer, CR LF appended, sent with fComAdr and
 * frmcomportindex, and the 1000-byte reply checked for "ERROR" and a nonzero ComAddr. The server
 * threads share the 100-slot tcplist table with the UI thread, and they reach controls only
 * through Invoke.
 */
using System;
using System.Timers;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;//需添加这一引用
using System.Net.Sockets;
using System.Net;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using UHF;

namespace UHFReader288Demo
{
    public partial class Form1 : Form
    {
        private void btSetCnt_Click(object sender, EventArgs e)
	    {
            // Any exception raised while building or sending the command is logged as "AT CMD
            // failed" with its message. This includes OverflowException from Convert.ToByte when
            // the text is longer than 255 characters, and an out-of-range index or copy when the
            // text plus CR LF exceeds the 100-byte ucCmd.
            try
            {



            byte l;
            byte LenCMD = 0;
            // The command text plus its two terminator bytes must fit here, so the text can be at
            // most 98 characters.
            byte[] ucCmd = new byte[100];
            byte ComAddr = 0;
            // Reply buffer filled by TransparentCMD. It is later decoded whole as ASCII, so unused
            // trailing zero bytes become NUL characters in the string and do not affect the
            // "ERROR" search.
            byte[] response = new byte[1000];

            string ATstr;
            ATstr = "AT!TC=0,";
            ATstr = ATstr + Convert.ToString(workasCB.SelectedIndex) + "," + Convert.ToString(tcpActiveCB.SelectedIndex) + "," + tcpLocalPortNUD.Text + ",\"" + tcpRemoteHostTB.Text + "\"," + tcpRemotePortNUD.Text + ",,";

            // Encoding.ASCII yields exactly one byte per character, and it turns any non-ASCII
            // character typed into a box into '?'. That one-to-one count is what lets ATstr.Length
            // serve as the copy length below.
            byte[] cmdData = Encoding.ASCII.GetBytes(ATstr);
            fCmdRet = 0;


            LenCMD = Convert.ToByte(ATstr.Length);
            Array.Copy(cmdData, ucCmd, LenCMD);
            l = 30;
            // Carriage return and line feed terminate the AT line. LenCMD then grows by two, so
            // for "AT!S" 4 bytes of text become 6 bytes sent.
            ucCmd[LenCMD] = 0x0D;//AT命令格式
            ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
            LenCMD = Convert.ToByte(LenCMD + 2);
            // The second argument, l, is 30 for this call. fComAdr is passed by reference, and the
            // return code, response buffer and ComAddr are all inspected afterwards.
            fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);

            // A nonzero return code means the call itself failed. The handler logs the code's
            // description and returns without a second attempt.
            if (fCmdRet != 0)
            {
                string strLog = "AT CMD failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
                return;
            }
            // The reply is treated as a rejection when the text "ERROR" is found in it or when
            // ComAddr was left at its initial 0.
            if (Encoding.ASCII.GetString(response).IndexOf("ERROR") > 0 || ComAddr == 0)
            {
                // Pause before the second attempt so that the module is not sent a new line right
                // after it rejected the first.
                Thread.Sleep(500);
                ATstr = "AT!TC=0,";
                ATstr = ATstr + Convert.ToString(workasCB.SelectedIndex) + "," + Convert.ToString(tcpActiveCB.SelectedIndex) + "," + tcpLocalPortNUD.Text + ",\"" + tcpRemotePortNUD.Text + "\"," + tcpRemoteHostTB.Text + ",,";

                cmdData = Encoding.ASCII.GetBytes(ATstr);
                LenCMD = Convert.ToByte(ATstr.Length);
                Array.Copy(cmdData, ucCmd, LenCMD);
                l = 30;
                ucCmd[LenCMD] = 0x0D;//AT命令格式
                ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
                LenCMD = Convert.ToByte(LenCMD + 2);
                fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);

                // Only here is success logged; a rejected second reply produces a message box
                // instead of a log line.
                if (fCmdRet == 0)
                {
                    if (Encoding.ASCII.GetString(response).IndexOf("ERROR") > 0 || ComAddr == 0)
                    {
                        MessageBox.Show("Set failed!", "information");
                        return;
                    }
                    string strLog = "AT CMD success " ;
                    WriteLog(lrtxtLog, strLog, 0);
                }
                else
                {
                    string strLog = "AT CMD failed: " + GetReturnCodeDesc(fCmdRet);
                    WriteLog(lrtxtLog, strLog, 1);
                }
            }
            }
            catch (Exception err)
            {
                WriteLog(lrtxtLog, "AT CMD failed: " + err.Message, 1);
            }
	    }

        /// <summary>
        /// Queries AT!IC? and splits its quoted fields into the IP, subnet, gateway, primary DNS
        /// and alternate DNS boxes in that order. It then waits 500 ms and queries AT!EC?, whose
        /// first quoted field fills macTB. SeriaATflag is cleared on entry and set back to true
        /// only when a reply is rejected.
        /// </summary>
        private void btGetNet_Click(object sender, EventArgs e)
        {
            try
            {
                SeriaATflag = false;
                byte l;
                byte LenCMD;
                byte[] ucCmd = new byte[100];
                byte ComAddr = 0;
                byte[] response = new byte[1000];

                string ATstr;
                string rcvStr;

                ATstr = "AT!IC?";
                byte[] cmdData = Encoding.ASCII.GetBytes(ATstr);
                LenCMD = Convert.ToByte(ATstr.Length);
                Array.Copy(cmdData, ucCmd, LenCMD);
                l = 30;
                ucCmd[LenCMD] = 0x0D;//AT命令格式
                ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
                LenCMD = Convert.ToByte(LenCMD + 2);
                // The AT!EC? query further down runs even when this call returns a nonzero code,
                // because that branch only logs.
                fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);

                if (fCmdRet != 0)
                {
                    string strLog = "AT CMD failed: " + GetReturnCodeDesc(fCmdRet);
                    WriteLog(lrtxtLog, strLog, 1);
                }
                else
                {
                    rcvStr = Encoding.ASCII.GetString(response);
                    if (rcvStr.IndexOf("ERROR") > 0 || ComAddr == 0)
                    {
                        MessageBox.Show("Get failed!", "information");
                        SeriaATflag = true;
                        return;
                    }
                    int m, q;
                    string sz;

                    m = rcvStr.IndexOf("\"");
                    rcvStr = rcvStr.Substring(m + 1);
                    q = rcvStr.IndexOf("\"");
                    // If a quote is missing, IndexOf returns -1 and Substring throws. The outer
                    // catch then ends the handler, and boxes already filled keep their new text.
                    sz = rcvStr.Substring(0, q);
                    rcvStr = rcvStr.Substring(q + 3);
                    ipTB.Text = sz;

                    q = rcvStr.IndexOf("\"");
                    sz = rcvStr.Substring(0, q);
                    rcvStr = rcvStr.Substring(q + 3);
                    subnetTB.Text = sz;

                    q = rcvStr.IndexOf("\"");
                    sz = rcvStr.Substring(0, q);
                    rcvStr = rcvStr.Substring(q + 3);
                    gatewayTB.Text = sz;

                    q = rcvStr.IndexOf("\"");
                    sz = rcvStr.Substring(0, q);
                    rcvStr = rcvStr.Substring(q + 3);
                    pDNSTB.Text = sz;

                    q = rcvStr.IndexOf("\"");
                    sz = rcvStr.Substring(0, q);
                    // The last field has no following separator, so only its closing quote is
                    // skipped.
                    rcvStr = rcvStr.Substring(q + 1);
                    altDNSTB.Text = sz;
                }
                Thread.Sleep(500);
                ATstr = "AT!EC?";
                cmdData = Encoding.ASCII.GetBytes(ATstr);
                LenCMD = Convert.ToByte(ATstr.Length);
                Array.Copy(cmdData, ucCmd, LenCMD);
                l = 30;
                ucCmd[LenCMD] = 0x0D;//AT命令格式
                ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
                LenCMD = Convert.ToByte(LenCMD + 2);
                fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);

                if (fCmdRet != 0)
                {
                    string strLog = "AT CMD failed: " + GetReturnCodeDesc(fCmdRet);
                    WriteLog(lrtxtLog, strLog, 1);
                    return;
                }
                rcvStr = Encoding.ASCII.GetString(response);
                if (rcvStr.IndexOf("ERROR") > 0 || ComAddr == 0)
                {
                    MessageBox.Show("Get failed!", "information");
                    SeriaATflag = true;
                    return;
                }
                int k, j;
                string st;

                // The MAC is whatever sits between the first pair of quotes in the AT!EC? reply.
                k = rcvStr.IndexOf("\"");
                rcvStr = rcvStr.Substring(k + 1);
                j = rcvStr.IndexOf("\"");
                st = rcvStr.Substring(0, j);
                macTB.Text = st;
                string strLog1 = "AT CMD success ";
                WriteLog(lrtxtLog, strLog1, 0);
            }
            catch (Exception err)
            {
                // Parsing and conversion exceptions end the handler without a log line or message.
                err.ToString();
            }
        }

        /// <summary>
        /// Sends AT!IC=0 followed by the five addresses, each quoted. With five 15-character
        /// addresses, the text is 8 + 5×17 + 4 = 97 characters and 99 bytes with CR LF, just inside
        /// ucCmd. If the reply is rejected, a second attempt after 500 ms leaves the subnet field
        /// empty (",,") and passes 60 instead of 30 as l.
        /// </summary>
        private void btSetNet_Click(object sender, EventArgs e)
	    {
            try
            {



            byte l;
            byte LenCMD = 0;
            byte[] ucCmd = new byte[100];
            byte ComAddr = 0;
            byte[] response = new byte[1000];

            string ATstr;
            ATstr = "AT!IC=0,";

            ATstr = ATstr + "\"" + ipTB.Text + "\",\"" + subnetTB.Text + "\",\"" + gatewayTB.Text + "\",\"" + pDNSTB.Text + "\",\"" + altDNSTB.Text + "\"";
            byte[] cmdData = Encoding.ASCII.GetBytes(ATstr);

            LenCMD = Convert.ToByte(ATstr.Length);
            Array.Copy(cmdData, ucCmd, LenCMD);
            l = 30;
            ucCmd[LenCMD] = 0x0D;//AT命令格式
            ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
            LenCMD = Convert.ToByte(LenCMD + 2);
            fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);

            if (fCmdRet != 0)
            {
                string strLog = "AT CMD failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
                return;
            }
            if (Encoding.ASCII.GetString(response).IndexOf("ERROR") > 0 || ComAddr == 0)
            {
                Thread.Sleep(500);
                ATstr = "AT!IC=0,";
                ATstr = ATstr + "\"" + ipTB.Text + "\",,\"" + gatewayTB.Text + "\",\"" + pDNSTB.Text + "\",\"" + altDNSTB.Text + "\"";
                cmdData = Encoding.ASCII.GetBytes(ATstr);
                LenCMD = Convert.ToByte(ATstr.Length);
                Array.Copy(cmdData, ucCmd, LenCMD);
                l = 60;
                ucCmd[LenCMD] = 0x0D;//AT命令格式
                ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
                LenCMD = Convert.ToByte(LenCMD + 2);
                fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);

                // A transport failure on the second attempt is logged and returns. A rejection
                // shows a message box and also returns, so success is logged only after an
                // accepted first or second attempt.
                if (fCmdRet == 0)
                {
                    if (Encoding.ASCII.GetString(response).IndexOf("ERROR") > 0 || ComAddr == 0)
                    {
                        MessageBox.Show("Set failed!", "information");
                        return;
                    }
                }
                else
                {
                    string strLog = "AT CMD failed: " + GetReturnCodeDesc(fCmdRet);
                    WriteLog(lrtxtLog, strLog, 1);
                    return;
                }

            }

            string strLog1 = "AT CMD success";
            WriteLog(lrtxtLog, strLog1, 0); 
            }
            catch (Exception err)
            {
                err.ToString();
            }
	    }

        /// <summary>
        /// Sends AT!LD once, with no retry. A reply containing "ERROR" or a ComAddr of 0 shows "Set
        /// failed!", and anything else is logged as success.
        /// </summary>
        private void btLoadDefault_Click(object sender, EventArgs e)
        {
            try
            {
                byte l;
                byte LenCMD;
                byte[] ucCmd = new byte[100];
                byte ComAddr = 0;
                byte[] response = new byte[1000];

                string ATstr;

                ATstr = "AT!LD";
                byte[] cmdData = Encoding.ASCII.GetBytes(ATstr);
                LenCMD = Convert.ToByte(ATstr.Length);
                Array.Copy(cmdData, ucCmd, LenCMD);
                l = 30;
                ucCmd[LenCMD] = 0x0D;//AT命令格式
                ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
                LenCMD = Convert.ToByte(LenCMD + 2);
                fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);

                if (fCmdRet != 0)
                {
                    string strLog = "AT CMD failed: " + GetReturnCodeDesc(fCmdRet);
                    WriteLog(lrtxtLog, strLog, 1);
                    return;
                }
                if (Encoding.ASCII.GetString(response).IndexOf("ERROR") > 0 || ComAddr == 0)
                {
                    MessageBox.Show("Set failed!", "information");
                    return;
                }
                else
                {
                    string strLog1 = "AT CMD success";
                    WriteLog(lrtxtLog, strLog1, 0);
                }
            }
            catch (Exception err)
            {
                err.ToString();
            }
        }

        /// <summary>
        /// Sends AT!S and, only if that transport call returns 0, waits 500 ms and sends AT!R on
        /// the same buffers before logging success. The reply text of neither command is searched
        /// for "ERROR".
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            try
            {
                byte l;
                byte LenCMD;
                byte[] ucCmd = new byte[100];
                byte ComAddr = 0;
                byte[] response = new byte[1000];

                string ATstr;

                ATstr = "AT!S";
                byte[] cmdData = Encoding.ASCII.GetBytes(ATstr);
                LenCMD = Convert.ToByte(ATstr.Length);
                Array.Copy(cmdData, ucCmd, LenCMD);
                l = 30;
                ucCmd[LenCMD] = 0x0D;//AT命令格式
                ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
                LenCMD = Convert.ToByte(LenCMD + 2);
                fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);
                if (fCmdRet != 0)
                {
                    string strLog = "AT CMD failed: " + GetReturnCodeDesc(fCmdRet);
                    WriteLog(lrtxtLog, strLog, 1);
                    return;
                }
                Thread.Sleep(500);
                ATstr = "AT!R";
                cmdData = Encoding.ASCII.GetBytes(ATstr);
                LenCMD = Convert.ToByte(ATstr.Length);
                // ucCmd still holds the earlier bytes beyond the new length, but only the first
                // LenCMD bytes are passed on, so leftovers are not sent.
                Array.Copy(cmdData, ucCmd, LenCMD);
                l = 30;
                ucCmd[LenCMD] = 0x0D;//AT命令格式
                ucCmd[LenCMD + 1] = 0x0A;//AT命令格式
                LenCMD = Convert.ToByte(LenCMD + 2);
                fCmdRet = RWDev.TransparentCMD(ref fComAdr, l, LenCMD, ucCmd, ref ComAddr, response, frmcomportindex);

                string strLog1 = "AT CMD success ";
                WriteLog(lrtxtLog, strLog1, 0);
            }
            catch (Exception err)
            {
                err.ToString();
            }
        }

        /// <summary>
        /// Mode value 1 is passed to ChangeATMode. SeriaATflag is cleared before the call and
        /// restored to true only if the call fails.
        /// </summary>
        private void btGotoAT_Click(object sender, EventArgs e)
        {
            byte cMode = 1;
            SeriaATflag = false;
            fCmdRet = RWDev.ChangeATMode(ref fComAdr, cMode, frmcomportindex);
            if (fCmdRet != 0)
            {
                SeriaATflag = true;
                string strLog = "Enter AT mode failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
                return;
            }
            string sLog = "Enter AT mode success ";
            WriteLog(lrtxtLog, sLog, 0);
        }

        /// <summary>
        /// Mode value 0 is passed to ChangeATMode; SeriaATflag is left as it is.
        /// </summary>
        private void btExitAT_Click(object sender, EventArgs e)
        {
            byte cMode = 0;
            fCmdRet = RWDev.ChangeATMode(ref fComAdr, cMode, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Exit AT mode failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
                return;
            }
            string sLog = "Exit AT mode success ";
            WriteLog(lrtxtLog, sLog, 0);
        }

        /// <summary>
        /// Rebuilds the view from scratch, one row per device, in list order. ConfigSelectedDevice
        /// and the browser, telnet and ping handlers depend on this order, because they index
        /// DevList with the selected row number.
        /// </summary>
        private void RefreshDeviceListView(List<DeviceClass> deviceList)
        {
            DeviceListView.Items.Clear();

            foreach (DeviceClass dev in deviceList)
            {

                IPAddress ipAddress = getIPAddress(dev.DeviceIP);
                ListViewItem li = new ListViewItem(new string[] { dev.DeviceName,
                                                                  ipAddress.ToString(),
                                                                  dev.DeviceMac,
                                                                   });
                li.ImageIndex = 0;
                DeviceListView.Items.Add(li);
            }
        }

        /// <summary>
        /// Each device handle is freed through DM_FreeDevice before the list is emptied, since the
        /// handles are unreachable afterwards. Refreshing with the now-empty list then clears the
        /// view.
        /// </summary>
        private void ClearDeviceListView()
        {
            foreach (DeviceClass dev in DevList)
            {
                DevControl.DM_FreeDevice(dev.DevHandle);
            }

            DevList.Clear();
            RefreshDeviceListView(DevList);

        }

        /// <summary>
        /// Previous results and their handles are released first. DM_SearchDevice is then called
        /// with targetIP and 1500. On OK the view is redrawn from DevList and true is returned; any
        /// other code shows the HandleError text and returns false.
        /// </summary>
        private bool SearchDevice(uint targetIP)
        {
            ClearDeviceListView();
            DevControl.tagErrorCode result = DevControl.DM_SearchDevice(targetIP, 1500);
            if (result == DevControl.tagErrorCode.OK)
            {
                RefreshDeviceListView(DevList);
                return true;
            }
            MessageBox.Show(ErrorHandling.HandleError(result));
            return false;
        }

        /// <summary>
        /// Uses the first selected row, asks for credentials in a LoginForm, and calls dev.Login.
        /// Only on an OK result is SelectedDevice set and a ConfigForm shown modally with this form
        /// as owner. Both dialogs are disposed whether login succeeds, fails or is cancelled.
        /// </summary>
        private void ConfigSelectedDevice()
        {
            if (this.DeviceListView.SelectedIndices.Count > 0)
                if (this.DeviceListView.SelectedIndices[0] != -1)
                {
                    DeviceClass dev = DevList[this.DeviceListView.SelectedIndices[0]];
                    LoginForm loginForm = new LoginForm();
                    if (loginForm.ShowDialog() == DialogResult.OK)
                    {
                        DevControl.tagErrorCode result = dev.Login(loginForm.UserName, loginForm.Password);
                        if (result == DevControl.tagErrorCode.OK)
                        {
                            SelectedDevice = dev;
                            ConfigForm cfgForm = new ConfigForm(SelectedDevice);
                            cfgForm.ShowDialog(this);
                            cfgForm.Dispose();
                        }
                        else
                        {
                            MessageBox.Show(ErrorHandling.HandleError(result));
                        }
                    }
                    loginForm.Dispose();
                }
        }

        private void searchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // DeviceClass.Broadcast as the target searches without naming a single device address.
            SearchDevice(DeviceClass.Broadcast);
        }

        private void configToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ConfigSelectedDevice();
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearDeviceListView();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void iEToolStripMenuItem_Click(object sender, EventArgs e)
        {

            try
            {
                if (DeviceListView.SelectedIndices.Count > 0)
                    if (DeviceListView.SelectedIndices[0] != -1)
                    {
                        DeviceClass dev = DevList[DeviceListView.SelectedIndices[0]];
                        // Opens the device address as an http URL in a browser process. A failure
                        // to start the process is written through Log.WriteException instead of
                        // being shown.
                        Process.Start("iexplore.exe", "HTTP://" + getIPAddress(dev.DeviceIP).ToString());
                    }
            }
            catch (Exception err)
            {
                Log.WriteException(err);
            }
        }

        private void telnetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (DeviceListView.SelectedIndices.Count > 0)
                    if (DeviceListView.SelectedIndices[0] != -1)
                    {
                        DeviceClass dev = DevList[DeviceListView.SelectedIndices[0]];
                        // Starts the system telnet client with the device address as its host
                        // argument.
                        Process.Start("telnet.exe", getIPAddress(dev.DeviceIP).ToString());
                    }
            }
            catch (Exception err)
            {
                Log.WriteException(err);
            }
        }

        private void pingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (DeviceListView.SelectedIndices.Count > 0)
                    if (DeviceListView.SelectedIndices[0] != -1)
                    {
                        DeviceClass dev = DevList[DeviceListView.SelectedIndices[0]];
                        // The -t switch makes ping repeat until its window is closed or it is
                        // stopped by hand.
                        Process.Start("ping.exe", getIPAddress(dev.DeviceIP).ToString() + " -t");
                    }
            }
            catch (Exception err)
            {
                Log.WriteException(err);
            }
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the device-management library once the form has closed.
            DevControl.tagErrorCode result = DevControl.DM_DeInit();
            if (result != DevControl.tagErrorCode.OK)
            {
                ErrorHandling.HandleError(result);
            }
        }

        private void DeviceListView_DoubleClick(object sender, EventArgs e)
        {
            ConfigSelectedDevice();
        }

        private void btFlashROM_Click(object sender, EventArgs e)
        {
            // Nothing is sent unless the user confirms with OK.
            if (MessageBox.Show(this, " if change to flush mode,need restart power to restore.are you sure do this?", "Information", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                return; 
            // A failure is logged and returns, so the connection below is closed only after a
            // successful switch.
            fCmdRet=RWDev.SetFlashRom(ref fComAdr, frmcomportindex);
            if (fCmdRet != 0)
            {
                {
                    string strLog = "Change to flush mode failed: " + GetReturnCodeDesc(fCmdRet);
                    WriteLog(lrtxtLog, strLog, 1);
                    return;
                }
            }
            else
            {
                string strLog = "Change to flush mode success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
            // When frmcomportindex lies between 1 and 255, the disconnect handler is called
            // directly, with null sender and arguments, to close that connection.
            if (frmcomportindex > 0 && frmcomportindex < 256)
            {
                btDisConnect232_Click(null, null);
            }

        }

        private void tabPage8_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs on listenThread, never on the UI thread. It binds a TCP listener on every local
        /// address at the typed port with a backlog of 10. Each accepted client is recorded in the
        /// first free tcplist slot and then served by its own background ServiceClient thread.
        /// Closing newsock in btStop makes Accept throw, which ends the loop.
        /// </summary>
        private void StartListening()
        {           // 设定最多10个排队连接请求
            try
            {
            int port = Convert.ToInt32(stcpport.Text);
            IPEndPoint ipendpoint = new IPEndPoint(IPAddress.Any, port);
            newsock = new Socket(AddressFamily.InterNetwork,
                                SocketType.Stream, ProtocolType.Tcp);
            // 绑定接口号
            newsock.Bind(ipendpoint);
            // 开始监听
            newsock.Listen(10);
            }
            catch
            {
                // A port that is not a number, out of range or in use: release the socket and
                // let the user listen again.
                if (newsock != null)
                    newsock.Close();
                // The handler is on a worker thread, so the controls it disabled are re-enabled
                // through Invoke.
                Invoke((EventHandler)delegate
                {
                    stcpport.Enabled = true;
                    btListen.Enabled = true;
                });
                return;
            }
            // 程序运行停止为止
            while (true)
            {
                try
                {
                    // 阻塞直至有客户端接入，然后创建一个新的套接字
                    Socket client = newsock.Accept();
                    // Slots are scanned from 0, and a null ip marks a free slot. When all 100
                    // slots are taken, the client is still served by a thread but gets no slot and
                    // no list entry.
                    int addcount = 0;
                    for (addcount = 0; addcount < 100; addcount++)
                    {

                        if (tcplist.ip[addcount] == null)
                        {
                            int nport = ((IPEndPoint)client.RemoteEndPoint).Port;
                            IPAddress ip = ((IPEndPoint)client.RemoteEndPoint).Address;
                            tcplist.tempSocket[addcount] = client;
                            tcplist.ip[addcount] = ip.ToString();
                            tcplist.port[addcount] = nport;
                            // The list text "ip:port" is the same key that ServiceClient and
                            // btStop later search for when removing the entry.
                            Invoke((EventHandler)delegate
                            {
                                listtcp.Items.Add(ip.ToString() + ":" + Convert.ToString(nport));
                            });
                            break;
                        }
                    }
                    Thread clientThread = new Thread(new ParameterizedThreadStart(ServiceClient));
                    clientThread.IsBackground = true;
                    // 启动线程
                    clientThread.Start(client);
                }
                catch
                {
                    break; //异常跳出循环
                }
            }
        }

        private void btListen_Click(object sender, EventArgs e)
        {
            stcpport.Enabled = false;
            btListen.Enabled = false;
            listenThread = new Thread(new ThreadStart(StartListening));
            listenThread.IsBackground = true;
            listenThread.Start();
        }

        /// <summary>
        /// Each byte becomes hex, is padded to two digits, and then gets one leading space; the
        /// whole string is uppercased at the end. For example, {0x0A, 0xFF} gives " 0A FF". An
        /// empty array gives an empty string, and a null array throws at data.Length.
        /// </summary>
        public static string ByteArrayToSpacedHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadLeft(3, ' '));
            return sb.ToString().ToUpper();
        }

        // 接收发送来数据信息     
        public void ServiceClient(Object ParObject)
        {
            // 声明套接字
            Socket mysk = (Socket)ParObject;
            // 创建个IP端口
            IPEndPoint ipendpoint = (IPEndPoint)mysk.RemoteEndPoint;
            // 创建缓存空间           
            byte[] recv = new byte[RecvBufferSize];//创建一个临时数组空间保存接收过来的数据信息          
            // The remote address and port are captured once, because they identify this client's
            // tcplist slot and list entry after the socket is closed.
            IPAddress ip = ipendpoint.Address;
            int nport = ipendpoint.Port;
            int len = 0;
            string temp = "";
            // 没有调用关闭是一直运行
            while (true)
            {
                try
                {
                    // 获取数据
                    len = mysk.Receive(recv);
                    if (len > 0)
                    {
                        // Only the received length is copied and shown, because recv is reused and
                        // may still hold bytes from a longer earlier read.
                        byte[] data = new byte[len];
                        Array.Copy(recv, data, len);
                        temp = ByteArrayToSpacedHexString(data);
                        // Invoke waits for the UI thread to run the delegate, so temp is appended
                        // before the next Receive can overwrite it. Selecting the end of the text
                        // and scrolling keeps the newest line visible.
                        Invoke((EventHandler)delegate
                           {
                               stcprecv.AppendText(Environment.NewLine + ip.ToString() + ":" + Convert.ToString(nport) + " " + temp);
                               stcprecv.Select(stcprecv.TextLength, 0);
                               stcprecv.ScrollToCaret();
                           });
                    }
                    else
                    {
                        // Peer closed: the slot whose ip and port match is found, its list entry
                        // removed, its socket closed and the slot cleared for reuse. The loop then
                        // ends, along with the thread.
                        Invoke((EventHandler)delegate
                        {
                            int delcount = 0;
                            for (delcount = 0; delcount < 100; delcount++)
                            {
                                if (tcplist.ip[delcount] == ip.ToString() && tcplist.port[delcount] == nport)
                                {
                                    int delindex = listtcp.Items.IndexOf(ip.ToString() + ":" + Convert.ToString(nport));
                                    listtcp.Items.RemoveAt(delindex);
                                    tcplist.tempSocket[delcount].Close();
                                    tcplist.ip[delcount] = null;
                                    tcplist.port[delcount] = 0;
                                    tcplist.tempSocket[delcount] = null;
                                    break;
                                }
                            }
                        });
                        break;
                    }
                }
                catch
                {
                    // Error path with the same cleanup. When btStop has already cleared the slots,
                    // none matches and nothing is removed.
                    Invoke((EventHandler)delegate
                    {
                        int delcount = 0;
                        for (delcount = 0; delcount < 100; delcount++)
                        {
                            if (tcplist.ip[delcount] == ip.ToString() && tcplist.port[delcount] == nport)
                            {
                                int delindex = listtcp.Items.IndexOf(ip.ToString() + ":" + Convert.ToString(nport));
                                listtcp.Items.RemoveAt(delindex);
                                tcplist.tempSocket[delcount].Close();
                                tcplist.ip[delcount] = null;
                                tcplist.port[delcount] = 0;
                                tcplist.tempSocket[delcount] = null;
                                break;
                            }
                        }
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Closes every client socket still in the table and removes its list entry, which makes
        /// each ServiceClient's Receive fail. It then closes the listening socket and aborts
        /// listenThread, and re-enables the port box and Listen button.
        /// </summary>
        private void btStop_Click(object sender, EventArgs e)
        {
            int stopcount = 0;
            for (stopcount = 0; stopcount < 100; stopcount++)
            {

                if (tcplist.tempSocket[stopcount] != null)
                {
                    // The entry is found by the same "ip:port" text that StartListening added.
                    int delindex = listtcp.Items.IndexOf(tcplist.ip[stopcount] + ":" + Convert.ToString(tcplist.port[stopcount]));
                    listtcp.Items.RemoveAt(delindex);
                    tcplist.tempSocket[stopcount].Close();
                    tcplist.ip[stopcount] = null;
                    tcplist.port[stopcount] = 0;
                    tcplist.tempSocket[stopcount] = null;
                }
            }
            if (newsock != null)
                newsock.Close();
            if (listenThread != null)
                listenThread.Abort();
            stcpport.Enabled = true;
            btListen.Enabled = true;
        }

        /// <summary>
        /// Connect blocks the UI thread until the server answers or the attempt fails. On success
        /// the address, port and connect controls are disabled, sending is enabled, and StartRead
        /// runs on a background thread. A parse failure, an unreachable server or a refused
        /// connection restores the controls for another try.
        /// </summary>
        private void bttcpconnect_Click(object sender, EventArgs e)
        {
            try
            {
                string ipstr = tcpremoteIp.IpAddressStr;
                int remoteport = Convert.ToInt32(remotePort.Text);
                // 创建socket实例
                m_client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // 创建IPEndpoint实例
                IPEndPoint ipendpoint = new IPEndPoint(IPAddress.Parse(ipstr), remoteport);
                m_client.Connect(ipendpoint);
                if (m_client.Connected)
                {
                    tcpremoteIp.Enabled = false;
                    remotePort.Enabled = false;
                    bttcpconnect.Enabled = false;
                    bttcpsend.Enabled = true;
                    // 启动读数据线程
                    clientThread = new Thread(new ThreadStart(StartRead));
                    clientThread.IsBackground = true;
                    clientThread.Start();
                }
                else
                {
                    //断开连接后重新设置相应参数

                    tcpremoteIp.Enabled = true;
                    remotePort.Enabled = true;
                    bttcpconnect.Enabled = true;
                    bttcpsend.Enabled = false;
                }
            }
            catch (Exception)          // 没有找到服务器端, or the port or IP text is not valid
            {
                // 连接失败设置相关参数
                tcpremoteIp.Enabled = true;
                remotePort.Enabled = true;
                bttcpconnect.Enabled = true;
                bttcpsend.Enabled = false;
            }

        }

        /// <summary>
        /// Reads on the background clientThread into a 2048-byte buffer. Each chunk is shown as
        /// "ip:port hex" in ctctrecv. When the server closes the link or Receive fails, the socket
        /// is shut down and closed if still connected, and the connect controls are re-enabled
        /// through Invoke.
        /// </summary>
        private void StartRead()
        {
            byte[] recv = new byte[2048];
            IPEndPoint ipendpoint = (IPEndPoint)m_client.RemoteEndPoint;
            // 创建缓存空间           
            //创建一个临时数组空间保存接收过来的数据信息          
            IPAddress ip = ipendpoint.Address;
            int nport = ipendpoint.Port;
            while (true)
            {
                try
                {
                    // 读数据
                    int len = m_client.Receive(recv);
                    if (len > 0)
                    {
                        byte[] data = new byte[len];
                        Array.Copy(recv, data, len);
                        // As in ServiceClient, Invoke waits for the UI thread, so each chunk's
                        // text is shown before the next read.
                        string temp = ByteArrayToSpacedHexString(data);
                        Invoke((EventHandler)delegate
                        {
                            ctctrecv.AppendText(Environment.NewLine + ip.ToString() + ":" + Convert.ToString(nport) + " " + temp);
                            ctctrecv.Select(ctctrecv.TextLength, 0);
                            ctctrecv.ScrollToCaret();
                        });
                    }
                    else
                    {
                        // Receive returns 0 when the server closes the connection, which ends
                        // the link as an error does.
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                }
                catch (Exception)
                {
                    if (m_client.Connected)
                    {
                        m_client.Shutdown(SocketShutdown.Both);
                        m_client.Close();
                    }
                    Invoke((EventHandler)delegate
                    {
                        tcpremoteIp.Enabled = true;
                        remotePort.Enabled = true;
                        bttcpconnect.Enabled = true;
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Spaces are stripped from the typed text, and an odd digit count gets a trailing "0". For
        /// example, "A1 B" becomes "A1B" and then "A1B0", which goes to HexStringToByteArray and is
        /// sent. Empty input sends nothing.
        /// </summary>
        private void bttcpsend_Click(object sender, EventArgs e)
        {
            if (m_client.Connected)
            {
                // 数据
                string ss = ctctsend.Text.Replace(" ", "");
                if (ss == "")
                    return;
                if (ss.Length % 2 != 0)
                    ss += "0";
                byte[] data = HexStringToByteArray(ss);
                m_client.Send(data);
            }
        }

        /// <summary>
        /// Shuts down and closes the socket, then aborts the read thread and resets the controls.
        /// The whole handler does nothing unless m_client reports itself connected.
        /// </summary>
        private void bttcpdisconnect_Click(object sender, EventArgs e)
        {
            if (m_client.Connected)
            {
                m_client.Shutdown(SocketShutdown.Both);
                m_client.Close();
                clientThread.Abort();
                tcpremoteIp.Enabled = true;
                remotePort.Enabled = true;
                bttcpconnect.Enabled = true;
                bttcpsend.Enabled = false;
            }
        }


        private void com_S_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indices 0 and 1 disable check_num; 2 and above enable it.
            if (com_S.SelectedIndex > 1)
                check_num.Enabled = true;
            else
                check_num.Enabled = false;
            // Index 4 disables the antenna group and the scan-time box, and any other index
            // enables both again.
            if (com_S.SelectedIndex == 4)
            {
                group_ant1.Enabled = false;//自动寻卡
                com_scantime.Enabled = false;

            }
            else
            {
                group_ant1.Enabled = true;
                com_scantime.Enabled = true;
            }
        }
        
        
        private void btSetEPCandTIDLen_Click(object sender, EventArgs e)
        {
            byte len;
            // 0 is sent when rb128 is checked and 1 otherwise.
            if (rb128.Checked == true)
            {
                len = 0;

            }
            else
            {
                len = 1;
            }
            fCmdRet = RWDev.SetSaveLen(ref fComAdr, len, frmcomportindex);
            if (fCmdRet == 0)
            {
                string strLog = "Set save length success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
            else
            {
                string strLog = "Set save length failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            
        }

        private void btGetEPCandTIDLen_Click(object sender, EventArgs e)
        {
            byte len = 0;
            fCmdRet = RWDev.GetSaveLen(ref fComAdr, ref len, frmcomportindex);
            if (fCmdRet == 0)
            {
                // 0 selects rb128, and any other value selects rb496.
                if (len == 0)
                {
                    rb128.Checked = true;
                }
                else
                {
                    rb496.Checked = true;
                }
                string strLog = "Get save length success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
            else
            {
                string strLog = "Get save length failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 0);
            }
        }

        /// <summary>
        /// The grid is cleared first and pEpcList is given 30000 bytes. A return of 1 is the
        /// success case here. Each of tagNum records is laid out as [meta][len][len EPC bytes][read
        /// count][stm], so a record takes 4 + len bytes. For example, with len 12 the next record
        /// starts 16 bytes later.
        /// </summary>
        private void btReadBuff_Click(object sender, EventArgs e)
        {
             int dataLen = 0, tagNum=0;
            byte[] pEpcList = new byte[30000];

            this.dataGridView3.Rows.Clear();
            fCmdRet = RWDev.ReadBuffer_G2(ref fComAdr, ref dataLen, ref tagNum, pEpcList,frmcomportindex);
            if (fCmdRet == 1)
            {
                int index = 0;
                byte[] EPCData = new byte[dataLen];
                Array.Copy(pEpcList, EPCData, dataLen);
                for(int j=0;j<tagNum;j++)
                {
                    // meta is shown in binary, padded to at least 4 digits but not cut. For
                    // example, 3 becomes "0011" and 0x1F becomes "11111".
                    string meta = Convert.ToString(EPCData[index], 2).PadLeft(4, '0');
                    int len = EPCData[index + 1];
                    byte[] EPCSingleData = new byte[len];
                    Array.Copy(EPCData, index+2, EPCSingleData, 0, len);
                    string EPCstr = ByteArrayToHexString(EPCSingleData);
                    string readCnt=EPCData[index+2+len].ToString();
                    string stm = EPCData[index + 3 + len].ToString();
                    index += 4 + len;
                    // The first column numbers rows from 1, computed from the row count before the
                    // insert.
                    string[] sm = { (dataGridView3.RowCount + 1).ToString(), 
                                      EPCstr,
                                       len.ToString(), 
                                        meta,                                      
                                        readCnt,
                                        stm
                                  };
                   
                    dataGridView3.Rows.Insert(dataGridView3.RowCount, sm);
                   
                }
                // The counter shows the rows now in the grid, or "0" when the read fails.
                lxLed_BNum.Text = dataGridView3.RowCount.ToString();
                string strLog = "Read buffer success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
            else
            {
                lxLed_BNum.Text = "0";
                string strLog = "Read buffer failed! ";
                WriteLog(lrtxtLog, strLog, 0);
            }
        }

        private void btClearBuff_Click(object sender, EventArgs e)
        {
            fCmdRet = RWDev.ClearBuffer_G2(ref fComAdr, frmcomportindex);
            if (fCmdRet == 0)
            {
                string strLog = "Clear buffer success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
            else
            {
                string strLog = "Clear buffer failed";
                WriteLog(lrtxtLog, strLog, 0);
            }
        }

        /// <summary>
        /// The buffer is read and shown before the clear is sent, so its contents appear before it
        /// is emptied. The clear runs whatever the read returned.
        /// </summary>
        private void btRandCbuff_Click(object sender, EventArgs e)
        {
            btReadBuff_Click(null, null);
            btClearBuff_Click(null,null);
        }

    }
}
