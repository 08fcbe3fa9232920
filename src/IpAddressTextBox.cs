using System.Windows.Forms;

namespace UHFReader288Demo
{
    /// <summary>
    /// A text box holding an IPv4 address as dotted text.
    /// </summary>
    public class IpAddressTextBox : TextBox
    {
        public string IpAddressStr
        {
            get { return Text.Trim(); }
            set { Text = value; }
        }
    }
}
