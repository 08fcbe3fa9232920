/*
 * Three test fixtures drive Form1's pages through FormTest. NetworkModuleTests use the AT-mode
 * buttons against the network module that RWDev emulates, and check what is stored, read back,
 * saved and reset. DeviceManagerTests search for, log in to, reconfigure and launch tools for the
 * two modules that DevControl reads from the devices file. TcpTestTests run the TCP test page as
 * server and as client over real loopback sockets.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using UHF;
using Xunit;

public class NetworkModuleTests : FormTest
{
    void SetIp(params string[] values)
    {
        string[] boxes = { "ipTB", "subnetTB", "gatewayTB", "pDNSTB", "altDNSTB" };
        for (int i = 0; i < boxes.Length; i++)
            Get<TextBox>(boxes[i]).Text = values[i];
    }

    string[] Ip()
    {
        return new[] { "ipTB", "subnetTB", "gatewayTB", "pDNSTB", "altDNSTB", "macTB" }.Select(Text).ToArray();
    }

    [Fact]
    public void AtModeIsEnteredAndLeft()
    {
        Connect();
        Click("btGotoAT");
        Assert.Contains("Enter AT mode success", LastLog);
        Click("btExitAT");
        Assert.Contains("Exit AT mode success", LastLog);
    }

    [Fact]
    public void IpSettingsAreSetAndRead()
    {
        Connect();
        Click("btGotoAT");
        SetIp("127.0.0.21", "255.0.0.0", "127.0.0.1", "127.0.0.53", "127.0.0.54");
        Click("btSetNet");
        Assert.Contains("AT CMD success", LastLog);
        SetIp("", "", "", "", "");
        Click("btGetNet");
        // The last entry is the fixed MAC that RWDev reports for its module.
        Assert.Equal(new[] { "127.0.0.21", "255.0.0.0", "127.0.0.1", "127.0.0.53", "127.0.0.54", "02-00-5E-10-00-01" }, Ip());
        Click("btExitAT");
    }

    [Fact]
    public void AtCommandsFailOutsideAtModeAndOnError()
    {
        Connect();
        // AT mode is static state in RWDev and may be left on by an earlier test. Outside it,
        // TransparentCMD returns OK with nothing received, which the form reports as a failed
        // read.
        Click("btExitAT");
        Click("btGetNet");
        Assert.Equal(new[] { "Get failed!" }, Dialogs);
        Click("btGotoAT");
        SetIp("127.0.0.300", "255.0.0.0", "127.0.0.1", "127.0.0.53", "127.0.0.54");
        Click("btSetNet");
        Assert.Equal("Set failed!", Dialogs.Last());
        Click("btExitAT");
    }

    [Fact]
    public void TcpWorkModeIsSet()
    {
        Connect();
        Click("btGotoAT");
        Click("btSetCnt");
        Assert.Empty(Dialogs);
        Assert.DoesNotContain("failed", Log);
        // "remote" is not a dotted quad, so IsIp rejects the host field and the module answers
        // ERROR.
        Get<TextBox>("tcpRemoteHostTB").Text = "remote";
        Click("btSetCnt");
        Assert.Equal(new[] { "Set failed!" }, Dialogs);
        Click("btExitAT");
    }

    [Fact]
    public void DefaultsLoadAndSaveRestarts()
    {
        Connect();
        Click("btGotoAT");
        SetIp("127.0.0.31", "255.0.0.0", "127.0.0.1", "127.0.0.1", "127.0.0.1");
        Click("btSetNet");
        // After saving, the module has left AT mode, as RWDev's restart does, so the next read
        // fails until AT mode is entered again.
        Click("btSave");
        Assert.Contains("AT CMD success", LastLog);
        Click("btGetNet");
        Assert.Equal(new[] { "Get failed!" }, Dialogs);
        Click("btGotoAT");
        Click("btGetNet");
        Assert.Equal("127.0.0.31", Text("ipTB"));
        Click("btLoadDefault");
        Assert.Contains("AT CMD success", LastLog);
        Click("btGetNet");
        Assert.NotEqual("127.0.0.31", Text("ipTB"));
        // Saving again leaves the defaults as the stored settings and AT mode off for later tests,
        // since the module state is static.
        Click("btSave");
    }
}

public class DeviceManagerTests : FormTest
{
    public DeviceManagerTests()
    {
        // The stubs folder four levels above the test binaries is put first on PATH with a colon
        // separator, so the tools the form launches are found there. The test expects each launch
        // to add one line to the LAUNCH_LOG file.
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("LAUNCH_LOG", Path.Combine(Dir, "launched.txt"));
        Get<TabControl>("Maintab").SelectedIndex = 2;
    }

    ListView List { get { return Get<ListView>("DeviceListView"); } }

    void Pick(int row)
    {
        // Searching again rebuilds the list from DevControl, so the selected row shows the
        // module's current name and address.
        Call("searchToolStripMenuItem_Click");
        List.Items[row].Selected = true;
    }

    static void Login(Form dialog, string password)
    {
        dialog.Controls.Find("userTB", false)[0].Text = "admin";
        dialog.Controls.Find("passwordTB", false)[0].Text = password;
        dialog.DialogResult = DialogResult.OK;
    }

    [Fact]
    public void DevicesAreFoundConfiguredLaunchedAndReleased()
    {
        Call("searchToolStripMenuItem_Click");
        Assert.Equal(new[] { "Module-1 127.0.0.11 02-00-5E-00-00-11", "Module-2 127.0.0.12 02-00-5E-00-00-12" },
            List.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));

        Pick(1);
        // Module-2's password is secret, so logging in with admin fails and no configuration
        // dialog follows.
        Answer = d => { if (d is UHFReader288Demo.LoginForm) Login(d, "admin"); else d.DialogResult = DialogResult.OK; };
        Call("configToolStripMenuItem_Click");
        Assert.Equal("Login failed: wrong user name or password", Dialogs.Last());

        // Any dialog other than the login is the configuration dialog here: the new address is
        // typed into it and its btSave is clicked through OnClick.
        Answer = d =>
        {
            if (d is UHFReader288Demo.LoginForm) Login(d, "secret");
            else
            {
                d.Controls.Find("ipTB", false)[0].Text = "127.0.0.99";
                typeof(Control).GetMethod("OnClick", Any).Invoke(d.Controls.Find("btSave", false)[0], new object[] { EventArgs.Empty });
            }
        };
        Call("DeviceListView_DoubleClick");
        // Each entry is a dialog's message or caption, in the order shown: the failed attempt
        // gives two, and the successful one gives the login and the configuration dialog.
        Assert.Equal(new[] { "Login", "Login failed: wrong user name or password", "Login", "Configure device" }, Dialogs);
        Pick(1);
        // Column 1 is the address; DevControl keeps the change in memory until the next DM_Init.
        Assert.Equal("127.0.0.99", List.Items[1].SubItems[1].Text);

        Call("iEToolStripMenuItem_Click");
        Call("telnetToolStripMenuItem_Click");
        Call("pingToolStripMenuItem_Click");
        string log = Path.Combine(Dir, "launched.txt");
        // The tools run as separate processes, so the test waits until all three lines are
        // written.
        Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length == 3));
        // Sorting by first letter gives i, p, t, whatever order the processes finished in.
        Assert.Equal(new[] { "iexplore.exe HTTP://127.0.0.99", "ping.exe 127.0.0.99 -t", "telnet.exe 127.0.0.99" },
            File.ReadAllLines(log).OrderBy(l => l[0]));

        Call("clearToolStripMenuItem_Click");
        Assert.Empty(List.Items);
        Call("exitToolStripMenuItem_Click");
        Assert.Equal(DevControl.tagErrorCode.NotInitialized, DevControl.DM_SearchDevice(UHFReader288Demo.DeviceClass.Broadcast, 0));
    }

    [Fact]
    public void SearchBeforeInitFails()
    {
        DevControl.DM_DeInit();
        Call("searchToolStripMenuItem_Click");
        Assert.Equal(new[] { "The device library is not initialized" }, Dialogs);
    }
}

public class TcpTestTests : FormTest
{
    /// <summary>
    /// Binding port 0 lets the system pick an unused loopback port, which is then released for the
    /// form to use.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public void ServerListsClientsAndShowsWhatTheySend()
    {
        // abc is not a port number, so listening must fail and leave the button enabled.
        Get<TextBox>("stcpport").Text = "abc";
        Click("btListen");
        Assert.True(WaitFor(() => Get<Button>("btListen").Enabled));
        int port = FreePort();
        Get<TextBox>("stcpport").Text = port.ToString();
        Click("btListen");
        ListBox clients = Get<ListBox>("listtcp");
        using (var client = new TcpClient())
        {
            Assert.True(WaitFor(() => { try { client.Connect(IPAddress.Loopback, port); return true; } catch (SocketException) { return false; } }));
            Assert.True(WaitFor(() => clients.Items.Count == 1));
            client.GetStream().Write(new byte[] { 0x01, 0xAB, 0x10 }, 0, 3);
            // Each received line is the peer's address and port, two spaces, then the bytes as
            // upper-case hex separated by spaces.
            Assert.True(WaitFor(() => Text("stcprecv").Contains("127.0.0.1:" + ((IPEndPoint)client.Client.LocalEndPoint).Port + "  01 AB 10")));
        }
        Assert.True(WaitFor(() => clients.Items.Count == 0));
        Click("btStop");
        Assert.True(Get<Button>("btListen").Enabled);
    }

    [Fact]
    public void ClientSendsHexAndShowsReplies()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        Get<TextBox>("remotePort").Text = "x";
        Click("bttcpconnect");
        Assert.True(Get<Button>("bttcpconnect").Enabled);
        Get<TextBox>("remotePort").Text = ((IPEndPoint)server.LocalEndpoint).Port.ToString();
        Click("bttcpconnect");
        Assert.True(Get<Button>("bttcpsend").Enabled);
        using (Socket peer = server.AcceptSocket())
        {
            // A lone trailing digit counts as the high half of a byte: "01 02 a" is sent as 01 02
            // A0.
            Get<TextBox>("ctctsend").Text = "01 02 a";
            Click("bttcpsend");
            var got = new byte[3];
            Assert.Equal(3, peer.Receive(got));
            Assert.Equal(new byte[] { 0x01, 0x02, 0xA0 }, got);
            peer.Send(new byte[] { 0xFF, 0x00 });
            Assert.True(WaitFor(() => Text("ctctrecv").Contains(" FF 00")));
            Click("bttcpdisconnect");
            Assert.True(Get<Button>("bttcpconnect").Enabled);
        }
        // The server accepts and closes at once; the form must notice the closed connection and
        // enable connect again.
        Click("bttcpconnect");
        server.AcceptSocket().Close();
        Assert.True(WaitFor(() => Get<Button>("bttcpconnect").Enabled));
        server.Stop();
    }
}
