/*
 * Runs the message loop with the Updates dialog as main form.
 */
using System;
using System.Windows.Forms;

namespace ScreenCamera
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormUpdates());
        }
    }
}
