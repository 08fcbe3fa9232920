using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace UHFReader288Demo
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        private TabControl Maintab, tabControl1, tabControl2;
        private TabPage tabPage_param, tabPage_basic, tabPage_Mx, tabPage_Module, tabPage_tags, tabPage_set, tabPage_active,
            tabPage_Realtime, tabPage_Buff, tabPage_net, tabPage_tcp;
        private RichTextBox lrtxtLog;
        private Button btConnect232, btDisConnect232, btConnectTcp, btDisConnectTcp, btaddress, btGetInformation, btDefault,
            btFlashROM, btFreq, BT_DBM, btGetRfPower, btBaudRate, btSetEPCandTIDLen, btGetEPCandTIDLen, btGetrunmodedata,
            btGettagbuffer, btClearBuffer, btReadBuff, btClearBuff, btRandCbuff, btGotoAT, btExitAT, btGetNet, btSetNet,
            btSetCnt, btLoadDefault, btSave, btListen, btStop, bttcpconnect, bttcpdisconnect, bttcpsend,
            btInventoryG2, btCheckEASAlarm, btInventory6B, btStartBuff, btStartMactive;
        private ComboBox ComboBox_COM, ComboBox_baud2, ComboBox_dminfre, ComboBox_dmaxfre, ComboBox_PowerDbm, ComboBox_baud,
            comboBox_maxtime, com_S, com_scantime, workasCB, tcpActiveCB, comboBox_EPC;
        private IpAddressTextBox ipServerIP, tcpremoteIp;
        private TextBox tb_Port, text_address, text_RDVersion, ipTB, subnetTB, gatewayTB, pDNSTB, altDNSTB, macTB,
            tcpRemoteHostTB, stcpport, stcprecv, remotePort, ctctsend, ctctrecv;
        private RadioButton radioButton_band1, radioButton_band2, radioButton_band3, radioButton_band4, radioButton_band8,
            radioButton_band12, Radio_beepEn, Radio_beepDis, rb_Opencheckant, rb_Closecheckant, rb128, rb496;
        private CheckBox CheckBox_SameFre, checkant1, checkant2, checkant3, checkant4, check_OutputRep1, check_OutputRep2,
            check_OutputRep3, check_OutputRep4, check_out3, check_out4, check_int2, check_int3, check_int4,
            check_ant1, check_ant2, check_ant3, check_ant4, check_num;
        private GroupBox gpb_antconfig, gpb_checkant, gbp_buff, group_ant1;
        private DataGridView dataGridView2, dataGridView3;
        private Label lxLed_Num, lxLed_cmdsud, lxLed_toltag, lxLed_toltime, lxLed_BNum;
        private NumericUpDown tcpLocalPortNUD, tcpRemotePortNUD;
        private ListView DeviceListView;
        private ListBox listtcp;
        private PictureBox pictureBox2;
        private Timer timer_runmode, timer_answer, timer_EAS, Timer_Test_6B, timer_Buff, timer_RealTime;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            Text = "UHF RFID reader";
            ClientSize = new Size(900, 690);

            Maintab = Put(this, new TabControl(), "", 5, 5, 890);
            Maintab.Height = 480;
            Maintab.SelectedIndexChanged += Maintab_SelectedIndexChanged;
            tabPage_param = Page(Maintab, "Reader parameters");
            tabPage_tags = Page(Maintab, "Tag reading");
            tabPage_net = Page(Maintab, "Network module");
            tabPage_tcp = Page(Maintab, "TCP test");
            lrtxtLog = Put(this, new RichTextBox { ReadOnly = true, Height = 195 }, "", 5, 490, 890);

            // Reader parameters: the two links, then the reader's settings.
            GroupBox g = Group(tabPage_param, "Serial port", 5, 5, 290, 80);
            ComboBox_COM = Combo(g, 10, 20, 90, 0, Enumerable.Range(1, 9).Select(i => "COM" + i).ToArray());
            ComboBox_baud2 = Combo(g, 110, 20, 100, 3, "9600bps", "19200bps", "38400bps", "57600bps", "115200bps");
            btConnect232 = Btn(g, "Open", 10, 50, btConnect232_Click);
            btDisConnect232 = Btn(g, "Close", 110, 50, btDisConnect232_Click);
            btDisConnect232.Enabled = false;
            g = Group(tabPage_param, "TCP/IP", 300, 5, 290, 80);
            ipServerIP = Put(g, new IpAddressTextBox(), "127.0.0.1", 10, 20, 130);
            tb_Port = Put(g, new TextBox(), "6000", 150, 20, 70);
            tb_Port.KeyPress += tb_Port_KeyPress;
            btConnectTcp = Btn(g, "Open", 10, 50, btConnectTcp_Click);
            btDisConnectTcp = Btn(g, "Close", 110, 50, btDisConnectTcp_Click);
            btDisConnectTcp.Enabled = false;

            tabControl1 = Put(tabPage_param, new TabControl { Height = 355 }, "", 5, 90, 870);
            tabPage_basic = Page(tabControl1, "Basic parameters");
            tabPage_Mx = Page(tabControl1, "Mx");
            tabPage_Module = Page(tabControl1, "Module");
            TabPage p = tabPage_basic;
            text_address = Field(p, "Address (hex)", new TextBox { MaxLength = 2 }, 5, 5, 70);
            text_address.KeyPress += text_address_KeyPress;
            btaddress = Btn(p, "Set address", 100, 20, btaddress_Click);
            text_RDVersion = Field(p, "Version", new TextBox { ReadOnly = true }, 195, 5, 200);
            btGetInformation = Btn(p, "Get information", 410, 20, btGetInformation_Click);
            btGetInformation.Width = 110;
            btDefault = Btn(p, "Default", 530, 20, btDefault_Click);
            btFlashROM = Btn(p, "Flash mode", 620, 20, btFlashROM_Click);

            g = Group(p, "Band", 5, 60, 300, 80);
            radioButton_band1 = Radio(g, "Chinese 2", 10, 20);
            radioButton_band2 = Radio(g, "US", 105, 20);
            radioButton_band3 = Radio(g, "Korean", 200, 20);
            radioButton_band4 = Radio(g, "EU", 10, 48);
            radioButton_band8 = Radio(g, "Chinese 1", 105, 48);
            radioButton_band12 = Radio(g, "US 902-928", 200, 48);
            g = Group(p, "Channels (min, max)", 310, 60, 300, 80);
            string[] channels = Enumerable.Range(0, 64).Select(i => i.ToString()).ToArray();
            ComboBox_dminfre = Combo(g, 10, 20, 60, 0, channels);
            ComboBox_dmaxfre = Combo(g, 80, 20, 60, 49, channels);
            CheckBox_SameFre = Check(g, "Same frequency", 10, 50);
            btFreq = Btn(g, "Set", 200, 18, btFreq_Click);
            g = Group(p, "RF power (dBm)", 615, 60, 245, 80);
            ComboBox_PowerDbm = Combo(g, 10, 20, 60, 30, Enumerable.Range(0, 31).Select(i => i.ToString()).ToArray());
            BT_DBM = Btn(g, "Set", 75, 18, BT_DBM_Click);
            btGetRfPower = Btn(g, "Get", 75, 48, btGetRfPower_Click);

            g = Group(p, "Baud rate", 5, 145, 250, 55);
            ComboBox_baud = Combo(g, 10, 20, 100, 3, "9600bps", "19200bps", "38400bps", "57600bps", "115200bps");
            btBaudRate = Btn(g, "Set", 120, 18, btBaudRate_Click);
            comboBox_maxtime = Field(p, "Scan time (x100ms)", new ComboBox(), 260, 145, 120);
            Fill(comboBox_maxtime, 0, Enumerable.Range(0, 256).Select(i => i.ToString()).ToArray());
            g = Group(p, "Beep", 400, 145, 160, 55);
            Radio_beepEn = Radio(g, "On", 10, 20);
            Radio_beepDis = Radio(g, "Off", 80, 20);
            gpb_antconfig = Group(p, "Antennas", 565, 145, 295, 55);
            checkant1 = Check(gpb_antconfig, "Ant1", 10, 20);
            checkant2 = Check(gpb_antconfig, "Ant2", 80, 20);
            checkant3 = Check(gpb_antconfig, "Ant3", 150, 20);
            checkant4 = Check(gpb_antconfig, "Ant4", 220, 20);

            gpb_checkant = Group(p, "Antenna check", 5, 205, 200, 55);
            rb_Opencheckant = Radio(gpb_checkant, "Open", 10, 20);
            rb_Closecheckant = Radio(gpb_checkant, "Close", 100, 20);
            g = Group(p, "Output report", 210, 205, 300, 55);
            check_OutputRep1 = Check(g, "Out1", 10, 20);
            check_OutputRep2 = Check(g, "Out2", 80, 20);
            check_OutputRep3 = Check(g, "Out3", 150, 20);
            check_OutputRep4 = Check(g, "Out4", 220, 20);
            g = Group(p, "Inputs and outputs", 515, 205, 345, 55);
            check_out3 = Check(g, "Out3", 10, 20);
            check_out4 = Check(g, "Out4", 75, 20);
            check_int2 = Check(g, "In2", 140, 20);
            check_int3 = Check(g, "In3", 205, 20);
            check_int4 = Check(g, "In4", 270, 20);
            gbp_buff = Group(p, "EPC+TID save length", 5, 265, 350, 55);
            rb128 = Radio(gbp_buff, "128", 10, 20);
            rb496 = Radio(gbp_buff, "496", 80, 20);
            btSetEPCandTIDLen = Btn(gbp_buff, "Set", 160, 18, btSetEPCandTIDLen_Click);
            btGetEPCandTIDLen = Btn(gbp_buff, "Get", 250, 18, btGetEPCandTIDLen_Click);

            // Tag reading
            tabControl2 = Put(tabPage_tags, new TabControl { Height = 440 }, "", 5, 5, 870);
            tabPage_set = Page(tabControl2, "Settings");
            tabPage_active = Page(tabControl2, "Active mode");
            tabPage_Realtime = Page(tabControl2, "Realtime");
            tabPage_Buff = Page(tabControl2, "Buffer");
            group_ant1 = Group(tabPage_set, "Antennas", 5, 5, 300, 55);
            check_ant1 = Check(group_ant1, "Ant1", 10, 20);
            check_ant2 = Check(group_ant1, "Ant2", 80, 20);
            check_ant3 = Check(group_ant1, "Ant3", 150, 20);
            check_ant4 = Check(group_ant1, "Ant4", 220, 20);
            com_S = Field(tabPage_set, "Session", new ComboBox(), 310, 5, 90);
            Fill(com_S, 0, "S0", "S1", "S2", "S3", "Auto");
            com_scantime = Field(tabPage_set, "Scan time", new ComboBox(), 420, 5, 90);
            Fill(com_scantime, 10, Enumerable.Range(0, 256).Select(i => i.ToString()).ToArray());
            check_num = Check(tabPage_set, "Target", 530, 25);
            com_S.SelectedIndexChanged += com_S_SelectedIndexChanged;

            btGetrunmodedata = Btn(tabPage_active, "Start", 5, 5, btGetrunmodedata_Click);
            btGettagbuffer = Btn(tabPage_active, "Read buffer", 95, 5, btGettagbuffer_Click);
            btClearBuffer = Btn(tabPage_active, "Clear buffer", 185, 5, btClearBuffer_Click);
            dataGridView2 = Grid(tabPage_active, "No.", "EPC", "First seen", "Last seen", "Antenna", "EPCID");
            lxLed_Num = Led(tabPage_active, "Tags", 5);
            lxLed_cmdsud = Led(tabPage_active, "Speed (tags/s)", 130);
            lxLed_toltag = Led(tabPage_active, "Total reads", 255);
            lxLed_toltime = Led(tabPage_active, "Time (ms)", 380);

            btReadBuff = Btn(tabPage_Buff, "Read", 5, 5, btReadBuff_Click);
            btClearBuff = Btn(tabPage_Buff, "Clear", 95, 5, btClearBuff_Click);
            btRandCbuff = Btn(tabPage_Buff, "Read and clear", 185, 5, btRandCbuff_Click);
            btRandCbuff.Width = 110;
            dataGridView3 = Grid(tabPage_Buff, "No.", "EPC", "Length", "Antenna flags", "Count", "Last byte");
            lxLed_BNum = Led(tabPage_Buff, "Tags", 5);

            // Network module: AT commands through the reader, and the device manager.
            g = Group(tabPage_net, "AT mode", 5, 5, 200, 55);
            btGotoAT = Btn(g, "Enter", 10, 20, btGotoAT_Click);
            btExitAT = Btn(g, "Exit", 100, 20, btExitAT_Click);
            g = Group(tabPage_net, "Module settings", 210, 5, 235, 55);
            btLoadDefault = Btn(g, "Load defaults", 10, 20, btLoadDefault_Click);
            btSave = Btn(g, "Save and restart", 100, 20, btSave_Click);
            btLoadDefault.Width = 105;
            btSave.Width = 110;
            btSave.Left = 120;
            g = Group(tabPage_net, "IP settings", 5, 65, 420, 170);
            ipTB = Field(g, "IP", new TextBox(), 10, 15, 120);
            subnetTB = Field(g, "Subnet mask", new TextBox(), 145, 15, 120);
            gatewayTB = Field(g, "Gateway", new TextBox(), 280, 15, 120);
            pDNSTB = Field(g, "DNS 1", new TextBox(), 10, 65, 120);
            altDNSTB = Field(g, "DNS 2", new TextBox(), 145, 65, 120);
            macTB = Field(g, "MAC", new TextBox { ReadOnly = true }, 280, 65, 120);
            btGetNet = Btn(g, "Get", 10, 125, btGetNet_Click);
            btSetNet = Btn(g, "Set", 100, 125, btSetNet_Click);
            g = Group(tabPage_net, "TCP work mode", 5, 240, 420, 170);
            workasCB = Field(g, "Work as", new ComboBox(), 10, 15, 120);
            Fill(workasCB, 0, "TCP server", "TCP client", "UDP");
            tcpActiveCB = Field(g, "Connect", new ComboBox(), 145, 15, 120);
            Fill(tcpActiveCB, 0, "Passive", "Active");
            tcpLocalPortNUD = Field(g, "Local port", new NumericUpDown { Maximum = 65535, Value = 6000 }, 280, 15, 120);
            tcpRemoteHostTB = Field(g, "Remote host", new TextBox(), 10, 65, 120);
            tcpRemoteHostTB.Text = "127.0.0.1";
            tcpRemotePortNUD = Field(g, "Remote port", new NumericUpDown { Maximum = 65535, Value = 6000 }, 145, 65, 120);
            btSetCnt = Btn(g, "Set", 10, 125, btSetCnt_Click);
            MenuStrip menu = new MenuStrip { Dock = DockStyle.None, Location = new Point(450, 5) };
            menu.Items.Add("Search", null, searchToolStripMenuItem_Click);
            menu.Items.Add("Config", null, configToolStripMenuItem_Click);
            menu.Items.Add("Clear", null, clearToolStripMenuItem_Click);
            menu.Items.Add("IE", null, iEToolStripMenuItem_Click);
            menu.Items.Add("Telnet", null, telnetToolStripMenuItem_Click);
            menu.Items.Add("Ping", null, pingToolStripMenuItem_Click);
            menu.Items.Add("Exit", null, exitToolStripMenuItem_Click);
            tabPage_net.Controls.Add(menu);
            DeviceListView = Put(tabPage_net, new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, Height = 405 }, "", 450, 35, 420);
            DeviceListView.Columns.Add("Name", 150);
            DeviceListView.Columns.Add("IP", 120);
            DeviceListView.Columns.Add("MAC", 150);
            DeviceListView.DoubleClick += DeviceListView_DoubleClick;

            // TCP test
            g = Group(tabPage_tcp, "TCP server", 5, 5, 430, 440);
            stcpport = Field(g, "Port", new TextBox(), 10, 15, 70);
            stcpport.Text = "6000";
            btListen = Btn(g, "Listen", 110, 30, btListen_Click);
            btStop = Btn(g, "Stop", 200, 30, btStop_Click);
            listtcp = Put(g, new ListBox { Height = 100 }, "", 10, 70, 410);
            stcprecv = Put(g, new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 250 }, "", 10, 180, 410);
            g = Group(tabPage_tcp, "TCP client", 440, 5, 430, 440);
            tcpremoteIp = Field(g, "Server IP", new IpAddressTextBox(), 10, 15, 120);
            tcpremoteIp.IpAddressStr = "127.0.0.1";
            remotePort = Field(g, "Port", new TextBox(), 150, 15, 70);
            remotePort.Text = "6000";
            bttcpconnect = Btn(g, "Connect", 240, 30, bttcpconnect_Click);
            bttcpdisconnect = Btn(g, "Disconnect", 330, 30, bttcpdisconnect_Click);
            ctctsend = Field(g, "Send (hex)", new TextBox(), 10, 70, 310);
            bttcpsend = Btn(g, "Send", 330, 85, bttcpsend_Click);
            bttcpsend.Enabled = false;
            ctctrecv = Put(g, new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 300 }, "", 10, 130, 410);

            // Kept for the tab-switch reset only; nothing in the form drives them, so they are not placed.
            btInventoryG2 = new Button();
            btCheckEASAlarm = new Button();
            btInventory6B = new Button();
            btStartBuff = new Button();
            btStartMactive = new Button();
            pictureBox2 = new PictureBox();
            comboBox_EPC = new ComboBox();
            timer_runmode = new Timer(components) { Interval = 100 };
            timer_runmode.Tick += timer_runmode_Tick;
            timer_answer = new Timer(components);
            timer_EAS = new Timer(components);
            Timer_Test_6B = new Timer(components);
            timer_Buff = new Timer(components);
            timer_RealTime = new Timer(components);

            Load += Form1_Load;
            FormClosed += Form1_FormClosed;
            ResumeLayout(false);
        }

        private static T Put<T>(Control parent, T c, string text, int x, int y, int width) where T : Control
        {
            c.Text = text;
            c.Location = new Point(x, y);
            c.Width = width;
            parent.Controls.Add(c);
            return c;
        }

        private static TabPage Page(TabControl tabs, string text)
        {
            TabPage page = new TabPage(text);
            tabs.TabPages.Add(page);
            return page;
        }

        private static GroupBox Group(Control parent, string text, int x, int y, int width, int height)
        {
            return Put(parent, new GroupBox { Height = height }, text, x, y, width);
        }

        /// <summary>A control captioned by the group box around it.</summary>
        private static T Field<T>(Control parent, string caption, T c, int x, int y, int width) where T : Control
        {
            return Put(Group(parent, caption, x, y, width + 16, 45), c, c.Text, 8, 16, width);
        }

        private static Button Btn(Control parent, string text, int x, int y, EventHandler click)
        {
            Button b = Put(parent, new Button(), text, x, y, 85);
            b.Click += click;
            return b;
        }

        private static RadioButton Radio(Control parent, string text, int x, int y)
        {
            return Put(parent, new RadioButton { AutoSize = true }, text, x, y, 65);
        }

        private static CheckBox Check(Control parent, string text, int x, int y)
        {
            return Put(parent, new CheckBox { AutoSize = true }, text, x, y, 65);
        }

        private static ComboBox Combo(Control parent, int x, int y, int width, int selected, params string[] items)
        {
            return Fill(Put(parent, new ComboBox(), "", x, y, width), selected, items);
        }

        private static ComboBox Fill(ComboBox combo, int selected, params string[] items)
        {
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.Items.AddRange(items);
            combo.SelectedIndex = selected;
            return combo;
        }

        private static DataGridView Grid(Control parent, params string[] columns)
        {
            DataGridView grid = Put(parent, new DataGridView { AllowUserToAddRows = false, ReadOnly = true, Height = 300 }, "", 5, 40, 850);
            foreach (string column in columns)
                grid.Columns.Add(column.Replace(" ", "").Replace(".", ""), column);
            grid.Columns[1].Width = 250;
            grid.Columns[2].Width = grid.Columns[3].Width = 140;
            return grid;
        }

        /// <summary>A counter shown as a number under its caption.</summary>
        private static Label Led(Control parent, string caption, int x)
        {
            return Field(parent, caption, new Label { Text = "0" }, x, 345, 100);
        }
    }
}
