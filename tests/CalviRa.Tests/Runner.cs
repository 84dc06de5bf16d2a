using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CalviRa.Tests
{
    /// <summary>
    /// Runs CalviRa's own Program.Main with this process's arguments and answers as a user does: OK on each
    /// message box, Close on the error panel. Prints each message and, when the window closes, its texts.
    /// </summary>
    static class Runner
    {
        [STAThread]
        static int Main()
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form is Form1)
                    {
                        if (form.Tag == null) form.FormClosed += (s, a) => Console.WriteLine(Texts(form));
                        form.Tag = form;
                        Button bContinue = (Button)form.Controls.Find("bContinue", true)[0];
                        if (bContinue.Visible) bContinue.PerformClick();
                    }
                    else
                    {
                        Console.WriteLine("MessageBox: " + form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                        ((Button)form.AcceptButton).PerformClick();
                    }
                }
            };
            timer.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            return Environment.ExitCode;
        }

        private static string Texts(Control control)
        {
            return control.Name + ": " + control.Text + "\n" + String.Concat(control.Controls.Cast<Control>().Select(Texts));
        }
    }
}
