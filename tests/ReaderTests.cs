/*
 * Drives the demo's main form through its UI handlers to check link setup, reader settings,
 * model-dependent pages and tag reporting. StartTests runs the real entry point and closes the
 * window from a UI timer. ReaderTests uses the FormTest helpers to click buttons, select combo
 * indices, call private handlers and read fields by name. Some tests change reader settings such
 * as address, baud rate or save length and set them back before finishing. Frame builds
 * active-mode frames by hand, which lets one test put junk bytes, a bad CRC and a repeated EPC
 * into the form's field fInventory_EPC_List.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UHFReader288Demo;
using Xunit;

public class StartTests
{
    [Fact]
    public void MainOpensTheWindowWithItsTabsAndLog()
    {
        int pages = 0;
        bool log = false;
        // A Windows Forms timer ticks on the thread running the message loop, so it can only fire
        // once Main has shown the form and entered its loop.
        var close = new Timer { Interval = 300 };
        close.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.OfType<Form1>())
            {
                pages = f.Controls.OfType<TabControl>().Single().TabCount;
                log = f.Controls.OfType<RichTextBox>().Any(r => r.Visible);
                // Stopping before Close keeps the timer from ticking again while the form shuts
                // down, and the return leaves after the first Form1 found.
                close.Stop();
                f.Close();
                return;
            }
        };
        close.Start();
        // Blocks until the form closes and Main returns; passing null arguments works only because
        // the entry point takes no parameters.
        typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
        // pages and log are written by the tick handler, so they hold their values only once the
        // window is gone and Main has returned.
        Assert.Equal(4, pages);
        Assert.True(log);
    }
}

/// <summary>
/// Most tests call Connect first; the serial disconnect button being enabled afterwards shows it
/// opens the serial link that later clicks go through.
/// </summary>
public class ReaderTests : FormTest
{
    /// <summary>
    /// Two 24-digit hex EPCs, 12 bytes each, that differ only in their last two bytes; A is
    /// expected in the first grid row.
    /// </summary>
    const string A = "E2003000000000000000AA01", B = "E2003000000000000000BB02";

    [Fact]
    public void SerialLinkConnectsAndDisconnects()
    {
        Connect();
        // While the serial link is open the TCP connect button is disabled.
        Assert.False(Get<Button>("btConnectTcp").Enabled);
        Click("btConnect232");
        Assert.True(Get<Button>("btDisConnect232").Enabled);
        Click("btDisConnect232");
        Assert.Contains("Disconnect reader success", LastLog);
        Assert.True(Get<Button>("btConnect232").Enabled);
    }

    [Fact]
    public void TcpLinkConnectsAndPortTakesDigitsOnly()
    {
        var letter = new KeyPressEventArgs('x');
        var digit = new KeyPressEventArgs('7');
        // Handled set to true means the key press is rejected, so only digits reach the port box.
        Call("tb_Port_KeyPress", letter);
        Call("tb_Port_KeyPress", digit);
        Assert.True(letter.Handled);
        Assert.False(digit.Handled);
        Get<TextBox>("tb_Port").Text = "6001";
        Click("btConnectTcp");
        Assert.Contains("Connect reader on 127.0.0.1:6001 success", LastLog);
        Assert.True(Get<int>("frmcomportindex") > 255);
        Click("btDisConnectTcp");
        Assert.Contains("Disconnect reader success", LastLog);
    }

    [Fact]
    public void AddressTakesHexDigitsOnlyAndIsSet()
    {
        var g = new KeyPressEventArgs('g');
        var a = new KeyPressEventArgs('a');
        Call("text_address_KeyPress", g);
        Call("text_address_KeyPress", a);
        Assert.True(g.Handled);
        Assert.False(a.Handled);
        Connect();
        Get<TextBox>("text_address").Text = "0A";
        Click("btaddress");
        Assert.Contains("Set reader address success", LastLog);
        Click("btGetInformation");
        // The address read back from the reader is shown in lowercase hex, and Default returns it
        // to 00 for the tests that follow.
        Assert.Equal("0a", Text("text_address"));
        Click("btDefault");
        Assert.Equal("00", Text("text_address"));
    }

    [Fact]
    public void GetInformationShowsTheReadersSettings()
    {
        Connect();
        Click("btDefault");
        // Power index 20 is written, the combo is moved to 3, and GetInformation must put it back
        // to 20, which shows the value came from the reader and not the UI.
        Select("ComboBox_PowerDbm", 20);
        Click("BT_DBM");
        Select("ComboBox_PowerDbm", 3);
        Click("btGetInformation");
        Assert.Contains("Get Reader Information success", LastLog);
        Assert.Equal(20, Get<ComboBox>("ComboBox_PowerDbm").SelectedIndex);
        Assert.EndsWith("--02.05", Text("text_RDVersion"));
        Assert.True(Get<RadioButton>("radioButton_band2").Checked);
        Assert.Equal(49, Get<ComboBox>("ComboBox_dmaxfre").SelectedIndex);
        Assert.True(Get<CheckBox>("checkant1").Checked && !Get<CheckBox>("checkant2").Checked);
        Assert.True(Get<RadioButton>("Radio_beepEn").Checked);
        Assert.True(Get<RadioButton>("rb_Closecheckant").Checked);
    }

    [Fact]
    public void ModelAddsAndRemovesPages()
    {
        Connect();
        var tabs1 = Get<TabControl>("tabControl1").TabPages;
        var tabs2 = Get<TabControl>("tabControl2").TabPages;
        // The reader reports whatever model this variable holds; model 16 drops the module and
        // buffer pages and hides Flash, while 8A adds the Mx and active-mode pages and enables the
        // buffer group.
        Environment.SetEnvironmentVariable("UHF_READER_TYPE", "16");
        Click("btGetInformation");
        Assert.Equal("16", Get<string>("ReadTypes"));
        Assert.False(tabs1.Contains(Get<TabPage>("tabPage_Module")) || tabs2.Contains(Get<TabPage>("tabPage_Buff")));
        Assert.False(Get<Button>("btFlashROM").Visible);
        Environment.SetEnvironmentVariable("UHF_READER_TYPE", "8A");
        Click("btGetInformation");
        Assert.True(tabs1.Contains(Get<TabPage>("tabPage_Mx")) && tabs2.Contains(Get<TabPage>("tabPage_active")));
        Assert.True(Get<GroupBox>("gbp_buff").Enabled);
    }

    [Fact]
    public void DefaultRestoresParametersAndReadsThemBack()
    {
        Connect();
        Select("ComboBox_PowerDbm", 5);
        Click("BT_DBM");
        // Default reads the parameters back itself, so the power combo lands on index 30 without a
        // separate GetInformation click and nothing logs a failure.
        Click("btDefault");
        Assert.DoesNotContain("failed", Log);
        Assert.Contains("Get Reader Information success", LastLog);
        Assert.Equal(30, Get<ComboBox>("ComboBox_PowerDbm").SelectedIndex);
    }

    [Fact]
    public void BandAndChannelsReadBackAsSet()
    {
        Connect();
        // band1 is checked after writing so GetInformation has to reselect band12 from the
        // reader's answer; for band12, max channel index 49 reads back as 926.5.
        Get<RadioButton>("radioButton_band12").Checked = true;
        Select("ComboBox_dminfre", 0);
        Select("ComboBox_dmaxfre", 49);
        Click("btFreq");
        Assert.Contains("Set region success", LastLog);
        Get<RadioButton>("radioButton_band1").Checked = true;
        Click("btGetInformation");
        Assert.True(Get<RadioButton>("radioButton_band12").Checked);
        Assert.Equal(926.5, Get<double>("fdmaxfre"));
        Assert.Equal(49, Get<ComboBox>("ComboBox_dmaxfre").SelectedIndex);

        // A minimum channel above the maximum is refused with a parameter error.
        Select("ComboBox_dminfre", 50);
        Select("ComboBox_dmaxfre", 10);
        Click("btFreq");
        Assert.Contains("Set region failed: Parameter error", LastLog);
    }

    [Fact]
    public void PowerIsSetAndReadBack()
    {
        Connect();
        Select("ComboBox_PowerDbm", 17);
        Click("BT_DBM");
        Select("ComboBox_PowerDbm", 0);
        Click("btGetRfPower");
        Assert.Equal(17, Get<ComboBox>("ComboBox_PowerDbm").SelectedIndex);
    }

    [Fact]
    public void BaudIndexMapsToTheReadersCode()
    {
        Connect();
        // ComboBox_baud sets the reader's rate and ComboBox_baud2 the host side; after the reader
        // moves to index 4, reconnecting at the old host rate fails until baud2 matches. The test
        // ends at index 3 on both so later connections work.
        Select("ComboBox_baud", 4);
        Click("btBaudRate");
        Click("btDisConnect232");
        Click("btConnect232");
        Assert.Contains("Baud rate does not match", LastLog);
        Select("ComboBox_baud2", 4);
        Connect();
        Select("ComboBox_baud", 3);
        Click("btBaudRate");
        Assert.Contains("Set baud rate success", LastLog);
        Click("btDisConnect232");
        Select("ComboBox_baud2", 3);
        Connect();
    }

    [Fact]
    public void SaveLengthIsSetAndRead()
    {
        Connect();
        // rb128 is checked before reading, so rb496 being checked afterwards proves the read came
        // from the reader; the last step writes 128 back.
        Get<RadioButton>("rb496").Checked = true;
        Click("btSetEPCandTIDLen");
        Get<RadioButton>("rb128").Checked = true;
        Click("btGetEPCandTIDLen");
        Assert.True(Get<RadioButton>("rb496").Checked);
        Get<RadioButton>("rb128").Checked = true;
        Click("btSetEPCandTIDLen");
        Assert.Contains("Set save length success", LastLog);
    }

    [Fact]
    public void FlashModeClosesTheSerialLinkAndSilencesTheReader()
    {
        // Answer picks the result of the confirmation dialog: Cancel must leave the reader out of
        // flush mode, while OK switches it and closes the serial link.
        Answer = d => d.DialogResult = DialogResult.Cancel;
        Connect();
        Click("btFlashROM");
        Assert.True(WaitFor(() => Dialogs.Count == 1));
        Assert.DoesNotContain("flush", Log);
        Answer = d => d.DialogResult = DialogResult.OK;
        Click("btFlashROM");
        Assert.Contains("Change to flush mode success", Log);
        Assert.Contains("Disconnect reader success", LastLog);
        Connect();
        Click("btGetInformation");
        Assert.Contains("Get Reader Information success", LastLog);

        // Over TCP, flash mode makes GetInformation fail with a communication error until the TCP
        // link is closed and reopened.
        Click("btDisConnect232");
        Click("btConnectTcp");
        Click("btFlashROM");
        Click("btGetInformation");
        Assert.Contains("Get Reader Information failed:Communication error", LastLog);
        Click("btDisConnectTcp");
        Click("btConnectTcp");
        Click("btGetInformation");
        Assert.Contains("Get Reader Information success", LastLog);
    }

    [Fact]
    public void CommandsOnAClosedLinkOrToAnotherAddressFail()
    {
        // No Connect yet, so the command fails with Port not open.
        Click("btGetInformation");
        Assert.Contains("Get Reader Information failed:Port not open", LastLog);
        Connect();
        // Commands then target address 0x05 in place of the reader's own address, and the
        // set-power call reports a communication error.
        Set("fComAdr", (byte)0x05);
        Click("BT_DBM");
        Assert.Contains("Set power failed: Communication error", LastLog);
    }

    [Fact]
    public void ActiveModeListsTheTagsAndUpdatesLastSeen()
    {
        // Each EPC must appear once although it is reported again and again, so the row count
        // stays at 2 while the total read counter passes 2.
        Tags(A, B);
        Connect();
        Click("btClearBuffer");
        Click("btGetrunmodedata");
        DataGridView grid = Grid("dataGridView2");
        Assert.True(WaitFor(() => grid.RowCount == 2));
        string first = (string)grid.Rows[0].Cells[2].Value, last = (string)grid.Rows[0].Cells[3].Value;
        Assert.Equal(A, grid.Rows[0].Cells[1].Value);
        Assert.Equal(first, last);
        // Last-seen must change within 3000 ms while first-seen stays fixed; the second Start
        // click stops the scan.
        Assert.True(WaitFor(() => (string)grid.Rows[0].Cells[3].Value != last, 3000));
        Assert.Equal(first, grid.Rows[0].Cells[2].Value);
        Assert.Equal(2, grid.RowCount);
        Assert.Equal("2", Text("lxLed_Num"));
        Assert.True(int.Parse(Text("lxLed_toltag")) > 2);
        Click("btGetrunmodedata");
        Assert.Equal("Start", Text("btGetrunmodedata"));
    }

    /// <summary>
    /// Builds one active-mode frame as hex: a length byte counting the bytes after it, the address,
    /// 0xEE and 0x00, two 4-byte timestamps, EPCID high and low bytes, the antenna, the EPC and a
    /// CRC. For a 12-byte EPC the length byte is 16 + 12 = 28 and the frame is 29 bytes.
    /// </summary>
    static string Frame(byte address, string epc, byte antenna, int epcid, bool goodCrc = true)
    {
        // Packs 2024-01-02 03:04:05 into bit fields: year minus 2000 from bit 26, month from 22,
        // day from 17, hour from 12, minute from 6, second in the low 6 bits.
        uint time = 24u << 26 | 1 << 22 | 2 << 17 | 3 << 12 | 4 << 6 | 5;
        var b = new List<byte> { (byte)(16 + epc.Length / 2), address, 0xEE, 0x00 };
        for (int i = 0; i < 2; i++)
            b.AddRange(BitConverter.GetBytes(time).Reverse());
        b.AddRange(new[] { (byte)(epcid >> 8), (byte)epcid, antenna });
        b.AddRange(Form1.HexStringToByteArray(epc));
        // CRC-16 with initial value 0xFFFF and the reflected polynomial 0x8408 over every byte
        // from the length byte on; it is appended low byte first.
        int crc = 0xFFFF;
        foreach (byte x in b)
        {
            crc ^= x;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
        }
        // Flipping the lowest bit gives a CRC that no longer matches the frame.
        if (!goodCrc) crc ^= 1;
        b.AddRange(new[] { (byte)crc, (byte)(crc >> 8) });
        return Form1.ByteArrayToHexString(b.ToArray());
    }

    [Fact]
    public void ActiveModeFramesAreJoinedCheckedAndMerged()
    {
        Connect();
        DataGridView grid = Grid("dataGridView2");
        // A frame split across two reads is joined.
        Tags(A);
        // With UHF_CHUNK at 20 the test expects the frame to arrive in pieces: no row after the
        // first tick, one row after the second.
        Environment.SetEnvironmentVariable("UHF_CHUNK", "20");
        Call("timer_runmode_Tick");
        Assert.Equal(0, grid.RowCount);
        Call("timer_runmode_Tick");
        Assert.Equal(1, grid.RowCount);
        Environment.SetEnvironmentVariable("UHF_CHUNK", null);
        Call("timer_runmode_Tick");
        grid.Rows.Clear();

        // Junk before the marker is skipped, a bad CRC drops its frame, and a repeat EPC keeps
        // its first-seen time while last-seen, antenna and EPCID follow the newest frame.
        byte adr = Get<byte>("fComAdr");
        // The leading 1234 is two junk bytes before the first frame; the B frame carries a broken
        // CRC, and EPCID 0x1234 is 4660 in decimal.
        Set("fInventory_EPC_List", "1234" + Frame(adr, B, 0x01, 7, false) + Frame(adr, A, 0x02, 0x1234));
        Call("timer_runmode_Tick");
        Assert.Equal(1, grid.RowCount);
        DataGridViewCellCollection row = grid.Rows[0].Cells;
        Assert.Equal(A, row[1].Value);
        Assert.Equal("2024-01-02 03:04:05", row[2].Value);
        Assert.NotEqual("2024-01-02 03:04:05", row[3].Value);
        Assert.Equal("0001", row[4].Value);
        Assert.NotEqual("4660", row[5].Value);
    }

    [Fact]
    public void ActiveModeFindsFramesAtAddress0A()
    {
        // After moving the reader to address 0A a tick must still find A's frame; Default then
        // puts the address back to 00.
        Tags(A);
        Connect();
        Get<TextBox>("text_address").Text = "0A";
        Click("btaddress");
        Call("timer_runmode_Tick");
        Assert.Equal(1, Grid("dataGridView2").RowCount);
        Click("btDefault");
    }

    [Fact]
    public void TagBufferIsReadAndCleared()
    {
        Tags(A, B);
        Connect();
        // Reading the tag buffer lists both tags; after a clear and Tags(B), the next read must
        // list B alone.
        Click("btGettagbuffer");
        Assert.Equal(2, Grid("dataGridView2").RowCount);
        Click("btClearBuffer");
        Tags(B);
        Click("btGettagbuffer");
        Assert.Contains("Read Command notify data success", LastLog);
        Assert.Equal(B, Grid("dataGridView2").Rows.Cast<DataGridViewRow>().Single().Cells[1].Value);
    }

    [Fact]
    public void InventoryBufferIsReadAndCleared()
    {
        Tags(A);
        Connect();
        // Clear, read, then read-and-clear; the first row shows 1, EPC A, 12 (A's byte count),
        // 0001 and 2, and a read after the clear finds that last field at 1.
        Click("btClearBuff");
        Click("btReadBuff");
        Click("btRandCbuff");
        Assert.Contains("Clear buffer success", LastLog);
        DataGridView grid = Grid("dataGridView3");
        Assert.Equal(new object[] { "1", A, "12", "0001", "2" }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Take(5).Select(c => c.Value));
        Click("btReadBuff");
        Assert.Equal("1", grid.Rows[0].Cells[4].Value);
        Assert.Equal("1", Text("lxLed_BNum"));
    }

    [Fact]
    public void TabSwitchStopsScansAndSessionTogglesFields()
    {
        Connect();
        Click("btGetrunmodedata");
        // Switching to tab 2 must stop the active-mode timer and reset its button; session index 4
        // disables the antenna group and scan time and enables check_num, while index 1 reverses
        // that.
        Get<TabControl>("Maintab").SelectedIndex = 2;
        Assert.False(Get<Timer>("timer_runmode").Enabled);
        Assert.Equal("Start", Text("btGetrunmodedata"));
        Select("com_S", 4);
        Assert.False(Get<GroupBox>("group_ant1").Enabled || Get<ComboBox>("com_scantime").Enabled);
        Assert.True(Get<CheckBox>("check_num").Enabled);
        Select("com_S", 1);
        Assert.True(Get<GroupBox>("group_ant1").Enabled && !Get<CheckBox>("check_num").Enabled);
    }
}
