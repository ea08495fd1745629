/*
 * Manages the chat views of an IRC client (one per server console, channel and private query) and
 * shows them either as pages of one owner-drawn TabControl or as MDI child FormWindows, each with
 * a label button on mainForm.toolStrip1. Each view has a key: the lower-cased server name for a
 * console, "#channel¦server" for a channel and "!nick¦server" for a query. That key names the tab
 * page or form, its strip button and its entries in mainForm's History, Messages and Channels
 * tables. AddWindow builds every view's controls in a fixed order, and the Get accessors find them
 * again by position. Nearly every public method branches on mainForm.UseTabs and reads either
 * tabControl or the Windows list, so only the structure for the current mode may be used;
 * ChangeInterface rebuilds all views in the other mode while mainForm.InterFaceChange keeps the
 * close and focus handlers idle. The event handlers turn clicks and menu choices into raw IRC
 * commands or slash commands passed back to mainForm.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.IO;

namespace IRC
{
    /// <summary>
    /// Holds only the live controls and the current-window name. Message buffers, input history,
    /// channel state, colours, fonts and the UseTabs mode all live on mainForm and are read again
    /// on every call, so changing a setting there takes effect on the next call here.
    /// </summary>
    public class WindowControl
    {
        /// <summary>
        /// Owner form. It supplies the UseTabs and ShowTopic flags, the colour table, fonts, the
        /// shared History, Messages, Channels and UserNicks dictionaries and the serverControl
        /// connection object, and it hosts panel2 and toolStrip1.
        /// </summary>
        private MainForm            mainForm;
        /// <summary>
        /// Exists only in tab mode. InitTabs creates it, and ChangeInterface disposes it and sets
        /// it to null when switching to windows. The tab branches of the accessors dereference it
        /// without a null check (GetWindowCount is the one exception), so they may run only after
        /// InitTabs.
        /// </summary>
        private TabControl          tabControl;
        /// <summary>
        /// Set by InitInterface once the first interface is built; nothing in this class clears it
        /// again.
        /// </summary>
        public bool			isLoaded;
        /// <summary>
        /// Key of the focused form in window mode; tab mode reads tabControl.SelectedTab instead.
        /// It stays null until a form is activated or selected, or until GetSelectedWindow fills it
        /// with the first form's key.
        /// </summary>
        public string			ActiveWindow;
        /// <summary>
        /// The FormWindow objects in window mode, kept in the same order as their label buttons on
        /// toolStrip1, because the index-based colour methods and the Next/Previous handlers use
        /// one position for both lists. Set to null after a switch to tabs, so every list-based
        /// method needs window mode.
        /// </summary>
        public ArrayList			Windows = new ArrayList();


        /// <summary>
        /// Builds no controls; InitInterface must run before any view is added, or tabControl and
        /// the strip will be missing.
        /// </summary>
        public WindowControl(MainForm _mainForm)
        {
            // Set reference to mainForm class
            this.mainForm	= _mainForm;
        }

        /// <summary>
        /// Set up the interface with TabControls or Windows based on UseTabs value.
        /// </summary>
        public void InitInterface()
        {
            // The mode is read from mainForm once here; later switches go through ChangeInterface,
            // which calls InitTabs and InitWindows again itself.
            if (mainForm.UseTabs)
            {
                InitTabs();
            }
            else
            {
                InitWindows();
            }
            // Neither init method adds a view, so at this point the interface exists but holds no
            // console, channel or query yet.
            this.isLoaded = true;
        }

        /// <summary>
        /// Creates a new TabControl each time it runs and overwrites the field, so the previous
        /// control must already be disposed; ChangeInterface does that when it moves to windows,
        /// before any later call here.
        /// </summary>
        public void InitTabs()
        {
            // Called by InitInterface() and ChangeInterface()

            // Initialize the thingy
            MenuItem closeToolStripMenuItem = new MenuItem();
            closeToolStripMenuItem.Name	= "toolStripMenuItem";
            closeToolStripMenuItem.Text	= "Close Tab";
            // CloseTab acts on the currently selected tab, not on the tab the right-click landed
            // on.
            closeToolStripMenuItem.Click += new EventHandler(CloseTab);

            ContextMenu contextMenuStrip    = new ContextMenu(new MenuItem[] {closeToolStripMenuItem});
            contextMenuStrip.Name	    = "contextMenuStrip";

            // The size and location are placeholders; Dock = Fill stretches the control over
            // panel2.
            this.tabControl                 = new System.Windows.Forms.TabControl();
            this.tabControl.Dock            = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location        = new System.Drawing.Point(0, 0);
            this.tabControl.Name            = "tabControl";
            this.tabControl.SelectedIndex   = 0;
            this.tabControl.Size            = new System.Drawing.Size(281, 166);
            this.tabControl.TabStop         = false;
            // Switching tabs runs ChangeFocus, which resets the tab's colour to the normal one and
            // puts the caret in that page's input box.
            this.tabControl.SelectedIndexChanged += new EventHandler(ChangeFocus);
            // In OwnerDrawFixed mode the control paints no captions itself. TabControl_DrawItem
            // draws each caption in its page's ForeColor, which is the only way the colours set by
            // SetWindowForeColor become visible.
            this.tabControl.DrawMode        = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabControl.DrawItem        += new DrawItemEventHandler(TabControl_DrawItem);
            this.tabControl.ContextMenu     = contextMenuStrip;
            // panel2 is the container for tab mode; ChangeInterface shows it, hides it and clears
            // its controls when switching modes.
            this.mainForm.panel2.Controls.Add(tabControl);

        }

        /// <summary>
        /// Only reveals the strip that holds the window buttons; AddWindow adds one label per form.
        /// mainForm.IsMdiContainer is not set here but in ChangeInterface.
        /// </summary>
        public void InitWindows()
        {
            // Called by InitInterface() and ChangeInterface()
            mainForm.toolStripContainer1.Visible   = true;
            mainForm.toolStrip1.Visible 	       = true;
        }

        public void ChangeInterface(bool _UseTabs)
        {
            // Rebuild the interface as tabs or as windows, carrying over
            // the open server, channel and query views with their users and topics.

            mainForm.InterFaceChange = true;

            // Per-view scratch variables. Each pass of both loops resets them to empty at the end,
            // so a value left over from one view never leaks into the test for the next.
            string[] name;
            string viewIndex      = "";
            string serverIndex    = "";
            string elementIndex   = "";
            string activeWindow   = "";
            string titleIndex     = "";
            int k                 = -1;

            FormWindow windowIndex;

            // The direction comes from the argument. mainForm.UseTabs is not changed here, yet
            // GetTopicTextBox and the other accessors called below still branch on it, so they
            // read whichever structure that flag currently selects.
            if (_UseTabs == true)
            {
                // The tab control has to exist before AddWindow is called with _UseTabs true,
                // because AddWindow inserts its pages straight into it.
                this.InitTabs();

                // The key to select at the end. Without an ActiveWindow the first form's name is
                // used, and that read needs at least one form in Windows.
                if (this.ActiveWindow == null) {
                    windowIndex = (FormWindow)this.Windows[0];
                    activeWindow = windowIndex.Name;
                } else {
                    activeWindow = this.ActiveWindow;
                }

                for (int i = 0; i < Windows.Count; i++)
                {
                    windowIndex = (FormWindow)Windows[i];
                    // Channel and query forms are rebuilt from their title, not from their key,
                    // because the first part of the key is lower-cased while the title keeps the
                    // spelling the user saw; the server part is then taken from the key.
                    if ((windowIndex.Name.StartsWith("#")) || (windowIndex.Name.StartsWith("!")))
                    {
                        // A well-formed key splits on ¦ into exactly two parts, e.g. "#chan¦srv"
                        // gives "#chan" and "srv". Any other shape clears both indexes, so that
                        // form is skipped below.
                        name = windowIndex.Name.Split(new char[] { '¦' });
                        if (name.Length == 2)
                        {
                            if (windowIndex.Name.StartsWith("#"))
                            {
                                // With ShowTopic off, TopicChanged writes the title as "name -
                                // topic", so only the text before the first " - " is the channel
                                // name; e.g. "#Chan - hello all" gives "#Chan". With ShowTopic on,
                                // the title holds the name alone.
                                if (this.mainForm.ShowTopic == false)
                                {
                                    k = windowIndex.Text.IndexOf(" - ");
                                    if (k > -1)
                                    {
                                        elementIndex = windowIndex.Text.Substring(0, k);
                                    }
                                    else
                                    {
                                        elementIndex = windowIndex.Text.Trim();
                                    }
                                }
                                else
                                {
                                    elementIndex = windowIndex.Text.Trim();
                                }
                            }
                            else
                            {
                                // Queries use the same title rule and put back the "!" prefix,
                                // which AddWindow strips when it sets the caption.
                                if (this.mainForm.ShowTopic == false)
                                {
                                    k = windowIndex.Text.IndexOf(" - ");
                                    if (k > -1)
                                    {
                                        elementIndex = "!" + windowIndex.Text.Substring(0, k);
                                    }
                                    else
                                    {
                                        elementIndex = "!" + windowIndex.Text.Trim();
                                    }
                                }
                                else
                                {
                                    elementIndex = "!" + windowIndex.Text.Trim();
                                }
                            }
                            serverIndex = name[1];
                        }
                        else
                        {
                            elementIndex	= "";
                            serverIndex	= "";
                        }
                    }
                    else
                    {
                        // Server console: the key serves as both element and server, so AddWindow
                        // will treat it as a console. titleIndex keeps the title up to " - " (the
                        // part ChangeInterface's window branch adds from UserNicks) to use as the
                        // tab caption.
                        k = windowIndex.Text.IndexOf(" - ");
                        if (k > -1)
                        {
                            titleIndex	= windowIndex.Text.Substring(0, k);
                        }
                        else
                        {
                            titleIndex	= windowIndex.Text.Trim();
                        }
                        elementIndex	= windowIndex.Name;
                        serverIndex	= windowIndex.Name;
                    }

                    // Both indexes are empty only when a channel or query key did not split into
                    // two parts; that view does not reach the new layout.
                    if (elementIndex != "" && serverIndex != "")
                    {
                        // AddWindow finds the History, Messages and Channels entries already
                        // stored under the same key and leaves them as they are, so the new tab
                        // shows the same buffers and the same ChannelControl.
                        AddWindow(elementIndex, serverIndex, true, true);

                        if (windowIndex.Name.StartsWith("#")) {
                            ChannelControl channelIndex = mainForm.Channel(windowIndex.Name);
                            if (channelIndex != null) {
                                // The new page carries the same key as the old form, so it is
                                // found by name. Controls[0] is the split container that AddWindow
                                // adds first, and its Panel2 holds the nick list only for
                                // channels.
                                if ((tabControl.TabPages.ContainsKey(windowIndex.Name)) && tabControl.TabPages[windowIndex.Name].Controls.Count > 0) {
                                    SplitContainer splitContainerIndex = (SplitContainer)tabControl.TabPages[windowIndex.Name].Controls[0];
                                    if (splitContainerIndex.Panel2.Controls.Count > 0) {
                                        ListBox listBoxIndex = (ListBox)splitContainerIndex.Panel2.Controls[0];

                                        // The freshly built list box is empty, so the nicks are
                                        // reloaded from the channel's Users table; the list box
                                        // sorts them as they are added.
                                        foreach(string key in channelIndex.Users.Keys) {
                                            ChannelControl.User userIndex = (ChannelControl.User)channelIndex.Users[key];
                                            if (userIndex != null) {
                                                listBoxIndex.Items.Add(userIndex.ChannelNick);
                                            }
                                            userIndex = null;
                                        }
                                        listBoxIndex = null;
                                    }
                                    splitContainerIndex = null;
                                }

                                // Controls[2] is the topic box, which only non-console views have;
                                // the current topic is copied from the ChannelControl.
                                if ((tabControl.TabPages.ContainsKey(windowIndex.Name)) && tabControl.TabPages[windowIndex.Name].Controls.Count > 2) {
                                    TextBox topicTextBoxIndex = (TextBox)tabControl.TabPages[windowIndex.Name].Controls[2];
                                    if (topicTextBoxIndex != null) {
                                        topicTextBoxIndex.Text	= channelIndex.Topic;
                                    }
                                    topicTextBoxIndex = null;
                                }
                            }
                        } else if (windowIndex.Name.StartsWith("!")) {
                            // For a query the topic box holds ident@host. If the old form's box
                            // has text it is copied; otherwise the text after " - " in the old
                            // title is used, since with ShowTopic off that is where the text was
                            // kept.
                            TextBox oldTopicTextBox = this.GetTopicTextBox(windowIndex.Name);
                            if (oldTopicTextBox != null && oldTopicTextBox.Text != "") {
                                if ((tabControl.TabPages.ContainsKey(windowIndex.Name)) && tabControl.TabPages[windowIndex.Name].Controls.Count > 2) {
                                    TextBox topicTextBoxIndex = (TextBox)tabControl.TabPages[windowIndex.Name].Controls[2];
                                    if (topicTextBoxIndex != null) {
                                        topicTextBoxIndex.Text	= oldTopicTextBox.Text;
                                    }
                                    topicTextBoxIndex = null;
					                
                                }
					                        
                            } else {
                                // Example: title "bob - ident@host" gives k = 3, and Substring(k +
                                // 3) yields "ident@host" for the new topic box.
                                k = windowIndex.Text.IndexOf(" - ");
                                if (k > -1) {
                                    if ((tabControl.TabPages.ContainsKey(windowIndex.Name)) && tabControl.TabPages[windowIndex.Name].Controls.Count > 2) {
                                        TextBox topicTextBoxIndex = (TextBox)tabControl.TabPages[windowIndex.Name].Controls[2];
                                        if (topicTextBoxIndex != null) {
                                            topicTextBoxIndex.Text	= windowIndex.Text.Substring(k + 3);
                                        }
                                        topicTextBoxIndex = null;
                                    }
                                }						        
                            }
                            oldTopicTextBox = null;
                        } else if (titleIndex != "") {
                            if ( (tabControl.TabPages.ContainsKey(windowIndex.Name)) ) {
                                tabControl.TabPages[windowIndex.Name].Text = " " + titleIndex;
                            }
                        }

                    }
                    windowIndex = null;

                    // Reset before the next form, so a form that fails the key check sees empty
                    // values and is skipped.
                    elementIndex    = "";
                    serverIndex     = "";
                    viewIndex       = "";
                    titleIndex      = "";
                }

                // Disposing each old form raises its Disposed event, but CloseWindow returns at
                // once while InterFaceChange is true. So no PART or disconnect is sent, and
                // History, Messages and Channels keep their entries for the new tabs.
                for (int i=0; i<Windows.Count; i++) {
                    windowIndex = (FormWindow)Windows[i];
                    if (windowIndex != null) {
                        windowIndex.Dispose();
                    }
                    windowIndex = null;
                }

                // Copying the items into an array gives a fixed list to walk while the live
                // collection changes under Dispose; each host is then looked up again by its name
                // before it is disposed.
                ToolStripItem[] toolStripItemIndex = new ToolStripItem[mainForm.toolStrip1.Items.Count];
                mainForm.toolStrip1.Items.CopyTo(toolStripItemIndex, 0);
                for (int i=0; i<toolStripItemIndex.Length; i++)
                {
                    ToolStripControlHost toolStripItem = (ToolStripControlHost)mainForm.toolStrip1.Items[toolStripItemIndex[i].Name];
                    if (toolStripItem != null) {
                        toolStripItem.Dispose();
                    }
                    toolStripItem = null;
                }
                toolStripItemIndex = null;

                // With the strip hidden and MDI turned off, panel2 holding the tab control becomes
                // the only view area.
                mainForm.toolStrip1.Visible = false;

                mainForm.IsMdiContainer	= false;
                mainForm.panel2.Visible	= true;

                // Windows is emptied and then set to null; only the window branch below creates a
                // new list, so no list-based method may run while tabs are in use.
                this.Windows.Clear();
                this.Windows = null;

                // Select the remembered view if a page with that key was created; otherwise the
                // tab control keeps whatever page the last AddWindow call with focus selected.
                if (activeWindow != "" && tabControl.TabPages.ContainsKey(activeWindow))
                {
                    tabControl.SelectedTab = tabControl.TabPages[activeWindow];
                }
            }
            else
            {
                // A new list is required because tab mode leaves Windows null.
                Windows = new ArrayList();
                this.InitWindows();

                // AddWindow sets MdiParent = mainForm on each new form, which requires mainForm to
                // be an MDI container already, so this comes before the loop.
                mainForm.IsMdiContainer	= true;

                // Read before the loop. AddWindow with _UseTabs false does not touch the tab
                // control, but a selected tab must exist here or the read fails.
                activeWindow            = tabControl.SelectedTab.Name;

                for (int i = 0; i < tabControl.TabCount; i++)
                {
                    // The page's name is its view key. Captions carry a leading space, which the
                    // Trim calls below remove.
                    viewIndex = tabControl.TabPages[i].Name;
                    if ((viewIndex.StartsWith("#")) || (viewIndex.StartsWith("!")))
                    {
                        name = viewIndex.Split(new char[] { '¦' });
                        if (name.Length == 2)
                        {
                            if (viewIndex.StartsWith("#"))
                            {
                                // The channel name comes from the caption, e.g. " #Chan" becomes
                                // "#Chan", so the new form's title keeps the user's spelling while
                                // AddWindow lower-cases the key.
                                elementIndex = tabControl.TabPages[i].Text.Trim();
                            }
                            else
                            {
                                // Query captions lack the "!", so it is added back for AddWindow
                                // to recognise the view as a query.
                                elementIndex = "!" + tabControl.TabPages[i].Text.Trim();
                            }
                            serverIndex = name[1];
                        }
                        else
                        {
                            elementIndex	= "";
                            serverIndex	= "";
                        }
                    }
                    else
                    {
                        // For a console, the title is rebuilt as "caption - nick" when UserNicks
                        // holds a nick for that server; e.g. caption " Server" and nick "bob" give
                        // "Server - bob". Otherwise the trimmed caption alone is used.
                        if (mainForm.UserNicks.ContainsKey(viewIndex))
                        {
                            titleIndex	= tabControl.TabPages[i].Text.Trim() + " - " + mainForm.UserNicks[viewIndex];
                        }
                        else
                        {
                            titleIndex	= tabControl.TabPages[i].Text.Trim();
                        }
                        elementIndex	= viewIndex;
                        serverIndex	= viewIndex;
                    }

                    if (elementIndex != "" && serverIndex != "")
                    {
                        // With _UseTabs false, AddWindow builds a form and a strip label instead
                        // of a page and reuses the table entries already stored under the key.
                        this.AddWindow(elementIndex, serverIndex, false, true);

                        if (viewIndex.StartsWith("#")) {

                            // The new form is looked up in the freshly filled list; -1 means
                            // AddWindow did not register a form under this key.
                            k = this.GetArrayObjectFromString(viewIndex);
                            if (k > -1) {
                                windowIndex = (FormWindow)Windows[k];

                                ChannelControl channelIndex = mainForm.Channel(viewIndex);
                                if (channelIndex != null) {
                                    // The form's Controls[0] is its split container. Panel2 holds
                                    // the nick list only for channels, so the user copy is guarded
                                    // by the count check.
                                    if (windowIndex.Controls.Count > 0) {
                                        SplitContainer splitContainerIndex = (SplitContainer)windowIndex.Controls[0];
                                        if (splitContainerIndex.Panel2.Controls.Count > 0) {

                                            ListBox listBoxIndex = (ListBox)splitContainerIndex.Panel2.Controls[0];

                                            foreach(string key in channelIndex.Users.Keys) {
                                                ChannelControl.User userIndex = (ChannelControl.User)channelIndex.Users[key];
                                                if (userIndex != null) {
                                                    listBoxIndex.Items.Add(userIndex.ChannelNick);
                                                }
                                                userIndex = null;
                                            }

                                            listBoxIndex = null;
                                        }
                                        splitContainerIndex = null;
                                    }

                                    // The topic is copied even with ShowTopic off; AddWindow has
                                    // then made the box invisible, so the text is kept but not
                                    // shown until ConvertTopic runs.
                                    if (windowIndex.Controls.Count > 2) {
                                        TextBox topicTextBoxIndex = (TextBox)windowIndex.Controls[2];
                                        if (topicTextBoxIndex != null) {
                                            topicTextBoxIndex.Text	= channelIndex.Topic;
                                        }
                                        topicTextBoxIndex = null;
                                    }
                                }
                                windowIndex = null;
                            }

                            k = -1;

                        } else if (viewIndex.StartsWith("!")) {

                            k = this.GetArrayObjectFromString(viewIndex);
                            if (k > -1) {
                                windowIndex = (FormWindow)Windows[k];
                                if (windowIndex != null) {
                                    // GetTopicTextBox branches on mainForm.UseTabs, so this reads
                                    // either from a tab page or from the new form, depending on
                                    // that flag at this moment.
                                    TextBox oldTopicTextBox = this.GetTopicTextBox(viewIndex);
                                    if (oldTopicTextBox != null && oldTopicTextBox.Text != "") {

                                        if (windowIndex.Controls.Count > 2) {
                                            TextBox topicTextBoxIndex = (TextBox)windowIndex.Controls[2];
                                            if (topicTextBoxIndex != null) {
                                                topicTextBoxIndex.Text	= oldTopicTextBox.Text;
                                            }
                                            topicTextBoxIndex = null;
                                        }
                                    }
                                    oldTopicTextBox = null;        
                                }
                                windowIndex = null;
                            }

                            k = -1;

                        } else if (titleIndex != "") {

                            // Consoles get their rebuilt title only now, replacing the plain
                            // "Server" that AddWindow gave them.
                            k = this.GetArrayObjectFromString(viewIndex);
                            if (k > -1) {
                                windowIndex = (FormWindow)Windows[k];
                                if (windowIndex != null) {
                                    windowIndex.Text = titleIndex;
                                }
                                windowIndex = null;
                            }

                            k = -1;

                        }
                    }
                    windowIndex = null;

                    elementIndex    = "";
                    serverIndex     = "";
                    viewIndex       = "";
                    titleIndex      = "";
                }

                // The tab control is disposed only after every page has been read; panel2 is then
                // emptied so that a later InitTabs starts with a clean panel.
                mainForm.panel2.Visible = false;

                tabControl.Dispose();
                tabControl = null;
                mainForm.panel2.Controls.Clear();

                // Mark the label of the previously selected tab as current, with the same rule as
                // ChangeFocus: a Fixed3D border for the match (ignoring case), none for every
                // other label.
                if (activeWindow != "") {

                    k = this.GetArrayObjectFromString(activeWindow);
                    if (k > -1) {
                        windowIndex = (FormWindow)Windows[k];
                        if (windowIndex != null) {

                            // ActiveWindow is set directly; no form is activated here, so
                            // ChangeFocus does not run for it.
                            this.ActiveWindow	= windowIndex.Name;

                            for (int i=0; i < mainForm.toolStrip1.Items.Count; i++)
                            {
                                ToolStripControlHost toolStripControlHostIndex = (ToolStripControlHost)mainForm.toolStrip1.Items[i];
                                if (toolStripControlHostIndex != null && toolStripControlHostIndex.Control != null) {
                                    Label statusLabelIndex = (Label)toolStripControlHostIndex.Control;
                                    if (statusLabelIndex != null) {
                                        if (statusLabelIndex.Name.ToLower() == windowIndex.Name.ToLower()) {
                                            statusLabelIndex.BorderStyle = BorderStyle.Fixed3D;
                                        } else {
                                            statusLabelIndex.BorderStyle = BorderStyle.None;
                                        }
                                    }
                                    statusLabelIndex = null;
                                }
                                toolStripControlHostIndex = null;
                            }
                        }
                        windowIndex = null;
                    }
                    k = -1;

                }

            }

            // Cleared on both paths, so CloseWindow and ChangeFocus act normally again from here
            // on.
            mainForm.InterFaceChange = false;
        }

        /// <summary>
        /// Linear search of Windows by form name, ignoring case. The loop does not stop at a hit,
        /// so with duplicate names the last index wins; no match gives -1. It reads Windows and so
        /// needs window mode, where the list is not null.
        /// </summary>
        public int GetArrayObjectFromString(string _Name)
        {
            Form windowIndex;
            int returnValue	= -1;
            for (int i=0; i<this.Windows.Count; i++)
            {
                // Entries are cast to Form rather than FormWindow, so any form in the list is
                // compared by its Name.
                windowIndex      = (Form)Windows[i];
                if (windowIndex != null && windowIndex.Name.ToLower() == _Name.ToLower()) {
                    returnValue = i;
                }
            }
            return returnValue;
        }

        public void AddWindow(string _Element, string _Element2, bool _UseTabs, bool _Focus)
        {
            // Inits everything.. the entire reason there are two of everything
            FormWindow					windowIndex			= null;
            TabPage						tabPageIndex		= null;
            TextBox						tabTopicTextBox		= null;
            TextBox						tabInputTextBox		= null;
            ListBox						tabListBox			= null;
            RichTextBox					tabRichTextBox		= null;
            SplitContainer				tabSplitContainer	= null;

            // Whether this view is a console is decided below, by the element matching the server
            // name.
            bool                                        bIsConsole = false;
            // tabtip is what is show in the tab
            string                                      tabTip = _Element;
            _Element = _Element.ToLower();
            // windows are messages both by a single user, and server console messages
            // windows get added to the array
            // tabs get added to the tabcontrol
            // console messages to an overview message object
            if (_Element.StartsWith("!")) {
                // A query is captioned without its "!", e.g. "!Bob" is shown as "Bob", while the
                // key keeps the prefix.
                tabTip = tabTip.Substring(1);
            } else if (_Element.StartsWith("#")) {
                // A ChannelControl is registered under "#chan¦server" only once. Re-adding an open
                // channel keeps its users and topic and does not attach a second TopicChanged
                // handler.
                if (mainForm.Channel(_Element + "¦" + _Element2) == null) {
                    ChannelControl cc = new ChannelControl(mainForm, _Element, _Element2, tabTip);
                    cc.TopicChanged += new EventHandler(this.TopicChanged);
                    mainForm.Channels.Add(_Element + "¦" + _Element2, cc);
                }
            }

            // A view whose name equals the server name, ignoring case, is that server's console
            // and is keyed by the lower-cased name alone; e.g. element "srv" with server "SRV"
            // gives key "srv" and no ¦ part.
            if (_Element == _Element2.ToLower())
            {
                bIsConsole = true;
            }
            // New buffers are made on every call but stored only when the key is new, so reopening
            // a view keeps its earlier messages and history. The message buffer is an array of
            // mainForm.ConfMsgs strings.
            string[] tempMessages = new String[mainForm.ConfMsgs];
            ArrayList tempHistory = new ArrayList();

            if (!bIsConsole)
            {
                if (!mainForm.History.ContainsKey(_Element + "¦" + _Element2))
                {
                    mainForm.History.Add(_Element + "¦" + _Element2, tempHistory);
                }
                if (!mainForm.Messages.ContainsKey(_Element + "¦" + _Element2))
                {
                    mainForm.Messages.Add(_Element + "¦" + _Element2, tempMessages);
                }
            }
            else
            {
                if (!mainForm.History.ContainsKey(_Element))
                {
                    mainForm.History.Add(_Element, tempHistory);
                }
                if (!mainForm.Messages.ContainsKey(_Element))
                {
                    mainForm.Messages.Add(_Element, tempMessages);
                }
            }

            // Tab mode builds only the page here and leaves windowIndex null; window mode builds
            // the form instead. The shared child controls follow for both.
            if (_UseTabs)
            {
                // Initialize stuff
                MenuItem                closeMenuItem   = new MenuItem();

                closeMenuItem.Name	= "toolStripMenuItem";
                closeMenuItem.Text	= "Close Tab";
                closeMenuItem.Click	+= new EventHandler(CloseTab);

                ContextMenu contextMenuStrip = new ContextMenu(new MenuItem[] {closeMenuItem});
                contextMenuStrip.Name	           = "contextMenuStrip";

                if (!bIsConsole) {
                    // Captions start with a space; code that reads them back (ChangeInterface)
                    // removes it with Trim.
                    tabPageIndex                = new TabPage(" " + tabTip);
                    tabPageIndex.Font           = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular);
                    tabPageIndex.Name	        = _Element + "¦" + _Element2;
                } else {
                    tabPageIndex                = new TabPage(" Server");
                    tabPageIndex.Font           = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
                    tabPageIndex.Name	        = _Element;
                }
                // Colors[23] is also the colour ChangeFocus and ChangeWindow restore when a view
                // is visited, so a new tab starts in that state.
                tabPageIndex.ForeColor      = (Color)mainForm.Colors[23];
                tabPageIndex.TabStop        = false;
                tabPageIndex.Location		= new System.Drawing.Point(4, 22);
                tabPageIndex.Padding		= new System.Windows.Forms.Padding(3);
                tabPageIndex.Size			= new System.Drawing.Size(273, 161);

            }
            else
            {
    
                string nameText = "";
                string titleText	= "";

                if (!bIsConsole)
                {
                    titleText	= tabTip;
                    nameText	= _Element + "¦" + _Element2;
                }
                else
                {
                    titleText	= "Server";
                    nameText	= _Element;
                }

                // nameText becomes the form name and therefore the lookup key in Windows. titleText
                // is only the visible title.
                windowIndex                     = new FormWindow(nameText, mainForm);
                windowIndex.Text 	        = titleText;
                windowIndex.ClientSize          = new Size(500, 400);
                // Disposing the form runs CloseWindow, which sends PART or disconnects and removes
                // the view's data; Activated runs ChangeFocus.
                windowIndex.Disposed           += new EventHandler(CloseWindow);
                windowIndex.Activated          += new EventHandler(ChangeFocus);
                // The input box does not accept returns, so Enter there presses
                // mainForm.SendButton through this AcceptButton.
                windowIndex.AcceptButton        = mainForm.SendButton;
                // Form_Resize hides a minimized MDI child, so it leaves the MDI area until its
                // label or the Restore menu brings it back.
                windowIndex.Resize             += new EventHandler(Form_Resize);
            }

                // IF statement to figure out what special treatment the new containers are goin to get

                if (_Element.StartsWith("#"))
                {
                    // Channels get a context menu on the nick list. Items with a Tag run "/tag
                    // nick" on the selected entry through UserMenu_Click; e.g. Tag "kick" with the
                    // entry "@bob" sends "/kick bob".
                    MenuItem moduleMenuItemStrip1   		= new MenuItem();
                    moduleMenuItemStrip1.Name				= "MenuStrip¦" + _Element;
                    moduleMenuItemStrip1.Text				= "Open Tab";
                    // Open Tab and a double-click on the list share UserMenu_OpenUserTab, which
                    // opens or selects a query for the selected nick.
                    moduleMenuItemStrip1.Click				+= new EventHandler(UserMenu_OpenUserTab);

                    MenuItem moduleMenuItemInfo1    		= new MenuItem();
                    moduleMenuItemInfo1.Name				= "InfoMenu1¦" + _Element;
                    moduleMenuItemInfo1.Text				= "Whois";
                    moduleMenuItemInfo1.Tag					= "whois";
                    moduleMenuItemInfo1.Click				+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemInfo2    		= new MenuItem();
                    moduleMenuItemInfo2.Name				= "InfoMenu2¦" + _Element;
                    moduleMenuItemInfo2.Text				= "Who";
                    moduleMenuItemInfo2.Tag					= "who";
                    moduleMenuItemInfo2.Click				+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemInfo3    		= new MenuItem();
                    moduleMenuItemInfo3.Name				= "InfoMenu3¦" + _Element;
                    moduleMenuItemInfo3.Text				= "Whowas";
                    moduleMenuItemInfo3.Tag					= "whowas";
                    moduleMenuItemInfo3.Click				+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemStrip2   		= new MenuItem();
                    moduleMenuItemStrip2.Name				= "MenuStrip2¦" + _Element;
                    moduleMenuItemStrip2.Text				= "Info";
                    moduleMenuItemStrip2.MenuItems.AddRange(new MenuItem[] { moduleMenuItemInfo1, moduleMenuItemInfo2, moduleMenuItemInfo3});

                    MenuItem moduleMenuItemOperator1		= new MenuItem();
                    moduleMenuItemOperator1.Name			= "OperatorMenu1¦" + _Element;
                    moduleMenuItemOperator1.Text    		= "Kill";
                    moduleMenuItemOperator1.Tag				= "kill";
                    moduleMenuItemOperator1.Click			+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemOpSep1    		= new MenuItem();
                    moduleMenuItemOpSep1.Name				= "MenuSep1¦" + _Element;
                    moduleMenuItemOpSep1.Text				= "-";

                    MenuItem moduleMenuItemOperator2		= new MenuItem();
                    moduleMenuItemOperator2.Name			= "OperatorMenu2¦" + _Element;
                    moduleMenuItemOperator2.Text    		= "Kick";
                    moduleMenuItemOperator2.Tag				= "kick";
                    moduleMenuItemOperator2.Click			+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemOperator3		= new MenuItem();
                    moduleMenuItemOperator3.Name			= "OperatorMenu3¦" + _Element;
                    moduleMenuItemOperator3.Text    		= "Ban";
                    moduleMenuItemOperator3.Tag				= "ban";
                    moduleMenuItemOperator3.Click			+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemOperator4		= new MenuItem();
                    moduleMenuItemOperator4.Name			= "OperatorMenu4¦" + _Element;
                    moduleMenuItemOperator4.Text    		= "Kick/Ban";
                    moduleMenuItemOperator4.Tag				= "kickban";
                    moduleMenuItemOperator4.Click			+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemOpSep2    		= new MenuItem();
                    moduleMenuItemOpSep2.Name				= "MenuSep2¦" + _Element;
                    moduleMenuItemOpSep2.Text				= "-";

                    MenuItem moduleMenuItemOperator5		= new MenuItem();
                    moduleMenuItemOperator5.Name			= "OperatorMenu5¦" + _Element;
                    moduleMenuItemOperator5.Text    		= "Give Op";
                    moduleMenuItemOperator5.Tag				= "op";
                    moduleMenuItemOperator5.Click			+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemOperator6		= new MenuItem();
                    moduleMenuItemOperator6.Name			= "OperatorMenu6¦" + _Element;
                    moduleMenuItemOperator6.Text    		= "Take Op";
                    moduleMenuItemOperator6.Tag				= "deop";
                    moduleMenuItemOperator6.Click			+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemOpSep3    		= new MenuItem();
                    moduleMenuItemOpSep3.Name				= "MenuSep3¦" + _Element;
                    moduleMenuItemOpSep3.Text				= "-";

                    MenuItem moduleMenuItemOperator7		= new MenuItem();
                    moduleMenuItemOperator7.Name			= "OperatorMenu7¦" + _Element;
                    moduleMenuItemOperator7.Text    		= "Give Voice";
                    moduleMenuItemOperator7.Tag				= "voice";
                    moduleMenuItemOperator7.Click			+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemOperator8		= new MenuItem();
                    moduleMenuItemOperator8.Name			= "OperatorMenu8¦" + _Element;
                    moduleMenuItemOperator8.Text    		= "Take Voice";
                    moduleMenuItemOperator8.Tag				= "devoice";
                    moduleMenuItemOperator8.Click			+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemStrip3   		= new MenuItem();
                    moduleMenuItemStrip3.Name				= "MenuStrip3¦" + _Element;
                    moduleMenuItemStrip3.Text				= "Operate";
                    moduleMenuItemStrip3.MenuItems.AddRange(new MenuItem[] { 
                        moduleMenuItemOperator1,
                        moduleMenuItemOpSep1,
                        moduleMenuItemOperator2, 
                        moduleMenuItemOperator3,
                        moduleMenuItemOperator4,
                        moduleMenuItemOpSep2, 
                        moduleMenuItemOperator5,
                        moduleMenuItemOperator6,
                        moduleMenuItemOpSep3, 
                        moduleMenuItemOperator7,
                        moduleMenuItemOperator8
                    });

                    MenuItem moduleMenuItemCTCP1    		= new MenuItem();
                    moduleMenuItemCTCP1.Name				= "CTCPMenu1¦" + _Element;
                    moduleMenuItemCTCP1.Text        		= "Version";
                    moduleMenuItemCTCP1.Tag					= "version";
                    moduleMenuItemCTCP1.Click				+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemCTCP2    		= new MenuItem();
                    moduleMenuItemCTCP2.Name				= "CTCPMenu2¦" + _Element;
                    moduleMenuItemCTCP2.Text        		= "Ping";
                    moduleMenuItemCTCP2.Tag					= "ping";
                    moduleMenuItemCTCP2.Click				+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemCTCP3    		= new MenuItem();
                    moduleMenuItemCTCP3.Name				= "CTCPMenu3¦" + _Element;
                    moduleMenuItemCTCP3.Text        		= "Time";
                    moduleMenuItemCTCP3.Tag					= "time";
                    moduleMenuItemCTCP3.Click				+= new EventHandler(UserMenu_Click);

                    MenuItem moduleMenuItemStrip4   		= new MenuItem();
                    moduleMenuItemStrip4.Name				= "MenuStrip4¦" + _Element;
                    moduleMenuItemStrip4.Text				= "CTCP";
                    moduleMenuItemStrip4.MenuItems.AddRange(new MenuItem[] { moduleMenuItemCTCP1, moduleMenuItemCTCP2, moduleMenuItemCTCP3});

                    MenuItem moduleMenuItemStrip5			= new MenuItem();
                    moduleMenuItemStrip5.Name				= "MenuStrip4¦" + _Element;
                    moduleMenuItemStrip5.Text				= "DCC";


                    MenuItem moduleMenuItemSlap    		= new MenuItem();
                    moduleMenuItemSlap.Name				= "MenuStrip6¦" + _Element;
                    moduleMenuItemSlap.Text        		= "SLAP!";
                    moduleMenuItemSlap.Tag					= "slap";
                    moduleMenuItemSlap.Click				+= new EventHandler(UserMenu_Click);

                    ContextMenu userListMenu   		    = new ContextMenu(new MenuItem[] {
                                                moduleMenuItemStrip1,
                                                moduleMenuItemStrip2,
                                                moduleMenuItemStrip3,
                                                moduleMenuItemStrip4,
                                                moduleMenuItemStrip5,
                                                moduleMenuItemSlap
                                            });
                    userListMenu.Name				        = "UserMenu¦" + _Element;

                    // The nick list fills Panel2 of the split container. Sorted keeps entries
                    // ordered by their displayed text, mode prefix included.
                    tabListBox						        = new ListBox();
                    tabListBox.Dock						    = System.Windows.Forms.DockStyle.Fill;
                    tabListBox.FormattingEnabled	        = true;
                    tabListBox.Location				        = new System.Drawing.Point(0, 0);
                    tabListBox.Font					        = new Font(mainForm.MsgFont, mainForm.MsgFontSize, FontStyle.Regular);
                    tabListBox.MultiColumn			        = false;
                    tabListBox.Name					        = "lb¦" + _Element;
                    tabListBox.ScrollAlwaysVisible	        = false;
                    tabListBox.AutoSize				        = true;
                    tabListBox.Sorted				        = true;
                    tabListBox.Size					        = new System.Drawing.Size(100, 212);
                    tabListBox.DoubleClick			        += new EventHandler(UserMenu_OpenUserTab);
                    tabListBox.ContextMenu          	    = userListMenu;
                    tabListBox.TabStop				        = false;	
                    tabListBox.BackColor				    = (Color)mainForm.Colors[27];
                    tabListBox.ForeColor				    = (Color)mainForm.Colors[28];
                    tabListBox.BorderStyle			        = BorderStyle.None;
                }

                // Every view builds a topic box, but only non-console views add it to their
                // controls further down, so a console has two controls and GetTopicTextBox returns
                // null for it.
                tabTopicTextBox					    = new TextBox();
                tabTopicTextBox.TabStop			    = false;
                tabTopicTextBox.AutoSize			= false;
                tabTopicTextBox.Dock				= System.Windows.Forms.DockStyle.Top;
                tabTopicTextBox.Location			= new System.Drawing.Point(0, 0);
                tabTopicTextBox.Font				= new Font(mainForm.MsgFont, mainForm.MsgFontSize, FontStyle.Regular);
                tabTopicTextBox.Size				= new System.Drawing.Size(292, 19);
                tabTopicTextBox.Name				= "Topic¦" + _Element;
                tabTopicTextBox.Multiline			= false;
                // A query's topic box shows ident@host and is read-only; a channel's topic box
                // stays editable.
                if (_Element.StartsWith("!"))
                {
                    tabTopicTextBox.ReadOnly		= true;
                }
                tabTopicTextBox.BackColor			= (Color)mainForm.Colors[29];
                tabTopicTextBox.ForeColor			= (Color)mainForm.Colors[30];

                // In window mode with ShowTopic off, the topic lives in the title bar instead (see
                // TopicChanged and ConvertTopic). Tab mode always shows the box.
                if (!_UseTabs && mainForm.ShowTopic == false)
                {
                    tabTopicTextBox.Visible		= false;
                }

                // Multiline together with AcceptsReturn false keeps Enter out of the text, and
                // AcceptsTab lets the Tab key reach TextBox_Pressed instead of moving focus.
                tabInputTextBox					= new TextBox();
                tabInputTextBox.TabStop			= true;
                tabInputTextBox.AutoSize			= false;
                tabInputTextBox.Dock				= System.Windows.Forms.DockStyle.Bottom;
                tabInputTextBox.Location			= new System.Drawing.Point(0, 0);
                tabInputTextBox.Size				= new System.Drawing.Size(292, 19);
                tabInputTextBox.Name				= "Input¦" + _Element;
                tabInputTextBox.Font				= new Font(mainForm.MsgFont, mainForm.MsgFontSize, FontStyle.Regular);

                tabInputTextBox.BackColor			= (Color)mainForm.Colors[29];
                tabInputTextBox.ForeColor			= (Color)mainForm.Colors[30];
                tabInputTextBox.AcceptsTab			= true;
                tabInputTextBox.Multiline			= true;
                tabInputTextBox.AcceptsReturn		= false;
                // KeyDown goes to mainForm.Input_Changed; KeyUp clears mainForm.ShiftPressed;
                // gaining focus resets the history pointer; the mouse wheel scrolls the message
                // log.
                tabInputTextBox.KeyPress			+= new System.Windows.Forms.KeyPressEventHandler(this.TextBox_Pressed);
                tabInputTextBox.KeyDown				+= new KeyEventHandler(mainForm.Input_Changed);
                tabInputTextBox.KeyUp				+= new KeyEventHandler(this.Input_KeyUp);
                tabInputTextBox.GotFocus			+= new EventHandler(this.TextBox_GotFocus);
                tabInputTextBox.MouseWheel          += new MouseEventHandler(Input_MouseWheel);

                // Context menu for the message log, built differently for a channel, a query and a
                // console; it stays null for none of these cases.
                ContextMenu menu = null;

                if (_Element.StartsWith("#"))
                {
                    MenuItem userMenuModes			    = new MenuItem();
                    userMenuModes.Name				    = "MessageMenuInfo1¦" + _Element;
                    userMenuModes.Text				    = "Modes";
                    // The anonymous handlers capture _Element, already lower-cased, and _Element2;
                    // e.g. Modes on "#Chan" at server srv sends "MODE #chan" to srv.
                    userMenuModes.Click				    += delegate(Object sender, EventArgs e) {
                        mainForm.serverControl.SendRaw("MODE " + _Element, _Element2);
                    };
                    MenuItem sep					    = new MenuItem();
                    sep.Name						    = "MessageMenuInfo2¦" + _Element;
                    sep.Text						    = "-";

                    MenuItem userMenuTopic			    = new MenuItem();
                    userMenuTopic.Name				    = "MessageMenuInfo3¦" + _Element;
                    userMenuTopic.Text				    = "Topic";
                    userMenuTopic.Click				    += delegate(Object sender, EventArgs e) {
                        mainForm.serverControl.SendRaw("TOPIC " + _Element, _Element2);
                    };

                    MenuItem sep2					    = new MenuItem();
                    sep2.Name						    = "MessageMenuInfo4¦" + _Element;
                    sep2.Text						    = "-";

                    MenuItem userMenuWho			    = new MenuItem();
                    userMenuWho.Name				    = "MessageMenuInfo5¦" + _Element;
                    userMenuWho.Text				    = "Who";
                    userMenuWho.Click				    += delegate(Object sender, EventArgs e) {
                        mainForm.serverControl.SendRaw("WHO " + _Element, _Element2);
                    };

                    MenuItem userMenuNames			    = new MenuItem();
                    userMenuNames.Name				    = "MessageMenuInfo6¦" + _Element;
                    userMenuNames.Text				    = "Names";
                    userMenuNames.Click				    += delegate(Object sender, EventArgs e) {
                        mainForm.serverControl.SendRaw("NAMES " + _Element, _Element2);
                    };

                    MenuItem subMenu				    = new MenuItem();
                    subMenu.Name					    = "MessageMenuItem1¦" + _Element;
                    subMenu.Text					    = "Info";
                    subMenu.MenuItems.AddRange(new MenuItem[] {userMenuModes,
                                                               sep,
                                                               userMenuTopic,
                                                               sep2,
                                                               userMenuWho,
                                                               userMenuNames
                                                   });

                    MenuItem sep3					    = new MenuItem();
                    sep3.Name						    = "MessageMenuItem2¦" + _Element;
                    sep3.Text						    = "-";

                    // Named plainly "Moderate" so RefreshChannelMenu can find it with
                    // MenuItems["Moderate"] and refill its channel-mode submenu.
                    MenuItem userMenuModerate		    = new MenuItem();
                    userMenuModerate.Name			    = "Moderate";
                    userMenuModerate.Text			    = "Moderate";

                    MenuItem sep5					    = new MenuItem();
                    sep5.Name						    = "MessageMenuItem4¦" + _Element;
                    sep5.Text						    = "-";

                    MenuItem userMenuClear			    = new MenuItem();
                    // Clear and Close items are named with the view key. MessagesMenu_CloseWindow
                    // finds the form by that name in window mode.
                    userMenuClear.Name				    = _Element + "¦" + _Element2;
                    userMenuClear.Text				    = "Clear";
                    userMenuClear.Click				    += delegate(Object sender, EventArgs e) {
                        // /clear goes through mainForm.ParseOutput with the view key as the target
                        // view.
                        mainForm.ParseOutput("/clear", _Element + "¦" + _Element2);
                    };

                    MenuItem sep6					    = new MenuItem();
                    sep6.Name						    = "MessageMenuItem6¦" + _Element;
                    sep6.Text						    = "-";

                    MenuItem userMenuClose			    = new MenuItem();
                    userMenuClose.Name				    = _Element + "¦" + _Element2;
                    userMenuClose.Text				    = "Close";
                    userMenuClose.Click				    += new EventHandler(MessagesMenu_CloseWindow);
                    userMenuClose.Shortcut			    = Shortcut.AltF4;


                    menu   				                = new ContextMenu(new MenuItem[] {
                                            subMenu,
                                            sep3,
                                            userMenuModerate,
                                            sep5,
                                            userMenuClear,
                                            sep6,
                                            userMenuClose}
                                                );

                }
                else if (_Element.StartsWith("!"))
                {
                    MenuItem userMenuWhois			    = new MenuItem();
                    userMenuWhois.Name				    = "MessageMenuInfo1¦" + _Element;
                    userMenuWhois.Text				    = "Whois";
                    userMenuWhois.Click				    += delegate(Object sender, EventArgs e) {
                        // Substring(1) drops the "!" so the bare nick goes out, e.g. "!bob" sends
                        // "WHOIS bob" to the query's server.
                        mainForm.serverControl.SendRaw("WHOIS " + _Element.Substring(1), _Element2);
                    };

                    MenuItem userMenuWho			    = new MenuItem();
                    userMenuWho.Name				    = "MessageMenuInfo2¦" + _Element;
                    userMenuWho.Text				    = "Who";
                    userMenuWho.Click				    += delegate(Object sender, EventArgs e) {
                        mainForm.serverControl.SendRaw("WHO " + _Element.Substring(1), _Element2);
                    };

                    MenuItem userMenuWhowas			    = new MenuItem();
                    userMenuWhowas.Name				    = "MessageMenuInfo3¦" + _Element;
                    userMenuWhowas.Text				    = "Whowas";
                    userMenuWhowas.Click				+= delegate(Object sender, EventArgs e) {
                        mainForm.serverControl.SendRaw("WHOWAS " + _Element.Substring(1), _Element2);
                    };

                    MenuItem subMenu				    = new MenuItem();
                    subMenu.Name					    = "MessageMenuItem1¦" + _Element;
                    subMenu.Text					    = "Info";
                    subMenu.MenuItems.AddRange(new MenuItem[] {userMenuWhois, userMenuWho, userMenuWhowas});

                    MenuItem sep   					= new MenuItem();
                    sep.Name						= "MessageMenuItem2¦" + _Element;
                    sep.Text						= "-";

                    MenuItem userMenuClear			= new MenuItem();
                    userMenuClear.Name				= _Element + "¦" + _Element2;
                    userMenuClear.Text 				= "Clear";
                    userMenuClear.Click				+= delegate(Object sender, EventArgs e) {
                        mainForm.ParseOutput("/clear", _Element + "¦" + _Element2);
                    };

                    MenuItem sep3			= new MenuItem();
                    sep3.Name				= "MessageMenuItem4¦" + _Element;
                    sep3.Text				= "-";

                    MenuItem userMenuClose	= new MenuItem();
                    userMenuClose.Name		= _Element + "¦" + _Element2;
                    userMenuClose.Text		= "Close";
                    userMenuClose.Click		+= new EventHandler(MessagesMenu_CloseWindow);
                    userMenuClose.Shortcut	= Shortcut.AltF4;

                    menu					= new ContextMenu(new MenuItem[] {
                                                subMenu,
                                                sep,
                                                userMenuClear,
                                                sep3,
                                                userMenuClose}
                                                    );
                }
                else
                {

                    MenuItem lagMenuItem		= new MenuItem();
                    // Console items are named with the server so MenuServer_Ping and
                    // MenuServer_Disconnect know which connection to use.
                    lagMenuItem.Name			= _Element2;
                    lagMenuItem.Text			= "Ping";
                    lagMenuItem.Click			+= new EventHandler(this.MenuServer_Ping);

                    MenuItem sep2				= new MenuItem();
                    sep2.Name					= "MessageMenuItem2¦" + _Element;
                    sep2.Text					= "-";

                    MenuItem discMenuItem		= new MenuItem();
                    discMenuItem.Name			= _Element2;
                    discMenuItem.Text			= "Disconnect";
                    discMenuItem.Click			+= new EventHandler(this.MenuServer_Disconnect);

                    MenuItem sep4				= new MenuItem();
                    sep4.Name					= "MessageMenuItem4¦" + _Element;
                    sep4.Text					= "-";

                    MenuItem userMenuClear		= new MenuItem();
                    userMenuClear.Name 			= _Element;
                    userMenuClear.Text 			= "Clear";
                    userMenuClear.Click			+= delegate(Object sender, EventArgs e) {
                        mainForm.ParseOutput("/clear", _Element);
                    };

                    MenuItem sep6				= new MenuItem();
                    sep6.Name					= "MessageMenuItem6¦" + _Element;
                    sep6.Text					= "-";

                    MenuItem userMenuClose		= new MenuItem();
                    userMenuClose.Name			= _Element;
                    userMenuClose.Text			= "Close";
                    userMenuClose.Click			+= new EventHandler(MessagesMenu_CloseWindow);
                    userMenuClose.Shortcut		= Shortcut.AltF4;

                    menu						= new ContextMenu(new MenuItem[] {
                                                    lagMenuItem,
                                                    sep2,
                                                    discMenuItem,
                                                    sep4,
                                                    userMenuClear,
                                                    sep6,
                                                    userMenuClose}
                                                        );
                }

                // The read-only message log. DetectUrls turns URLs into links, and clicking one
                // runs OpenLink.
                tabRichTextBox					    = new RichTextBox();
                tabRichTextBox.TabStop			    = false;
                tabRichTextBox.BorderStyle		    = BorderStyle.None;
                tabRichTextBox.Dock				    = System.Windows.Forms.DockStyle.Fill;
                tabRichTextBox.Location			    = new System.Drawing.Point(3, 3);
                tabRichTextBox.Padding			    = new Padding(5);
                tabRichTextBox.Name				    = "rtb¦" + _Element;
                tabRichTextBox.Size				    = new System.Drawing.Size(267, 155);
                tabRichTextBox.Text				    = "";
                tabRichTextBox.DetectUrls		    = true;
                tabRichTextBox.LinkClicked		    += new LinkClickedEventHandler(this.OpenLink);
                tabRichTextBox.HideSelection   	    = true;
                tabRichTextBox.ReadOnly			    = true;
                tabRichTextBox.BackColor		    = (Color)mainForm.Colors[22];
                tabRichTextBox.ForeColor		    = (Color)mainForm.Colors[17];
                tabRichTextBox.ContextMenu          = menu;
                // MouseClick and MouseUp share one handler that sends focus back to the input box;
                // Click joins a channel name under the caret; MouseMove shows a hand cursor over
                // such a name.
                tabRichTextBox.MouseClick           += new MouseEventHandler(Messages_MouseClick);
                tabRichTextBox.Click                += new EventHandler(Messages_Click);
                tabRichTextBox.MouseUp              += new MouseEventHandler(Messages_MouseClick);
                tabRichTextBox.KeyUp                += new KeyEventHandler(Messages_KeyUp);
                tabRichTextBox.MouseMove            += new MouseEventHandler(Messages_MouseMove);

                // Panel1 holds the log; Panel2 holds the channel nick list.
                tabSplitContainer					= new SplitContainer();
                tabSplitContainer.TabStop			= false;
                tabSplitContainer.Dock				= System.Windows.Forms.DockStyle.Fill;
                tabSplitContainer.Location			= new System.Drawing.Point(0, 0);
                tabSplitContainer.Name				= "sp¦" + _Element;
                tabSplitContainer.Size				= new System.Drawing.Size(292, 266);
                tabSplitContainer.SplitterDistance	= 224;
                tabSplitContainer.Text				= "";

                tabSplitContainer.BorderStyle		= BorderStyle.Fixed3D;

                tabSplitContainer.Panel1.Controls.Add(tabRichTextBox);

                // Consoles and queries have no nick list, so Panel2 is collapsed and left empty,
                // and GetListBox returns null for them.
                if (bIsConsole || _Element.StartsWith("!"))
                {
                    tabSplitContainer.Panel2Collapsed = true;
                }
                else
                {
                    tabSplitContainer.Panel2.Controls.Add(tabListBox);
                    tabSplitContainer.BackColor		= (Color)mainForm.Colors[27];
                    tabSplitContainer.ForeColor		= (Color)mainForm.Colors[28];
                }

                // IF statement to show different parts of the control
                if (_UseTabs)
                {      
                    // The order of these Add calls fixes the indexes the accessors use: 0 split
                    // container, 1 input box, 2 topic box. The Fill container at index 0 gets the
                    // space left after the Top and Bottom boxes dock.
                    tabPageIndex.Controls.Add(tabSplitContainer);
                    tabPageIndex.Controls.Add(tabInputTextBox);

                    if (!bIsConsole) {
                        tabPageIndex.Controls.Add(tabTopicTextBox);

                        // From here bIsConsole is reused to mean "inside the run of the target
                        // server" and no longer describes this view. Example: tabs [srv, #a¦srv,
                        // !b¦srv, other, #c¦other] and a new "#d¦srv": nLastPos becomes 0, 1, 2,
                        // then stays 2 at "other", so the page goes in at index 3.
                        int nLastPos = -1;
                        for (int i = 0; i < tabControl.TabPages.Count; i++)
                        {
                            if (!tabControl.TabPages[i].Name.ToLower().StartsWith("#") && !tabControl.TabPages[i].Name.ToLower().StartsWith("!"))
                            {
                                if (tabControl.TabPages[i].Name.ToLower() == _Element2.ToLower())
                                {
                                    bIsConsole = true;
                                    nLastPos = i;
                                }
                                else
                                {
                                    bIsConsole = false;
                                }
                            } else {
                                if (bIsConsole)
                                {
                                    nLastPos = i;
                                }
                            }
                        } // for enum list of tabs

                        // A channel or query tab goes right after the last tab that belongs to its
                        // server. The loop sets nLastPos to the server console's index and then
                        // moves it forward over each "#" or "!" tab that follows, until another
                        // console tab ends that run. If no console named _Element2 exists,
                        // nLastPos stays -1 and the page goes at the end.
                        if (nLastPos != -1)
                        {
                            this.tabControl.TabPages.Insert(nLastPos + 1, tabPageIndex);
                        }
                        else
                        {
                            this.tabControl.TabPages.Add(tabPageIndex);
                        }
                    }
                    else
                    {
                        // Console tabs are always appended at the end.
                        this.tabControl.TabPages.Add(tabPageIndex);
                    }
                    // Selecting the page raises SelectedIndexChanged, so ChangeFocus also runs
                    // unless InterFaceChange is set.
                    if (_Focus == true)
                    {
                        this.RefreshChannelMenu(tabPageIndex.Name);
                        this.SetSelectedWindow(tabPageIndex.Name);
                    }
                }
                else
                {
                    // Every window-menu item is named with the view key, the same as the form's
                    // name, so each handler finds its form through GetArrayObjectFromString.
                    MenuItem menuRestore              = new MenuItem();
                    menuRestore.Name                  = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    menuRestore.Text                  = "Restore";
                    menuRestore.Click                 += new EventHandler(this.Menu_RestoreWindow);

                    MenuItem menuMinimize             = new MenuItem();
                    menuMinimize.Name                 = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    menuMinimize.Text                 = "Minimize";
                    menuMinimize.Click                += new EventHandler(this.Menu_MinimizeWindow);

                    MenuItem menuMaximize             = new MenuItem();
                    menuMaximize.Name                 = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    menuMaximize.Text                 = "Maximize";
                    menuMaximize.Click                += new EventHandler(this.Menu_MaximizeWindow);

                    MenuItem sep                      = new MenuItem();
                    sep.Name                          = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    sep.Text                          = "-";

                    MenuItem menuPrevious             = new MenuItem();
                    menuPrevious.Name                 = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    menuPrevious.Text                 = "Previous";
                    menuPrevious.Click                += new EventHandler(this.Menu_PreviousWindow);

                    MenuItem menuNext                 = new MenuItem();
                    menuNext.Name                     = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    menuNext.Text                     = "Next";
                    menuNext.Click                    += new EventHandler(this.Menu_NextWindow);

                    MenuItem sep2                     = new MenuItem();
                    sep2.Name                         = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    sep2.Text                         = "-";

                    MenuItem menuDock                 = new MenuItem();
                    menuDock.Name                     = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    menuDock.Text                     = "Dock/Undock";
                    menuDock.Click                    += new EventHandler(this.Menu_DockWindow);

                    MenuItem sep3                     = new MenuItem();
                    sep3.Name                         = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    sep3.Text                         = "-";

                    MenuItem menuClose                = new MenuItem();
                    menuClose.Name                    = (_Element != _Element2) ? _Element + "¦" + _Element2 : _Element;
                    menuClose.Text                    = "Close";
                    menuClose.Click                   += new EventHandler(this.Menu_CloseWindow);

                    ContextMenu contextMenu  			= new ContextMenu(new MenuItem[] {
                                                            menuRestore, 
                                                            menuMinimize, 
                                                            menuMaximize, 
                                                            sep, 
                                                            menuPrevious, 
                                                            menuNext, 
                                                            sep2, 
                                                            menuDock, 
                                                            sep3, 
                                                            menuClose}
                                                        );
                    contextMenu.Name               		= "Menu";

                    // This label, hosted on toolStrip1, is the window's button; ChangeWindow
                    // handles left clicks and the context menu above handles right clicks.
                    Label statusLabel					= new Label();
                    statusLabel.AutoSize				= true;
                    statusLabel.Location				= new System.Drawing.Point(0, 0);
                    statusLabel.Padding					= new Padding(0, 0, 0, 0);
                    statusLabel.ForeColor			    = (Color)mainForm.Colors[23];
                    statusLabel.MouseClick              += new MouseEventHandler(ChangeWindow);
                    statusLabel.ContextMenu             = contextMenu;
                    statusLabel.FlatStyle               = FlatStyle.System;

                    if (!bIsConsole) {
                        statusLabel.Font                = new Font(mainForm.Font.FontFamily, mainForm.Font.Size, FontStyle.Regular);
                        statusLabel.Name                = _Element + "¦" + _Element2;
                        // Captions longer than NickMaxLength - 1 are cut to NickMaxLength
                        // characters; e.g. with NickMaxLength 9, a ten-letter nick shows its first
                        // nine letters and a nine-letter one is shown whole.
                        if (tabTip.Length > mainForm.NickMaxLength-1) {
                            statusLabel.Text            = " " + tabTip.Substring(0, mainForm.NickMaxLength);
                        } else {
                            statusLabel.Text            = " " + tabTip;
                        }
                    } else {
                        statusLabel.Font                = new Font(mainForm.Font.FontFamily, mainForm.Font.Size, FontStyle.Bold);
                        statusLabel.Text                = " Server";
                        statusLabel.Name                = _Element;
                    }

                    // The host gets the same key as the label and the form, so the strip can be
                    // searched by name (RemoveStripItem, SetWindowText, SetWindowName).
                    ToolStripControlHost toolStripControl = new System.Windows.Forms.ToolStripControlHost(statusLabel);
                    if (!bIsConsole) {
                        toolStripControl.Name			= _Element + "¦" + _Element2;
                    } else {
                        toolStripControl.Name			= _Element;
                    }

                    // Setting MdiParent requires mainForm.IsMdiContainer to be true already;
                    // ChangeInterface sets it before its calls.
                    windowIndex.MdiParent			    = mainForm;
                    windowIndex.Controls.Add(tabSplitContainer);
                    windowIndex.Controls.Add(tabInputTextBox);

                    if (!bIsConsole) {
                        windowIndex.Controls.Add(tabTopicTextBox);

                        // Find where this server's run of labels ends. bFound turns true at the
                        // console label named after _Element2 and is never cleared, so every later
                        // channel or query label moves nLastplace forward.
                        bool bFound = false;
                        int nLastplace = -1;

                        for (int i = 0; i < mainForm.toolStrip1.Items.Count; i++) {
                            ToolStripControlHost toolStripIndex = (ToolStripControlHost)mainForm.toolStrip1.Items[i];
                            if (toolStripIndex != null && toolStripIndex.Control != null) {
                                Label statusLabelIndex = (Label)toolStripIndex.Control;
                                if (statusLabelIndex != null) {
                                    if (!statusLabelIndex.Name.StartsWith("#") && !statusLabelIndex.Name.StartsWith("!")) {
                                        if (statusLabelIndex.Name.ToLower() == _Element2.ToLower()) {
                                            bFound = true;
                                            nLastplace = i;
                                        }
                                    } else {
                                        if (bFound == true) {
                                            nLastplace = i;
                                        }
                                    }
                                }
                                statusLabelIndex = null;
                            }
                            toolStripIndex = null;
                        }

                        if (nLastplace != -1) {
                            // Windows and the strip get the same index, which keeps the two lists
                            // parallel. If nLastplace + 1 is past the end of Windows, nLastplace
                            // is used instead so Insert stays in range; e.g. with 3 forms and
                            // nLastplace 3 the insert is at 3.
                            if (nLastplace+1 <= Windows.Count) {
                                Windows.Insert(nLastplace+1, windowIndex);
                                mainForm.toolStrip1.Items.Insert(nLastplace+1, toolStripControl);
                            } else {
                                Windows.Insert(nLastplace, windowIndex);
                                mainForm.toolStrip1.Items.Insert(nLastplace, toolStripControl);
                            }
                        } else {
                            Windows.Add(windowIndex);
                            mainForm.toolStrip1.Items.Add(toolStripControl);
                        }
                    }
                    else
                    {
                        // Consoles are appended to the end of both lists.
                        Windows.Add(windowIndex);
                        mainForm.toolStrip1.Items.Add(toolStripControl);
                    }
                    if (_Focus == true)
                    {
                        windowIndex.Show();
                        // The very first form becomes ActiveWindow at once, so GetSelectedWindow
                        // has a value before any activation event arrives.
                        if (Windows.Count == 1)
                        {
                            ActiveWindow          = windowIndex.Name;
                        }

                        this.RefreshChannelMenu(windowIndex.Name);
                        this.SetSelectedWindow(windowIndex.Name);
                    }
                }

        }

        public void RemoveWindow(string _Name)
        {
            if (mainForm.UseTabs) {
                int previous = 0;
                for (int i=0; i<tabControl.TabCount; i++) {
                    if (tabControl.TabPages[i].Name.ToLower() == _Name.ToLower()) {
                        // previous holds the index before the last matching tab, ignoring case.
                        // Removing the tab at index 2 selects index 1; removing index 0 gives -1,
                        // so nothing is selected; with no match it stays 0.
                        previous = i-1;
                    }
                }
                // Tab mode removes only the page; the key's History, Messages and Channels entries
                // remain here.
                tabControl.TabPages.Remove(tabControl.TabPages[_Name]);
                if (previous > -1 && previous < tabControl.TabPages.Count) {
                    tabControl.SelectedTab = tabControl.TabPages[previous];
                }
            } else {
                int pointer = GetArrayObjectFromString(_Name.ToLower());
                if (pointer > -1 && pointer < Windows.Count) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null) {
                        windowIndex.Dispose();
                    }
                }
            }
        }

        private void RemoveDock(string _Name)
        {
            if (mainForm.History.ContainsKey(_Name)) {
                mainForm.History.Remove(_Name);
            }
            if (mainForm.Messages.ContainsKey(_Name)) {
                mainForm.Messages.Remove(_Name);
            }
            if (_Name.StartsWith("#")) {
                if (mainForm.Channels.ContainsKey(_Name)) {
                    mainForm.Channels.Remove(_Name);
                }
            }

            RemoveStripItem(_Name.ToLower());

            // This runs from CloseWindow, so the form is already disposed and only its list entry
            // is dropped; it comes after the strip removal.
            int pointer = GetArrayObjectFromString(_Name.ToLower());
            if (pointer > -1 && pointer < Windows.Count) {
                Windows.RemoveAt(pointer);
            }
        }

        /// <summary>
        /// Disposes each strip host whose name matches, ignoring case; a disposed host leaves the
        /// strip.
        /// </summary>
        private void RemoveStripItem(string _Name)
        {
            for (int i=0; i <mainForm.toolStrip1.Items.Count; i++)
            {
                ToolStripControlHost toolStripControlHostIndex = (ToolStripControlHost)mainForm.toolStrip1.Items[i];
                if (toolStripControlHostIndex != null && toolStripControlHostIndex.Name.ToLower() == _Name.ToLower()) {
                    if (!toolStripControlHostIndex.Name.StartsWith("#") && !toolStripControlHostIndex.Name.StartsWith("!")) {
                        mainForm.toolStrip1.Items[i].Dispose();
                    }
                    toolStripControlHostIndex.Dispose();
                }
                toolStripControlHostIndex = null;
            }
        }

        /// <summary>
        /// Flips the form's isActive flag. Going inactive also empties the channel's user list,
        /// marks it for resync and blanks its topic; going active changes nothing else. Searches
        /// Windows, so window mode only.
        /// </summary>
        public void ToggleConnected(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name.ToLower());
            if (pointer > -1 && pointer < Windows.Count) {
                FormWindow windowIndex = (FormWindow)Windows[pointer];
                if (windowIndex != null) {
                    if (windowIndex.isActive) {
                        windowIndex.isActive = false;

                        ChannelControl channelIndex = this.mainForm.Channel(windowIndex.Name);
                        if (channelIndex != null) {

                            channelIndex.ClearUsers();

                            channelIndex.SyncChannel = true;
                            channelIndex.Topic = "";
                        }
                    } else {
                        windowIndex.isActive = true;
                    }
                }
            }
        }

        /// <summary>
        /// Counts forms or tab pages by mode; -1 means tab mode with no tab control built. CloseTab
        /// and CloseWindow close mainForm itself when only one view is left.
        /// </summary>
        public int GetWindowCount()
        {
            if (!mainForm.UseTabs) {
                return this.Windows.Count;
            } else if (this.tabControl != null)  {
                return this.tabControl.TabPages.Count;
            } else {
                return -1;
            }
        }

        /// <summary>
        /// Caption by position, or null when out of range. Tab captions come back with their
        /// leading space.
        /// </summary>
        public string GetWindowText(int _Num)
        {
            if (!mainForm.UseTabs) {
                string returnValue = null;
                if (_Num > -1 && _Num < Windows.Count) {
                    FormWindow windowIndex = (FormWindow)Windows[_Num];
                    if (windowIndex != null) {
                        returnValue = windowIndex.Text;
                    }
                }
                return returnValue;
            } else if (_Num > -1 && _Num < this.tabControl.TabPages.Count) {
                return this.tabControl.TabPages[_Num].Text;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Caption by key, or null when no view has that key.
        /// </summary>
        public string GetWindowText(string _Name)
        {
            if (!mainForm.UseTabs) {
                string returnValue = null;
                int pointer = GetArrayObjectFromString(_Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null) {
                        returnValue = windowIndex.Text;
                    }
                }
                return returnValue;
            } else if (tabControl.TabPages.ContainsKey(_Name))	{
                return this.tabControl.TabPages[_Name].Text;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Window mode sets the form title and, when _Button is true, also the strip label, cut
        /// like AddWindow does. Tab mode always cuts and adds the leading space. Unknown keys are
        /// ignored.
        /// </summary>
        public void SetWindowText(string _Name, string _Text, bool _Button)
        {
            if (!mainForm.UseTabs) {
                int pointer = GetArrayObjectFromString(_Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null) {
                        if (_Button) {
                            // The strip is indexed by key, which matches the host name AddWindow
                            // gave it.
                            ToolStripControlHost toolStripControlHostIndex = (ToolStripControlHost)mainForm.toolStrip1.Items[_Name];
                            if (toolStripControlHostIndex != null && toolStripControlHostIndex.Control != null) {
                                Label statusLabelIndex = (Label)toolStripControlHostIndex.Control;
                                if (statusLabelIndex != null) {
                                    if (_Text.Length > mainForm.NickMaxLength-1) {
                                        statusLabelIndex.Text = " " + _Text.Substring(0, mainForm.NickMaxLength);
                                    } else {
                                        statusLabelIndex.Text = " " + _Text;
                                    }
                                }
                                statusLabelIndex = null;
                            }
                            toolStripControlHostIndex = null;
                        }
                        windowIndex.Text = _Text;
                    }
                }
            } else if (tabControl.TabPages.ContainsKey(_Name))	{
                if (_Text.Length > mainForm.NickMaxLength-1) {
                    this.tabControl.TabPages[_Name].Text = " " + _Text.Substring(0, mainForm.NickMaxLength);
                } else {
                    this.tabControl.TabPages[_Name].Text = " " + _Text;
                }
            }
        }

        /// <summary>
        /// Moves a view to a new key. In window mode the label, host, Messages buffer and form name
        /// follow it, History starts over empty, a console's UserNicks entry becomes the current
        /// mainForm.UserNick, and a channel gets a new ChannelControl with an empty user list. Tab
        /// mode only renames the page.
        /// </summary>
        public void SetWindowName(string _Name, string _newName)
        {
            if (!mainForm.UseTabs) {
                int pointer = GetArrayObjectFromString(_Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null) {
                        ToolStripControlHost toolStripControlHostIndex = (ToolStripControlHost)mainForm.toolStrip1.Items[_Name];
                        if (toolStripControlHostIndex != null && toolStripControlHostIndex.Control != null) {
                            Label statusLabelIndex = (Label)toolStripControlHostIndex.Control;
                            if (statusLabelIndex != null) {
                                statusLabelIndex.Name =_newName;
                                toolStripControlHostIndex.Name =_newName;
                            }
                            statusLabelIndex = null;
                        }
                        toolStripControlHostIndex = null;

                        String[] tempMessages;
                        // Messages keeps the existing buffer under the new key, or gets a new one
                        // of ConfMsgs length if there was none.
                        if (mainForm.Messages.ContainsKey(_Name))
                        {
                            tempMessages = (String[])mainForm.Messages[_Name];
                            mainForm.Messages.Remove(_Name);
                        } else {
                            tempMessages = new String[mainForm.ConfMsgs];
                        }
                        mainForm.Messages.Add(_newName, tempMessages);
                        tempMessages = null;

                        if (mainForm.History.ContainsKey(_Name))
                        {
                            mainForm.History.Remove(_Name);
                        }
                        mainForm.History.Add(_newName, new ArrayList());

                        if (!_Name.StartsWith("#") && !_Name.StartsWith("!")) {
                            if (mainForm.UserNicks.ContainsKey(_Name))	{
                                mainForm.UserNicks.Remove(_Name);
                            }
                            mainForm.UserNicks.Add(_newName, mainForm.UserNick);
                        } else {
                            if (_Name.StartsWith("#")) {
                                // A new channel key must split into two parts, e.g. "#chan¦srv2";
                                // otherwise the old ChannelControl stays under the old key.
                                string[] chanTemp = _newName.Split(new char[]{'¦'});
                                if (chanTemp.Length > 1) {
                                    if (mainForm.Channels.ContainsKey(_Name)) {
                                        mainForm.Channels.Remove(_Name);
                                    }
                                    ChannelControl cc = new ChannelControl(mainForm, chanTemp[0], chanTemp[1], chanTemp[0]);
                                    cc.TopicChanged += new EventHandler(this.TopicChanged);
                                    mainForm.Channels.Add(_newName, cc);
                                }
                            }
                        }
                        windowIndex.Name = _newName;
                    }
                }
            } else if (tabControl.TabPages.ContainsKey(_Name)) {
                this.tabControl.TabPages[_Name].Name = _newName;
            }
        }

        /// <summary>
        /// Window-mode colours come from toolStrip1 items at the same index as Windows, relying on
        /// the two staying parallel. Out of range returns the empty Color value.
        /// </summary>
        public Color GetWindowForeColor(int _Num)
        {
            Color returnValue = new Color();
            if (!mainForm.UseTabs) {
                if (_Num > -1 && _Num < mainForm.toolStrip1.Items.Count) {
                    returnValue = mainForm.toolStrip1.Items[_Num].ForeColor;
                }
            } else if (_Num > -1 && _Num < this.tabControl.TabPages.Count) {
                returnValue = this.tabControl.TabPages[_Num].ForeColor;
            }
            return returnValue;
        }

        /// <summary>
        /// Colour by key; the empty Color value when no item or page has that key.
        /// </summary>
        public Color GetWindowForeColor(string _Name)
        {
            Color returnValue = new Color();
            if (!mainForm.UseTabs) {
                if(this.mainForm.toolStrip1.Items.ContainsKey(_Name)) {
                    returnValue = mainForm.toolStrip1.Items[_Name].ForeColor;
                }
            } else if (this.tabControl.TabPages.ContainsKey(_Name)) {
                returnValue = this.tabControl.TabPages[_Name].ForeColor;
            }
            return returnValue;
        }

        public void SetWindowForeColor(Color _Color, int _Num)
        {
            if (!mainForm.UseTabs) {
                if (_Num > -1 && _Num < mainForm.toolStrip1.Items.Count) {
                    mainForm.toolStrip1.Items[_Num].ForeColor = _Color;
                }
            } else if (_Num > -1 && _Num < tabControl.TabPages.Count) {
                tabControl.TabPages[_Num].ForeColor = _Color;
            }
        }

        /// <summary>
        /// Sets the label or tab colour. TabControl_DrawItem paints each tab in its ForeColor, so
        /// this is how a tab is marked; ChangeFocus sets it back to Colors[23].
        /// </summary>
        public void SetWindowForeColor(Color _Color, string _Name)
        {
            if (!mainForm.UseTabs) {
                if(this.mainForm.toolStrip1.Items.ContainsKey(_Name)) {
                    mainForm.toolStrip1.Items[_Name].ForeColor = _Color;
                }
            } else if(this.tabControl.TabPages.ContainsKey(_Name)) {
                this.tabControl.TabPages[_Name].ForeColor = _Color;
            }
        }

        /// <summary>
        /// Window mode returns ActiveWindow, filling it with the first form's key if it is null; it
        /// stays null only with no forms. Tab mode returns the selected page's key, and any
        /// exception while reading gives null.
        /// </summary>
        public string GetSelectedWindow()
        {
            if (!mainForm.UseTabs) {
                if (this.ActiveWindow == null) {
                    if (Windows.Count > 0) {
                        FormWindow windowIndex = (FormWindow)Windows[0];
                        if (windowIndex != null) {
                            this.ActiveWindow = windowIndex.Name;
                        }
                    }
                }
                return this.ActiveWindow;
            } else {
                try {
                    if (this.tabControl.SelectedTab != null) {
                        return this.tabControl.SelectedTab.Name;
                    } else {
                        return null;
                    }
                } catch {
                    return null;
                }
            }
        }

        /// <summary>
        /// Restores a minimized or hidden form before activating it and records it as ActiveWindow.
        /// Tab mode selects the page, which raises ChangeFocus.
        /// </summary>
        public void SetSelectedWindow(string _Name)
        {
            if (!mainForm.UseTabs) {
                int selectedIndex = GetArrayObjectFromString(_Name);
                if (selectedIndex > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[selectedIndex];
                    if (windowIndex != null) {
                        if (windowIndex.WindowState == FormWindowState.Minimized) {
                            windowIndex.WindowState = FormWindowState.Normal;
                        }
                        if (windowIndex.Visible == false) {
                            windowIndex.Visible = true;
                        }
                        windowIndex.Activate();
                        ActiveWindow = windowIndex.Name;
                    }
                }
            } else if (tabControl.TabPages.ContainsKey(_Name)) {
                tabControl.SelectedTab = tabControl.TabPages[_Name];
            }
        }

        /// <summary>
        /// Same as the key version but by position; out-of-range positions are ignored.
        /// </summary>
        public void SetSelectedWindow(int _Num)
        {
            if (!mainForm.UseTabs) {
                if (_Num > -1 && _Num < Windows.Count) {
                    FormWindow windowIndex = (FormWindow)Windows[_Num];
                    if (windowIndex != null) {
                        if (windowIndex.Visible == false) {
                            windowIndex.Visible = true;
                        }
                        if (windowIndex.WindowState == FormWindowState.Minimized) {
                            windowIndex.WindowState = FormWindowState.Normal;
                        }
                        windowIndex.Activate();
                        ActiveWindow = windowIndex.Name;
                    }
                }
            } else if (_Num > -1 && _Num < this.tabControl.TabPages.Count) {
                this.tabControl.SelectedTab = this.tabControl.TabPages[_Num];
            }
        }

        /// <summary>
        /// Returns Controls[1], the input box AddWindow adds second, or null if the view is missing
        /// or has fewer controls.
        /// </summary>
        public TextBox GetInputTextBox(string _Name)
        {
            if (!mainForm.UseTabs) {
                int pointer = GetArrayObjectFromString(_Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null && windowIndex.Controls.Count > 1) {
                        return (TextBox)windowIndex.Controls[1];
                    }
                    return null;
                }
                return null;
            } else if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 1) {
                return (TextBox)tabControl.TabPages[_Name].Controls[1];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Controls[2] is the topic box; consoles never get one, so they return null.
        /// </summary>
        public TextBox GetTopicTextBox(string _Name)
        {
            if (!mainForm.UseTabs) {
                int pointer = GetArrayObjectFromString(_Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null && windowIndex.Controls.Count > 2) {
                        return (TextBox)windowIndex.Controls[2];
                    }
                    return null;
                }
                return null;
            } else if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 2) {
                return (TextBox)tabControl.TabPages[_Name].Controls[2];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Walks view, then Controls[0] (split container), then Panel1's first control, which is
        /// the log.
        /// </summary>
        public RichTextBox GetRichTextBox(string _Name)
        {
            if (!mainForm.UseTabs) {
                int pointer = GetArrayObjectFromString(_Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null && windowIndex.Controls.Count > 0) {
                        SplitContainer sp = (SplitContainer)windowIndex.Controls[0];
                        if (sp.Panel1.Controls.Count > 0) {
                            return (RichTextBox)sp.Panel1.Controls[0];
                        }
                        return null;
                    }
                    return null;
                }
                return null;
            } else if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 0) {
                SplitContainer sp = (SplitContainer)tabControl.TabPages[_Name].Controls[0];
                if (sp.Panel1.Controls.Count > 0) {
                    return (RichTextBox)sp.Panel1.Controls[0];
                }
                return null;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Panel2's first control is the nick list, which exists only for channels.
        /// </summary>
        public ListBox GetListBox(string _Name)
        {
            if (!mainForm.UseTabs) {
                int pointer = GetArrayObjectFromString(_Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null && windowIndex.Controls.Count > 0) {
                        SplitContainer sp = (SplitContainer)windowIndex.Controls[0];
                        if (sp.Panel2.Controls.Count > 0)
                        {
                            return (ListBox)sp.Panel2.Controls[0];
                        }
                        return null;
                    }
                    return null;
                }
                return null;
            } else if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 0) {
                SplitContainer sp = (SplitContainer)tabControl.TabPages[_Name].Controls[0];
                if (sp.Panel2.Controls.Count > 0) {
                    return (ListBox)sp.Panel2.Controls[0];
                }
                return null;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Controls[0] of the form or page, or null if there is none.
        /// </summary>
        public SplitContainer GetSplitContainer(string _Name)
        {
            if (!mainForm.UseTabs) {
                int pointer = GetArrayObjectFromString(_Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null && windowIndex.Controls.Count > 0) {
                        return (SplitContainer)windowIndex.Controls[0];
                    }
                    return null;
                }
                return null;
            } else if (tabControl.TabPages.ContainsKey(_Name) && tabControl.TabPages[_Name].Controls.Count > 0) {
                return (SplitContainer)tabControl.TabPages[_Name].Controls[0];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Window mode ignores case through GetArrayObjectFromString; tab mode uses
        /// TabPages.ContainsKey.
        /// </summary>
        public bool CheckWindow(string _Name)
        {
            if (!mainForm.UseTabs) {
                int current = GetArrayObjectFromString(_Name);
                if (current > -1) {
                    return true;
                }
                return false;
            } else {
                return tabControl.TabPages.ContainsKey(_Name);
            }
        }

        /// <summary>
        /// Repaints the tab strip so every caption is drawn again in its current ForeColor; does
        /// nothing in window mode.
        /// </summary>
        public void WindowRefresh()
        {
            if (mainForm.UseTabs) {
                tabControl.Refresh();
            }
        }

        /// <summary>
        /// Maps a position to its view key, or null out of range; with GetWindowCount it lets
        /// callers walk all views.
        /// </summary>
        public string GetWindowFromInt(int _Num)
        {
            if (!mainForm.UseTabs) {
                if (_Num > -1 && _Num < Windows.Count) {
                    FormWindow windowIndex = (FormWindow)Windows[_Num];
                    return windowIndex.Name;
                } else {
                    return null;
                }
            } else if (_Num > -1 && _Num < this.tabControl.TabPages.Count) {
                return this.tabControl.TabPages[_Num].Name;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Window mode only. A form inside mainForm is made free-standing with a taskbar entry,
        /// after being shown and restored; a free form goes back inside mainForm without one. Its
        /// strip label stays in both cases.
        /// </summary>
        public void AttachDetachWindow(string _Name)
        {
            if (mainForm.UseTabs) {
                return;
            }
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1) {
                FormWindow windowIndex = (FormWindow)Windows[pointer];
                if (windowIndex != null) {
                    if (windowIndex.MdiParent == null) {

                        windowIndex.ShowInTaskbar           = false;
                        windowIndex.MdiParent		        = mainForm;

                    } else {
                        if (windowIndex.Visible == false) {
                            windowIndex.Visible = true;
                        }
                        if (windowIndex.WindowState == FormWindowState.Minimized) {
                            windowIndex.WindowState = FormWindowState.Normal;
                        }
                        windowIndex.ShowInTaskbar       = true;
                        windowIndex.MdiParent		    = null;
                    }
                }
            }
        }

        public void ConvertTopic(bool _ShowTopic)
        {
            // Move text between the topic textbox and the title bar.

            FormWindow windowIndex;
            TextBox topicBoxIndex;
            int k = -1;

            // Turning topics on: for each channel and query form, the text after the first " - "
            // in the title goes into the topic box and the title keeps the part before it; e.g.
            // "#chan - hello" becomes title "#chan" and topic "hello". The box is shown even when
            // the title has no " - ".
            if (_ShowTopic) {
                for (int i=0; i<Windows.Count; i++) {
                    windowIndex = (FormWindow)Windows[i];
                    if (windowIndex != null) {
                        if ( (windowIndex.Name.StartsWith("#")) || (windowIndex.Name.StartsWith("!")) ) {
						
                            k = windowIndex.Text.IndexOf(" - ");

                            if (windowIndex.Controls.Count > 2) {
                                topicBoxIndex = (TextBox)windowIndex.Controls[2];
                                if (topicBoxIndex != null) {
                                    if (k > -1) {
                                        topicBoxIndex.Text = windowIndex.Text.Substring(k+3);
                                    }
                                    topicBoxIndex.Visible = true;
                                }
                                topicBoxIndex = null;
                            }

                            if (k > -1) {
                                windowIndex.Text = windowIndex.Text.Substring(0, k);
                            }
				
                        }
                    }
                    k = -1;
                    windowIndex = null;
                }
            } else {
                // Turning topics off reverses that: the box is hidden, " - " and its text are
                // appended to the title, and the box is emptied. Both branches walk Windows, so
                // window mode only.
                for (int i=0; i<Windows.Count; i++) {
                    windowIndex = (FormWindow)Windows[i];
                    if (windowIndex != null) {
                        if ( (windowIndex.Name.StartsWith("#")) || (windowIndex.Name.StartsWith("!")) ) {
                            if (windowIndex.Controls.Count > 2) {
                                topicBoxIndex = (TextBox)windowIndex.Controls[2];
                                if (topicBoxIndex != null) {
                                    topicBoxIndex.Visible   = false;
                                    windowIndex.Text        = windowIndex.Text + " - " + topicBoxIndex.Text;

                                    topicBoxIndex.Text		= "";
                                }
                                topicBoxIndex = null;
                            }
                        }
                    }
                    windowIndex = null;
                }
            }
        }

        public void FlashWindow(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1) {
                FormWindow windowIndex = (FormWindow)Windows[pointer];
            }
        }

        /// <summary>
        /// Rebuilds the Moderate submenu of a channel log's context menu from the ChannelControl's
        /// mode flags. Each item is named "channel¦server" and tagged with its mode letter so
        /// ChannelMenu_Click can build the MODE command. Only channel menus built by AddWindow have
        /// a Moderate item.
        /// </summary>
        public void RefreshChannelMenu(string _Name)
        {
            if (this.CheckWindow(_Name)) {
                RichTextBox richTextIndex = this.GetRichTextBox(_Name);
                if (richTextIndex != null) {
                    ChannelControl channelIndex = mainForm.Channel(_Name);
                    if (channelIndex != null) {
                        MenuItem userMenuModerate               = richTextIndex.ContextMenu.MenuItems["Moderate"];
                        // Old entries are cleared first, so repeated calls do not stack
                        // duplicates.
                        userMenuModerate.MenuItems.Clear();

                        MenuItem channMenuModerated             = new MenuItem();
                        channMenuModerated.Name                 = channelIndex.Name + "¦" + channelIndex.Server;
                        channMenuModerated.Text                 = "Moderated";
                        channMenuModerated.Checked              = channelIndex.IsModerated;
                        channMenuModerated.Tag                  = "m";
                        channMenuModerated.Click                += new EventHandler(ChannelMenu_Click);

                        MenuItem sep                            = new MenuItem();
                        sep.Name                                = "MessageMenuMod2¦" + channelIndex.Name;
                        sep.Text                                = "-";

                        MenuItem channMenuInviteOnly            = new MenuItem();
                        channMenuInviteOnly.Name                = channelIndex.Name + "¦" + channelIndex.Server;
                        channMenuInviteOnly.Text                = "Invite Only";
                        channMenuInviteOnly.Checked             = channelIndex.IsInviteOnly;
                        channMenuInviteOnly.Tag                 = "i";
                        channMenuInviteOnly.Click               += new EventHandler(ChannelMenu_Click);

                        MenuItem sep2                           = new MenuItem();
                        sep2.Name                               = "MessageMenuMod4¦" + channelIndex.Name;
                        sep2.Text                               = "-";

                        MenuItem channMenuPrivate               = new MenuItem();
                        channMenuPrivate.Name                   = channelIndex.Name + "¦" + channelIndex.Server;
                        channMenuPrivate.Text                   = "Private";
                        channMenuPrivate.Checked                = channelIndex.IsPrivate;
                        channMenuPrivate.Tag                    = "p";
                        channMenuPrivate.Click                  += new EventHandler(ChannelMenu_Click);

                        MenuItem sep3                           = new MenuItem();
                        sep3.Name                               = "MessageMenuMod6¦" + channelIndex.Name;
                        sep3.Text                               = "-";

                        MenuItem channMenuSecret                = new MenuItem();
                        channMenuSecret.Name                    = channelIndex.Name + "¦" + channelIndex.Server;
                        channMenuSecret.Text                    = "Secret";
                        channMenuSecret.Checked                 = channelIndex.IsSecret;
                        channMenuSecret.Tag                     = "s";
                        channMenuSecret.Click                   += new EventHandler(ChannelMenu_Click);

                        MenuItem sep4                           = new MenuItem();
                        sep4.Name                               = "MessageMenuMod8¦" + channelIndex.Name;
                        sep4.Text                               = "-";

                        MenuItem channMenuOnlyOpsSet            = new MenuItem();
                        channMenuOnlyOpsSet.Name                = channelIndex.Name + "¦" + channelIndex.Server;
                        channMenuOnlyOpsSet.Text                = "Only ops set Topic";
                        channMenuOnlyOpsSet.Checked             = channelIndex.OnlyOpsSetTopic;
                        channMenuOnlyOpsSet.Tag                 = "t";
                        channMenuOnlyOpsSet.Click               += new EventHandler(ChannelMenu_Click);

                        userMenuModerate.MenuItems.AddRange(new MenuItem[] {
                                        channMenuModerated,
                                        sep,
                                        channMenuInviteOnly,
                                        sep2,
                                        channMenuPrivate,
                                        sep3,
                                        channMenuSecret,
                                        sep4,
                                        channMenuOnlyOpsSet}
                                                            );
                    }
                    channelIndex = null;
                }
            }
        }

        /// <summary>
        /// Reads the connected flag that ToggleConnected flips; a negative position gives false.
        /// </summary>
        public bool IsActive(int pointer)
        {
            bool returnValue = false;
            if (pointer > -1) {
                FormWindow windowIndex = (FormWindow)Windows[pointer];
                if (windowIndex != null) {
                    returnValue = windowIndex.isActive;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Same by key; false when no form has that key.
        /// </summary>
        public bool IsActive(string _Name)
        {
            bool returnValue = false;
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1) {
                FormWindow windowIndex = (FormWindow)Windows[pointer];
                if (windowIndex != null) {
                    returnValue = windowIndex.isActive;
                }
            }
            return returnValue;
        }

        #region Evil Events

        /// <summary>
        /// On each DrawItem event this repaints every tab caption, not only _e.Index, in that
        /// page's ForeColor and Font inside its tab rectangle; a brush is created and disposed for
        /// each tab.
        /// </summary>
        private void TabControl_DrawItem(object _Sender, DrawItemEventArgs _e)
        {
            for (int i=0; i<tabControl.TabCount; i++) {
                SolidBrush brushIndex = new SolidBrush(tabControl.TabPages[i].ForeColor);
                _e.Graphics.DrawString(tabControl.TabPages[i].Text, tabControl.TabPages[i].Font, brushIndex, tabControl.GetTabRect(i), StringFormat.GenericDefault);
                brushIndex.Dispose();
            }
        }

        private void TextBox_Pressed(object Sender, KeyPressEventArgs e)
        {
            // Swallow the tab key in the input box
            if(e.KeyChar == '\t') {    
                // Marking the key press handled keeps the tab character out of the text;
                // AcceptsTab is what lets it arrive here.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Raised by a ChannelControl whose topic changed. In window mode with ShowTopic off it
        /// writes "NiceName - Topic" into the title, the form that ConvertTopic and ChangeInterface
        /// split on; otherwise it fills the topic box and clears its Modified flag.
        /// </summary>
        private void TopicChanged(object Sender, EventArgs e)
        {
            ChannelControl channel = (ChannelControl)Sender;
            if (channel != null) {
                if (!mainForm.UseTabs && mainForm.ShowTopic == false) {
                    this.SetWindowText(channel.Name + "¦" + channel.Server, channel.NiceName + " - " + channel.Topic, false);
                } else {
                    TextBox t = this.GetTopicTextBox(channel.Name + "¦" + channel.Server);
                    if (t != null) {
                        t.Text = channel.Topic;
                        t.Modified = false;
                    }
                    t = null;
                }
            }
        }

        /// <summary>
        /// Closes the selected tab. A channel first sends PART with "Closing window" to its server;
        /// a query is only removed; a console disconnects if connected and is removed, or disposes
        /// mainForm if it is the last view.
        /// </summary>
        private void CloseTab(object Sender, EventArgs e)
        {
            string activeName = this.GetSelectedWindow();
            if (activeName != null) {
                if (activeName.StartsWith("#")) {
                    string[] activeSplit = activeName.Split(new char[]{'¦'});
                    // The key splits as "#chan¦server": part 0 is the channel, part 1 the server.
                    mainForm.serverControl.SendRaw("PART " + activeSplit[0] + " :Closing window", activeSplit[1]);
                    this.RemoveWindow(activeName);
                } else {
                    if (activeName.StartsWith("!")) {
                        this.RemoveWindow(activeName);
                    } else {
                        if (mainForm.serverControl.IsConnected(activeName)) {
                            mainForm.serverControl.Disconnect(activeName, mainForm.DefaultQuitMsg);
                        }
                        if (this.GetWindowCount() > 1) {
                            this.RemoveWindow(activeName);
                        } else {
                            mainForm.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposed handler of every FormWindow and the cleanup path in window mode; skipped while
        /// InterFaceChange is set. The server is the second key part, or the whole key for a
        /// console. Channels send PART only if still marked active; consoles disconnect and are
        /// removed, or mainForm is disposed if last.
        /// </summary>
        private void CloseWindow(object Sender, EventArgs e)
        {
            if (!mainForm.InterFaceChange) {
                FormWindow senderIndex = (FormWindow)Sender;
                if (senderIndex != null) {
                    string name;
                    name = senderIndex.Name;
                    string[] stringSplit = name.Split(new char[]{'¦'});
                    string serverIndex = null;
                    if (stringSplit.Length == 2) {
                        serverIndex = stringSplit[1];
                    } else {
                        serverIndex = stringSplit[0];
                    }
                    if (name != null) {
                        if (name.StartsWith("#")) {
                            if (this.IsActive(name)) {
                                mainForm.serverControl.SendRaw("PART " + stringSplit[0] + " :Closing window", stringSplit[1]);
                            }
                            this.RemoveDock(name);
                        } else {
                            if (name.StartsWith("!")) {
                                this.RemoveDock(name);
                            } else {
                                if (mainForm.serverControl.IsConnected(serverIndex)) {
                                    mainForm.serverControl.Disconnect(serverIndex, mainForm.DefaultQuitMsg);
                                }
                                if (this.GetWindowCount() > 1) {
                                    this.RemoveDock(name);
                                } else {
                                    mainForm.Dispose();
                                }
                            }
                        }
                    }
                }
            }
        }
        #region Complex Events

        /// <summary>
        /// Runs on form activation and tab changes. In window mode it records the sender as
        /// ActiveWindow, clears its flashing flag, sends message 0x0115 with 7 to its log and gives
        /// its label a 3D border. In both modes it restores the colour to Colors[23] and focuses
        /// the input box.
        /// </summary>
        public void ChangeFocus(object Sender, EventArgs e)
        {
            string focus = null;
            if (!mainForm.InterFaceChange) {

                if (!mainForm.UseTabs) {

                    FormWindow formWindowIndex = (FormWindow)Sender;
                    if (formWindowIndex != null) {
                        formWindowIndex.isFlashing      = false;
                        focus = formWindowIndex.Name;
                        ActiveWindow                    = formWindowIndex.Name;

                        RichTextBox richTextBoxIndex = this.GetRichTextBox(focus);
                        if (richTextBoxIndex != null) {
                            IRC.Win32.SendMessage(richTextBoxIndex.Handle, 0x0115, 7, 0);
                        }

                        for (int i=0; i < mainForm.toolStrip1.Items.Count; i++)
                        {
                            ToolStripControlHost toolStripControlHostIndex = (ToolStripControlHost)mainForm.toolStrip1.Items[i];
                            if (toolStripControlHostIndex != null && toolStripControlHostIndex.Control != null) {
                                Label statusLabelIndex = (Label)toolStripControlHostIndex.Control;
                                if (statusLabelIndex != null) {
                                    if (statusLabelIndex.Name.ToLower() == formWindowIndex.Name.ToLower()) {
                                        statusLabelIndex.BorderStyle = BorderStyle.Fixed3D;
                                    } else {
                                        statusLabelIndex.BorderStyle = BorderStyle.None;
                                    }
                                }
                                statusLabelIndex = null;
                            }
                            toolStripControlHostIndex = null;
                        }

                        richTextBoxIndex = null;

                    }
                    formWindowIndex = null;

                }

                // In tab mode focus is still null here, so the selected tab's key is used.
                if (focus == null) {
                    focus = this.GetSelectedWindow();
                }
                if (focus != null) {
                    if (this.GetWindowForeColor(focus) != (Color)mainForm.Colors[23])	{
                        this.SetWindowForeColor((Color)mainForm.Colors[23], focus);
                    }

                    TextBox textIndex = this.GetInputTextBox(focus);
                    if (textIndex != null) {
                        textIndex.Focus();
                    }
                    textIndex = null;
                }

            }
        }

        /// <summary>
        /// Left-click on a strip label. Shift-click disposes a channel or query form but keeps
        /// consoles. Clicking the current window's label toggles its visibility, restoring it from
        /// minimized first; another label selects its window. Without shift, the label colour
        /// resets to Colors[23].
        /// </summary>
        private void ChangeWindow(object Sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Label labelIndex = (Label)Sender;
                if (labelIndex != null) {
                    // ShiftPressed is cleared again by Input_KeyUp on the input box.
                    if (mainForm.ShiftPressed == true) {
                        int pointer = GetArrayObjectFromString(labelIndex.Name);
                        if (pointer > -1) {
                            FormWindow windowIndex = (FormWindow)Windows[pointer];
                            if (windowIndex != null) {
                                if (windowIndex.Name.StartsWith("#") || windowIndex.Name.StartsWith("!")) {
                                    windowIndex.Dispose();
                                }
                            }
                        }
                    } else {
                        if (labelIndex.Name == this.GetSelectedWindow())	{
										
                            int pointer = GetArrayObjectFromString(labelIndex.Name);
                            if (pointer > -1) {
                                FormWindow windowIndex = (FormWindow)Windows[pointer];
                                if (windowIndex != null) {
                                    windowIndex.isFlashing = false;
								
                                    if (windowIndex.WindowState == FormWindowState.Minimized) {
                                        windowIndex.WindowState = FormWindowState.Normal;
                                    }

                                    if (windowIndex.Visible == false) {
                                        windowIndex.Visible = true;
                                    } else {
                                        windowIndex.Visible = false;
                                    }
                                }
                            }
                        } else {
                            this.SetSelectedWindow(labelIndex.Name);
                        }

                        if (this.GetWindowForeColor(labelIndex.Name) != (Color)mainForm.Colors[23]) {
                            this.SetWindowForeColor((Color)mainForm.Colors[23], labelIndex.Name);
                        }

                    }
                } else {
                    MessageBox.Show("BUG2");
                }
            }
        }

        /// <summary>
        /// Opens a clicked link only if GetLinkTarget accepts it. With OpenLinksDefault, or when
        /// the configured browser file does not exist, the link is started through the shell;
        /// otherwise the browser gets it as one quoted argument, with each double quote turned into
        /// %22 so the quoting holds.
        /// </summary>
        private void OpenLink(object Sender, LinkClickedEventArgs e)
        {
            string link = GetLinkTarget(e.LinkText);
            if (link == null) {
                return;
            }
            if (mainForm.OpenLinksDefault) {
                Process.Start(link);
            } else {
                if (!File.Exists(mainForm.LinksBrowser)) {
                    Process.Start(link);
                } else {
                    Process.Start(mainForm.LinksBrowser, "\"" + link.Replace("\"", "%22") + "\"");
                }
            }
        }

        private static string GetLinkTarget(string _LinkText)
        {
            Uri uri;
            if (String.IsNullOrEmpty(_LinkText)) {
                return null;
            }
            if (!Uri.TryCreate(_LinkText, UriKind.Absolute, out uri)) {
                if (!Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + _LinkText, UriKind.Absolute, out uri)) {
                    return null;
                }
            }
            string scheme = uri.Scheme;
            if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeFtp
                || scheme == Uri.UriSchemeMailto || scheme == Uri.UriSchemeNews || scheme == Uri.UriSchemeNntp
                || scheme == Uri.UriSchemeGopher) {
                return uri.AbsoluteUri;
            }
            return null;
        }

        /// <summary>
        /// The window-menu handlers find their form by the menu item's Name, the view key. Restore
        /// returns the form to normal size and re-shows an MDI child that Menu_MinimizeWindow or
        /// Form_Resize hid.
        /// </summary>
        private void Menu_RestoreWindow(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                int pointer = this.GetArrayObjectFromString(senderIndex.Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null) {
                        windowIndex.WindowState = FormWindowState.Normal;
                        if (windowIndex.IsMdiChild && !windowIndex.Visible) {
                            windowIndex.Visible = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MDI children are hidden instead of minimized; free-standing forms are minimized
        /// normally.
        /// </summary>
        private void Menu_MinimizeWindow(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                int pointer = this.GetArrayObjectFromString(senderIndex.Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null) {
                        if (windowIndex.IsMdiChild) {
                            windowIndex.Visible = false;
                        } else {
                            windowIndex.WindowState = FormWindowState.Minimized;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maximizes the form named by the menu item; unknown names are ignored.
        /// </summary>
        private void Menu_MaximizeWindow(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                int pointer = this.GetArrayObjectFromString(senderIndex.Name);
                if (pointer > -1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer];
                    if (windowIndex != null) {
                        windowIndex.WindowState = FormWindowState.Maximized;
                    }
                }
            }
        }

        /// <summary>
        /// Activates the form after this one in Windows order, which matches the strip order;
        /// nothing happens at the last form, e.g. with 3 forms and pointer 2.
        /// </summary>
        private void Menu_NextWindow(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                int pointer = this.GetArrayObjectFromString(senderIndex.Name);
                if (pointer > -1 && pointer + 1 >= 0 && pointer + 1 <= Windows.Count-1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer + 1];
                    if (windowIndex != null) {
                        this.ActiveWindow = windowIndex.Name;
                        windowIndex.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Activates the previous form; nothing happens at the first one.
        /// </summary>
        private void Menu_PreviousWindow(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                int pointer = this.GetArrayObjectFromString(senderIndex.Name);
                if (pointer > -1 && pointer - 1 >= 0 && pointer - 1 <= Windows.Count-1) {
                    FormWindow windowIndex = (FormWindow)Windows[pointer - 1];
                    if (windowIndex != null) {
                        this.ActiveWindow = windowIndex.Name;
                        windowIndex.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Disposing the form hands the rest to CloseWindow.
        /// </summary>
        private void Menu_CloseWindow(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                int pointer = this.GetArrayObjectFromString(senderIndex.Name);
                if (pointer > -1) {
                    FormWindow formIndex = (FormWindow)Windows[pointer];
                    if (formIndex != null) {
                        formIndex.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Toggles docking through AttachDetachWindow.
        /// </summary>
        private void Menu_DockWindow(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                int pointer = this.GetArrayObjectFromString(senderIndex.Name);
                if (pointer > -1) {
                    FormWindow formIndex = (FormWindow)Windows[pointer];
                    if (formIndex != null) {
                        this.AttachDetachWindow(formIndex.Name);
                    }
                }
            }
        }

        private void UserMenu_OpenUserTab(object Sender, EventArgs e)
        {
            string activeName = this.GetSelectedWindow();
            if (activeName != null) {
                ListBox listBoxIndex = this.GetListBox(activeName);
                if (listBoxIndex != null && listBoxIndex.SelectedItem != null) {
                    string nickIndex = listBoxIndex.SelectedItem.ToString();
                    if (nickIndex.StartsWith("@") || nickIndex.StartsWith("%") || nickIndex.StartsWith("+")) {
                        nickIndex = nickIndex.Substring(1);
                    }

                    // The server comes from index 1, so the selected view must be a channel key
                    // with a ¦ part.
                    string[] sSplit = activeName.Split(new char[] {'¦'});
                    if (nickIndex != null) {
                        if (!this.CheckWindow("!" + nickIndex.ToLower() + "¦" + sSplit[1])) {
                            // AddWindow lower-cases the element, so the key checked above matches
                            // the one it creates.
                            this.AddWindow("!" + nickIndex, sSplit[1], mainForm.UseTabs, true);

                            ChannelControl cc = mainForm.Channel(activeName);
                            if (cc != null && cc.Users.ContainsKey(nickIndex.ToLower())) {
                                ChannelControl.User cu = (ChannelControl.User)cc.Users[nickIndex.ToLower()];
                                if (cu != null) {
                                    if (!mainForm.UseTabs && mainForm.ShowTopic == false) {
                                        this.SetWindowText("!" + nickIndex.ToLower() + "¦" + sSplit[1], nickIndex + " - " + cu.Ident + "@" + cu.Host, false);
                                    } else {
                                        TextBox tb = this.GetTopicTextBox("!" + nickIndex.ToLower() + "¦" + sSplit[1]);
                                        if (tb != null && tb.Text == "") {
                                            tb.Text = cu.Ident + "@" + cu.Host;
                                        }
                                    }
                                }
                            }
                        } else {
                            ChannelControl cc = mainForm.Channel(activeName);
                            if (cc != null && cc.Users.ContainsKey(nickIndex.ToLower())) {
                                ChannelControl.User cu = (ChannelControl.User)cc.Users[nickIndex.ToLower()];
                                if (cu != null) {
                                    TextBox tb = this.GetTopicTextBox("!" + nickIndex.ToLower() + "¦" + sSplit[1]);
                                    if (tb != null) {
                                        if (tb.Text != cu.Ident + "@" + cu.Host) {
                                            tb.Text = cu.Ident + "@" + cu.Host;
                                        }
                                    }
                                }
                            }
					
                            this.SetSelectedWindow("!" + nickIndex.ToLower() + "¦" + sSplit[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a nick-list menu item into "/Tag nick" for mainForm.ParseOutput with the selected
        /// view as target, after dropping one leading @, % or +.
        /// </summary>
        private void UserMenu_Click(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            string activeName = this.GetSelectedWindow();
            if (activeName != null) {
                ListBox listBoxIndex = this.GetListBox(activeName);
                if (listBoxIndex != null && listBoxIndex.SelectedItem != null) {
                    string nickIndex = listBoxIndex.SelectedItem.ToString();
                    if (nickIndex.StartsWith("@") || nickIndex.StartsWith("%") || nickIndex.StartsWith("+")) {
                        nickIndex = nickIndex.Substring(1);
                    }
                    mainForm.ParseOutput("/" + senderIndex.Tag + " " + nickIndex, activeName);
                }
            }
        }

        /// <summary>
        /// Tab mode always closes the selected tab; window mode disposes the form named like the
        /// menu item.
        /// </summary>
        private void MessagesMenu_CloseWindow(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                if (mainForm.UseTabs) {
                    this.CloseTab(this, new System.EventArgs());
                } else {
                    int pointer = this.GetArrayObjectFromString(senderIndex.Name.ToLower());
                    if (pointer > -1) {
                        FormWindow formIndex = (FormWindow)Windows[pointer];
                        if (formIndex != null) {
                            formIndex.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles a channel mode. A checked item means the mode is set, so it is removed: Name
        /// "#chan¦srv", Tag "m" and Checked true send "MODE #chan -m" to srv; unchecked sends "+m".
        /// The check mark changes only when RefreshChannelMenu runs again.
        /// </summary>
        private void ChannelMenu_Click(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                string[] sSplit = senderIndex.Name.Split(new char[]{'¦'});
                if (sSplit.Length == 2) {
                    mainForm.serverControl.SendRaw("MODE " + sSplit[0] + " " + ((senderIndex.Checked) ? "-" + senderIndex.Tag : "+" + senderIndex.Tag), sSplit[1]);
                }
            }
        }

        /// <summary>
        /// Sends PING to the server named by the console menu item.
        /// </summary>
        private void MenuServer_Ping(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                // The current local time is sent as the ping token, its one trailing parameter.
                mainForm.serverControl.SendRaw("PING :" + System.DateTime.Now.ToString(), senderIndex.Name);
            }
        }

        /// <summary>
        /// Disconnects the console's server with mainForm.DefaultQuitMsg; the console form stays
        /// open.
        /// </summary>
        private void MenuServer_Disconnect(object Sender, EventArgs e)
        {
            MenuItem senderIndex = (MenuItem)Sender;
            if (senderIndex != null) {
                mainForm.serverControl.Disconnect(senderIndex.Name, mainForm.DefaultQuitMsg);
            }
        }

        /// <summary>
        /// Only for MDI children: a minimized one is hidden so its strip label brings it back, and
        /// the log gets message 0x0115 with 7, the same one ChangeFocus sends.
        /// </summary>
        private void Form_Resize(object Sender, EventArgs e)
        {
            FormWindow senderIndex = (FormWindow)Sender;
            if (senderIndex != null) {
                if (senderIndex.IsMdiChild)	{
                    if (senderIndex.WindowState == FormWindowState.Minimized) {
                        senderIndex.Visible = false;
                    }

                    RichTextBox richTextBoxIndex = this.GetRichTextBox(senderIndex.Name);

                    if (richTextBoxIndex != null) {
                        IRC.Win32.SendMessage(richTextBoxIndex.Handle, 0x0115, 7, 0);
                    }

                }
            }
        }

        /// <summary>
        /// Moves focus to the input box of the view that owns the sender on any wheel turn.
        /// </summary>
        private void Messages_MouseWheel(object Sender, MouseEventArgs e)
        {
            RichTextBox rtbIndex = (RichTextBox)Sender;
            if (rtbIndex != null && e.Delta != 0) {
                string sName = null;
                if (!mainForm.UseTabs) {
                    sName = rtbIndex.FindForm().Name;
                } else {
                    sName = this.GetSelectedWindow();
                }

                TextBox tbIndex = this.GetInputTextBox(sName);
                if (tbIndex != null) {
                    tbIndex.Focus();
                }
            }
        }

        /// <summary>
        /// Wheel turns in the input box scroll the log: message 0x0115 goes to it with 0 for a
        /// positive delta and 1 for a negative one. The view is found from the parent form in
        /// window mode and from the selected tab in tab mode.
        /// </summary>
        private void Input_MouseWheel(object Sender, MouseEventArgs e)
        {
            TextBox tbIndex = (TextBox)Sender;
            if (tbIndex != null) {
                string sName;
                sName = null;
                if (!mainForm.UseTabs) {
                    sName = tbIndex.FindForm().Name;
                } else {
                    sName = this.GetSelectedWindow();
                }

                RichTextBox rtbIndex = this.GetRichTextBox(sName);
                if (rtbIndex != null) {
                    if (e.Delta > 0)
                    {
                        IRC.Win32.SendMessage(rtbIndex.Handle, 0x0115, 0, 0);
                    } else if (e.Delta < 0)	{
                        IRC.Win32.SendMessage(rtbIndex.Handle, 0x0115, 1, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Unless text is selected, a click in the log sends focus back to the input box; when
        /// GetScrollPos reports 0 for bar 1, the log first gets message 0x0115 with 7. With a
        /// selection nothing happens, so a dragged selection survives.
        /// </summary>
        private void Messages_MouseClick(object Sender, MouseEventArgs e)
        {
            RichTextBox rtbIndex = (RichTextBox)Sender;
            if (rtbIndex != null && rtbIndex.SelectedText == "") {
                string sName;
                sName = null;
                if (!mainForm.UseTabs) {
                    sName  = rtbIndex.FindForm().Name;
                } else {
                    sName = this.GetSelectedWindow();
                }

                TextBox tbIndex = this.GetInputTextBox(sName);
                if (tbIndex != null) {
                    if (IRC.Win32.GetScrollPos(rtbIndex.Handle, 1) == 0) {
                        IRC.Win32.SendMessage(rtbIndex.Handle, 0x0115, 7, 0);
                    }
                    tbIndex.Focus();
                }
            }
        }

        /// <summary>
        /// Any key released in the log sends focus back to the input box.
        /// </summary>
        private void Messages_KeyUp(object Sender, EventArgs e)
        {
            RichTextBox rtbIndex = (RichTextBox)Sender;
            if (rtbIndex != null) {
                string sName = null;

                if (!mainForm.UseTabs) {
                    sName = rtbIndex.FindForm().Name;
                } else {
                    sName = this.GetSelectedWindow();
                }

                TextBox tbIndex = this.GetInputTextBox(sName);
                if (tbIndex != null) {
                    tbIndex.Focus();
                }
            }
        }

        /// <summary>
        /// Clears the shift flag that ChangeWindow reads.
        /// </summary>
        private void Input_KeyUp(object Sender, EventArgs e)
        {
            mainForm.ShiftPressed = false;
        }

        private void Messages_Click(object Sender, EventArgs e)
        {
            RichTextBox rtbIndex = (RichTextBox)Sender;
            if (rtbIndex != null) {
                string sName = null;

                if (!mainForm.UseTabs) {
                    sName = rtbIndex.FindForm().Name;
                } else {
                    sName = this.GetSelectedWindow();
                }

                if (sName != null) {
                    string[] sSplit = sName.Split(new char[] {'¦'});

                    // http://forums.microsoft.com/MSDN/ShowPost.aspx?PostID=516653&SiteID=1
                    int nStart = rtbIndex.SelectionStart;

                    // A space is appended so a word at the end still has one after it. Example:
                    // "join #chan now" with the caret at 7: last space 4, next space 10, giving
                    // "#chan", which sends "JOIN #chan". A caret at 0 does nothing.
                    string text = rtbIndex.Text + " ";
                    if (nStart > 0) {
                        int nLastSpace = text.LastIndexOf(' ', nStart-1);
                        int nNextSpace = text.IndexOf(' ', nStart);
                        if (nNextSpace > nLastSpace) {
                            string clickText = text.Substring(nLastSpace + 1, nNextSpace - nLastSpace - 1).Trim();
                            if (clickText.StartsWith("#")) {
                                if (clickText.IndexOf("\n") == -1) {
                                    // Colons are removed, so "#chan:" joins "#chan". The server is
                                    // key part 1, or the whole key for a console.
                                    mainForm.serverControl.SendRaw("JOIN " + clickText.Replace(":", ""), sSplit.Length == 2 ? sSplit[1] : sSplit[0]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a hand cursor over a single-line word starting with "#", the words Messages_Click
        /// joins. The substring starts at the space and Trim drops it; when the bounds test fails,
        /// e.g. over the first word with no space before it, the cursor is left as it was.
        /// </summary>
        private void Messages_MouseMove(object Sender, MouseEventArgs e)
        {
            RichTextBox rtbIndex = (RichTextBox)Sender;
            if (rtbIndex != null) {

                Point point = new Point(e.X, e.Y);
                int nPos = rtbIndex.GetCharIndexFromPosition(point);

                if (nPos > 0 && nPos <= rtbIndex.Text.Length) {
                    string text = rtbIndex.Text + " ";

                    int nFirstPart = text.LastIndexOf(' ', nPos-1);
                    int nLastPart = text.IndexOf(' ', nPos);

                    if (nFirstPart > 0 && nFirstPart < text.Length && nLastPart > 0 && nLastPart < text.Length && nLastPart > nFirstPart) {
					
                        string hoverText = text.Substring(nFirstPart, nLastPart-nFirstPart).Trim();
                        if (hoverText.StartsWith("#")) {
                            if (hoverText.IndexOf("\n") == -1) {
                                rtbIndex.Cursor = Cursors.Hand;
                            } else {
                                rtbIndex.Cursor = Cursors.Arrow;
                            }
                        } else {
                            rtbIndex.Cursor = Cursors.Arrow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entering the input box resets mainForm.HistPointer to -1 and empties mainForm.FirstMsg.
        /// </summary>
        private void TextBox_GotFocus(object Sender, EventArgs e)
        {
            TextBox tbIndex = (TextBox)Sender;
            if (tbIndex != null) {
                mainForm.HistPointer    = -1;
                mainForm.FirstMsg       = "";
            }
        }
        #endregion
        #endregion
    }
}
