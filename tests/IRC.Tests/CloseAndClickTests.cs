/*
 * Drives the client through a Session and checks what closing views, the console menu, link
 * clicks, key presses and clicks on channel names send and change. Each test builds its own
 * Session, acts on controls through it, and reads the client's lines in the order sent with Next.
 * Where a result shows up only after the UI thread has handled a line, the test waits on a
 * condition with WaitFor. Session's first argument picks the tabbed layout when true and separate
 * windows when false, as the theory below shows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace IRC.Tests
{
    public class CloseAndClickTests
    {
        /// <summary>
        /// View names join a channel name and its server with ¦, so #test on localhost is
        /// #test¦localhost.
        /// </summary>
        const string Chan = "#test¦localhost";
        /// <summary>
        /// A query view is the nick with ! in front; here it is opened by bob's private message.
        /// </summary>
        const string Query = "!bob¦localhost";

        /// <summary>
        /// Selecting the view first makes it the one that the tab strip's Close Tab acts on; the
        /// strip's menu is taken from the first control of panel2.
        /// </summary>
        static void CloseTab(Session _Session, string _View)
        {
            _Session.Ui(() => _Session.Views.SetSelectedWindow(_View));
            Menu tabMenu = _Session.Ui(() => _Session.Form.panel2.Controls[0].ContextMenu);
            _Session.Click(tabMenu, "Close Tab");
        }

        [Fact]
        public void CloseTabPartsAChannelAndDropsAQuery()
        {
            using (Session session = new Session(true)) {
                session.Join("#test", "@me", "t");
                session.Send(":bob!~b@h PRIVMSG me :hi");
                session.WaitFor(() => session.Views.CheckWindow(Query));
                // Closing the query sends nothing; otherwise the Next call after the channel close
                // would return that line instead of the PART.
                CloseTab(session, Query);
                Assert.False(session.Ui(() => session.Views.CheckWindow(Query)));
                CloseTab(session, Chan);
                // A joined channel is left with a PART that carries the fixed reason Closing
                // window.
                Assert.Equal("PART #test :Closing window", session.Next());
                Assert.False(session.Ui(() => session.Views.CheckWindow(Chan)));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClosingTheLastConsoleQuitsAndEndsTheProgram(bool _UseTabs)
        {
            // A quit message other than the default Leaving shows that the QUIT takes
            // DefaultQuitMsg as it is set on the form.
            using (Session session = new Session(_UseTabs, true, form => form.DefaultQuitMsg = "Bye now")) {
                // With tabs the console is closed from the tab menu; in the window layout it is
                // closed from the console box's own Close item.
                if (_UseTabs) {
                    CloseTab(session, Session.Server);
                } else {
                    Menu menu = session.Ui(() => session.Views.GetRichTextBox(Session.Server).ContextMenu);
                    session.Click(menu, "Close");
                }
                Assert.Equal("QUIT :Bye now", session.Next());
                // Closing the last console ends the program as well as sending QUIT.
                Assert.True(session.Ended());
            }
        }

        [Fact]
        public void ClosingAChannelWindowForgetsItsStateAndPartsOnlyWhileJoined()
        {
            using (Session session = new Session(false)) {
                session.Join("#test", "@me", "t");
                session.Join("#kicked", "@me", "t");
                // The KICK leaves #kicked open but no longer active, and the wait confirms this
                // before anything is closed.
                session.Send(":op!~o@h KICK #kicked me :out");
                session.WaitFor(() => !session.Views.IsActive("#kicked¦localhost"));
                foreach (string view in new string[] {"#kicked¦localhost", Chan}) {
                    Menu menu = session.Ui(() => session.Views.GetRichTextBox(view).ContextMenu);
                    session.Click(menu, "Close");
                }
                // Only #test is parted: #kicked was closed first, yet the first line sent is
                // #test's PART, so a channel no longer joined gets no PART.
                Assert.Equal("PART #test :Closing window", session.Next());
                foreach (string view in new string[] {"#kicked¦localhost", Chan}) {
                    // Every per-view table, the window button and the window itself must be gone
                    // for both views.
                    Assert.False(session.Ui(() => session.Form.History.ContainsKey(view) || session.Form.Messages.ContainsKey(view)
                        || session.Form.Channels.ContainsKey(view) || session.Form.toolStrip1.Items.ContainsKey(view) || session.Views.CheckWindow(view)));
                }
            }
        }

        [Fact]
        public void ConsolePingShowsThePongAndDisconnectQuits()
        {
            using (Session session = new Session(true)) {
                Menu menu = session.Ui(() => session.Views.GetRichTextBox(Session.Server).ContextMenu);
                session.Click(menu, "Ping");
                string ping = session.Next();
                // As a real server: the PING's one parameter comes back in a PONG, while a second
                // one names a server to send the PING on to, which it does not know.
                string[] words = ping.Split(new char[] {' '}, 3);
                // A PING with a colon, or with one parameter, gets a PONG. For PING 12:00:00 the
                // split gives two words, so time is 12:00:00 and the reply is :irc.test PONG
                // irc.test :12:00:00.
                bool oneParameter = ping.StartsWith("PING :") || words.Length == 2;
                string time = ping.StartsWith("PING :") ? ping.Substring(6) : words[1];
                session.Send(oneParameter ? ":irc.test PONG irc.test :" + time : ":irc.test 402 me " + words[2] + " :No such server");
                session.WaitFor(() => session.Console().Contains("PONG") || session.Console().Contains("No such server"));
                Assert.Contains("PONG irc.test :" + time, session.Console());
                // The parameter must parse as a time within a minute of now, so the ping carries
                // the moment it was sent.
                Assert.True(Math.Abs((DateTime.Parse(time) - DateTime.Now).TotalMinutes) < 1);

                session.Click(menu, "Disconnect");
                Assert.Equal("QUIT :Leaving", session.Next());
                // IsConnected turns false as soon as QUIT is sent, before the server has closed
                // anything.
                Assert.False(session.Ui(() => session.Form.serverControl.IsConnected(Session.Server)));
                // Disposing Irc closes the connection, so the client's reader stops and reports
                // the close in the console.
                session.Irc.Dispose();
                session.WaitFor(() => session.Console().Contains("Connection closed"));
            }
        }

        [Fact]
        public void LinksOpenInTheConfiguredBrowserWhenTheyAreWebLinks()
        {
            // A fresh temporary folder keeps a file left by an earlier run out of the check.
            string folder = Path.Combine(Path.GetTempPath(), "irc-links-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string browser = Path.Combine(folder, "browser.sh");
            string opened = Path.Combine(folder, "opened.txt");
            // The script given as browser appends each link it receives as its first argument to
            // opened.txt, one line per call.
            File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" >> " + opened + "\n");
            // chmod is run and awaited so the script is executable before the first click.
            Process.Start("chmod", "+x " + browser).WaitForExit();
            try {
                // With OpenLinksDefault off, links are handed to LinksBrowser.
                using (Session session = new Session(true, true, form => { form.OpenLinksDefault = false; form.LinksBrowser = browser; })) {
                    RichTextBox box = session.Ui(() => session.Views.GetRichTextBox(Session.Server));
                    // A javascript link must not reach the browser at all.
                    session.Raise(box, "OnLinkClicked", new LinkClickedEventArgs("javascript:alert(1)"));
                    session.Raise(box, "OnLinkClicked", new LinkClickedEventArgs("www.example.org/a\"b"));
                    DateTime end = DateTime.Now.AddSeconds(10);
                    // The browser runs as a process of its own, so the test polls for up to ten
                    // seconds for the file.
                    while (!File.Exists(opened) && DateTime.Now < end) {
                        System.Threading.Thread.Sleep(50);
                    }
                    // The short extra wait gives any second, unwanted call time to add its line
                    // before the whole file is compared.
                    System.Threading.Thread.Sleep(200);
                    Assert.Equal("http://www.example.org/a%22b\n", File.ReadAllText(opened));
                }
            } finally {
                // Removes the script and its output even when an assertion has failed.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AKeyInAMessageBoxGivesTheFocusBackToTheInput()
        {
            using (Session session = new Session(true)) {
                RichTextBox box = session.Ui(() => session.Views.GetRichTextBox(Session.Server));
                TextBox input = session.Ui(() => session.Views.GetInputTextBox(Session.Server));
                // The message box must hold the focus first, so that the wait on the input proves
                // the key moved it.
                session.Ui(() => box.Focus());
                session.WaitFor(() => box.Focused);
                session.Raise(box, "OnKeyUp", new KeyEventArgs(Keys.A));
                session.WaitFor(() => input.Focused);
            }
        }

        [Fact]
        public void ClickOnAChannelNameJoinsIt()
        {
            using (Session session = new Session(true)) {
                // The colon after #other is not part of the name, as the JOIN below shows.
                session.Send(":bob!~b@h NOTICE me :come to #other: now");
                session.WaitFor(() => session.Console().Contains("#other"));
                RichTextBox box = session.Ui(() => session.Views.GetRichTextBox(Session.Server));
                // A point two characters into #other; the mouse move adds one and two pixels so it
                // lands inside that character.
                System.Drawing.Point over = session.Ui(() => box.GetPositionFromCharIndex(box.Text.IndexOf("#other") + 2));
                session.Raise(box, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, over.X + 1, over.Y + 2, 0));
                // Over a channel name the cursor becomes a hand.
                Assert.Equal(Cursors.Hand, session.Ui(() => box.Cursor));
                // The click acts on the caret position, so the caret is placed inside the name
                // before clicking.
                session.Ui(() => box.SelectionStart = box.Text.IndexOf("#other") + 2);
                session.Raise(box, "OnClick", EventArgs.Empty);
                Assert.Equal("JOIN #other", session.Next());
            }
        }
    }
}
