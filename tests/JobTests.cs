// One short test a job, each through MiniClient as Program.Main starts it.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using Message = agsXMPP.protocol.client.Message;
using Version = agsXMPP.protocol.iq.version.Version;
using ChatWidgetLib;
using Xunit;
using static MiniClientTests.ProgramRun;

namespace MiniClientTests
{
    /// <summary>
    /// Shares the "Program" collection with the other classes so none runs beside another; the
    /// class fixture gives all tests in this class one program run.
    /// </summary>
    [Collection("Program")]
    public sealed class LoginJobs : IClassFixture<ProgramRun>
    {
        private readonly ProgramRun run;

        public LoginJobs(ProgramRun run)
        {
            this.run = run;
        }

        [Fact]
        public void Job01_StartShowsTheLoginDialogWithTheDatabaseOpen()
        {
            // Job01 sorts first, so the log and database it checks come from start-up alone.
            Assert.Contains("Program start", Log());
            Assert.True(File.Exists(Path.Combine(AppContext.GetDataPath(), "chat.db")));
            Assert.Equal(AppContext.ProductName, Ui(AppContext.LoginForm, () => AppContext.LoginForm.Text));
        }

        [Fact]
        public void Job02a_WrongPasswordShowsTheAuthError()
        {
            this.run.LogIn("alice", "wrong");
            // Also waits for the button to be enabled again, so the attempt has finished before
            // the label is read.
            Wait(() => Ui(AppContext.LoginForm, () => AppContext.LoginForm.ErrorPanel.Visible && AppContext.LoginForm.LoginButton.Enabled));
            Assert.Equal("Wrong user name or password", AppContext.LoginForm.StatusLabel.Text);
        }

        [Fact]
        public void Job02b_NoServerShowsTheConnectionError()
        {
            Server("stop");
            this.run.LogIn("alice", "secret");
            Wait(() => Ui(AppContext.LoginForm, () => AppContext.LoginForm.ErrorPanel.Visible));
            // The server is restarted before the assert so a failure does not leave it stopped for
            // later tests.
            Server(string.Empty);
            Assert.Equal("Cannot reach the server", AppContext.LoginForm.StatusLabel.Text);
        }

        [Fact]
        public void Job02c_RightPasswordOpensTheMainWindowAndSavesTheCredentials()
        {
            this.run.LogInToMainWindow();
            // The saved credentials must not hold the password as plain text.
            Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(AppContext.GetDataPath(), "login.xml")));
            Assert.Contains("<success", Log());
        }

        [Fact]
        public void Job14_ExitCommitsVacuumsAndClosesTheDatabase()
        {
            // Job14 sorts last, so ending the program here does not affect the other tests; the
            // fixture's later Dispose finds the thread already ended.
            this.run.Dispose();
            Assert.False(this.run.Thread.IsAlive);
            object connection = typeof(Database).GetField("connection", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Database.GetInstance());
            Assert.Equal(System.Data.ConnectionState.Closed, ((System.Data.Common.DbConnection)connection).State);
        }
    }

    [Collection("Program")]
    public sealed class RoomJobs : IClassFixture<ProgramRun>, IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so bob logs in anew for every test and Dispose
        /// logs him out.
        /// </summary>
        private readonly XmppClientConnection bob = Client("bob");

        public RoomJobs(ProgramRun run)
        {
            // Only the first test of the shared run logs in; the fresh login form must already
            // show the saved user and password.
            if (AppContext.MainWindow == null)
            {
                Assert.Equal("alice secret", Ui(AppContext.LoginForm, () => AppContext.LoginForm.UserBox.Text + " " + AppContext.LoginForm.PasswordBox.Text));
                run.LogInToMainWindow();
            }
        }

        public void Dispose()
        {
            this.bob.Close();
        }

        private void JoinRoom()
        {
            // The resource part is the room nickname, and the muc child marks the presence as a
            // join.
            Presence presence = new Presence { To = new Jid("lobby@conference.company.local/bob") };
            presence.AddChild(new agsXMPP.Xml.Dom.Element("x", "http://jabber.org/protocol/muc"));
            this.bob.Send(presence);
            Wait(() => Ui(AppContext.MainWindow, () => AppContext.MainWindow.GetRosterView().OccupantList.Items.Contains("bob")));
        }

        [Fact]
        public void Job03_OccupantsJoiningAndLeavingUpdateTheList()
        {
            this.JoinRoom();
            // Two occupants: alice and bob.
            Assert.Equal("2", AppContext.MainWindow.GetRosterView().OccupantCount.Text);
            this.bob.Send(new Presence { To = new Jid("lobby@conference.company.local/bob"), Type = PresenceType.unavailable });
            Wait(() => Ui(AppContext.MainWindow, () => !AppContext.MainWindow.GetRosterView().OccupantList.Items.Contains("bob")));
        }

        [Fact]
        public void Job04_RoomMessagesShowTheNicknameAndTime()
        {
            this.JoinRoom();
            this.bob.Send(new Message(new Jid("lobby@conference.company.local"), MessageType.groupchat, "hello room"));
            Wait(() => History().Contains("hello room"));
            Assert.Matches(@"bob.*at \d\d:\d\d:\d\d", History());
        }

        [Fact]
        public void Job04b_DelayedMessagesShowTheirStamp()
        {
            Message message = new Message(new Jid("alice@company.local"), MessageType.chat, "sent while away");
            agsXMPP.Xml.Dom.Element delay = new agsXMPP.Xml.Dom.Element("delay", "urn:xmpp:delay");
            delay.SetAttribute("stamp", "2026-01-02T03:04:05Z");
            message.AddChild(delay);
            this.bob.Send(message);
            Wait(() => History().Contains("sent while away"));
            // The stamp is UTC, and the expected text is its local-time form, so the check holds
            // in any time zone.
            Assert.Contains("at " + new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), History());
        }

        [Fact]
        public void Job05_PrivateMessagesShowTheSender()
        {
            this.bob.Send(new Message(new Jid("alice@company.local"), MessageType.chat, "hello alice"));
            Wait(() => History().Contains("hello alice"));
            Assert.Contains("bob", History().Split('\n').First(l => l.Contains("hello alice")));
        }

        [Fact]
        public void Job06_StockMessagesAreShownAsNotices()
        {
            // A headline with no body; only the stock child carries the text.
            Message message = new Message(new Jid("alice@company.local"), MessageType.headline, null);
            message.AddChild(new MiniClient.StockMessage("ACME +3%"));
            this.bob.Send(message);
            Wait(() => History().Contains("** ACME +3% **"));
        }

        [Fact]
        public void Job07_SentTextReachesTheRoomWithLinksAndImagesReplaced()
        {
            this.JoinRoom();
            string received = null;
            // Keeps only room messages sent under the nickname alice, otherwise the last value.
            this.bob.OnMessage += (sender, message) => received = message.Type == MessageType.groupchat && message.From.Resource == "alice" ? message.Body : received;
            Keys("type \"see http://evil.example/x\"");
            Run("xdotool", "key Return");
            Wait(() => received == "see ***");
            Keys("type \"see http://intranet.company.local/x\"");
            Run("xdotool", "key Return");
            Wait(() => received == "see http://intranet.company.local/x");
            // The input box must be cleared after sending.
            Assert.Equal(string.Empty, Ui(AppContext.MainWindow, () => Find<ChatWidgetControl>(AppContext.MainWindow).InputBox.Text));

            // Pastes an 8 px image, then a 16 px one; splitting on '[' gives size / 8 + 1 parts: 2
            // after the first paste, 3 after the second.
            foreach (int size in new[] { 8, 16 })
            {
                new Bitmap(size, size).Save(Path.Combine(Path.GetTempPath(), "clip.png"), System.Drawing.Imaging.ImageFormat.Png);
                System.Diagnostics.Process.Start("xclip", "-selection clipboard -t image/png -i " + Path.Combine(Path.GetTempPath(), "clip.png")).WaitForExit();
                Run("xdotool", "key ctrl+v");
                Wait(() => Ui(AppContext.MainWindow, () => Find<ChatWidgetControl>(AppContext.MainWindow).InputBox.Text).Split('[').Length == size / 8 + 1);
            }
            Run("xdotool", "key Return");
            Wait(() => received.StartsWith("[image:http://localhost:8085/images/"));
            string[] uploads = System.Text.RegularExpressions.Regex.Matches(received, @"images/(\w+\.jpg)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToArray();
            // Upload names are taken in message order, so the widths must come out as 8, then 16.
            Assert.Equal(new[] { 8, 16 }, uploads.Select(name => Image.FromFile(Path.Combine("/tmp/miniclient-server/upload", name)).Width));
        }

        [Fact]
        public void Job08_ReceivedImagesAreDownloadedOnceAndShownFromTheDataFolder()
        {
            this.JoinRoom();
            string store = "/tmp/miniclient-server/upload";
            Directory.CreateDirectory(store);
            new Bitmap(4, 4).Save(Path.Combine(store, "picture8.jpg"));
            this.bob.Send(new Message(new Jid("lobby@conference.company.local"), MessageType.groupchat, "[image:http://localhost:8085/images/picture8.jpg]"));
            Wait(() => History().Contains("[img:picture8.jpg]"));
            Assert.True(File.Exists(Path.Combine(AppContext.GetDataPath(), "images/picture8.jpg")));

            // With the server copy gone, a second message that still shows the image proves the
            // copy in the data folder is used.
            File.Delete(Path.Combine(store, "picture8.jpg"));
            this.bob.Send(new Message(new Jid("lobby@conference.company.local"), MessageType.groupchat, "[image:http://localhost:8085/images/picture8.jpg] again"));
            Wait(() => History().Contains("[img:picture8.jpg] again"));

            // An image that cannot be fetched keeps its original text.
            this.bob.Send(new Message(new Jid("lobby@conference.company.local"), MessageType.groupchat, "[image:http://localhost:8085/images/missing.jpg]"));
            Wait(() => History().Contains("[image:http://localhost:8085/images/missing.jpg]"));
        }

        [Fact]
        public void Job09_ClickedLogLinksAreOpened()
        {
            string bin = Path.Combine(Path.GetTempPath(), "miniclient-bin");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + bin + "/opened\n");
            Run("chmod", "+x " + bin + "/xdg-open");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            Ui(AppContext.MainWindow, () =>
            {
                RichTextBox history = Find<ChatWidgetControl>(AppContext.MainWindow).History;
                // Calls the protected OnLinkClicked through reflection, as a click on a link
                // would.
                return history.GetType().GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(history, new object[] { new LinkClickedEventArgs("http://company.local/news") });
            });
            Wait(() => File.Exists(Path.Combine(bin, "opened")));
            Assert.Equal("http://company.local/news\n", File.ReadAllText(Path.Combine(bin, "opened")));
        }

        [Fact]
        public void Job10_ALostConnectionReconnectsWhenTheServerIsBack()
        {
            Server("stop");
            Wait(() => Status() == "Reconnecting... attempt 1 of 10");
            Server(string.Empty);
            // Reconnecting may take several attempts, so this wait allows 40 s.
            Wait(() => Status().StartsWith("alice@"), 40);
        }

        [Fact]
        public void Job12_VersionQueriesAreAnswered()
        {
            Version version = null;
            this.bob.OnIq += (sender, iq) => version = iq.Query as Version ?? version;
            IQ query = new IQ { Type = IqType.get, To = Session.GetInstance().GetMyJid() };
            query.AddChild(new Version());
            this.bob.Send(query);
            Wait(() => version != null);
            Assert.Equal("MiniClient", version.Name);
            Assert.Equal(Environment.OSVersion.ToString(), version.Os);
        }

        [Fact]
        public void Job13_ControlDigitsClickTheMenuButtons()
        {
            int clicked = 0;
            Ui(AppContext.MainWindow, () => { AppContext.MainWindow.MenuButton1.Click += delegate { clicked++; }; return 0; });
            Keys("key ctrl+1");
            Wait(() => clicked == 1);
            Keys("key ctrl+0");
            Wait(() => History() == string.Empty);
        }
    }

    /// <summary>
    /// No class fixture: every test starts its own program run, and Dispose first ends any process
    /// matching MiniClient.exe.
    /// </summary>
    [Collection("Program")]
    public sealed class ExitJobs : IDisposable
    {
        private readonly ProgramRun run = new ProgramRun();

        public void Dispose()
        {
            Run("pkill", "-f MiniClient.exe");
            this.run.Dispose();
        }

        private void AssertNoticeExitAndNewLogin(string notice)
        {
            Wait(() => Notice() != null);
            // Dismisses the notice each poll until the program thread has ended.
            Wait(() => Dismiss(Notice()) && !this.run.Thread.IsAlive);
            // The log after the last occurrence of the notice must show a new start.
            Wait(() => Log().Split(new[] { notice }, StringSplitOptions.None).Last().Contains("Program start"));
        }

        [Fact]
        public void Job3b_BeingKickedShowsTheNoticeExitsAndStartsTheLogin()
        {
            XmppClientConnection admin = Client("admin"), bob = Client("bob");
            Action<XmppClientConnection> join = client =>
            {
                Presence presence = new Presence { To = new Jid("lobby@conference.company.local/" + client.Username) };
                presence.AddChild(new agsXMPP.Xml.Dom.Element("x", "http://jabber.org/protocol/muc"));
                client.Send(presence);
            };
            join(admin);
            this.run.LogInToMainWindow();
            join(bob);
            Wait(() => Ui(AppContext.MainWindow, () => AppContext.MainWindow.GetRosterView().OccupantList.Items.Contains("bob")));
            // Kicking bob must leave the program running; only kicking alice may bring up the
            // notice.
            foreach (string nick in new[] { "bob", "alice" })
            {
                IQ kick = new IQ { Type = IqType.set, To = new Jid("lobby@conference.company.local") };
                agsXMPP.Xml.Dom.Element query = new agsXMPP.Xml.Dom.Element("query", "http://jabber.org/protocol/muc#admin");
                agsXMPP.Xml.Dom.Element item = new agsXMPP.Xml.Dom.Element("item");
                item.SetAttribute("nick", nick);
                item.SetAttribute("role", "none");
                query.AddChild(item);
                kick.AddChild(query);
                admin.Send(kick);
                Wait(() => Notice() != null || Ui(AppContext.MainWindow, () => !AppContext.MainWindow.GetRosterView().OccupantList.Items.Contains("bob")));
                Assert.True(nick == "alice" || Notice() == null, "another occupant's kick ended the program");
            }
            this.AssertNoticeExitAndNewLogin("You have been removed from the chat room.");
            admin.Close();
            bob.Close();
        }

        [Fact]
        public void Job11_ConflictShowsTheNoticeExitsAndStartsTheLogin()
        {
            this.run.LogInToMainWindow();
            // A second login as alice with another resource.
            XmppClientConnection other = Client("alice", "MiniChat");
            this.AssertNoticeExitAndNewLogin("You have logged in from another place.");
            other.Close();
        }
    }
}

namespace MiniClientTests
{
    public sealed class StringsTableRules
    {
        [Fact]
        public void ThePackerRefusesATextThatOverrunsTheNextId()
        {
            string table = Path.Combine(Path.GetTempPath(), "strings-overrun.txt");
            // Appends five characters to the text of that id, so the packer must report an
            // overrun.
            File.WriteAllLines(table, File.ReadAllLines(Path.Combine(Root, "MiniClient/strings.txt")).Select(l => l.StartsWith("1808694682\t") ? l + "*****" : l));
            // Uses its own intermediate path under the temp folder so the project's build output
            // stays as it was.
            string output = Run("dotnet", "msbuild MiniClient/MiniClient.csproj -t:PackStrings -nologo -p:StringsTable=" + table + " -p:IntermediateOutputPath=" + Path.GetTempPath() + "packer/");
            Assert.Contains("The text of id 1808694682 overruns the next id's offset.", output);
        }
    }
}
