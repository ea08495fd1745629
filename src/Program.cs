/*
 * Starts the client by running MainForm's message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace IRC
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
