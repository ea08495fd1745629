/*
 * Reads the application settings, builds the main window, and on Load opens and connects the
 * configured server's console. Typed input goes from SendButton_Click through ParseOutput, which
 * either prints locally or sends raw lines through serverControl. Server lines come back through
 * ParseInput, which updates the ChannelControl entries in Channels and the nicks in UserNicks,
 * then prints through Print. Print keeps each view's last ConfMsgs lines in Messages, so
 * RestoreMessages can refill the views after Menu_UseTabs switches between tabs and MDI windows.
 * Views are keyed by name: a console by its lowercased host, a channel as "#chan¦server", a query
 * as "!nick¦server".
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace IRC
{
    /// <summary>
    /// The main window. It holds the settings and the state that WindowControl's views share,
    /// turns typed input into IRC commands (ParseOutput) and the server's lines into what the
    /// views show (ParseInput).
    /// </summary>
    public class MainForm : Form
    {
        // Settings from IRC.exe.config
        public string			Server;
        public int			Port;
        public string			Nick;
        public bool			UseTabs;
        public bool			ShowTopic;
        public string			DefaultQuitMsg;
        public bool			OpenLinksDefault;
        public string			LinksBrowser;

        // Plain defaults
        public int			ConfMsgs		= 500;
        public int			NickMaxLength		= 15;
        public string			MsgFont			= "Courier New";
        public float			MsgFontSize		= 9F;
        /// <summary>
        /// Colours are looked up by position (Print takes index 24), so inserting or removing an
        /// entry shifts every later colour.
        /// </summary>
        public ArrayList		Colors			= new ArrayList(new Color[] {
            Color.White, Color.Black, Color.Navy, Color.Green, Color.Red, Color.Maroon, Color.Purple, Color.Orange,
            Color.Yellow, Color.Lime, Color.Teal, Color.Cyan, Color.Blue, Color.Fuchsia, Color.Gray, Color.LightGray,
            Color.Black,
            Color.Black,            // 17 message text
            Color.Gray, Color.Gray, Color.Gray, Color.Gray,
            Color.White,            // 22 message background
            Color.Black,            // 23 normal caption
            Color.Red,              // 24 caption of a view with unseen lines
            Color.Gray, Color.Gray,
            Color.White,            // 27 user list background
            Color.Black,            // 28 user list text
            Color.White,            // 29 input and topic background
            Color.Black             // 30 input and topic text
        });

        public bool			InterFaceChange;
        /// <summary>
        /// Set by a Shift KeyDown in an input box.
        /// </summary>
        public bool			ShiftPressed;
        /// <summary>
        /// Position in the selected view's history while browsing with Up and Down: -1 means not
        /// browsing and 0 is the newest line.
        /// </summary>
        public int			HistPointer		= -1;
        /// <summary>
        /// The text that was in the input box when browsing began; Down past the newest line brings
        /// it back.
        /// </summary>
        public string			FirstMsg		= "";
        /// <summary>
        /// The nick from the latest 001 or own NICK on any server; OwnNick falls back to it for a
        /// server not yet in UserNicks.
        /// </summary>
        public string			UserNick;
        // Server -> our nick there
        public Hashtable		UserNicks		= new Hashtable();
        // "#chan¦server" -> ChannelControl
        public Hashtable		Channels		= new Hashtable();
        // View name -> ArrayList of sent lines
        public Hashtable		History			= new Hashtable();
        // View name -> string[ConfMsgs] of shown lines, oldest first
        public Hashtable		Messages		= new Hashtable();

        public WindowControl		windowControl;
        public ServerControl		serverControl;

        public Panel			panel1;
        public Panel			panel2;
        public ToolStripContainer	toolStripContainer1;
        public ToolStrip		toolStrip1;
        public Button			SendButton;
        private MenuItem		menuUseTabs;
        private MenuItem		menuShowTopic;
        /// <summary>
        /// Set by the first Dispose call and never cleared, so every later call is ignored.
        /// </summary>
        private bool			isClosing;

        public MainForm()
        {
            // Each setting falls back to its default when the key is missing or empty.
            this.Server			= Setting("Server", "localhost");
            // A Port setting that is not a whole number makes Int32.Parse throw, and then the form
            // cannot be built.
            this.Port			= Int32.Parse(Setting("Port", "6667"));
            this.Nick			= Setting("Nick", "ircuser");
            // Only the text "true", in any case, turns the option on; any other value, such as
            // "yes" or "1", turns it off.
            this.UseTabs		= Setting("UseTabs", "true").ToLower() == "true";
            this.ShowTopic		= Setting("ShowTopic", "true").ToLower() == "true";
            this.DefaultQuitMsg		= Setting("DefaultQuitMsg", "Leaving");
            this.OpenLinksDefault	= Setting("OpenLinksDefault", "true").ToLower() == "true";
            this.LinksBrowser		= Setting("LinksBrowser", "");

            // The controllers are created before InitializeComponent, so the panels, the tool
            // strip and SendButton are still null while their constructors run.
            this.windowControl		= new WindowControl(this);
            this.serverControl		= new ServerControl(this);
            this.InitializeComponent();
        }

        /// <summary>
        /// Whitespace-only values are not treated as empty and come back unchanged.
        /// </summary>
        private static string Setting(string _Key, string _Default)
        {
            string value = ConfigurationManager.AppSettings[_Key];
            return (value == null || value == "") ? _Default : value;
        }

        /// <summary>
        /// Builds the View menu, panel2 to fill the form, the hidden window-button strip in a
        /// 27-pixel bottom container, and panel1 with SendButton at the bottom. The fill panel is
        /// added first because WinForms docks the last-added control first. So panel1 takes the
        /// bottom edge, the container sits above it, and panel2 fills what is left.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuUseTabs			= new MenuItem("Use Tabs", new EventHandler(this.Menu_UseTabs));
            this.menuShowTopic			= new MenuItem("Show Topic", new EventHandler(this.Menu_ShowTopic));
            this.Menu				= new MainMenu(new MenuItem[] {
                                                new MenuItem("View", new MenuItem[] {this.menuUseTabs, this.menuShowTopic})
                                            });

            this.panel2				= new Panel();
            this.panel2.Name			= "panel2";
            this.panel2.Dock			= DockStyle.Fill;

            this.toolStrip1			= new ToolStrip();
            this.toolStrip1.Name		= "toolStrip1";
            this.toolStrip1.Dock		= DockStyle.Fill;
            this.toolStrip1.GripStyle		= ToolStripGripStyle.Hidden;
            this.toolStrip1.Visible		= false;
            this.toolStrip1.ItemAdded		+= new ToolStripItemEventHandler(this.ToolStrip_ItemAdded);

            // The window buttons sit in the container's own area; it is only as high as the strip.
            this.toolStripContainer1		= new ToolStripContainer();
            this.toolStripContainer1.Name	= "toolStripContainer1";
            this.toolStripContainer1.Dock	= DockStyle.Bottom;
            this.toolStripContainer1.Height	= 27;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.toolStrip1);
            this.toolStripContainer1.Visible	= false;

            this.SendButton			= new Button();
            this.SendButton.Name		= "SendButton";
            this.SendButton.Text		= "Send";
            this.SendButton.Dock		= DockStyle.Right;
            this.SendButton.TabStop		= false;
            this.SendButton.Click		+= new EventHandler(this.SendButton_Click);

            this.panel1				= new Panel();
            this.panel1.Name			= "panel1";
            this.panel1.Dock			= DockStyle.Bottom;
            this.panel1.Height			= 25;
            this.panel1.Controls.Add(this.SendButton);

            this.Controls.Add(this.panel2);
            this.Controls.Add(this.toolStripContainer1);
            this.Controls.Add(this.panel1);

            this.AcceptButton			= this.SendButton;
            this.ClientSize			= new Size(800, 560);
            this.Text				= "IRC";
            this.Load				+= new EventHandler(this.MainForm_Load);
        }

        /// <summary>
        /// Closing the last view disposes the main form from the view's Disposed handler, while
        /// disposing the main form disposes the views: the second call is left out.
        /// </summary>
        protected override void Dispose(bool _Disposing)
        {
            if (!this.isClosing) {
                // The flag is set before base.Dispose, so a call that re-enters from inside it is
                // already blocked.
                this.isClosing = true;
                base.Dispose(_Disposing);
            }
        }

        /// <summary>
        /// Mono neither sizes an AutoSize label that a ToolStripControlHost holds nor moves it
        /// with its host, so the window buttons are sized to their text and border, and placed on
        /// their hosts, here.
        /// </summary>
        private void ToolStrip_ItemAdded(object Sender, ToolStripItemEventArgs e)
        {
            // Every item added to toolStrip1 must be a ToolStripControlHost, because the cast
            // throws for any other item.
            ToolStripControlHost hostIndex = (ToolStripControlHost)e.Item;
            this.PlaceButton(hostIndex);
            // Both handlers stay attached for the host's lifetime. They place the label again
            // whenever the host moves or the label is invalidated.
            hostIndex.LocationChanged += delegate(object sender, EventArgs args) {
                this.PlaceButton(hostIndex);
            };
            hostIndex.Control.Invalidated += delegate(object sender, InvalidateEventArgs args) {
                this.PlaceButton(hostIndex);
            };
        }

        private void PlaceButton(ToolStripControlHost _Host)
        {
            Control labelIndex = _Host.Control;
            // Resizing and relaying the strip only on a mismatch makes the handlers settle: once
            // size and location match, a further call changes nothing and raises no new events.
            if (labelIndex.Size != labelIndex.PreferredSize) {
                labelIndex.Size = labelIndex.PreferredSize;
                this.toolStrip1.PerformLayout();
            }
            // The label sits at the host's left edge, centred vertically: a 19-pixel label in a
            // 25-pixel host at Y 1 goes to Y 1 + (25 - 19) / 2 = 4.
            Point location = new Point(_Host.Bounds.X, _Host.Bounds.Y + (_Host.Bounds.Height - labelIndex.Height) / 2);
            if (labelIndex.Location != location) {
                labelIndex.Location = location;
            }
        }

        /// <summary>
        /// The settings take effect here, so that they can be changed between construction and start.
        /// </summary>
        private void MainForm_Load(object Sender, EventArgs e)
        {
            this.menuUseTabs.Checked		= this.UseTabs;
            this.menuShowTopic.Checked		= this.ShowTopic;
            // The configured nick serves as ours until a 001 reply gives the nick the server
            // accepted.
            this.UserNick			= this.Nick;
            // Without tabs the form becomes the MDI container for the views and panel2 is hidden.
            if (!this.UseTabs) {
                this.IsMdiContainer		= true;
                this.panel2.Visible		= false;
            }
            // The interface is built before the first console is opened, because OpenServer adds
            // that console's view through windowControl.
            this.windowControl.InitInterface();
            this.OpenServer(this.Server, this.Port);
        }

        public ChannelControl Channel(string _Name)
        {
            // The whole key is lowercased, server part included, so entries can only be found if
            // they were stored under lowercased keys.
            return (ChannelControl)this.Channels[_Name.ToLower()];
        }

        /// <summary>
        /// Opens, or selects, the console of a server and connects to it unless it is connected.
        /// </summary>
        private void OpenServer(string _Host, int _Port)
        {
            // The console is keyed by the lowercased host, so two spellings of a host that differ
            // only in case share one console.
            string serverIndex = _Host.ToLower();
            if (!this.windowControl.CheckWindow(serverIndex)) {
                this.windowControl.AddWindow(serverIndex, serverIndex, this.UseTabs, true);
            } else {
                this.windowControl.SetSelectedWindow(serverIndex);
            }
            // A server that is already connected is only selected, not reconnected. Connect takes
            // the configured Nick, not the current UserNick.
            if (!this.serverControl.IsConnected(serverIndex)) {
                this.Print(serverIndex, "Connecting to " + _Host + ":" + _Port);
                this.serverControl.Connect(serverIndex, _Port, this.Nick);
            }
        }

        private string OwnNick(string _Server)
        {
            string nickIndex = (string)this.UserNicks[_Server];
            // Before this server's 001 reply, the last nick set on any server stands in.
            return (nickIndex != null) ? nickIndex : this.UserNick;
        }

        private ArrayList GetHistory(string _View)
        {
            // Each view gets its own history list on first use; the list grows by one entry for
            // each line sent.
            if (!this.History.ContainsKey(_View)) {
                this.History.Add(_View, new ArrayList());
            }
            return (ArrayList)this.History[_View];
        }

        /// <summary>
        /// Shows a line with a time stamp in a view and keeps it in the view's Messages buffer. A
        /// view that is not open is replaced by its server's console. A view that is not the
        /// selected one takes the caption colour of unseen lines.
        /// </summary>
        public void Print(string _View, string _Text)
        {
            // A key like "#chan¦server" falls back to its last ¦ field, the server console. A
            // console key has no ¦, so it is checked twice, and the line is dropped if that view
            // is closed too.
            if (!this.windowControl.CheckWindow(_View)) {
                string[] viewSplit = _View.Split(new char[] {'¦'});
                _View = viewSplit[viewSplit.Length - 1];
                if (!this.windowControl.CheckWindow(_View)) {
                    return;
                }
            }
            // HH is a 24-hour clock: a line printed at 3:05:09 pm reads "[15:05:09] text".
            string line = "[" + DateTime.Now.ToString("HH:mm:ss") + "] " + _Text;

            if (!this.Messages.ContainsKey(_View)) {
                // The buffer has a fixed ConfMsgs slots, all null at first, and is created on the
                // view's first line.
                this.Messages.Add(_View, new String[this.ConfMsgs]);
            }
            string[] messageIndex = (string[])this.Messages[_View];
            // Shifting every slot left by one drops the oldest line and frees the last slot,
            // keeping the buffer oldest first. With ConfMsgs 500, each print copies 499
            // references.
            Array.Copy(messageIndex, 1, messageIndex, 0, messageIndex.Length - 1);
            messageIndex[messageIndex.Length - 1] = line;

            // A view without a message box still keeps its lines in the buffer, so RestoreMessages
            // can show them later.
            RichTextBox richTextBoxIndex = this.windowControl.GetRichTextBox(_View);
            if (richTextBoxIndex != null) {
                richTextBoxIndex.AppendText(line + "\n");
                // Putting the caret at the end and scrolling to it keeps the newest line in sight.
                richTextBoxIndex.SelectionStart = richTextBoxIndex.TextLength;
                richTextBoxIndex.ScrollToCaret();
            }

            // The unseen-lines colour goes only to views other than the selected one.
            if (_View != this.windowControl.GetSelectedWindow()) {
                this.windowControl.SetWindowForeColor((Color)this.Colors[24], _View);
                this.windowControl.WindowRefresh();
            }
        }

        /// <summary>
        /// Refills every view's message box from its Messages buffer, as after an interface change.
        /// </summary>
        private void RestoreMessages()
        {
            // Views that have no buffer or no message box are left as they are, but every view's
            // channel menu is refreshed.
            for (int i = 0; i < this.windowControl.GetWindowCount(); i++) {
                string nameIndex = this.windowControl.GetWindowFromInt(i);
                RichTextBox richTextBoxIndex = this.windowControl.GetRichTextBox(nameIndex);
                string[] messageIndex = (string[])this.Messages[nameIndex];
                if (richTextBoxIndex != null && messageIndex != null) {
                    richTextBoxIndex.Clear();
                    foreach (string line in messageIndex) {
                        // Null slots are the unused front of a buffer that is not full yet; a view
                        // holding 3 lines out of 500 skips 497 slots.
                        if (line != null) {
                            richTextBoxIndex.AppendText(line + "\n");
                        }
                    }
                    richTextBoxIndex.SelectionStart = richTextBoxIndex.TextLength;
                    richTextBoxIndex.ScrollToCaret();
                }
                this.windowControl.RefreshChannelMenu(nameIndex);
            }
        }

        #region Input

        /// <summary>
        /// Enter in any view: a changed channel topic box sets the topic, and the input line is
        /// kept in the view's history and run through ParseOutput.
        /// </summary>
        private void SendButton_Click(object Sender, EventArgs e)
        {
            string viewIndex = this.windowControl.GetSelectedWindow();
            // With no selected view, Enter does nothing.
            if (viewIndex == null) {
                return;
            }
            TextBox topicIndex = this.windowControl.GetTopicTextBox(viewIndex);
            // Only channel views send a topic, and only when the box was edited since the last
            // send. Clearing Modified stops the same topic being sent again on the next Enter.
            if (topicIndex != null && topicIndex.Modified && viewIndex.StartsWith("#")) {
                string[] viewSplit = viewIndex.Split(new char[] {'¦'});
                this.serverControl.SendRaw("TOPIC " + viewSplit[0] + " :" + topicIndex.Text, viewSplit[1]);
                topicIndex.Modified = false;
            }
            TextBox inputIndex = this.windowControl.GetInputTextBox(viewIndex);
            // A blank or whitespace-only line is neither sent nor kept in history, and the box
            // keeps its text.
            if (inputIndex != null && inputIndex.Text.Trim() != "") {
                string text = inputIndex.Text;
                // The box is cleared before ParseOutput runs, and history browsing starts again
                // from the newest line.
                inputIndex.Text = "";
                this.GetHistory(viewIndex).Add(text);
                this.HistPointer = -1;
                this.FirstMsg = "";
                this.ParseOutput(text, viewIndex);
            }
            // Enter gave the focus to the button.
            if (inputIndex != null && !inputIndex.IsDisposed) {
                inputIndex.Focus();
            }
        }

        /// <summary>
        /// KeyDown in an input box. Up and Down browse the view's history, newest first; going
        /// down past the newest line brings back the line that was being typed. Shift is noted for
        /// shift-click on a window button.
        /// </summary>
        public void Input_Changed(object Sender, KeyEventArgs e)
        {
            // Sender must be a TextBox, because the handler is meant only for input boxes.
            TextBox inputIndex = (TextBox)Sender;
            if (e.KeyCode == Keys.ShiftKey) {
                this.ShiftPressed = true;
            } else if (e.KeyCode == Keys.Tab) {
                // Mono puts the tab in the box when KeyDown is not handled, before the KeyPress
                // in which WindowControl.TextBox_Pressed swallows it.
                e.Handled = true;
            } else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
                e.Handled = true;
                string viewIndex = this.windowControl.GetSelectedWindow();
                if (viewIndex == null) {
                    return;
                }
                ArrayList historyIndex = this.GetHistory(viewIndex);
                if (e.KeyCode == Keys.Up) {
                    // Up stops at the oldest line. With 3 lines, HistPointer goes 0, 1, 2 and then
                    // stays, showing entries 2, 1 and 0.
                    if (this.HistPointer + 1 < historyIndex.Count) {
                        // Starting to browse from -1 saves the unsent text first, so Down can
                        // restore it.
                        if (this.HistPointer == -1) {
                            this.FirstMsg = inputIndex.Text;
                        }
                        this.HistPointer++;
                        inputIndex.Text = (string)historyIndex[historyIndex.Count - 1 - this.HistPointer];
                    }
                } else if (this.HistPointer > 0) {
                    // Down from 2 goes to 1, then 0, then -1, which restores FirstMsg. At -1, Down
                    // does nothing.
                    this.HistPointer--;
                    inputIndex.Text = (string)historyIndex[historyIndex.Count - 1 - this.HistPointer];
                } else if (this.HistPointer == 0) {
                    this.HistPointer = -1;
                    inputIndex.Text = this.FirstMsg;
                }
                inputIndex.SelectionStart = inputIndex.TextLength;
            }
        }

        /// <summary>
        /// Runs a typed line, or a menu's command, in the context of a view. Plain text is a
        /// message to the view's channel or query; "/word args" is a command, and a word without
        /// a case of its own goes to the view's server as "WORD args".
        /// </summary>
        public void ParseOutput(string _Text, string _View)
        {
            // A view key is split on ¦. The last field is the server, so a console key of one
            // field is its own server.
            string[] viewSplit = _View.Split(new char[] {'¦'});
            string serverIndex = viewSplit[viewSplit.Length - 1];
            // The channel, or the nick of a query; null in a console.
            string targetIndex = null;
            if (viewSplit.Length == 2) {
                // A query key starts with !, which is dropped so that messages go to the nick; a
                // channel keeps its #.
                targetIndex = viewSplit[0].StartsWith("!") ? viewSplit[0].Substring(1) : viewSplit[0];
            }
            string ownNick = this.OwnNick(serverIndex);

            // Plain text needs a channel or a query view, and it is echoed locally with our own
            // nick.
            if (!_Text.StartsWith("/")) {
                if (targetIndex == null) {
                    this.Print(_View, "Not sent: the server console takes only /commands");
                } else {
                    this.serverControl.SendRaw("PRIVMSG " + targetIndex + " :" + _Text, serverIndex);
                    this.Print(_View, "<" + ownNick + "> " + _Text);
                }
                return;
            }

            // The line is split at the first space only. For example, "/kick bob spamming again"
            // gives command "kick", argument "bob spamming again", nickIndex "bob" and rest
            // "spamming again".
            string[] words = _Text.Substring(1).Split(new char[] {' '}, 2);
            string command = words[0].ToLower();
            // The argument is trimmed, so "/whois   bob " gives nickIndex "bob"; with no argument,
            // nickIndex is the empty string.
            string argument = (words.Length > 1) ? words[1].Trim() : "";
            string[] argumentSplit = argument.Split(new char[] {' '}, 2);
            string nickIndex = argumentSplit[0];
            string rest = (argumentSplit.Length > 1) ? argumentSplit[1] : "";

            switch (command) {
                case "clear":
                    // Both the box and the buffer are emptied, so RestoreMessages does not bring
                    // the cleared lines back.
                    RichTextBox richTextBoxIndex = this.windowControl.GetRichTextBox(_View);
                    if (richTextBoxIndex != null) {
                        richTextBoxIndex.Clear();
                    }
                    if (this.Messages.ContainsKey(_View)) {
                        this.Messages[_View] = new String[this.ConfMsgs];
                    }
                    return;
                case "server":
                    int portIndex = 6667;
                    // The port defaults to 6667. Anything after the host that is not a single
                    // whole number, such as "abc" or "7000 x", only prints the usage.
                    if (nickIndex == "" || (rest != "" && !Int32.TryParse(rest, out portIndex))) {
                        this.Print(_View, "Usage: /server host [port]");
                    } else {
                        this.OpenServer(nickIndex, portIndex);
                    }
                    return;
                // These commands break out to the nick handling below; every other word returns
                // from the default case.
                case "whois": case "who": case "whowas": case "kill": case "version": case "ping": case "time": case "slap":
                case "kick": case "ban": case "kickban": case "op": case "deop": case "voice": case "devoice":
                    break;
                default:
                    // The word was lowercased above and is uppercased here, so "/Join #chan key"
                    // sends "JOIN #chan key" with the argument unchanged.
                    this.serverControl.SendRaw(command.ToUpper() + ((argument != "") ? " " + argument : ""), serverIndex);
                    return;
            }

            // The commands left all act on a nick.
            if (nickIndex == "") {
                // All the remaining commands need a nick, so an empty first argument stops here
                // with a message.
                this.Print(_View, "/" + command + " needs a nick");
                return;
            }
            // CTCP requests travel inside a PRIVMSG, wrapped in \x01 bytes.
            string ctcp = "\x01";
            switch (command) {
                case "whois": case "who": case "whowas":
                    this.serverControl.SendRaw(command.ToUpper() + " " + nickIndex, serverIndex);
                    return;
                case "kill":
                    // The kill reason defaults to "Killed" when none is given.
                    this.serverControl.SendRaw("KILL " + nickIndex + " :" + ((rest != "") ? rest : "Killed"), serverIndex);
                    return;
                case "version": case "time":
                    this.serverControl.SendRaw("PRIVMSG " + nickIndex + " :" + ctcp + command.ToUpper() + ctcp, serverIndex);
                    return;
                case "ping":
                    // The PING payload is the current Unix time in whole seconds.
                    long stamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                    this.serverControl.SendRaw("PRIVMSG " + nickIndex + " :" + ctcp + "PING " + stamp + ctcp, serverIndex);
                    return;
                case "slap":
                    // Slap needs a channel or query to send to; the slapped nick does not have to
                    // be in it.
                    if (targetIndex == null) {
                        this.Print(_View, "/slap works in a channel or query");
                    } else {
                        string action = "slaps " + nickIndex + " around a bit with a large trout";
                        // The slap is sent as a CTCP ACTION to the view's target and echoed
                        // locally as "* ownnick slaps ...".
                        this.serverControl.SendRaw("PRIVMSG " + targetIndex + " :" + ctcp + "ACTION " + action + ctcp, serverIndex);
                        this.Print(_View, "* " + ownNick + " " + action);
                    }
                    return;
            }

            // The rest act on the view's channel.
            if (targetIndex == null || !targetIndex.StartsWith("#")) {
                this.Print(_View, "/" + command + " works in a channel");
                return;
            }
            switch (command) {
                case "kick":
                    // The reason is added as a trailing parameter only when one is given: "/kick
                    // bob" sends "KICK #chan bob".
                    this.serverControl.SendRaw("KICK " + targetIndex + " " + nickIndex + ((rest != "") ? " :" + rest : ""), serverIndex);
                    break;
                case "ban":
                case "kickban":
                    // The mask covers every ident and host of the nick: "/ban bob" sends "MODE
                    // #chan +b bob!*@*". Kickban then kicks without a reason.
                    this.serverControl.SendRaw("MODE " + targetIndex + " +b " + nickIndex + "!*@*", serverIndex);
                    if (command == "kickban") {
                        this.serverControl.SendRaw("KICK " + targetIndex + " " + nickIndex, serverIndex);
                    }
                    break;
                default:
                    // Only op, deop, voice and devoice reach this case, so the final -v belongs to
                    // devoice.
                    string modeIndex = (command == "op") ? "+o" : (command == "deop") ? "-o" : (command == "voice") ? "+v" : "-v";
                    this.serverControl.SendRaw("MODE " + targetIndex + " " + modeIndex + " " + nickIndex, serverIndex);
                    break;
            }
        }

        #endregion

        #region Server lines

        /// <summary>
        /// Handles one line from a server, on the UI thread.
        /// </summary>
        public void ParseInput(string _Line, string _Server)
        {
            // ":prefix COMMAND params :trailing"
            string prefix = "";
            // For example, ":bob!b@host PRIVMSG #chan :hi there" gives prefix "bob!b@host" and the
            // words PRIVMSG, #chan and "hi there".
            string rest = _Line;
            if (rest.StartsWith(":")) {
                int spaceIndex = rest.IndexOf(' ');
                // A line that holds only a prefix has no command and is dropped.
                if (spaceIndex == -1) {
                    return;
                }
                prefix = rest.Substring(1, spaceIndex - 1);
                rest = rest.Substring(spaceIndex + 1);
            }
            ArrayList parameterList = new ArrayList();
            while (rest != "") {
                int spaceIndex = rest.IndexOf(' ');
                // A word starting with : takes the rest of the line, spaces included, and so does
                // the last word.
                if (rest.StartsWith(":") || spaceIndex == -1) {
                    parameterList.Add(rest.StartsWith(":") ? rest.Substring(1) : rest);
                    break;
                }
                // spaceIndex 0 means a doubled space, so the empty word is skipped instead of
                // added.
                if (spaceIndex > 0) {
                    parameterList.Add(rest.Substring(0, spaceIndex));
                }
                rest = rest.Substring(spaceIndex + 1);
            }
            // An empty line, or one that holds only a prefix and a space, has no command and is
            // ignored.
            if (parameterList.Count == 0) {
                return;
            }
            string command = ((string)parameterList[0]).ToUpper();
            parameterList.RemoveAt(0);
            // p holds the words after the command, so p[0] is a command's target or the nick in
            // front of a numeric reply.
            string[] p = (string[])parameterList.ToArray(typeof(string));

            string nick = prefix;
            string identHost = "";
            // A prefix without ! is kept whole as nick with an empty identHost. The message
            // handling below treats an empty identHost as a server.
            int k = prefix.IndexOf('!');
            if (k > -1) {
                nick = prefix.Substring(0, k);
                identHost = prefix.Substring(k + 1);
            }
            // Our own nick on this server is compared case-insensitively.
            bool own = nick.ToLower() == this.OwnNick(_Server).ToLower();
            // The channel's view and state, for lines that name a channel: first in a command,
            // after our nick in a reply, and after the "=" of a names reply.
            int channelPos = !Char.IsDigit(command[0]) ? 0 : (command == "353") ? 2 : 1;
            // For ":srv 353 me = #Chan :@a b", channelPos is 2 and view is "#chan¦" plus the
            // server. A channel missing from Channels leaves channelIndex null but view set.
            string view = null;
            ChannelControl channelIndex = null;
            // Only names starting with # count, so messages to our nick leave view null.
            if (p.Length > channelPos && p[channelPos].StartsWith("#")) {
                view = p[channelPos].ToLower() + "¦" + _Server;
                channelIndex = this.Channel(view);
            }

            switch (command) {
                case "001":
                    // The first parameter of 001 is the nick the server accepted. It becomes ours
                    // on this server and the fallback for servers without their own 001.
                    this.UserNick = p[0];
                    this.UserNicks[_Server] = p[0];
                    if (!this.UseTabs) {
                        if (!this.windowControl.IsActive(_Server)) {
                            this.windowControl.ToggleConnected(_Server);
                        }
                        this.windowControl.SetWindowText(_Server, "Server - " + p[0], false);
                    }
                    // break, not return, lets the welcome text show in the console as well.
                    break;
                case "JOIN":
                    // Our own JOIN opens the view if needed, then asks for the channel's modes and
                    // WHO list, whose 324 and 352 replies fill in the channel state.
                    if (own) {
                        if (!this.windowControl.CheckWindow(view)) {
                            this.windowControl.AddWindow(p[0], _Server, this.UseTabs, true);
                        }
                        if (!this.UseTabs && !this.windowControl.IsActive(view)) {
                            this.windowControl.ToggleConnected(view);
                        }
                        this.Print(view, "You have joined " + p[0]);
                        this.serverControl.SendRaw("MODE " + p[0], _Server);
                        this.serverControl.SendRaw("WHO " + p[0], _Server);
                    } else if (channelIndex != null) {
                        // Someone else's JOIN adds them without a mode and records their ident and
                        // host from the prefix.
                        ChannelControl.User userIndex = channelIndex.AddUser(nick);
                        this.SetIdentHost(userIndex, identHost);
                        this.Print(view, "* " + nick + " (" + identHost + ") has joined " + p[0]);
                    }
                    return;
                case "353":
                    // ":server 353 me = #chan :@op +voiced nick"
                    if (channelIndex != null && p.Length > 3) {
                        // Empty entries from doubled spaces are dropped, and AddUser reads each
                        // name's mode prefix.
                        foreach (string nameIndex in p[3].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries)) {
                            channelIndex.AddUser(nameIndex);
                        }
                    }
                    // The state replies break rather than return, so after the channel is updated
                    // their text also shows in the console.
                    break;
                case "352":
                    // ":server 352 me #chan ident host server nick flags :hops realname"
                    if (channelIndex != null && p.Length > 5 && channelIndex.Users.ContainsKey(p[5].ToLower())) {
                        // p[5] is the nick, and p[2] and p[3] are the ident and host. A nick that
                        // is not already in the channel is left out, not added.
                        this.SetIdentHost((ChannelControl.User)channelIndex.Users[p[5].ToLower()], p[2] + "@" + p[3]);
                    }
                    break;
                case "332":
                    // ":server 332 me #chan :topic"
                    if (channelIndex != null && p.Length > 2) {
                        channelIndex.Topic = p[2];
                    }
                    break;
                case "324":
                    // ":server 324 me #chan +modes args"
                    if (channelIndex != null && p.Length > 2) {
                        // The mode arguments start at p[3], just after the mode string.
                        channelIndex.SetModes(p[2], p, 3, true);
                        this.windowControl.RefreshChannelMenu(view);
                    }
                    break;
                case "TOPIC":
                    if (channelIndex != null && p.Length > 1) {
                        // A TOPIC for a known channel updates it and prints in its view. Otherwise
                        // it breaks out to the console.
                        channelIndex.Topic = p[1];
                        this.Print(view, "* " + nick + " changes the topic to: " + p[1]);
                        return;
                    }
                    break;
                case "MODE":
                    if (channelIndex != null && p.Length > 1) {
                        // After "MODE #chan +o-v a b", the modes come from p[1] and the arguments
                        // from p[2], and the view shows "sets mode +o-v a b".
                        channelIndex.SetModes(p[1], p, 2, false);
                        this.windowControl.RefreshChannelMenu(view);
                        this.Print(view, "* " + nick + " sets mode " + String.Join(" ", p, 1, p.Length - 1));
                        return;
                    }
                    break;
                case "PART":
                case "KICK":
                    if (channelIndex == null) {
                        break;
                    }
                    // PART names the leaving nick in the prefix, KICK as its second parameter.
                    string leaving = (command == "KICK" && p.Length > 1) ? p[1] : nick;
                    // The reason is the last word when one follows the channel (PART) or the
                    // kicked nick (KICK): "KICK #c bob :spam" gives " (spam)".
                    string reason = (p.Length > ((command == "KICK") ? 2 : 1)) ? " (" + p[p.Length - 1] + ")" : "";
                    this.Print(view, "* " + leaving + ((command == "KICK") ? " was kicked by " + nick : " has left " + p[0]) + reason);
                    // When we are the one leaving, MDI mode marks the view inactive and keeps its
                    // user list, while tab mode empties the list. Any other user is only removed.
                    if (leaving.ToLower() == this.OwnNick(_Server).ToLower()) {
                        if (!this.UseTabs) {
                            if (this.windowControl.IsActive(view)) {
                                this.windowControl.ToggleConnected(view);
                            }
                        } else {
                            channelIndex.ClearUsers();
                        }
                    } else {
                        channelIndex.RemoveUser(leaving);
                    }
                    return;
                case "QUIT":
                    // QUIT names no channel, so each channel of this server that holds the nick
                    // loses it and shows the quit.
                    foreach (ChannelControl quitChannel in this.ServerChannels(_Server)) {
                        if (quitChannel.Users.ContainsKey(nick.ToLower())) {
                            quitChannel.RemoveUser(nick);
                            this.Print(quitChannel.Name + "¦" + _Server, "* " + nick + " has quit" + ((p.Length > 0) ? " (" + p[0] + ")" : ""));
                        }
                    }
                    return;
                case "NICK":
                    // The new nick is the first parameter.
                    string newNick = p[0];
                    if (own) {
                        this.UserNick = newNick;
                        this.UserNicks[_Server] = newNick;
                        if (!this.UseTabs) {
                            this.windowControl.SetWindowText(_Server, "Server - " + newNick, false);
                        }
                        this.Print(_Server, "You are now known as " + newNick);
                    }
                    // Each channel of the server that holds the old nick renames it, keeping its
                    // modes and prefix.
                    foreach (ChannelControl nickChannel in this.ServerChannels(_Server)) {
                        if (nickChannel.Users.ContainsKey(nick.ToLower())) {
                            nickChannel.RenameUser(nick, newNick);
                            this.Print(nickChannel.Name + "¦" + _Server, "* " + nick + " is now known as " + newNick);
                        }
                    }
                    // An open query with the old nick moves to the new key: for bob becoming Rob,
                    // "!bob¦srv" becomes "!rob¦srv".
                    string queryIndex = "!" + nick.ToLower() + "¦" + _Server;
                    if (this.windowControl.CheckWindow(queryIndex)) {
                        string newQuery = "!" + newNick.ToLower() + "¦" + _Server;
                        // A title that holds the subtitle ("nick - ident@host") keeps it.
                        string titleIndex = this.windowControl.GetWindowText(queryIndex).Trim();
                        // k now marks " - " in the title. A title "bob - b@host" gives k 3, so " -
                        // b@host" is kept after the new nick.
                        k = titleIndex.IndexOf(" - ");
                        this.windowControl.SetWindowName(queryIndex, newQuery);
                        // In tab mode SetWindowName renames only the page, so the buffers follow here.
                        if (this.UseTabs && newQuery != queryIndex) {
                            this.Messages[newQuery] = this.Messages[queryIndex];
                            this.Messages.Remove(queryIndex);
                            this.History[newQuery] = this.History[queryIndex];
                            this.History.Remove(queryIndex);
                        }
                        this.windowControl.SetWindowText(newQuery, newNick + ((k > -1) ? titleIndex.Substring(k) : ""), true);
                        this.Print(newQuery, "* " + nick + " is now known as " + newNick);
                    }
                    return;
                case "PRIVMSG":
                case "NOTICE":
                    if (p.Length < 2) {
                        break;
                    }
                    string text = p[1];
                    string ctcp = null;
                    // A text that is a single \x01 is not treated as CTCP. Otherwise \x01 bytes
                    // are trimmed from both ends, so "\x01VERSION\x01" gives "VERSION".
                    if (text.Length > 1 && text.StartsWith("\x01")) {
                        ctcp = text.Trim(new char[] {'\x01'});
                    }
                    // ACTION shows as an emote and other CTCP as a bracketed line. Plain notices
                    // show as -nick- and messages as <nick>.
                    if (ctcp != null && ctcp.StartsWith("ACTION ")) {
                        text = "* " + nick + " " + ctcp.Substring(7);
                    } else if (ctcp != null) {
                        text = "[" + nick + "] CTCP " + ((command == "NOTICE") ? "reply " : "") + ctcp;
                    } else {
                        text = ((command == "NOTICE") ? "-" + nick + "- " : "<" + nick + "> ") + text;
                    }
                    if (view != null) {
                        // Anything sent to a channel shows in that channel's view, even when the
                        // channel is not in Channels.
                        this.Print(view, text);
                        return;
                    }
                    if (identHost == "") {
                        // A server notice
                        break;
                    }
                    // Query keys use the lowercased nick, as the NICK handling does.
                    string queryView = "!" + nick.ToLower() + "¦" + _Server;
                    // A message opens the query; a notice or CTCP request shows there only if it is open.
                    if (command == "PRIVMSG" && (ctcp == null || ctcp.StartsWith("ACTION ")) && !this.windowControl.CheckWindow(queryView)) {
                        string selectedView = this.windowControl.GetSelectedWindow();
                        this.windowControl.AddWindow("!" + nick, _Server, this.UseTabs, false);
                        // Mono keeps the selected index, not the selected page, when a tab is
                        // inserted before it, so the view that had the focus is selected again.
                        if (this.UseTabs && selectedView != null) {
                            this.windowControl.SetSelectedWindow(selectedView);
                        }
                        // In MDI mode without topic boxes, ident and host go into the title as
                        // "nick - ident@host", the form the NICK handling keeps; otherwise they
                        // fill the topic box.
                        if (!this.UseTabs && this.ShowTopic == false) {
                            this.windowControl.SetWindowText(queryView, nick + " - " + identHost, false);
                        } else {
                            TextBox topicIndex = this.windowControl.GetTopicTextBox(queryView);
                            if (topicIndex != null) {
                                topicIndex.Text = identHost;
                            }
                        }
                    }
                    // When the query is not open, Print falls back to the server console, so
                    // notices and CTCP requests from users show there.
                    this.Print(queryView, text);
                    return;
            }

            // Everything else shows in the console: replies without our nick in front.
            if (Char.IsDigit(command[0]) && p.Length > 1) {
                this.Print(_Server, String.Join(" ", p, 1, p.Length - 1));
            } else {
                this.Print(_Server, _Line);
            }
        }

        private void SetIdentHost(ChannelControl.User _User, string _IdentHost)
        {
            int k = _IdentHost.IndexOf('@');
            // An identHost without @ leaves the user's ident and host unchanged.
            if (k > -1) {
                _User.Ident	= _IdentHost.Substring(0, k);
                _User.Host	= _IdentHost.Substring(k + 1);
            }
        }

        private ArrayList ServerChannels(string _Server)
        {
            ArrayList channelList = new ArrayList();
            foreach (ChannelControl channelIndex in this.Channels.Values) {
                // Server names are compared exactly, so a channel only matches when its Server is
                // stored in the same case as the name passed in.
                if (channelIndex.Server == _Server) {
                    channelList.Add(channelIndex);
                }
            }
            return channelList;
        }

        /// <summary>
        /// The connection to a server has ended, or could not be made.
        /// </summary>
        public void ConnectionClosed(string _Server, string _Reason)
        {
            // _Reason is appended directly after "Connection closed", so it must carry its own
            // separator, such as ": timeout".
            this.Print(_Server, "Connection closed" + _Reason);
            // Only MDI mode tracks whether views are active. Tab mode only prints the message.
            if (!this.UseTabs) {
                for (int i = 0; i < this.windowControl.GetWindowCount(); i++) {
                    string nameIndex = this.windowControl.GetWindowFromInt(i);
                    // The console and every channel or query of this server that is still active
                    // are toggled off.
                    if ((nameIndex == _Server || nameIndex.EndsWith("¦" + _Server)) && this.windowControl.IsActive(i)) {
                        this.windowControl.ToggleConnected(nameIndex);
                    }
                }
            }
        }

        #endregion

        #region Menu

        private void Menu_UseTabs(object Sender, EventArgs e)
        {
            bool useTabs = !this.UseTabs;
            // The window buttons are sized only while they are visible.
            this.toolStripContainer1.Visible = !useTabs;
            // ChangeInterface reads the old views through the current mode, so UseTabs may change
            // only after it.
            this.windowControl.ChangeInterface(useTabs);
            this.UseTabs = useTabs;
            this.menuUseTabs.Checked = useTabs;
            if (!useTabs && this.ShowTopic == false) {
                // Going back to MDI windows while topics are hidden converts the topic boxes in
                // the same way Menu_ShowTopic does.
                this.windowControl.ConvertTopic(false);
            }
            // The views were rebuilt, so their text comes back from the Messages buffers, and the
            // selected view is selected again.
            this.RestoreMessages();
            this.windowControl.SetSelectedWindow(this.windowControl.GetSelectedWindow());
        }

        private void Menu_ShowTopic(object Sender, EventArgs e)
        {
            this.ShowTopic = !this.ShowTopic;
            this.menuShowTopic.Checked = this.ShowTopic;
            // Tabs always show the topic box.
            if (!this.UseTabs) {
                this.windowControl.ConvertTopic(this.ShowTopic);
            }
        }

        #endregion
    }
}
