/*
 * Starts the WinForms message loop on a single-threaded apartment thread with the main window.
 */
using System;
using System.Windows.Forms;

namespace LM2RF_adapter
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
