/*
 * Feeds raw server lines through the fake server and checks how the client's views react to joins,
 * mode changes, nick changes, parts, kicks, quits, topics, private messages, notices and a closed
 * link. Each test starts a Session and usually joins a channel through Session.Join. It then sends
 * lines and uses WaitFor to poll on the UI thread until the asynchronous handling shows, and only
 * then asserts. Theories repeat a test in both tab and window mode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace IRC.Tests
{
    public class ServerLineTests
    {
        /// <summary>
        /// Session.Join lowercases the channel name, so joining "#Test" also lands in this key.
        /// </summary>
        const string Chan = "#test¦localhost";

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void JoinOpensTheChannelWithUsersTopicAndModes(bool _UseTabs)
        {
            using (Session session = new Session(_UseTabs)) {
                session.Join("#Test", "@me bob +carol", "The topic");
                Assert.True(session.Ui(() => session.Views.CheckWindow(Chan)));
                string[] users = new string[] {"+carol", "@me", "bob"};
                // The expected order is the current-culture sort of the prefixed names, so the
                // list box must hold them in that order.
                Array.Sort(users, StringComparer.CurrentCulture);
                Assert.Equal(users, session.Users(Chan));
                Assert.Equal("The topic", session.Ui(() => session.Views.GetTopicTextBox(Chan).Text));
                Assert.Equal(Chan, session.Ui(() => session.Views.GetSelectedWindow()));

                // A WHO reply (352) supplies bob's host; the test waits until bob's user entry
                // records it.
                session.Send(":irc.test 352 me #Test ~bob bobhost irc.test bob H :0 Bob");
                session.WaitFor(() => ((ChannelControl.User)session.Form.Channel(Chan).Users["bob"]).Host == "bobhost");

                Menu menu = session.Ui(() => session.Views.GetRichTextBox(Chan).ContextMenu);
                // Session.Join sends mode "+nt", so "Only ops set Topic" starts checked and
                // "Moderated" unchecked.
                Assert.True(session.Item(menu, "Moderate", "Only ops set Topic").Checked);
                Assert.False(session.Item(menu, "Moderate", "Moderated").Checked);
                // "+m-t" must flip both items.
                session.Send(":bob!~bob@bobhost MODE #Test +m-t");
                session.WaitFor(() => session.Item(menu, "Moderate", "Moderated").Checked);
                Assert.False(session.Item(menu, "Moderate", "Only ops set Topic").Checked);
            }
        }

        [Fact]
        public void OtherUsersJoinLeaveRenameAndChangeModes()
        {
            using (Session session = new Session(true)) {
                session.Join("#test", "@me bob carol", "t");
                session.Send(":dave!~d@dhost JOIN :#test");
                // Modes pair with arguments in order: +o carol, +v bob, -o me and +h dave.
                session.Send(":me!me@localhost MODE #test +ov-o+h carol bob me dave");
                session.Send(":bob!~b@bhost NICK :robert");
                session.Send(":carol!~c@chost PART #test :bye");
                session.Send(":me!me@localhost KICK #test dave :out");
                // The kick is the last line sent, so its message shows that every earlier line was
                // handled.
                session.WaitFor(() => session.Text(Chan).Contains("dave was kicked"));
                // Carol has parted and dave has been kicked. Bob kept his voice through the
                // rename, and me lost op, leaving "+robert" and "me".
                Assert.Equal(new string[] {"+robert", "me"}, session.Users(Chan));
                ChannelControl.User robert = session.Ui(() => (ChannelControl.User)session.Form.Channel(Chan).Users["robert"]);
                Assert.Equal("+robert", robert.ChannelNick);

                session.Send(":robert!~b@bhost QUIT :gone");
                // The QUIT removes robert, leaving one user.
                session.WaitFor(() => session.Users(Chan).Length == 1);
                Assert.Contains("robert has quit (gone)", session.Text(Chan));
            }
        }

        [Fact]
        public void TopicShowsInTheTitleWithShowTopicOffInWindowMode()
        {
            // Window mode with Show Topic off, so a new topic goes into the window title.
            using (Session session = new Session(false, false)) {
                session.Join("#test", "@me", "First");
                session.Send(":bob!~b@h TOPIC #test :Second topic");
                session.WaitFor(() => session.Views.GetWindowText(Chan) == "#test - Second topic");
                // In this mode the topic box stays hidden.
                Assert.False(session.Ui(() => session.Views.GetTopicTextBox(Chan).Visible));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OwnPartOrKickKeepsTheViewAndEmptiesIt(bool _UseTabs)
        {
            using (Session session = new Session(_UseTabs)) {
                session.Join("#test", "@me bob", "t");
                // Being kicked empties the list but keeps the view.
                session.Send(":bob!~b@h KICK #test me :bye");
                session.WaitFor(() => session.Users(Chan).Length == 0);
                Assert.True(session.Ui(() => session.Views.CheckWindow(Chan)));
                // Only window mode marks the view inactive and clears the stored topic.
                if (!_UseTabs) {
                    Assert.False(session.Ui(() => session.Views.IsActive(Chan)));
                    Assert.Equal("", session.Ui(() => session.Form.Channel(Chan).Topic));
                }
                session.Send(":me!me@localhost JOIN :#test");
                // On rejoin the client's next line is MODE for the channel.
                Assert.Equal("MODE #test", session.Next());
                // The names reply repopulates the list, and in window mode the view becomes active
                // again.
                session.Send(":irc.test 353 me = #test :@bob me");
                session.WaitFor(() => session.Users(Chan).Length == 2);
                if (!_UseTabs) {
                    Assert.True(session.Ui(() => session.Views.IsActive(Chan)));
                }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PrivateMessageOpensAQueryWithoutFocus(bool _UseTabs)
        {
            using (Session session = new Session(_UseTabs, false)) {
                // The sender's nick is capitalised, but the query key uses the lowercased nick.
                session.Send(":Bob!~bob@bobhost PRIVMSG me :hello there");
                session.Send(":Bob!~bob@bobhost PRIVMSG me :\u0001ACTION waves\u0001");
                string query = "!bob¦localhost";
                session.WaitFor(() => session.Views.CheckWindow(query) && session.Text(query).Contains("* Bob waves"));
                Assert.Contains("<Bob> hello there", session.Text(query));
                // Opening the query must not take the selection from the console.
                Assert.Equal(Session.Server, session.Ui(() => session.Views.GetSelectedWindow()));
                if (_UseTabs) {
                    Assert.Equal("~bob@bobhost", session.Ui(() => session.Views.GetTopicTextBox(query).Text));
                } else {
                    Assert.Equal("Bob - ~bob@bobhost", session.Ui(() => session.Views.GetWindowText(query)));
                }
                // Unseen lines colour the caption until the view gets the focus.
                Assert.NotEqual((Color)session.Form.Colors[23], session.Ui(() => session.Views.GetWindowForeColor(query)));
                // Selecting the query shows its unseen lines. Only tab mode is checked for the
                // caption colour going back to Colors[23].
                session.Ui(() => session.Views.SetSelectedWindow(query));
                if (_UseTabs) {
                    session.WaitFor(() => session.Views.GetWindowForeColor(query) == (Color)session.Form.Colors[23]);
                }

                // The nick change moves the query to a new key and keeps its text.
                session.Send(":Bob!~bob@bobhost NICK :Robert");
                string renamed = "!robert¦localhost";
                session.WaitFor(() => session.Views.CheckWindow(renamed));
                Assert.Contains("<Bob> hello there", session.Text(renamed));
                Assert.StartsWith(_UseTabs ? " Robert" : "Robert - ~bob@bobhost", session.Ui(() => session.Views.GetWindowText(renamed)));
            }
        }

        [Fact]
        public void NoticesAndCtcpRepliesShowInTheConsoleOrTheOpenQuery()
        {
            using (Session session = new Session(true)) {
                // A CTCP reply sent as NOTICE goes to the console, and no query exists, so none is
                // opened.
                session.Send(":bob!~b@h NOTICE me :\u0001VERSION bobclient\u0001");
                session.WaitFor(() => session.Console().Contains("[bob] CTCP reply VERSION bobclient"));
                Assert.False(session.Ui(() => session.Views.CheckWindow("!bob¦localhost")));
            }
        }

        [Fact]
        public void OwnNickChangeRetitlesTheConsoleAndRenamesUsInChannels()
        {
            using (Session session = new Session(false)) {
                session.Join("#test", "@me bob", "t");
                Assert.Equal("Server - me", session.Ui(() => session.Views.GetWindowText(Session.Server)));
                // Our own NICK must retitle the console, update UserNicks and rename us in the
                // channel with the op prefix kept.
                session.Send(":me!me@localhost NICK :myself");
                session.WaitFor(() => session.Views.GetWindowText(Session.Server) == "Server - myself");
                Assert.Equal("myself", session.Ui(() => (string)session.Form.UserNicks[Session.Server]));
                Assert.Equal(new string[] {"@myself", "bob"}, session.Users(Chan));
                Assert.Contains("* me is now known as myself", session.Text(Chan));
            }
        }

        [Fact]
        public void ClosedConnectionIsReportedAndMarksTheViewsNotConnected()
        {
            using (Session session = new Session(false)) {
                session.Join("#test", "@me", "t");
                // An ERROR line then a closed link: the console shows both, and both the server
                // and the channel views become inactive.
                session.Send("ERROR :Closing link");
                session.Irc.Dispose();
                session.WaitFor(() => session.Console().Contains("Connection closed"));
                Assert.Contains("ERROR :Closing link", session.Console());
                Assert.False(session.Ui(() => session.Form.serverControl.IsConnected(Session.Server)));
                Assert.False(session.Ui(() => session.Views.IsActive(Session.Server)));
                Assert.False(session.Ui(() => session.Views.IsActive(Chan)));
            }
        }
    }
}
