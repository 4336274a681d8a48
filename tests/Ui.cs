/*
 * Runs one STA background thread with a Windows Forms message loop, started on first use, and
 * hands test code to it through a hidden Control's Invoke and BeginInvoke. Run blocks until the
 * delegate has finished on that thread, while Post queues it and returns at once. WaitFor polls a
 * condition on the UI thread, and the dialog helpers build on it: they find a visible open form
 * other than MainForm or bandwidthConfig, read or fill it, and wait until it hides. Test
 * parallelization is turned off for the assembly, so tests use this thread one at a time.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MMTransfer.Tests
{
    /// <summary>
    /// One UI thread with a message loop for all tests, as the program has; tests run their
    /// window code on it and wait for the state machine from the test thread.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so only one UI thread is started even if several
        /// callers reach it first at the same time.
        /// </summary>
        private static readonly Lazy<Control> s_Marshal = new Lazy<Control>(Start);

        /// <summary>
        /// Started on first use, outside a type initializer, which the UI thread would wait for.
        /// </summary>
        private static Control Start()
        {
            Control Marshal = null;
            ManualResetEvent Ready = new ManualResetEvent(false);
            Thread UiThread = new Thread(() =>
            {
                Marshal = new Control();
                Marshal.CreateControl();
                // Reading Handle creates the window handle on the UI thread, which Invoke and
                // BeginInvoke need and which ties the control to that thread.
                IntPtr Handle = Marshal.Handle;
                // Signalled before Application.Run, which does not return, so the waiting caller
                // gets Marshal already set.
                Ready.Set();
                Application.Run();
            });
            // Background, so the endless message loop does not keep the test process alive.
            UiThread.IsBackground = true;
            // STA is the apartment that Windows Forms dialogs such as the file dialog need.
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            Ready.WaitOne();
            return Marshal;
        }

        public static T Run<T>(Func<T> Action)
        {
            // Invoke returns the delegate's result as object, and the cast restores T; an
            // exception thrown in Action is raised again on the calling thread.
            return (T)s_Marshal.Value.Invoke(Action);
        }

        public static void Run(Action Action)
        {
            s_Marshal.Value.Invoke(Action);
        }

        public static void Post(Action Action)
        {
            s_Marshal.Value.BeginInvoke(Action);
        }

        public static bool WaitFor(Func<bool> Condition, int iTimeOutMS = 15000)
        {
            // The condition runs on the UI thread every 50 ms until it holds or the deadline
            // passes, which is 15 seconds by default; false means it never held in that time.
            DateTime dtEnd = DateTime.Now.AddMilliseconds(iTimeOutMS);
            while (DateTime.Now < dtEnd)
            {
                if (Run(Condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        public static T Find<T>(Control Root, string stName) where T : Control
        {
            // Searches every nested level, and First throws if no control has that name.
            return (T)Root.Controls.Find(stName, true).First();
        }

        public static Form OpenModal(Func<Form, bool> Match)
        {
            // Matches by type name and visibility, leaving out the program's own MainForm and
            // bandwidthConfig forms and any hidden form, so only a dialog that is being shown can
            // match.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name != "MainForm" && f.GetType().Name != "bandwidthConfig" && f.Visible && Match(f));
        }

        /// <summary>
        /// Waits for a message box (on any thread), closes it and returns its text.
        /// </summary>
        public static string CloseMessageBox(int iTimeOutMS = 15000)
        {
            // Reads the private text field of the nested MessageBoxForm type, because the box
            // exposes its message through no public member.
            FieldInfo TextField = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            Form Box = null;
            // The lambda assigns Box as it searches, so after a successful wait Box holds the form
            // that was found.
            if (!WaitFor(() => (Box = OpenModal(f => f.GetType().Name == "MessageBoxForm")) != null, iTimeOutMS))
            {
                return null;
            }
            string stText = (string)TextField.GetValue(Box);
            // Closed through the box's own Invoke, on the thread that owns it, which may not be
            // the shared UI thread.
            Box.Invoke((Action)(() => Box.Close()));
            // Waiting until the box is hidden keeps the next search from finding the same box
            // again.
            WaitFor(() => !Box.Visible);
            return stText;
        }

        /// <summary>
        /// Answers the open file dialog: saves to stFileName, or cancels when it is null.
        /// </summary>
        public static bool AnswerFileDialog(string stFileName, int iTimeOutMS = 15000)
        {
            Form Dialog = null;
            // Any visible extra form with a ComboBox anywhere in its control tree is taken as the
            // file dialog.
            if (!WaitFor(() => (Dialog = OpenModal(f => Descendants(f).OfType<ComboBox>().Any())) != null, iTimeOutMS))
            {
                return false;
            }
            Dialog.Invoke((Action)(() =>
            {
                Button[] arrButtons = Descendants(Dialog).OfType<Button>().ToArray();
                if (stFileName == null)
                {
                    // Buttons are found by their English captions, Cancel here and Save below.
                    arrButtons.First(b => b.Text == "Cancel").PerformClick();
                    return;
                }
                // Only a plain, editable ComboBox counts as the file name box; subclasses are left
                // out by the exact type check.
                Descendants(Dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = stFileName;
                arrButtons.First(b => b.Text == "Save").PerformClick();
            }));
            // True only once the dialog has hidden within the default timeout.
            return WaitFor(() => !Dialog.Visible);
        }

        /// <summary>
        /// Depth-first, each parent before its own children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control Root)
        {
            foreach (Control Child in Root.Controls)
            {
                yield return Child;
                foreach (Control Grandchild in Descendants(Child))
                {
                    yield return Grandchild;
                }
            }
        }
    }
}
