using System;
using System.Collections;
using System.Windows.Forms;

namespace IRC
{
    /// <summary>
    /// The state of one joined channel: its users, topic and modes. The view that shows it is
    /// "Name¦Server", and its user list is kept in step with Users.
    /// </summary>
    public class ChannelControl
    {
        private MainForm            mainForm;
        private string              topic = "";
        public string			Name;
        public string			Server;
        public string			NiceName;
        // Lowercased nick -> User
        public Hashtable			Users = new Hashtable();
        public bool			SyncChannel;
        public bool			IsModerated;
        public bool			IsInviteOnly;
        public bool			IsPrivate;
        public bool			IsSecret;
        public bool			OnlyOpsSetTopic;

        public event EventHandler TopicChanged;

        public class User
        {
            public string			Nick;
            // Nick as the user list shows it, with the @ % + prefix of its highest mode.
            public string			ChannelNick;
            public string			Ident = "";
            public string			Host = "";
            // The o, h and v modes the user holds.
            public string			Modes = "";
        }

        public ChannelControl(MainForm _mainForm, string _Name, string _Server, string _NiceName)
        {
            this.mainForm	= _mainForm;
            this.Name		= _Name;
            this.Server		= _Server;
            this.NiceName	= _NiceName;
        }

        public string Topic
        {
            get { return this.topic; }
            set {
                this.topic = value;
                if (this.TopicChanged != null) {
                    this.TopicChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Adds a user as a names reply gives it: the nick with an optional @ % or + prefix. A user
        /// that is already known only takes the new prefix.
        /// </summary>
        public User AddUser(string _ChannelNick)
        {
            string modeIndex = "";
            string nickIndex = _ChannelNick;
            if (nickIndex.StartsWith("@")) {
                modeIndex = "o";
            } else if (nickIndex.StartsWith("%")) {
                modeIndex = "h";
            } else if (nickIndex.StartsWith("+")) {
                modeIndex = "v";
            }
            if (modeIndex != "") {
                nickIndex = nickIndex.Substring(1);
            }

            User userIndex = (User)this.Users[nickIndex.ToLower()];
            if (userIndex == null) {
                userIndex		= new User();
                userIndex.Nick	= nickIndex;
                this.Users.Add(nickIndex.ToLower(), userIndex);
            }
            this.SetUserModes(userIndex, modeIndex);
            return userIndex;
        }

        public void RemoveUser(string _Nick)
        {
            User userIndex = (User)this.Users[_Nick.ToLower()];
            if (userIndex != null) {
                this.Users.Remove(_Nick.ToLower());
                ListBox listBoxIndex = this.GetListBox();
                if (listBoxIndex != null) {
                    listBoxIndex.Items.Remove(userIndex.ChannelNick);
                }
            }
        }

        public void RenameUser(string _Nick, string _NewNick)
        {
            User userIndex = (User)this.Users[_Nick.ToLower()];
            if (userIndex != null) {
                this.Users.Remove(_Nick.ToLower());
                this.Users[_NewNick.ToLower()] = userIndex;
                userIndex.Nick = _NewNick;
                this.SetUserModes(userIndex, userIndex.Modes);
            }
        }

        public void ClearUsers()
        {
            this.Users.Clear();
            ListBox listBoxIndex = this.GetListBox();
            if (listBoxIndex != null) {
                listBoxIndex.Items.Clear();
            }
        }

        /// <summary>
        /// Applies a mode change such as "+o-v" with its arguments, starting at _Args[_First]. The
        /// m i p s t flags set the channel's own flags, o h v a user's prefix. _All means the
        /// modes are the channel's complete set (a 324 reply), so flags it lacks are off.
        /// </summary>
        public void SetModes(string _Modes, string[] _Args, int _First, bool _All)
        {
            if (_All) {
                this.IsModerated = this.IsInviteOnly = this.IsPrivate = this.IsSecret = this.OnlyOpsSetTopic = false;
            }
            bool adding = true;
            int argIndex = _First;
            foreach (char modeIndex in _Modes) {
                switch (modeIndex) {
                    case '+': adding = true; break;
                    case '-': adding = false; break;
                    case 'm': this.IsModerated = adding; break;
                    case 'i': this.IsInviteOnly = adding; break;
                    case 'p': this.IsPrivate = adding; break;
                    case 's': this.IsSecret = adding; break;
                    case 't': this.OnlyOpsSetTopic = adding; break;
                    case 'o':
                    case 'h':
                    case 'v':
                        if (argIndex < _Args.Length) {
                            User userIndex = (User)this.Users[_Args[argIndex].ToLower()];
                            if (userIndex != null) {
                                string userModes = userIndex.Modes.Replace(modeIndex.ToString(), "");
                                this.SetUserModes(userIndex, adding ? userModes + modeIndex : userModes);
                            }
                        }
                        argIndex++;
                        break;
                    // These take an argument too; l only when it is set.
                    case 'b':
                    case 'e':
                    case 'I':
                    case 'k':
                        argIndex++;
                        break;
                    case 'l':
                        if (adding) {
                            argIndex++;
                        }
                        break;
                }
            }
        }

        private void SetUserModes(User _User, string _Modes)
        {
            string channelNick = _User.Nick;
            if (_Modes.IndexOf('o') > -1) {
                channelNick = "@" + _User.Nick;
            } else if (_Modes.IndexOf('h') > -1) {
                channelNick = "%" + _User.Nick;
            } else if (_Modes.IndexOf('v') > -1) {
                channelNick = "+" + _User.Nick;
            }
            _User.Modes = _Modes;

            ListBox listBoxIndex = this.GetListBox();
            if (listBoxIndex != null) {
                if (_User.ChannelNick != null) {
                    listBoxIndex.Items.Remove(_User.ChannelNick);
                }
                listBoxIndex.Items.Add(channelNick);
            }
            _User.ChannelNick = channelNick;
        }

        private ListBox GetListBox()
        {
            return this.mainForm.windowControl.GetListBox(this.Name + "¦" + this.Server);
        }
    }
}
