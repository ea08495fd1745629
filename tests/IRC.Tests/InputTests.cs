/*
 * Checks what the input line, the topic box, the user list and the view menus send to the server
 * and show, by typing, raising key and mouse events and clicking menu items through a Session.
 * Each test opens a fresh Session and joins #test where a channel is needed. Next reads the
 * client's lines in the order they were sent, so an extra or missing line makes the following
 * assertion fail. The cases that are meant to send nothing end with ExpectNothingSent.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace IRC.Tests
{
    public class InputTests
    {
        /// <summary>
        /// The view of #test on the localhost console.
        /// </summary>
        const string Chan = "#test¦localhost";

        [Fact]
        public void EnterSendsTheLineAndUpDownBrowseTheHistory()
        {
            using (Session session = new Session(true)) {
                // Join's second argument is the names list, with @ marking an op, and its third is
                // the topic, as the topic test shows with Old topic.
                session.Join("#test", "@me bob", "t");
                session.Type(Chan, "hello");
                Assert.Equal("PRIVMSG #test :hello", session.Next());
                session.Type(Chan, "second");
                Assert.Equal("PRIVMSG #test :second", session.Next());
                // What the user sends is also shown in the channel as <me> followed by the text.
                Assert.Contains("<me> hello", session.Text(Chan));

                TextBox input = session.Ui(() => session.Views.GetInputTextBox(Chan));
                Assert.Equal("", session.Ui(() => input.Text));
                session.Ui(() => input.Text = "draft");
                // Up walks back from the newest line and stops at the oldest; Down walks forward
                // and then brings back the unsent draft. From draft, Up gives second, hello and
                // hello again, and Down gives second, draft and draft again.
                string[] expected = {"second", "hello", "hello", "second", "draft", "draft"};
                Keys[] keys = {Keys.Up, Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Down};
                for (int i = 0; i < keys.Length; i++) {
                    session.Raise(input, "OnKeyDown", new KeyEventArgs(keys[i]));
                    Assert.Equal(expected[i], session.Ui(() => input.Text));
                }
                // A line of only spaces is not sent.
                session.Type(Chan, "   ");
                session.ExpectNothingSent();
            }
        }

        [Fact]
        public void TabInTheInputLineInsertsNothing()
        {
            using (Session session = new Session(true)) {
                TextBox input = session.Ui(() => session.Views.GetInputTextBox(Session.Server));
                // The caret at 3 sits after /hi, where a Tab would be inserted.
                session.Ui(() => { input.Focus(); input.Text = "/hi"; input.SelectionStart = 3; });
                // The key-down message of Tab, as Mono's TextBox takes it from the keyboard.
                object[] keyDown = {Message.Create(IntPtr.Zero, 0x0100, (IntPtr)Keys.Tab, IntPtr.Zero)};
                // WndProc is protected, so it is called through reflection to feed the message in
                // as the keyboard would.
                session.Ui(() => typeof(TextBoxBase).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(input, keyDown));
                // The text is unchanged, so Tab added no character.
                Assert.Equal("/hi", session.Ui(() => input.Text));
            }
        }

        [Fact]
        public void EnterAfterEditingTheTopicBoxSetsTheTopic()
        {
            using (Session session = new Session(true)) {
                session.Join("#test", "@me bob", "Old topic");
                // Filling the topic box at join does not count as an edit.
                Assert.False(session.Ui(() => session.Views.GetTopicTextBox(Chan).Modified));
                session.Ui(() => {
                    TextBox topic = session.Views.GetTopicTextBox(Chan);
                    topic.Text = "New topic";
                    // Setting Modified by hand makes the change look like the user's own edit.
                    topic.Modified = true;
                });
                // Enter on an empty input line still sends the edited topic.
                session.Type(Chan, "");
                Assert.Equal("TOPIC #test :New topic", session.Next());
            }
        }

        [Fact]
        public void UserListMenuRunsItsCommandOnTheSelectedNick()
        {
            using (Session session = new Session(true)) {
                session.Join("#test", "@me @bob", "t");
                ListBox users = session.Ui(() => session.Views.GetListBox(Chan));
                // The selected item keeps the @ prefix, but every command below names bob without
                // it.
                session.Ui(() => users.SelectedItem = "@bob");
                // Each case is a menu path of two items followed by the lines it must send in
                // order; Kick/Ban sends the ban before the kick.
                string[][] cases = {
                    new string[] {"Info", "Whois", "WHOIS bob"},
                    new string[] {"Info", "Who", "WHO bob"},
                    new string[] {"Info", "Whowas", "WHOWAS bob"},
                    new string[] {"Operate", "Kill", "KILL bob :Killed"},
                    new string[] {"Operate", "Kick", "KICK #test bob"},
                    new string[] {"Operate", "Ban", "MODE #test +b bob!*@*"},
                    new string[] {"Operate", "Kick/Ban", "MODE #test +b bob!*@*", "KICK #test bob"},
                    new string[] {"Operate", "Give Op", "MODE #test +o bob"},
                    new string[] {"Operate", "Take Op", "MODE #test -o bob"},
                    new string[] {"Operate", "Give Voice", "MODE #test +v bob"},
                    new string[] {"Operate", "Take Voice", "MODE #test -v bob"},
                    new string[] {"CTCP", "Version", "PRIVMSG bob :\u0001VERSION\u0001"},
                    new string[] {"CTCP", "Time", "PRIVMSG bob :\u0001TIME\u0001"},
                };
                // Items from index 2 on are expected lines, so a case may check one line or
                // several.
                foreach (string[] item in cases) {
                    session.Click(users.ContextMenu, item[0], item[1]);
                    for (int i = 2; i < item.Length; i++) {
                        Assert.Equal(item[i], session.Next());
                    }
                }
                session.Click(users.ContextMenu, "CTCP", "Ping");
                // The PING parameter varies from click to click, so only its digits are matched.
                Assert.Matches("^PRIVMSG bob :\u0001PING [0-9]+\u0001$", session.Next());

                session.Click(users.ContextMenu, "SLAP!");
                // SLAP! goes to the channel as a CTCP ACTION and is shown locally in the action
                // form, * me and the text.
                Assert.Equal("PRIVMSG #test :\u0001ACTION slaps bob around a bit with a large trout\u0001", session.Next());
                Assert.Contains("* me slaps bob around a bit with a large trout", session.Text(Chan));
            }
        }

        [Fact]
        public void OpenTabOpensAQueryWithTheUsersIdentAndHost()
        {
            using (Session session = new Session(true)) {
                session.Join("#test", "@me bob", "t");
                // A WHO reply with the channel, ident ~bob, host bobhost, server, nick bob and
                // flags, then the hop count and real name.
                session.Send(":irc.test 352 me #test ~bob bobhost irc.test bob H :0 Bob");
                // The stored host is waited for because the reply is handled on the UI thread
                // after it arrives.
                session.WaitFor(() => ((ChannelControl.User)session.Form.Channel(Chan).Users["bob"]).Host == "bobhost");
                ListBox users = session.Ui(() => session.Views.GetListBox(Chan));
                session.Ui(() => users.SelectedItem = "bob");
                // A double-click opens a query with the selected nick and selects that query.
                session.Raise(users, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal("!bob¦localhost", session.Ui(() => session.Views.GetSelectedWindow()));
                // The query's topic box shows ident@host taken from the WHO reply.
                Assert.Equal("~bob@bobhost", session.Ui(() => session.Views.GetTopicTextBox("!bob¦localhost").Text));
                session.Type("!bob¦localhost", "hi");
                Assert.Equal("PRIVMSG bob :hi", session.Next());
            }
        }

        [Fact]
        public void ViewMenusSendTheirCommandsAndClear()
        {
            using (Session session = new Session(true)) {
                session.Join("#test", "@me bob", "t");
                Menu menu = session.Ui(() => session.Views.GetRichTextBox(Chan).ContextMenu);
                // Each case is a menu path and the one line it must send, with #test filled in as
                // the target.
                string[][] cases = {
                    new string[] {"Info", "Modes", "MODE #test"},
                    new string[] {"Info", "Topic", "TOPIC #test"},
                    new string[] {"Info", "Who", "WHO #test"},
                    new string[] {"Info", "Names", "NAMES #test"},
                    new string[] {"Moderate", "Secret", "MODE #test +s"},
                    new string[] {"Moderate", "Only ops set Topic", "MODE #test -t"},
                };
                foreach (string[] item in cases) {
                    session.Click(menu, item[0], item[1]);
                    Assert.Equal(item[2], session.Next());
                }
                session.Click(menu, "Clear");
                // Clear empties the shown text and every slot of the view's Messages array.
                Assert.Equal("", session.Text(Chan));
                Assert.All(session.Ui(() => (string[])session.Form.Messages[Chan]), line => Assert.Null(line));

                session.Send(":bob!~b@h PRIVMSG me :hi");
                // A private message from bob opens his query view, whose menu then targets bob.
                session.WaitFor(() => session.Views.CheckWindow("!bob¦localhost"));
                Menu queryMenu = session.Ui(() => session.Views.GetRichTextBox("!bob¦localhost").ContextMenu);
                foreach (string command in new string[] {"Whois", "Who", "Whowas"}) {
                    session.Click(queryMenu, "Info", command);
                    Assert.Equal(command.ToUpper() + " bob", session.Next());
                }
            }
        }

        [Fact]
        public void CommandsWithoutTheirNickOrChannelSendNothing()
        {
            using (Session session = new Session(true)) {
                session.Join("#test", "@me bob", "t");
                // /whois without a nick, and /op and /slap on the console, each print only a hint
                // to their view.
                session.Type(Chan, "/whois");
                session.Type(Session.Server, "/op bob");
                session.Type(Session.Server, "/slap bob");
                // This is checked before the hints, so any line sent by the three commands fails
                // the test.
                session.ExpectNothingSent();
                Assert.Contains("/whois needs a nick", session.Text(Chan));
                Assert.Contains("/op works in a channel", session.Console());
                Assert.Contains("/slap works in a channel or query", session.Console());
            }
        }

        [Fact]
        public void ShiftClickOnAWindowButtonClosesTheChannel()
        {
            // false picks the window layout, where each view has a button on toolStrip1 keyed by
            // its name.
            using (Session session = new Session(false)) {
                session.Join("#test", "@me bob", "t");
                TextBox input = session.Ui(() => session.Views.GetInputTextBox(Chan));
                // The key-down with ShiftKey and Shift tells the form that Shift is held when the
                // button is clicked.
                session.Raise(input, "OnKeyDown", new KeyEventArgs(Keys.ShiftKey | Keys.Shift));
                Control button = session.Ui(() => ((ToolStripControlHost)session.Form.toolStrip1.Items[Chan]).Control);
                // A left click with Shift held closes the channel: PART is sent, and both the
                // window and its button are removed.
                session.Raise(button, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.Equal("PART #test :Closing window", session.Next());
                Assert.False(session.Ui(() => session.Views.CheckWindow(Chan)));
                Assert.False(session.Ui(() => session.Form.toolStrip1.Items.ContainsKey(Chan)));
            }
        }

        [Fact]
        public void ServerCommandOpensAnotherConsoleWithItsChannelsAfterIt()
        {
            using (Session session = new Session(true))
            using (FakeServer second = new FakeServer()) {
                session.Type(Session.Server, "/server 127.0.0.1 " + second.Port);
                // Accept checks the NICK and USER lines and sends the welcome, which the wait
                // below then finds in the new console.
                second.Accept("me");
                session.WaitFor(() => session.Text("127.0.0.1") != null && session.Text("127.0.0.1").Contains("Welcome"));
                // This JOIN comes from the first server, so #first belongs to localhost.
                session.Send(":me!me@localhost JOIN :#first");
                session.WaitFor(() => session.Views.CheckWindow("#first¦localhost"));
                string[] views = session.Ui(() => new string[] {session.Views.GetWindowFromInt(0), session.Views.GetWindowFromInt(1), session.Views.GetWindowFromInt(2)});
                // A server's channels come right after its console, ahead of a console opened
                // later.
                Assert.Equal(new string[] {"localhost", "#first¦localhost", "127.0.0.1"}, views);
                session.Type("127.0.0.1", "/join #other");
                // A command typed in the second console goes to the second server.
                Assert.Equal("JOIN #other", second.Next());
            }
        }
    }
}
