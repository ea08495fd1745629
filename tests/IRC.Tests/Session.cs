using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IRC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IRC.Tests
{
    /// <summary>
    /// A MainForm running on its own UI thread, connected to an IRC server that the test plays
    /// on a loopback port. The client is registered as "me" when the constructor returns.
    /// </summary>
    public class Session : IDisposable
    {
        public MainForm Form;
        public const string Server = "localhost";
        public FakeServer Irc = new FakeServer();
        private Thread uiThread;

        public Session(bool _UseTabs, bool _ShowTopic = true, Action<MainForm> _Setup = null)
        {
            ManualResetEvent loaded = new ManualResetEvent(false);
            uiThread = new Thread(delegate() {
                Form = new MainForm();
                Form.Server = Server;
                Form.Port = Irc.Port;
                Form.Nick = "me";
                Form.UseTabs = _UseTabs;
                Form.ShowTopic = _ShowTopic;
                if (_Setup != null) {
                    _Setup(Form);
                }
                Form.Shown += delegate { loaded.Set(); };
                Application.Run(Form);
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            Assert.True(loaded.WaitOne(20000), "the main window did not open");
            Irc.Accept("me");
            WaitFor(() => Console().Contains("Welcome to the test network"));
        }

        public string Next()
        {
            return Irc.Next();
        }

        public string Expect(string _Start)
        {
            return Irc.Expect(_Start);
        }

        public void Send(string _Line)
        {
            Irc.Send(_Line);
        }

        /// <summary>
        /// Asserts that the client sent nothing since the last line read, by sending a marker
        /// command through the client and reading it as the next line.
        /// </summary>
        public void ExpectNothingSent()
        {
            Ui(() => Form.ParseOutput("/marker", Server));
            Assert.Equal("MARKER", Next());
        }

        /// <summary>Waits until the main form is gone and its UI thread has ended.</summary>
        public bool Ended()
        {
            return uiThread.Join(10000);
        }


        public T Ui<T>(Func<T> _Function)
        {
            return (T)Form.Invoke(_Function);
        }

        public void Ui(Action _Action)
        {
            Form.Invoke(_Action);
        }

        public void WaitFor(Func<bool> _Condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!Ui(_Condition)) {
                Assert.True(DateTime.Now < end, "timed out waiting for the window");
                Thread.Sleep(20);
            }
        }

        /// <summary>Calls a protected On... method of a control, as the control does for its event.</summary>
        public void Raise(object _Control, string _Method, EventArgs _Args)
        {
            Ui(() => _Control.GetType().GetMethod(_Method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_Control, new object[] {_Args}));
        }

        /// <summary>A context menu item by its path of texts, e.g. "Info", "Whois".</summary>
        public MenuItem Item(Menu _Menu, params string[] _Path)
        {
            return Ui(() => {
                Menu menuIndex = _Menu;
                foreach (string text in _Path) {
                    MenuItem found = null;
                    foreach (MenuItem item in menuIndex.MenuItems) {
                        if (item.Text == text) {
                            found = item;
                        }
                    }
                    Assert.True(found != null, "no menu item " + text);
                    menuIndex = found;
                }
                return (MenuItem)menuIndex;
            });
        }

        /// <summary>Clicks a context menu item, found by its path of texts.</summary>
        public void Click(Menu _Menu, params string[] _Path)
        {
            MenuItem item = Item(_Menu, _Path);
            Ui(() => item.PerformClick());
        }

        /// <summary>Selects a view, types a line into its input box and presses Enter.</summary>
        public void Type(string _View, string _Text)
        {
            Ui(() => {
                Views.SetSelectedWindow(_View);
                Views.GetInputTextBox(_View).Text = _Text;
                Form.SendButton.PerformClick();
            });
        }

        public string[] Users(string _View)
        {
            return Ui(() => {
                ListBox listBoxIndex = Views.GetListBox(_View);
                string[] users = new string[listBoxIndex.Items.Count];
                listBoxIndex.Items.CopyTo(users, 0);
                return users;
            });
        }

        public WindowControl Views
        {
            get { return Form.windowControl; }
        }

        /// <summary>The text of a view's message box.</summary>
        public string Text(string _View)
        {
            return Ui(() => Views.GetRichTextBox(_View) == null ? null : Views.GetRichTextBox(_View).Text);
        }

        public string Console()
        {
            return Text(Server);
        }

        /// <summary>Joins a channel as the server would confirm it, with users and a topic.</summary>
        public void Join(string _Channel, string _Names, string _Topic)
        {
            Ui(() => Form.ParseOutput("/join " + _Channel, Server));
            Assert.Equal("JOIN " + _Channel, Expect("JOIN"));
            Send(":me!me@localhost JOIN :" + _Channel);
            Assert.Equal("MODE " + _Channel, Next());
            Assert.Equal("WHO " + _Channel, Next());
            Send(":irc.test 353 me = " + _Channel + " :" + _Names);
            Send(":irc.test 332 me " + _Channel + " :" + _Topic);
            Send(":irc.test 324 me " + _Channel + " +nt");
            string view = _Channel.ToLower() + "¦" + Server;
            WaitFor(() => Form.Channel(view) != null && Form.Channel(view).OnlyOpsSetTopic);
        }

        public void Dispose()
        {
            try {
                if (!Form.IsDisposed && uiThread.IsAlive) {
                    Form.BeginInvoke(new Action(Application.ExitThread));
                }
            } catch (Exception) {
            }
            uiThread.Join(10000);
            Irc.Dispose();
        }
    }
}
