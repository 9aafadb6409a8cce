using System;
using System.Windows.Forms;

namespace SupportHelper
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application. It creates the support assistant launcher and executes it.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                SupportAssistantLauncher supportAssistantLauncher = new SupportAssistantLauncher(args);
                supportAssistantLauncher.Execute();
            } 
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Environment.ExitCode = 1;
            }
        }
    }
}
