/*
 * Drives the main form through its View menu and its window and tab menus, and checks that every
 * view survives a change of layout. Each test starts a Session, builds channels and a query by
 * feeding server lines, then clicks menu items by their text path. It reads back window counts,
 * user lists, topics and message text through Session.Ui, which runs on the form's thread.
 * AssertViewsKept expects the exact state built by the first test, so it only fits views created
 * in that order.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace IRC.Tests
{
    public class InterfaceTests
    {
        /// <summary>
        /// View keys are the lowercased channel name, a separator and the server name, matching the
        /// key Session.Join waits on.
        /// </summary>
        const string ChanA = "#a¦localhost";
        const string ChanB = "#b¦localhost";
        /// <summary>
        /// A query view key is "!" plus the lowercased nick, then the separator and the server.
        /// </summary>
        const string Query = "!bob¦localhost";

        /// <summary>
        /// The main menu is fetched on the UI thread first, and Click then walks the path View,
        /// then the item text.
        /// </summary>
        static void ClickViewMenu(Session _Session, string _Text)
        {
            _Session.Click(_Session.Ui(() => _Session.Form.Menu), "View", _Text);
        }

        /// <summary>
        /// Checks the state built by SwitchingTabsAndWindowsKeepsEveryView: four windows (the
        /// console, #a, #b and the query), op-prefixed user lists, the topics and message text. It
        /// runs after each layout switch, so it fails if a rebuild drops a view, its contents or
        /// the selection.
        /// </summary>
        static void AssertViewsKept(Session _Session)
        {
            WindowControl views = _Session.Views;
            Assert.Equal(4, _Session.Ui(() => views.GetWindowCount()));
            Assert.Equal(new string[] {"@me", "bob"}, _Session.Users(ChanA));
            Assert.Equal(new string[] {"@me", "carol"}, _Session.Users(ChanB));
            Assert.Equal("Topic A", _Session.Ui(() => views.GetTopicTextBox(ChanA).Text));
            Assert.Equal("Topic B", _Session.Ui(() => views.GetTopicTextBox(ChanB).Text));
            // For a query, the topic box holds the user's ident@host.
            Assert.Equal("~bob@bobhost", _Session.Ui(() => views.GetTopicTextBox(Query).Text));
            Assert.Contains("<bob> in a", _Session.Text(ChanA));
            Assert.Contains("<bob> private", _Session.Text(Query));
            Assert.Contains("Welcome to the test network", _Session.Console());
            // #b was joined last, so it must still be selected after the rebuild.
            Assert.Equal(ChanB, _Session.Ui(() => views.GetSelectedWindow()));
        }

        [Fact]
        public void SwitchingTabsAndWindowsKeepsEveryView()
        {
            // Starts in tab mode, so the first toggle switches to MDI windows.
            using (Session session = new Session(true)) {
                session.Join("#a", "@me bob", "Topic A");
                session.Send(":bob!~bob@bobhost PRIVMSG #a :in a");
                session.Send(":bob!~bob@bobhost PRIVMSG me :private");
                session.Join("#b", "@me carol", "Topic B");
                // The private message opens the query asynchronously, so the test waits for it to
                // exist before switching layout.
                session.WaitFor(() => session.Views.CheckWindow(Query));

                ClickViewMenu(session, "Use Tabs");
                Assert.False(session.Form.UseTabs);
                Assert.True(session.Ui(() => session.Form.IsMdiContainer));
                AssertViewsKept(session);
                // In window mode the console title carries the current nick.
                Assert.Equal("Server - me", session.Ui(() => session.Views.GetWindowText(Session.Server)));
                // The window buttons work on the rebuilt windows.
                Control button = session.Ui(() => ((ToolStripControlHost)session.Form.toolStrip1.Items[ChanA]).Control);
                // The toolstrip button for #a is found under its view key; calling its protected
                // OnMouseClick acts as a left click and must select #a.
                session.Raise(button, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.Equal(ChanA, session.Ui(() => session.Views.GetSelectedWindow()));
                // Puts #b back as the selected view so that AssertViewsKept holds after the switch
                // back.
                session.Ui(() => session.Views.SetSelectedWindow(ChanB));

                ClickViewMenu(session, "Use Tabs");
                Assert.True(session.Form.UseTabs);
                // In tab mode the toolstrip container of window buttons is hidden.
                Assert.False(session.Ui(() => session.Form.toolStripContainer1.Visible));
                AssertViewsKept(session);
                // The console tab caption is " Server", with a leading space and no nick.
                Assert.Equal(" Server", session.Ui(() => session.Views.GetWindowText(Session.Server)));
                // The tab control is the first control in panel2; Close Tab acts on the selected
                // tab, #b, and sends PART.
                Menu tabMenu = session.Ui(() => session.Form.panel2.Controls[0].ContextMenu);
                session.Click(tabMenu, "Close Tab");
                Assert.Equal("PART #b :Closing window", session.Expect("PART"));
            }
        }

        [Fact]
        public void AChannelWhoseConsoleWasClosedBecomesATab()
        {
            using (Session session = new Session(false)) {
                session.Join("#a", "@me bob", "Topic A");
                Menu menu = session.Ui(() => session.Views.GetRichTextBox(Session.Server).ContextMenu);
                // Closing the console window sends QUIT but leaves #a's window open.
                session.Click(menu, "Close");
                Assert.Equal("QUIT :Leaving", session.Expect("QUIT"));

                // The toggle to tabs must still build a tab for #a that keeps its earlier text,
                // and toggling back must keep the view.
                ClickViewMenu(session, "Use Tabs");
                Assert.True(session.Ui(() => session.Views.CheckWindow(ChanA)));
                Assert.Contains("You have joined #a", session.Text(ChanA));
                ClickViewMenu(session, "Use Tabs");
                Assert.True(session.Ui(() => session.Views.CheckWindow(ChanA)));
            }
        }

        [Fact]
        public void ShowTopicMovesTopicsBetweenTitleAndBox()
        {
            using (Session session = new Session(false)) {
                session.Join("#a", "@me bob", "Topic A");
                session.Send(":bob!~bob@bobhost PRIVMSG me :private");
                session.WaitFor(() => session.Views.CheckWindow(Query));

                // With Show Topic off, channel titles read "name - topic", a query title reads
                // "nick - ident@host", and the topic box is hidden.
                ClickViewMenu(session, "Show Topic");
                Assert.False(session.Form.ShowTopic);
                Assert.Equal("#a - Topic A", session.Ui(() => session.Views.GetWindowText(ChanA)));
                Assert.Equal("bob - ~bob@bobhost", session.Ui(() => session.Views.GetWindowText(Query)));
                Assert.False(session.Ui(() => session.Views.GetTopicTextBox(ChanA).Visible));

                // Turning it back on restores the bare name and the visible topic box with the
                // same text.
                ClickViewMenu(session, "Show Topic");
                Assert.Equal("#a", session.Ui(() => session.Views.GetWindowText(ChanA)));
                Assert.Equal("Topic A", session.Ui(() => session.Views.GetTopicTextBox(ChanA).Text));
                Assert.True(session.Ui(() => session.Views.GetTopicTextBox(ChanA).Visible));
            }
        }

        [Fact]
        public void WindowMenuActsOnItsWindow()
        {
            using (Session session = new Session(false)) {
                session.Join("#a", "@me bob", "Topic A");
                Menu menu = session.Ui(() => ((ToolStripControlHost)session.Form.toolStrip1.Items[ChanA]).Control.ContextMenu);
                // Windows[1] is taken as #a's window, the second view after the console.
                FormWindow window = session.Ui(() => (FormWindow)session.Views.Windows[1]);

                // Minimize hides the window and Restore shows it again.
                session.Click(menu, "Minimize");
                Assert.False(session.Ui(() => window.Visible));
                session.Click(menu, "Restore");
                Assert.True(session.Ui(() => window.Visible));
                session.Click(menu, "Maximize");
                Assert.Equal(FormWindowState.Maximized, session.Ui(() => window.WindowState));
                // With only two windows, both Previous and Next from #a land on the console.
                session.Click(menu, "Previous");
                Assert.Equal(Session.Server, session.Ui(() => session.Views.ActiveWindow));
                session.Click(menu, "Next");
                Assert.Equal(Session.Server, session.Ui(() => session.Views.ActiveWindow));
                // Dock/Undock toggles MdiParent between null and the main form.
                session.Click(menu, "Dock/Undock");
                Assert.Null(session.Ui(() => window.MdiParent));
                session.Click(menu, "Dock/Undock");
                Assert.Same(session.Form, session.Ui(() => window.MdiParent));
                session.Click(menu, "Close");
                // Next reads the very next line, so Close must send this PART before anything
                // else.
                Assert.Equal("PART #a :Closing window", session.Next());
                Assert.False(session.Ui(() => session.Views.CheckWindow(ChanA)));
            }
        }
    }
}
