/*
 * Talks to a UHF RFID reader through the RWDev library and shows the results in the form's
 * controls. There are three reading paths. A timer repeatedly pulls actively uploaded data and
 * parses it into framed records. A button reads the reader's tag buffer in one pass and parses it.
 * A third handler reads the reader's parameters back into the controls. The setting handlers pack
 * control values into the byte codes the reader takes; the decoding in btGetInformation_Click
 * reverses that packing. Every command returns a code in fCmdRet, where zero means success, and
 * each result is written to lrtxtLog at level 0 for success or 1 for failure.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using UHF;

namespace UHFReader288Demo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Pulls the bytes the reader has uploaded since the last call and appends them as hex text
        /// to fInventory_EPC_List. It then cuts complete frames off the front of that text, checks
        /// each one with CheckCRC, and writes its fields into dataGridView2. A frame that is only
        /// partly received stays in the field until a later call completes it.
        /// </summary>
        private void GetData()
        {
            byte[] data = new byte[40 * 1024];  //缓存大小，系统自动设置大小， 可以从20KB到40KB
            // Length in hex characters of the frame being cut, derived from the frame's first
            // byte.
            int data_n = 0;
            String strEPC = "";
            String datetime_High1 = "", datetime_High2 = "", datetime_High3 = "", datetime_High4 = "", datetime_High5 = "", datetime_High6 = "";
            String datetime_End1 = "", datetime_End2 = "", datetime_End3 = "", datetime_End4 = "", datetime_End5 = "", datetime_End6 = "";
            String EPCID="",ReaderID="";
            // Filled by ReadActiveModeData with the number of valid bytes in data.
            int total_datalen = 0;
            string EPC;
            // Only replaced when an existing grid row has the same EPC; otherwise the rows are
            // added from string arrays.
            DataGridViewRow newRow = new DataGridViewRow();
            //调用 ReadActiveModeData(ref fScanTime) 函数启动获取主动上传模式卡数据
            fCmdRet = RWDev.ReadActiveModeData(data, ref total_datalen, frmcomportindex);

            // Any nonzero code skips parsing, but the counters at the end of the method are still
            // refreshed.
            if (fCmdRet == 0)   //获取到卡数据
            {
                try
                {
                    //存入缓存
                    byte[] buff = new byte[total_datalen];
                    // Only the total_datalen bytes actually received are copied, so the unused
                    // tail of the 40 KB array never reaches the hex text.
                    Array.Copy(data, 0, buff, 0, total_datalen);
                    string tmpstr = ByteArrayToHexString(buff); //返回的数据串转换为字符串
                    // fInventory_EPC_List is a field, so bytes left over from earlier calls come
                    // before the new ones; btGetrunmodedata_Click empties it when a run starts.
                    fInventory_EPC_List = fInventory_EPC_List + tmpstr;//获取到得数据添加到缓存中

                    // Buffered text of 34 hex characters or fewer is kept for a later call, even
                    // when it already holds a whole frame.
                    while (fInventory_EPC_List.Length > 34)
                    {
                        //判断数据中是否有地址和命令如92 EE 00标识符
                        String strZhiling = Convert.ToString(fComAdr, 16).PadLeft(2, '0').ToUpper() + "EE00";

                        // The marker is the address byte, EE, 00 in upper-case hex as
                        // ByteArrayToHexString writes it, for example "0AEE00" for address 0A. In a
                        // valid frame it follows the one-byte length, so it must start at char 2.
                        int ss = fInventory_EPC_List.IndexOf(strZhiling);

                        // ss is 2 when the buffer already starts on a frame; any other position
                        // means leading bytes must be dropped first.
                        if (ss != 2)    //判断缓存中的数据起始符是否正确， 如果起始符不正确则清除前两位，重新读取判断
                        {
                            // The marker sits further in, so everything before the length byte,
                            // which is two characters in front of the marker, is cut. Parsing then
                            // goes on with the new start without looping back.
                            if (ss > 1)
                            {
                                fInventory_EPC_List = fInventory_EPC_List.Substring(ss - 2);
                            }
                            else
                            {
                                // Marker missing (ss is -1), or at position 0 or 1: one byte is
                                // dropped and the search repeats. With no marker at all, this
                                // shrinks the buffer until the loop condition fails.
                                fInventory_EPC_List = fInventory_EPC_List.Substring(2);
                                continue;
                            }
                        }

                        //根据数据包的数据个数（数据包第3位）寻找发送端的标准
                        data_n = Convert.ToInt32(fInventory_EPC_List.Substring(0, 2), 16) * 2 + 2;

                        // The frame is not yet fully received. It stays at the front of the
                        // buffer, and the next call appends the missing bytes after it.
                        if (fInventory_EPC_List.Length < data_n)
                        {
                            break;
                        }
                        //读取卡状态
                        strEPC = fInventory_EPC_List.Substring(0, data_n);
                        // The frame is removed before the check, so a frame that fails CheckCRC is
                        // discarded rather than retried.
                        fInventory_EPC_List = fInventory_EPC_List.Substring(data_n);

                        if (CheckCRC(strEPC))       //校验数据包是否正确
                        {
                            // Characters 8–15 hold a 32-bit value split into six fields of 6, 4,
                            // 5, 5, 6 and 6 bits. Each field is shown as a decimal number padded
                            // to two digits, and the fields are later joined as "20YY-MM-DD
                            // hh:mm:ss". For example, a top field of binary 011000 becomes "24".
                            string hextoBin_tmp = Convert.ToString((Convert.ToInt32(strEPC.Substring(8, 8), 16)), 2).PadLeft(32, '0');
                            datetime_High1 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(0, 6), 2)).PadLeft(2, '0');
                            datetime_High2 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(6, 4), 2)).PadLeft(2, '0');
                            datetime_High3 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(10, 5), 2)).PadLeft(2, '0');
                            datetime_High4 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(15, 5), 2)).PadLeft(2, '0');
                            datetime_High5 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(20, 6), 2)).PadLeft(2, '0');
                            datetime_High6 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(26, 6), 2)).PadLeft(2, '0');


                            // Characters 16–23 are split into the same six bit fields, giving the
                            // second timestamp.
                            string hextoBin_tmp_2 = Convert.ToString((Convert.ToInt32(strEPC.Substring(16, 8), 16)), 2).PadLeft(32, '0');
                            datetime_End1 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(0, 6), 2)).PadLeft(2, '0');
                            datetime_End2 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(6, 4), 2)).PadLeft(2, '0');
                            datetime_End3 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(10, 5), 2)).PadLeft(2, '0');
                            datetime_End4 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(15, 5), 2)).PadLeft(2, '0');
                            datetime_End5 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(20, 6), 2)).PadLeft(2, '0');
                            datetime_End6 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(26, 6), 2)).PadLeft(2, '0');
                            // Four hex characters shown as a decimal number; for example "00FF"
                            // becomes "255".
                            EPCID = Convert.ToString(Convert.ToInt32(strEPC.Substring(24, 4), 16), 10);
                            // One byte shown as a binary string padded to four digits; for example
                            // 0x05 becomes "0101", and values above 15 give more than four digits.
                            ReaderID = Convert.ToString(Convert.ToInt32(strEPC.Substring(28, 2), 16), 2).PadLeft(4, '0');
                            // The EPC starts at character 30 and stops before the frame's last
                            // four hex characters; in a 42-character frame it is the 8 characters
                            // at 30–37.
                            EPC = strEPC.Substring(30, strEPC.Length - 34);

                            bool Find_EQ = false;
                            // Linear search of column 1 for this EPC, so each EPC keeps a single
                            // row however often it is reported.
                            for (int nn = 0; nn < dataGridView2.RowCount; nn++)
                            {
                                if (dataGridView2.Rows[nn].Cells[1].Value != null && EPC == dataGridView2.Rows[nn].Cells[1].Value.ToString())   //如果EPC存在的话，则只修改读取器的ID
                                {
                                    // For a repeat read, only the second timestamp, ReaderID and
                                    // EPCID are replaced; the first timestamp keeps the value from
                                    // the first read.
                                    newRow = dataGridView2.Rows[nn];
                                    newRow.Cells[3].Value = "20" + datetime_End1 + "-" + datetime_End2 + "-" + datetime_End3 + " " + datetime_End4 + ":" + datetime_End5 + ":" + datetime_End6;
                                    newRow.Cells[4].Value = ReaderID;
                                    newRow.Cells[5].Value = EPCID;
                                    Find_EQ = true;
                                    break;
                                }
                            }

                            if (Find_EQ == false)    //EPC不存在，末尾新加一条记录
                            {
                                // Columns are: row number (starting at 1), EPC, first timestamp,
                                // second timestamp, ReaderID and EPCID.
                                string[] row2 = new string[]{ (dataGridView2.RowCount+1).ToString(),  EPC, "20" + datetime_High1 + "-" + datetime_High2 + "-" + datetime_High3 + " " + datetime_High4 + ":" + datetime_High5 + ":" + datetime_High6,
                                        "20" + datetime_End1 + "-" + datetime_End2 + "-" + datetime_End3 + " " + datetime_End4 + ":" + datetime_End5 + ":" + datetime_End6, ReaderID, EPCID};
                                dataGridView2.Rows.Insert(dataGridView2.RowCount, row2);
                            }

                            // Counts every frame that passes CheckCRC, repeats included, whereas
                            // lxLed_Num counts distinct rows.
                            total_tagnum = total_tagnum + 1;
                            lxLed_toltag.Text = total_tagnum.ToString();
                            // Milliseconds since total_time, which btGetrunmodedata_Click sets
                            // when a run starts.
                            lxLed_toltime.Text = (Environment.TickCount - total_time).ToString();
                        }
                    }
                }
                catch (Exception ee)
                {
                    // Any exception thrown while parsing ends the loop for this call.
                    // fInventory_EPC_List keeps whatever it held at the step that threw.
                    ee.ToString();
                }
            }

            // Rows in the grid equal the number of distinct EPCs seen in this run.
            lxLed_Num.Text = dataGridView2.RowCount.ToString();
            // Reads per second in integer arithmetic, for example 50 reads in 2000 ms gives
            // 50*1000/2000 = 25. The guard avoids dividing by zero when no time has passed.
            if ((Environment.TickCount - total_time > 0))
                lxLed_cmdsud.Text = ((total_tagnum * 1000) / (Environment.TickCount - total_time)).ToString();
        }

        /// <summary>
        /// Runs GetData on each timer tick, with fIsInventoryScan as a busy flag so a tick that
        /// arrives while GetData is still running does nothing.
        /// </summary>
        private void timer_runmode_Tick(object sender, EventArgs e)
        {
            if (fIsInventoryScan == true)
            {
                return;
            }

            fIsInventoryScan = true;
            GetData();
            fIsInventoryScan = false;
        }

        /// <summary>
        /// On every tab change, any running scan is stopped, every polling timer is turned off and
        /// the start buttons are reset. The antenna group is then enabled or locked according to
        /// the reader type.
        /// </summary>
        private void Maintab_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (fIsInventoryScan == true)
            {
                // toStopThread is set here for whatever code reads it; this block only resets the
                // G2 inventory button.
                toStopThread = true;
                btInventoryG2.Enabled = false;
                btInventoryG2.BackColor = System.Drawing.Color.Transparent;
                btInventoryG2.Text = "Start";
            }

            if (fIsBuffScan == true)
            {
                toStopThread = true;
                // The buffer-reading thread is aborted directly, and the busy flag is cleared so
                // later ticks are not skipped.
                ReadThread.Abort();
                timer_Buff.Enabled = false;
                fIsInventoryScan = false;
            }

            // Every timer is disabled whether or not it was running, so no polling continues after
            // the tab changes.
            timer_runmode.Enabled = false;
            timer_answer.Enabled = false;
            timer_EAS.Enabled = false;
            Timer_Test_6B.Enabled = false;
            timer_Buff.Enabled = false;
            timer_RealTime.Enabled = false;

            btInventoryG2.Text = "Start";
            btGetrunmodedata.Text = "Start";
            btCheckEASAlarm.Text = "Detect";
            btStartBuff.Text = "Start";
            btStartMactive.Text = "Start";
            pictureBox2.Visible = false;
            btInventoryG2.BackColor = System.Drawing.Color.Transparent;
            btGetrunmodedata.BackColor = System.Drawing.Color.Transparent;
            btStartBuff.BackColor = System.Drawing.Color.Transparent;
            btStartMactive.BackColor = System.Drawing.Color.Transparent;
            btCheckEASAlarm.BackColor = System.Drawing.Color.Transparent;
            btInventory6B.Text = "Start";
            btInventory6B.BackColor = System.Drawing.Color.Transparent;

            // If nothing is chosen in comboBox_EPC, the first entry is selected as long as the
            // list is not empty.
            if (comboBox_EPC.Text == "" && comboBox_EPC.Items.Count > 0)
                comboBox_EPC.SelectedIndex = 0;

            // ReadTypes is set from the reader type in btGetInformation_Click. For types "16" and
            // "21", only antenna 1 is allowed and the group is locked.
            if (ReadTypes == "16"||ReadTypes=="21")
            {
                group_ant1.Enabled = false;
                check_ant1.Checked = true;
                check_ant2.Checked = false;
                check_ant3.Checked = false;
                check_ant4.Checked = false;
            }
            else
            {
                // For other reader types, the antenna group is enabled only while com_S has one of
                // its first four entries selected.
                if (com_S.SelectedIndex < 4)
                {
                    group_ant1.Enabled = true;
                }
                else
                {
                    group_ant1.Enabled = false;
                }
            }
            
        }

        /// <summary>
        /// Sends one clear command to the reader and logs whether it succeeded.
        /// </summary>
        private void btClearBuffer_Click(object sender, EventArgs e)
        {
            //调用 ClearTagBuffer(ref ComAddr,  frmcomportindex) 函数清除缓存的标签数据和操作标签数据命令执行结果通知数据
            fCmdRet = RWDev.ClearTagBuffer(ref fComAdr, frmcomportindex);

            if (fCmdRet != 0)
            {
                string strLog = "Clear data failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Clear datda success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
        }

        /// <summary>
        /// Reads the reader's tag buffer in one command and adds one grid row per record, without
        /// merging repeats. It then shows the row count, the rate and the elapsed time.
        /// </summary>
        private void btGettagbuffer_Click(object sender, EventArgs e)
        {


            // Receives the buffered records; total_len gives how many of these 8000 bytes are
            // valid.
            byte[] data = new byte[8000];
            int total_len = 0;
            int datalen = 0;
            string strEPC = "";
            String datetime_High1 = "", datetime_High2 = "", datetime_High3 = "", datetime_High4 = "", datetime_High5 = "", datetime_High6 = "";
            String datetime_End1 = "", datetime_End2 = "", datetime_End3 = "", datetime_End4 = "", datetime_End5 = "", datetime_End6 = "";
            String EPCID="",ReadID="", NotifyEPC = "";
            dataGridView2.Rows.Clear();
            lxLed_Num.Text = "0";
            lxLed_cmdsud.Text = "0";
            lxLed_toltag.Text = "0";
            lxLed_toltime.Text = "0";
            // The clock starts before the command, so the elapsed time shown at the end includes
            // the read itself.
            total_time = Environment.TickCount;

            //调用 GetTagBufferInfo(ref ComAddr, data,ref total_len, frmcomportindex); 获取缓存中标签数据
            fCmdRet = RWDev.GetTagBufferInfo(ref fComAdr, data, ref total_len, frmcomportindex);

            string strLog;
            if (fCmdRet != 0)
            {
                strLog = "Read Command notify data failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
                return;
            }

            // Byte count turned into hex characters, which is the amount of text the record loop
            // consumes.
            datalen = total_len * 2;
            // The whole 8000-byte array is converted, so characters beyond datalen are present but
            // not parsed.
            string tmpstr = ByteArrayToHexString(data);

            //分析数据
            while (datalen > 0)
            {
                // A record has a 24-character header, and the byte at characters 22–23 gives the
                // EPC length. For example 0x0C gives 24 + 12*2 = 48 characters.
                int single_len = 24 + Convert.ToInt32(tmpstr.Substring(22, 2), 16) * 2;
                strEPC = tmpstr.Substring(0, single_len);
                // Unlike active-mode frames, these records start directly with the first timestamp
                // at characters 0–7. It uses the same 6/4/5/5/6/6 bit split as GetData.
                string hextoBin_tmp = Convert.ToString((Convert.ToInt32(strEPC.Substring(0, 8), 16)), 2).PadLeft(32, '0');
                datetime_High1 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(0, 6), 2)).PadLeft(2, '0');
                datetime_High2 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(6, 4), 2)).PadLeft(2, '0');
                datetime_High3 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(10, 5), 2)).PadLeft(2, '0');
                datetime_High4 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(15, 5), 2)).PadLeft(2, '0');
                datetime_High5 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(20, 6), 2)).PadLeft(2, '0');
                datetime_High6 = Convert.ToString(Convert.ToInt32(hextoBin_tmp.Substring(26, 6), 2)).PadLeft(2, '0');


                // The second timestamp is at characters 8–15.
                string hextoBin_tmp_2 = Convert.ToString((Convert.ToInt32(strEPC.Substring(8, 8), 16)), 2).PadLeft(32, '0');
                datetime_End1 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(0, 6), 2)).PadLeft(2, '0');
                datetime_End2 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(6, 4), 2)).PadLeft(2, '0');
                datetime_End3 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(10, 5), 2)).PadLeft(2, '0');
                datetime_End4 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(15, 5), 2)).PadLeft(2, '0');
                datetime_End5 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(20, 6), 2)).PadLeft(2, '0');
                datetime_End6 = Convert.ToString(Convert.ToInt32(hextoBin_tmp_2.Substring(26, 6), 2)).PadLeft(2, '0');
                // EPCID is at characters 16–19 and ReadID at 20–21, decoded the same way as in
                // GetData.
                EPCID = Convert.ToString(Convert.ToInt32(strEPC.Substring(16, 4), 16), 10);
                ReadID = Convert.ToString(Convert.ToInt32(strEPC.Substring(20, 2), 16), 2).PadLeft(4, '0');
                // The EPC is everything after the header, for exactly the length given by the EPC
                // length byte.
                NotifyEPC = strEPC.Substring(24, strEPC.Length - 24);

                String[] Str = new String[] { (dataGridView2.RowCount+1).ToString(),  NotifyEPC,"20" + datetime_High1 + "-" + datetime_High2 + "-" + datetime_High3 + " " + datetime_High4 + ":" + datetime_High5 + ":" + datetime_High6,
                   "20" + datetime_End1 + "-" + datetime_End2 + "-" + datetime_End3 + " " + datetime_End4 + ":" + datetime_End5 + ":" + datetime_End6, ReadID, EPCID };
                dataGridView2.Rows.Insert(dataGridView2.RowCount, Str);
                // The text is advanced only while characters remain after this record; the loop
                // itself stops on datalen.
                if (tmpstr.Length - single_len > 0)
                {
                    tmpstr = tmpstr.Substring(single_len, tmpstr.Length - single_len);
                }
                // For example, total_len 24 gives datalen 48, and one record of 48 characters ends
                // the loop.
                datalen = datalen - single_len;
            }
            strLog = "Read Command notify data success ";
            WriteLog(lrtxtLog, strLog, 0);

            int total_time1;
            total_time1 = Environment.TickCount - total_time;
            lxLed_Num.Text = dataGridView2.RowCount.ToString();
            if (total_time1 > 0)
                lxLed_cmdsud.Text = ((dataGridView2.RowCount * 1000) / total_time1).ToString();
            lxLed_toltag.Text = dataGridView2.RowCount.ToString();
            lxLed_toltime.Text = total_time1.ToString();
        }

        /// <summary>
        /// Starts or stops active-mode polling. Starting resets the buffer, the counters and the
        /// grid, so the first tick of a new run starts from empty state.
        /// </summary>
        private void btGetrunmodedata_Click(object sender, EventArgs e)
        {
            timer_runmode.Enabled = !timer_runmode.Enabled;
            if (timer_runmode.Enabled == false)
            {
                btGetrunmodedata.Text = "Start";
                btGetrunmodedata.BackColor = System.Drawing.Color.Transparent;
            }
            else
            {
                // Partial frame text left from an earlier run is discarded, so it cannot be joined
                // with new bytes.
                fInventory_EPC_List = "";
                lxLed_Num.Text = "0";
                lxLed_cmdsud.Text = "0";
                lxLed_toltag.Text = "0";
                lxLed_toltime.Text = "0";
                total_time = Environment.TickCount;
                total_tagnum = 0;
                dataGridView2.Rows.Clear();
                btGetrunmodedata.BackColor = System.Drawing.Color.Indigo;
                // Cleared so that the first tick is not skipped as if a GetData call were still
                // running.
                fIsInventoryScan = false;
                btGetrunmodedata.Text = "Stop";
            }
        }

        #region

        /// <summary>
        /// Only decimal digits and backspace reach the port box; every other key is marked handled
        /// and dropped.
        /// </summary>
        private void tb_Port_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !("0123456789\b".IndexOf(Char.ToUpper(e.KeyChar)) >= 0);
        }

        /// <summary>
        /// Only hex digits, in either case because the key is upper-cased before the check, and
        /// backspace reach the address box.
        /// </summary>
        private void text_address_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !("0123456789ABCDEF\b".IndexOf(Char.ToUpper(e.KeyChar)) >= 0);
        }

        /// <summary>
        /// Reads the reader's parameters and sets the controls from them: reader type and version,
        /// scan time, power, address, band and channels, beeper, antennas, output flags and antenna
        /// check. It also records the command's round-trip time in CommunicationTime.
        /// </summary>
        private void btGetInformation_Click(object sender, EventArgs e)
        {           
            byte TrType = 0;
            byte[] version = new byte[2];
            byte readertype = 0;
            byte MaxScanTime = 0;
            byte band = 0;
            byte dmaxfre = 0;
            byte dminfre = 0;
            byte power = 0;
            byte Ant = 0;
            byte Beep = 0;          
            byte tmp_OutputRep = 0;
            byte tmp_checkant = 0;
            text_RDVersion.Text = "";

            int fast_time = Environment.TickCount;

            //调用 GetReaderInformation(ref fComAdr, version, ref readertype, ref TrType, ref dmaxfre, ref dminfre, ref power, ref ScanTime, ref Ant, ref Beep, ref OutputRep, ref CheckAnt, frmcomportindex) 函数从读写器中获取参数信息
            fCmdRet = RWDev.GetReaderInformation(ref fComAdr, version, ref readertype, ref TrType, ref dmaxfre, ref dminfre, ref power, ref MaxScanTime, ref Ant, ref Beep, ref tmp_OutputRep, ref tmp_checkant, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Get Reader Information failed:" + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
                return;
            }
            // Round-trip time of the information command in milliseconds.
            CommunicationTime = Environment.TickCount - fast_time;

            // The scan time code is used directly as the list index.
            comboBox_maxtime.SelectedIndex = MaxScanTime;

            // Each known type sets ReadTypes to its code as two hex characters and shows or hides
            // the controls and tab pages for that type. An unknown type matches no case and leaves
            // all of these unchanged.
            switch (readertype)
            {
                case 0x8a:           //UHFReader288
                    ReadTypes = "8A";
                    btFlashROM.Visible = true;
                    check_out3.Visible = true;
                    check_out4.Visible = true;
                    check_int2.Visible = true;
                    check_int3.Visible = true;
                    check_int4.Visible = true;
                    gpb_checkant.Enabled = true;
                    gpb_antconfig.Enabled = true;

                    // Pages are added only when missing, so reading the information twice does not
                    // add duplicate tabs.
                    if (tabControl1.TabPages.IndexOf(tabPage_Mx) == -1)
                    {
                        tabControl1.TabPages.Add(tabPage_Mx);
                    }
                    if (tabControl1.TabPages.IndexOf(tabPage_Module) == -1)
                    {
                        tabControl1.TabPages.Add(tabPage_Module);
                    }

                    if (tabControl2.TabPages.IndexOf(tabPage_active) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_active);
                    }

                    if (tabControl2.TabPages.IndexOf(tabPage_Realtime) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_Realtime);
                    }

                    gbp_buff.Enabled = true;
                    if (tabControl2.TabPages.IndexOf(tabPage_Buff) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_Buff);
                    }

                    // Version bytes are shown as two decimal numbers, each padded to two digits;
                    // for example bytes 2 and 5 give "02.05".
                    text_RDVersion.Text = "UHFReader288--" + Convert.ToString(version[0], 10).PadLeft(2, '0') + "." + Convert.ToString(version[1], 10).PadLeft(2, '0');
                    break;
                case 0x8b:          //UHFReader288ADV
                    ReadTypes = "8B";
                    btFlashROM.Visible = true;
                    check_out3.Visible = true;
                    check_out4.Visible = true;
                    check_int2.Visible = true;
                    check_int3.Visible = true;
                    check_int4.Visible = true;
                    gpb_checkant.Enabled = true;
                    gpb_antconfig.Enabled = true;

                    if (tabControl1.TabPages.IndexOf(tabPage_Mx) == -1)
                    {
                        tabControl1.TabPages.Add(tabPage_Mx);
                    }
                    if (tabControl1.TabPages.IndexOf(tabPage_Module) == -1)
                    {
                        tabControl1.TabPages.Add(tabPage_Module);
                    }

                    if (tabControl2.TabPages.IndexOf(tabPage_active) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_active);
                    }

                    if (tabControl2.TabPages.IndexOf(tabPage_Realtime) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_Realtime);
                    }

                    gbp_buff.Enabled = true;
                    if (tabControl2.TabPages.IndexOf(tabPage_Buff) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_Buff);
                    }

                    text_RDVersion.Text = "UHFReader288ADV--" + Convert.ToString(version[0], 10).PadLeft(2, '0') + "." + Convert.ToString(version[1], 10).PadLeft(2, '0');
                    break;
                case 0x0c:          //UHFReader288M
                    ReadTypes = "0C";
                    btFlashROM.Visible = false;
                    check_out3.Visible = false;
                    check_out4.Visible = false;
                    check_int2.Visible = false;
                    check_int3.Visible = false;
                    check_int4.Visible = false;
                    gpb_checkant.Enabled = true;
                    gpb_antconfig.Enabled = true;

                    if (tabControl1.TabPages.IndexOf(tabPage_Module) == -1)
                    {
                        tabControl1.TabPages.Add(tabPage_Module);
                    }

                    // Removal happens only when IndexOf returns a value above zero.
                    if (tabControl1.TabPages.IndexOf(tabPage_Mx) > 0)
                    {
                        tabControl1.TabPages.Remove(tabPage_Mx);
                    }

                    if (tabControl2.TabPages.IndexOf(tabPage_Realtime) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_Realtime);
                    }

                    if (tabControl2.TabPages.IndexOf(tabPage_active) > 0)
                    {
                        tabControl2.TabPages.Remove(tabPage_active);
                    }

                    gbp_buff.Enabled = true;
                    if (tabControl2.TabPages.IndexOf(tabPage_Buff) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_Buff);
                    }

                    text_RDVersion.Text = "UHFReader288M--" + Convert.ToString(version[0], 10).PadLeft(2, '0') + "." + Convert.ToString(version[1], 10).PadLeft(2, '0');
                    break;
                case 0x20:            //UHFReader60
                    ReadTypes = "20";
                    btFlashROM.Visible = false;
                    check_out3.Visible = false;
                    check_out4.Visible = false;
                    check_int2.Visible = true;
                    check_int3.Visible = false;
                    check_int4.Visible = false;
                    gpb_checkant.Enabled = true;
                    gpb_antconfig.Enabled = true;

                    if (tabControl1.TabPages.IndexOf(tabPage_Module) == -1)
                    {
                        tabControl1.TabPages.Add(tabPage_Module);
                    }

                    if (tabControl1.TabPages.IndexOf(tabPage_Mx) > 0)
                    {
                        tabControl1.TabPages.Remove(tabPage_Mx);
                    }

                    if (tabControl2.TabPages.IndexOf(tabPage_Realtime) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_Realtime);
                    }

                    if (tabControl2.TabPages.IndexOf(tabPage_active) > 0)
                    {
                        tabControl2.TabPages.Remove(tabPage_active);
                    }

                    gbp_buff.Enabled = true;
                    if (tabControl2.TabPages.IndexOf(tabPage_Buff) == -1)
                    {
                        tabControl2.TabPages.Add(tabPage_Buff);
                    }

                    text_RDVersion.Text = "UHFReader60--" + Convert.ToString(version[0], 10).PadLeft(2, '0') + "." + Convert.ToString(version[1], 10).PadLeft(2, '0');
                    break;
                case 0x16:          //UHFReader83
                    ReadTypes = "16";

                    btFlashROM.Visible = false;
                    check_out3.Visible = false;
                    check_out4.Visible = false;
                    check_int2.Visible = false;
                    check_int3.Visible = false;
                    check_int4.Visible = false;
                    gpb_checkant.Enabled = false;
                    gpb_antconfig.Enabled = false;
                    // Types 0x16 and 0x21 remove all five optional pages without checking whether
                    // they are present.
                    tabControl1.TabPages.Remove(tabPage_Mx);
                    tabControl1.TabPages.Remove(tabPage_Module);
                    tabControl2.TabPages.Remove(tabPage_active);
                    tabControl2.TabPages.Remove(tabPage_Realtime);
                    gbp_buff.Enabled = false;
                    tabControl2.TabPages.Remove(tabPage_Buff);

                    text_RDVersion.Text = "UHFReader83--" + Convert.ToString(version[0], 10).PadLeft(2, '0') + "." + Convert.ToString(version[1], 10).PadLeft(2, '0');
                    break;
                case 0x21:          //UHFReader80
                    ReadTypes = "21";

                    btFlashROM.Visible = false;
                    check_out3.Visible = false;
                    check_out4.Visible = false;
                    check_int2.Visible = true;
                    check_int3.Visible = false;
                    check_int4.Visible = false;
                    gpb_checkant.Enabled = false;
                    gpb_antconfig.Enabled = false;
                    tabControl1.TabPages.Remove(tabPage_Mx);
                    tabControl1.TabPages.Remove(tabPage_Module);
                    tabControl2.TabPages.Remove(tabPage_active);
                    tabControl2.TabPages.Remove(tabPage_Realtime);
                    gbp_buff.Enabled = false;
                    tabControl2.TabPages.Remove(tabPage_Buff);

                    text_RDVersion.Text = "UHFReader80--" + Convert.ToString(version[0], 10).PadLeft(2, '0') + "." + Convert.ToString(version[1], 10).PadLeft(2, '0');
                    break;
            }

            // A power value of 255 is handed to btGetRfPower_Click; any other value is used
            // directly as the power list index, matching BT_DBM_Click, which sends the index as
            // the power.
            if (power == 255)
                btGetRfPower_Click(null, null);
            else
                ComboBox_PowerDbm.SelectedIndex = Convert.ToInt32(power);
            // fComAdr is shown as two hex digits, for example 0x0A as "0a".
            text_address.Text = Convert.ToString(fComAdr, 16).PadLeft(2, '0');

            // The 4-bit band code is built from the top two bits of dmaxfre, which become bits 3–2,
            // and the top two bits of dminfre, which become bits 1–0, as btFreq_Click packs them.
            // For example, dmaxfre 0xF1 with dminfre 0x00 gives (0xC0 >> 4) | 0 = 0x0C.
            band = Convert.ToByte(((dmaxfre & 0xc0) >> 4) | (dminfre >> 6));
            // Each band has its own base and step, and the frequency is base + channel × step with
            // the channel taken from the low six bits. For example, band 0x02 with channel 49
            // gives 902.75 + 49 × 0.5 = 927.25.
            switch (band)
            {
                case 0x01:
                    radioButton_band1.Checked = true;
                    fdminfre = 920.125 + (dminfre & 0x3f) * 0.25;
                    fdmaxfre = 920.125 + (dmaxfre & 0x3f) * 0.25;

                    break;
                case 0x02:
                    radioButton_band2.Checked = true;

                    fdminfre = 902.75 + (dminfre & 0x3f) * 0.5;
                    fdmaxfre = 902.75 + (dmaxfre & 0x3f) * 0.5;

                    break;
                case 0x03:
                    radioButton_band3.Checked = true;

                    fdminfre = 917.1 + (dminfre & 0x3f) * 0.2;
                    fdmaxfre = 917.1 + (dmaxfre & 0x3f) * 0.2;

                    break;
                case 0x04:
                    radioButton_band4.Checked = true;

                    fdminfre = 865.1 + (dminfre & 0x3f) * 0.2;
                    fdmaxfre = 865.1 + (dmaxfre & 0x3f) * 0.2;

                    break;
                case 0x08:
                    radioButton_band8.Checked = true;

                    fdminfre = 840.125 + (dminfre & 0x3f) * 0.25;
                    fdmaxfre = 840.125 + (dmaxfre & 0x3f) * 0.25;

                    break;
                case 0x0C:
                    radioButton_band12.Checked = true;

                    fdminfre = 902.0 + (dminfre & 0x3f) * 0.5;
                    fdmaxfre = 902.0 + (dmaxfre & 0x3f) * 0.5;

                    break;               
                // Band codes 0x05–0x07, and any code without a case, leave the band buttons and
                // fdminfre/fdmaxfre at their previous values.
                case 0x05:
                    break;
                case 0x06:
                    break;
                case 0x07:                   
                    break;
            }
            // The same-frequency box is only ever cleared here, never set.
            if (fdmaxfre != fdminfre)
            {
                CheckBox_SameFre.Checked = false;
            }
            // The list indexes are the raw channel numbers, which btFreq_Click packs back in the
            // same way.
            ComboBox_dminfre.SelectedIndex = dminfre & 0x3f;
            ComboBox_dmaxfre.SelectedIndex = dmaxfre & 0x3f;

            // A beep value other than 0 or 1 leaves both beep buttons as they were.
            if (Beep == 0)
            {
                Radio_beepDis.Checked = true;
            }
            else if (Beep == 1)
            {
                Radio_beepEn.Checked = true;
            }

            // Bits 0–3 of Ant map to antennas 1–4, and each bit sets two sets of checkboxes so
            // both views agree.
            if ((Ant & 0x01) == 0x01)
            {
                check_ant1.Checked = true;
                checkant1.Checked = true;
            }
            else
            {
                check_ant1.Checked = false;
                checkant1.Checked = false;
            }

            if ((Ant & 0x02) == 0x02)
            {
                check_ant2.Checked = true;
                checkant2.Checked = true;
            }
            else
            {
                check_ant2.Checked = false;
                checkant2.Checked = false;
            }
            if ((Ant & 0x04) == 0x04)
            {
                check_ant3.Checked = true;
                checkant3.Checked = true;
            }
            else
            {
                check_ant3.Checked = false;
                checkant3.Checked = false;
            }
            if ((Ant & 0x08) == 0x08)
            {
                check_ant4.Checked = true;
                checkant4.Checked = true;
            }
            else
            {
                check_ant4.Checked = false;
                checkant4.Checked = false;
            }

            // Bits 0–3 of the output value map to check_OutputRep1 through check_OutputRep4.
            if ((tmp_OutputRep & 0x01) == 0x01)
            {
                check_OutputRep1.Checked = true;
            }
            else
            {
                check_OutputRep1.Checked = false;
            }
            if ((tmp_OutputRep & 0x02) == 0x02)
            {
                check_OutputRep2.Checked = true;
            }
            else
            {
                check_OutputRep2.Checked = false;
            }
            if ((tmp_OutputRep & 0x04) == 0x04)
            {
                check_OutputRep3.Checked = true;
            }
            else
            {
                check_OutputRep3.Checked = false;
            }
            if ((tmp_OutputRep & 0x08) == 0x08)
            {
                check_OutputRep4.Checked = true;
            }
            else
            {
                check_OutputRep4.Checked = false;
            }

            // Zero selects the closed setting for antenna check; any other value selects the open
            // setting.
            if (tmp_checkant == 0x00)
            {
                rb_Closecheckant.Checked = true;
            }
            else
            {
                rb_Opencheckant.Checked = true;
            }

            string strLogOk = "Get Reader Information success ";
            WriteLog(lrtxtLog, strLogOk, 0);
        }

        /// <summary>
        /// Sends factory values in this order: address, power, region, baud rate and scan time. A
        /// failed command is logged and the next one is still sent. The information is then read
        /// back so the controls show what the reader now reports.
        /// </summary>
        private void btDefault_Click(object sender, EventArgs e)
        {
            byte address, power;
            // Decoded as in btGetInformation_Click, 0x80 gives band low bits 2 and 0x31 gives band
            // high bits 0, so the band is 0x02 with channels 0 to 49.
            byte band = 0x80, MaxFre = 0x31; //频段默认为TS频段最大频率0x31=位902-928MHZ
            address = 0x00;
            power = 0x1E;//功率为30dbm
            fBaud = 0x05;// 默认波特率为57600
            // List index 3 is the entry that btBaudRate_Click maps to code 5, so the list matches
            // fBaud.
            ComboBox_baud.SelectedIndex = 3;
            byte inventoryScanTime = 0x00;

            fCmdRet = RWDev.SetAddress(ref fComAdr, address, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set Reader address failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set Reader address success ";
                WriteLog(lrtxtLog, strLog, 0);
            }

            fCmdRet = RWDev.SetRfPower(ref fComAdr, power, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set Power failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set power success ";
                WriteLog(lrtxtLog, strLog, 0);
            }

            fCmdRet = RWDev.SetRegion(ref fComAdr, MaxFre, band, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set Region failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set Region success";
                WriteLog(lrtxtLog, strLog, 0);
            }

            fCmdRet = RWDev.SetBaudRate(ref fComAdr, fBaud, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set baud rate failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set baud rate success ";
                WriteLog(lrtxtLog, strLog, 0);
            }

            fCmdRet = RWDev.SetInventoryScanTime(ref fComAdr, inventoryScanTime, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set inventory scan time failed:： " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set inventory scan time success ";
                WriteLog(lrtxtLog, strLog, 0);
            }       

            // Reads the settings back after all five commands, whether each one succeeded or not.
            btGetInformation_Click(null, null);
        }

        /// <summary>
        /// Sends the address typed in the text box to the reader.
        /// </summary>
        private void btaddress_Click(object sender, EventArgs e)
        {
            byte address;
            // Parsed as hex; Convert.ToByte throws on an empty box or on a value above FF.
            address = Convert.ToByte(text_address.Text, 16);

            fCmdRet = RWDev.SetAddress(ref fComAdr, address, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set reader address failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set reader address success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
        }

        /// <summary>
        /// Packs the chosen band and the two channel indexes into the two region bytes and sends
        /// them.
        /// </summary>
        private void btFreq_Click(object sender, EventArgs e)
        {
            byte dmaxfre, dminfre;
            // 0x02 is kept when no band button is checked. When several are checked, the last test
            // that matches wins.
            int band = 0x02;
            if (radioButton_band1.Checked)
            {
                band = 0x01;
            }
            if (radioButton_band2.Checked)
            {
                band = 0x02;
            }
            if (radioButton_band3.Checked)
            {
                band = 0x03;
            }
            if (radioButton_band4.Checked)
            {
                band = 0x04;
            }
            if (radioButton_band8.Checked)
            {
                band = 0x08;
            }
            if (radioButton_band12.Checked)
            {
                band = 0x0C;
            }                     

            // The band's low two bits go to bits 7–6 of dminfre and its high two bits go to bits
            // 7–6 of dmaxfre, each above a 6-bit channel. For example, band 0x0C with channels 0
            // and 49 gives dminfre 0x00 and dmaxfre 0xC0 | 0x31 = 0xF1.
            dminfre = Convert.ToByte(((band & 0x3) << 6) | (ComboBox_dminfre.SelectedIndex & 0x3f));
            dmaxfre = Convert.ToByte(((band & 0xC) << 4) | (ComboBox_dmaxfre.SelectedIndex & 0x3f));

            fCmdRet = RWDev.SetRegion(ref fComAdr, dmaxfre, dminfre, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set region failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set region success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
        }

        /// <summary>
        /// Sends the selected list index as the power value, so index and power value are the same
        /// number.
        /// </summary>
        private void BT_DBM_Click(object sender, EventArgs e)
        {
            byte power;

            power = (byte)ComboBox_PowerDbm.SelectedIndex;

            fCmdRet = RWDev.SetRfPower(ref fComAdr, power, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set power failed: " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set power success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
        }

        /// <summary>
        /// Turns the baud list index into the code the reader takes and sends it.
        /// </summary>
        private void btBaudRate_Click(object sender, EventArgs e)
        {
            byte baud;
            baud = (byte)ComboBox_baud.SelectedIndex;
            // Indexes 0–2 are sent unchanged, and from 3 up the code is index + 2, so 3 becomes 5.
            // Codes 3 and 4 are never sent.
            if (baud > 2)
                baud = (byte)(baud + 2);

            fCmdRet = RWDev.SetBaudRate(ref fComAdr, baud, frmcomportindex);
            if (fCmdRet != 0)
            {
                string strLog = "Set baud rate failed " + GetReturnCodeDesc(fCmdRet);
                WriteLog(lrtxtLog, strLog, 1);
            }
            else
            {
                string strLog = "Set baud rate success ";
                WriteLog(lrtxtLog, strLog, 0);
            }
        } 
        #endregion

    }
}
