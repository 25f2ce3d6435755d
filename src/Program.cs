using System;
using System.Windows.Forms;
using SolutionsFrameworkService.ELRITRA.Views;

namespace SolutionsFrameworkService.ELRITRA
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point: frmMain_Load reads the command line and does the rest.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
