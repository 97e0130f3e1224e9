using System;
using System.Windows.Forms;

namespace SynoFen
{
    static class Program
    {
        // The exit code is the one the click handlers set in Environment.ExitCode.
        [STAThread]
        static void Main()
        {
            Application.Run(new Form_Branch());
        }
    }
}
