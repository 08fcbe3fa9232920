/*
 * A dialog that shows a network module's name, IP and MAC from a DeviceClass, lets the user edit
 * the name and IP, and writes them back through DeviceClass.SetConfig. When the dialog is built,
 * the IP is turned from a uint into dotted text with Form1.getIPAddress. On save, it is packed
 * back into a uint with the first octet highest. The dialog closes with OK only when the device
 * returns OK. A malformed address or an error code shows a message and leaves the dialog open.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using UHF;

namespace UHFReader288Demo
{
    /// <summary>
    /// Shows a logged-in network module's name, IP and MAC, and saves a new name and IP to it.
    /// </summary>
    public class ConfigForm : Form
    {
        private readonly DeviceClass device;
        private TextBox nameTB, macTB;
        private IpAddressTextBox ipTB;

        public ConfigForm(DeviceClass dev)
        {
            device = dev;
            Text = "Configure device";
            ClientSize = new Size(300, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            nameTB = new TextBox { Name = "nameTB", Location = new Point(80, 15), Width = 200, Text = dev.DeviceName };
            ipTB = new IpAddressTextBox { Name = "ipTB", Location = new Point(80, 50), Width = 200 };
            ipTB.IpAddressStr = Form1.getIPAddress(dev.DeviceIP).ToString();
            // The MAC is display only; save never sends it.
            macTB = new TextBox { Name = "macTB", Location = new Point(80, 85), Width = 200, Text = dev.DeviceMac, ReadOnly = true };
            Button save = new Button { Name = "btSave", Text = "Save", Location = new Point(110, 130) };
            Button cancel = new Button { Name = "btCancel", Text = "Cancel", Location = new Point(200, 130), DialogResult = DialogResult.Cancel };
            save.Click += btSave_Click;
            Controls.AddRange(new Control[] {
                new Label { Text = "Name", Location = new Point(15, 18), AutoSize = true }, nameTB,
                new Label { Text = "IP", Location = new Point(15, 53), AutoSize = true }, ipTB,
                new Label { Text = "MAC", Location = new Point(15, 88), AutoSize = true }, macTB, save, cancel });
            AcceptButton = save;
            CancelButton = cancel;
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            IPAddress ip;
            if (ipTB.IpAddressStr.Split('.').Length != 4 || !IPAddress.TryParse(ipTB.IpAddressStr, out ip))
            {
                MessageBox.Show(this, "Invalid IP address", "information");
                return;
            }
            byte[] b = ip.GetAddressBytes();
            DevControl.tagErrorCode result = device.SetConfig(nameTB.Text.Trim(), (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]));
            if (result != DevControl.tagErrorCode.OK)
            {
                MessageBox.Show(this, ErrorHandling.HandleError(result), "information");
                return;
            }
            // Setting DialogResult closes the modal dialog. SetConfig has already stored the new
            // name and IP on the device object.
            DialogResult = DialogResult.OK;
        }
    }
}
