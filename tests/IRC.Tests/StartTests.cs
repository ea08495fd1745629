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
                Assert.Equal(session.Form.ConfMsgs, buffer.Length);
                Assert.Contains("Welcome to the test network", buffer[buffer.Length - 1]);
            }
        }
    }
}
