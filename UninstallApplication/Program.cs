/*
 * Uninstalls the Windows Installer package or product code given as the first argument by starting
 * msiexec.exe from the system folder, and does nothing when no non-empty argument is given.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security;
using System.Runtime;


namespace UninstallApplication
{
    internal class Program
    {
        static void Main(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }

            string param = args[0];

            if (param == string.Empty)
            {
                return;
            }
            
            string sysFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);

            string path = sysFolder + "\\msiexec.exe";
            // Quotes are stripped so the value cannot close the quoted argument early; -x requests
            // removal and /qb shows basic progress UI.
            string arg = "-x \"" + param.Replace("\"", string.Empty) + "\" /qb";

            var uninstall = new Process();

            uninstall.StartInfo.FileName = path;
            uninstall.StartInfo.Arguments = arg;
            uninstall.StartInfo.CreateNoWindow = true;
            uninstall.StartInfo.ErrorDialog = true;
            uninstall.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Main returns without waiting for msiexec, so the exit code says nothing about the
            // uninstall result.
            uninstall.Start();
        }
    }
}
