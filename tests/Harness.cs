// Test harness: runs MiniClient as Program.Main runs it, on its own UI thread, beside a second XMPP client.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using agsXMPP;
using ChatWidgetLib;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("MiniClientTests.ByName", "MiniClient.Tests")]

namespace MiniClientTests
{
    /// <summary>
    /// Orders each class's tests by method name, so the Job numbers and letters set the run order;
    /// the assembly attribute above selects this orderer.
    /// </summary>
    public sealed class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(testCase => testCase.TestMethod.Method.Name);
        }
    }

    public sealed class ProgramRun : IDisposable
    {
        /// <summary>
        /// Four directories above the test assembly's folder; Run starts processes here, so
        /// relative paths such as server/start.sh resolve against it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ProgramRun).Assembly.Location), "../../../.."));
        public readonly Thread Thread;

        public ProgramRun()
        {
            Server(string.Empty);
            // Clears the static field of each type that holds an instance of that same type, so
            // the new run builds fresh ones; First throws if a type has no such field.
            foreach (Type type in new[] { typeof(Database), typeof(XmppSession), typeof(Session), typeof(HotKeyManager) })
            {
                type.GetFields(BindingFlags.Static | BindingFlags.NonPublic).First(f => f.FieldType == type).SetValue(null, null);
            }
            // Cleared so waits on MainWindow cannot be satisfied by an earlier run's window.
            AppContext.MainWindow = null;
            // Passes null as the argument list, which fits an entry point without parameters.
            this.Thread = new Thread(() => typeof(Database).Assembly.EntryPoint.Invoke(null, null));
            // WinForms needs a single-threaded apartment, and it must be set before Start.
            this.Thread.SetApartmentState(ApartmentState.STA);
            this.Thread.Start();
            // Ui needs a created handle, so the constructor returns only once the login form has
            // one.
            Wait(() => AppContext.LoginForm != null && AppContext.LoginForm.IsHandleCreated);
        }

        public void LogIn(string user, string password)
        {
            Ui(AppContext.LoginForm, () =>
            {
                AppContext.LoginForm.UserBox.Text = user;
                AppContext.LoginForm.PasswordBox.Text = password;
                AppContext.LoginForm.LoginButton.PerformClick();
                return 0;
            });
        }

        public void LogInToMainWindow()
        {
            this.LogIn("alice", "secret");
            Wait(() => AppContext.MainWindow != null && Status().StartsWith("alice@"));
        }

        public void Dispose()
        {
            // Closes whichever form is open, then waits up to 30 s for the program thread to end;
            // a second call finds the thread dead and only joins.
            Form form = (Form)AppContext.MainWindow ?? AppContext.LoginForm;
            if (this.Thread.IsAlive && form != null)
            {
                Ui(form, () => { form.Close(); return 0; });
            }
            this.Thread.Join(30000);
            // Turns off reconnecting, closes the session and removes the hot-key filter once the
            // program thread has ended.
            XmppSession.GetInstance().IsReconnectBlocked = true;
            Session.GetInstance().Close();
            Application.RemoveMessageFilter(HotKeyManager.GetInstance());
        }

        public static string Status()
        {
            return Ui(AppContext.MainWindow, () => AppContext.MainWindow.GetRosterView().StatusLabel.Text);
        }

        public static string History()
        {
            return Ui(AppContext.MainWindow, () => Find<ChatWidgetControl>(AppContext.MainWindow).History.Text);
        }

        public static string Log()
        {
            return File.ReadAllText(Path.Combine(AppContext.GetDataPath(), "MiniClient.log"));
        }

        public static T Find<T>(Control parent) where T : Control
        {
            // Depth-first search that returns the parent itself if it matches, else the first
            // match among its children in order, or null.
            return parent as T ?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        public static T Ui<T>(Control control, Func<T> function)
        {
            // Runs the function on the control's thread and blocks until it returns.
            return (T)control.Invoke(function);
        }

        public static void Wait(Func<bool> condition, int seconds = 20)
        {
            // Checks first, then polls every 200 ms; fails with "timed out" once the limit in
            // seconds has passed.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(200))
            {
                Assert.True(DateTime.Now < end, "timed out");
            }
        }

        public static string Run(string file, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Root });
            // Reads all output before waiting for exit; in the other order a full pipe can stall
            // both processes.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        public static void Keys(string keys)
        {
            // Clicks 5 px inside the input box's corner to give it focus before xdotool sends the
            // keys.
            System.Drawing.Point point = Ui(AppContext.MainWindow, () => Find<ChatWidgetControl>(AppContext.MainWindow).InputBox.PointToScreen(new System.Drawing.Point(5, 5)));
            Run("xdotool", "mousemove --sync " + point.X + " " + point.Y + " click 1 " + keys);
        }

        public static void Server(string command)
        {
            Run("bash", "server/start.sh " + command);
        }

        public static XmppClientConnection Client(string user, string resource = "test")
        {
            // Connects to localhost while logging in to the named XMPP domain.
            XmppClientConnection client = new XmppClientConnection { Server = "company.local", ConnectServer = "localhost", Username = user, Password = "secret", Resource = resource };
            bool loggedIn = false;
            client.OnLogin += sender => loggedIn = true;
            client.Open();
            // Returns only after the login event, or fails after 20 s.
            Wait(() => loggedIn);
            return client;
        }

        public static bool Dismiss(Form notice)
        {
            try
            {
                // A null notice is skipped; a form already closing or without a handle throws
                // InvalidOperationException, which is ignored.
                notice?.Invoke(new MethodInvoker(notice.Close));
            }
            catch (InvalidOperationException)
            {
            }
            // Always true, so it can sit inside a Wait condition ahead of the real check.
            return true;
        }

        public static Form Notice()
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == AppContext.ProductName && !(f is LoginDialog));
        }
    }
}
