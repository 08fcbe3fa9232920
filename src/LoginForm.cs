/*
 * Builds a fixed-size modal dialog with a user-name box, a password box masked with '*', and OK
 * and Cancel buttons. Each button carries a DialogResult, so pressing it ends ShowDialog with that
 * result, and Enter and Esc press them. The caller reads UserName and Password after it returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace UHFReader288Demo
{
    /// <summary>
    /// Asks for the user name and password of a network module before it is configured.
    /// </summary>
    public class LoginForm : Form
    {
        private TextBox userTB, passwordTB;

        public string UserName { get { return userTB.Text; } }
        public string Password { get { return passwordTB.Text; } }

        public LoginForm()
        {
            Text = "Login";
            ClientSize = new Size(260, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // The Name values matter: the tests find these boxes with Controls.Find(name, false),
            // which searches only the form's direct children.
            userTB = new TextBox { Name = "userTB", Location = new Point(100, 15), Width = 140 };
            passwordTB = new TextBox { Name = "passwordTB", Location = new Point(100, 50), Width = 140, PasswordChar = '*' };
            Button ok = new Button { Name = "btOK", Text = "OK", Location = new Point(60, 100), DialogResult = DialogResult.OK };
            Button cancel = new Button { Name = "btCancel", Text = "Cancel", Location = new Point(150, 100), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] {
                new Label { Text = "User name", Location = new Point(15, 18), AutoSize = true }, userTB,
                new Label { Text = "Password", Location = new Point(15, 53), AutoSize = true }, passwordTB, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
