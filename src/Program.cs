using System;
using System.Windows.Forms;

namespace BraraVio
{
    internal static class Program
    {
        /// <summary>
        /// GardeTec.exe opens the licence window; GardeTec.exe --admin opens the admin panel.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--admin")
                Application.Run(new AdminForm());
            else
                Application.Run(new LicenseForm(new LicenseManager()));
        }
    }
}
