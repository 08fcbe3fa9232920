/*
 * Base for the UI tests: each instance creates a private temp folder, points the reader and device
 * settings at files in it, shows a fresh Form1, and starts a timer that records and answers every
 * other form that appears, such as message boxes and the login dialog. Tests then reach Form1's
 * private controls and handlers by reflection, raise them, and pump the message loop with Pump or
 * WaitFor until the UI has reacted. Settings live in process environment variables, and RWDev and
 * DevControl keep static state. For that reason tests run one at a time, and Dispose disconnects
 * before closing the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UHFReader288Demo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a shown Form1, as the program starts it, against the stand-ins; it drives the
/// form through its wired events and reads its controls.
/// </summary>
public abstract class FormTest : IDisposable
{
    protected const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
    protected readonly Form1 Form;
    /// <summary>
    /// Unique per instance through a fresh GUID, so tests never share files; Dispose deletes it
    /// with its contents.
    /// </summary>
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "rfid-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>The texts of the dialogs answered so far.</summary>
    protected readonly List<string> Dialogs = new List<string>();
    /// <summary>How the next dialogs are answered; by default with OK.</summary>
    protected Action<Form> Answer = d => d.DialogResult = DialogResult.OK;
    /// <summary>
    /// A dialog stays in OpenForms until it closes, so this set keeps later ticks from recording or
    /// answering the same one twice.
    /// </summary>
    private readonly HashSet<Form> answered = new HashSet<Form>();
    /// <summary>
    /// A WinForms timer ticks on the UI thread, and a modal ShowDialog runs its own message loop,
    /// so ticks still arrive while a handler is blocked on a dialog.
    /// </summary>
    private readonly System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 100 };

    protected FormTest()
    {
        Directory.CreateDirectory(Dir);
        // Starts every test with an empty tag file, so no tags are in the field.
        Tags();
        Environment.SetEnvironmentVariable("UHF_READER_TYPE", null);
        Environment.SetEnvironmentVariable("UHF_CHUNK", null);
        Environment.SetEnvironmentVariable("DM_DEVICES", Write("devices.txt",
            "Module-1,127.0.0.11,02-00-5E-00-00-11,admin,admin", "Module-2,127.0.0.12,02-00-5E-00-00-12,admin,secret"));
        Form = new Form1();
        Form.Show();
        dialogs.Tick += (s, e) =>
        {
            // Copied first because answering a dialog can close it and change
            // Application.OpenForms while it is being walked.
            foreach (Form open in new ArrayList(Application.OpenForms))
                if (!(open is Form1) && open.Visible && answered.Add(open))
                {
                    Dialogs.Add(MessageText(open));
                    Answer(open);
                }
        };
        dialogs.Start();
        Pump(100);
    }

    public virtual void Dispose()
    {
        if (!Form.IsDisposed)
        {
            // Disconnecting through the form frees the link in RWDev's static table; a link left
            // open would make the next test's COM1 open return PortInUse.
            if (Get<Button>("btDisConnect232").Enabled) Click("btDisConnect232");
            if (Get<Button>("btDisConnectTcp").Enabled) Click("btDisConnectTcp");
            Form.Close();
        }
        Form.Dispose();
        dialogs.Dispose();
        Directory.Delete(Dir, true);
    }

    private static string MessageText(Form dialog)
    {
        FieldInfo text = dialog.GetType().GetField("msgbox_text", Any);
        return text != null ? (string)text.GetValue(dialog) : dialog.Text;
    }

    protected string Write(string name, params string[] lines)
    {
        string file = Path.Combine(Dir, name);
        File.WriteAllLines(file, lines);
        return file;
    }

    /// <summary>Puts these EPCs in front of the stand-in reader's antenna.</summary>
    protected void Tags(params string[] epcs)
    {
        Environment.SetEnvironmentVariable("UHF_TAGS", Write("tags.txt", epcs));
    }

    protected T Get<T>(string field)
    {
        return (T)typeof(Form1).GetField(field, Any).GetValue(Form);
    }

    protected void Set(string field, object value)
    {
        typeof(Form1).GetField(field, Any).SetValue(Form, value);
    }

    /// <summary>Raises a handler as its control's event would.</summary>
    protected void Call(string handler, EventArgs e = null)
    {
        typeof(Form1).GetMethod(handler, Any).Invoke(Form, new object[] { null, e ?? EventArgs.Empty });
    }

    /// <summary>Clicks a control through its wired Click event, on any page.</summary>
    protected void Click(string control)
    {
        Control c = Get<Control>(control);
        typeof(Control).GetMethod("OnClick", Any).Invoke(c, new object[] { EventArgs.Empty });
        Pump(50);
    }

    protected string Log { get { return Get<RichTextBox>("lrtxtLog").Text; } }

    /// <summary>
    /// Trailing newlines are trimmed first so that the last split part is the last written line,
    /// not an empty string.
    /// </summary>
    protected string LastLog { get { return Log.TrimEnd().Split('\n').Last(); } }

    protected void Select(string combo, int index)
    {
        Get<ComboBox>(combo).SelectedIndex = index;
    }

    protected string Text(string control)
    {
        return Get<Control>(control).Text;
    }

    protected DataGridView Grid(string name)
    {
        return Get<DataGridView>(name);
    }

    protected void Connect()
    {
        Click("btConnect232");
        Assert.Contains("Connect reader on COM1 success", LastLog);
    }

    protected static void Pump(int ms)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        do
        {
            Application.DoEvents();
            Thread.Sleep(10);
        } while (DateTime.Now < end);
    }

    protected static bool WaitFor(Func<bool> done, int ms = 5000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        bool ok;
        while (!(ok = done()) && DateTime.Now < end)
            Pump(20);
        return ok;
    }
}
