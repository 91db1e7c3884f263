/*
 * Entry point that sets up Windows Forms rendering and runs the main window's message loop until
 * the window closes.
 */
using System;
using System.Windows.Forms;

namespace P038_ODM_utility
{
    static class Program
    {
        /// <summary>
        /// Starts the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
