/*
 * Checks startup: registration shows the welcome in the console, the console sends slash commands
 * raw but refuses plain text, and the per-view message buffer holds only the newest ConfMsgs
 * lines.
 */
using System;
using Xunit;

namespace IRC.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartRegistersAndShowsTheWelcomeInTheConsole(bool _UseTabs)
        {
            using (Session session = new Session(_UseTabs)) {
                Assert.Contains("Welcome to the test network", session.Console());
                string[] buffer = session.Ui(() => (string[])session.Form.Messages[Session.Server]);
                // The buffer is sized to ConfMsgs even with few lines, and its last slot holds the
                // newest line.
                Assert.Equal(session.Form.ConfMsgs, buffer.Length);
                Assert.Contains("Welcome to the test network", buffer[buffer.Length - 1]);
            }
        }

        [Fact]
        public void ConsoleSendsCommandsRawAndRefusesPlainText()
        {
            using (Session session = new Session(true)) {
                session.Type(Session.Server, "/join #test");
                Assert.Equal("JOIN #test", session.Next());
                session.Type(Session.Server, "hello");
                // Plain text typed in the console is not sent; ExpectNothingSent checks this with
                // its marker line.
                session.ExpectNothingSent();
                Assert.Contains("Not sent", session.Console());
            }
        }

        [Fact]
        public void MessageBufferKeepsTheNewestLines()
        {
            using (Session session = new Session(true, true, form => form.ConfMsgs = 3)) {
                for (int i = 1; i <= 4; i++) {
                    session.Send(":irc.test NOTICE me :line " + i);
                }
                session.WaitFor(() => session.Console().Contains("line 4"));
                string[] buffer = session.Ui(() => (string[])session.Form.Messages[Session.Server]);
                Assert.Equal(3, buffer.Length);
                Assert.Contains("line 2", buffer[0]);
                Assert.Contains("line 4", buffer[2]);
            }
        }
    }
}
