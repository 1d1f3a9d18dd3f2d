/*
 * Sets up and removes a driver package and a utility installer by running command-line tools, with
 * a mode that runs the system assessment tool instead. Main turns the command-line switches into a
 * mode and a driver flag and passes them to Form1; DoWork later runs the tools for that mode in a
 * fixed order. The tools are run through RunTool, which waits for each one to exit and captures
 * its standard output. FindDriverPackages reads the store listing that this output contains, and
 * both DetectPreVersion and the uninstall path depend on it. Every package path is relative, so
 * the current directory must be the package folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Setup_exe
{
    static class Module1
    {
        public static int g_nInstallState = 0;	//0 default, 1 restart, 2 failure, 3 previous version detected, 4 install success
        /// <summary>
        /// Shared with Form1; the tests expect the progress bar to show this value while the work
        /// runs.
        /// </summary>
        public static int g_nProgress = 0;

        [STAThread]
        static void Main(string[] args)
        {
            int nFunc = 0;			//install
            bool bDriver = true;

            // Unknown switches are ignored, and the match does not depend on case. When several
            // mode switches are given, the last one wins: "/u /a" leaves nFunc at 2.
            foreach (string strArg in args)
            {
                switch (strArg.ToLower())
                {
                    case "/u" :	nFunc = 1; break;	//uninstall
                    case "/a" :	nFunc = 2; break;	//run Windows System Assessment Tool
                    case "/nodriver" :	bDriver = false; break;
                }
            }

            Application.EnableVisualStyles();
            Application.Run(new Form1(nFunc, bDriver));
        }

        public static ushort GetSystemDefaultLangID()
        {
            // The cast keeps the low 16 bits of the LCID, which is 0x0409 for en-US.
            return (ushort)CultureInfo.InstalledUICulture.LCID;
        }

        // Lang\XXXX.ini in the current folder, lines ID=text
        public static string GetLangStr(string strID)
        {
            // The ID is written as four hex digits, so en-US reads Lang\0409.ini.
            string strFile = Path.Combine("Lang", GetSystemDefaultLangID().ToString("X4") + ".ini");
            if (File.Exists(strFile) == false)
                return null;

            foreach (string strLine in File.ReadAllLines(strFile))
            {
                int nPos = strLine.IndexOf('=');
                // Requiring nPos > 0 skips lines that start with '='. The key is trimmed but the
                // value is returned as written. The first matching line wins, and null means there
                // is no file or no such key.
                if (nPos > 0 && strLine.Substring(0, nPos).Trim() == strID)
                    return strLine.Substring(nPos + 1);
            }
            return null;
        }

        // returns 0, or the exit code of the first tool that fails
        public static int DoWork(int nFunc, bool bDriver)
        {
            int nRet = 0;
            string strMsi = Path.Combine("Utility", "VelteVik.msi");
            string strOut;

            switch (nFunc)
            {
                case 0 :	//install
                    // The installer runs only if the driver step returned 0, or was skipped
                    // because bDriver is false.
                    if (bDriver)
                        nRet = RunTool("pnputil.exe", "-i -a " + Path.Combine("Driver", "VelteVik.inf"), out strOut);
                    if (nRet == 0)
                        nRet = RunTool("msiexec.exe", "/i " + strMsi + " /qn", out strOut);
                    break;

                case 1 :	//uninstall
                    if (bDriver)
                    {
                        // Packages are removed in listing order, and each later one is skipped
                        // once one of them fails. The installer is then removed only if every
                        // removal returned 0.
                        foreach (string strInf in FindDriverPackages())
                        {
                            if (nRet == 0)
                                nRet = RunTool("pnputil.exe", "-f -d " + strInf, out strOut);
                        }
                    }
                    if (nRet == 0)
                        nRet = RunTool("msiexec.exe", "/x " + strMsi + " /qn", out strOut);
                    break;

                case 2 :	//Windows System Assessment Tool
                    nRet = RunTool("winsat.exe", "formal", out strOut);
                    break;
            }
            // Any other nFunc runs nothing and returns 0.
            return nRet;
        }

        public static bool DetectPreVersion()
        {
            return FindDriverPackages().Count > 0;
        }

        // published names of the VelteVik packages in the driver store
        static List<string> FindDriverPackages()
        {
            List<string> list = new List<string>();
            string strOut;
            string strInf = null;

            RunTool("pnputil.exe", "-e", out strOut);
            // Trim also strips the '\r' that Split('\n') leaves on CRLF output.
            foreach (string strLine in strOut.Split('\n'))
            {
                int nPos = strLine.IndexOf(':');
                if (nPos < 0)
                    continue;

                string strKey = strLine.Substring(0, nPos).Trim();
                string strValue = strLine.Substring(nPos + 1).Trim();
                if (strKey == "Published name")
                    strInf = strValue;
                else if (strKey == "Driver package provider" && strValue == "VelteVik")
                    list.Add(strInf);
            }
            return list;
        }

        static int RunTool(string strFile, string strArgs, out string strOut)
        {
            ProcessStartInfo info = new ProcessStartInfo(strFile, strArgs);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;

            using (Process proc = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so a tool that fills the
                // pipe cannot block while this call waits for it. Standard error is not
                // redirected.
                strOut = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return proc.ExitCode;
            }
        }

        // Windows' unsigned-driver warning
        public static bool FindUnsignWindow()
        {
            foreach (Process proc in Process.GetProcesses())
            {
                // The title must match exactly, and the scan returns at the first match.
                if (proc.MainWindowTitle == "Windows Security")
                    return true;
            }
            return false;
        }

        public static void RebootSystem()
        {
            // Returns without waiting; "/t 0" asks for the restart with no delay.
            Process.Start("shutdown.exe", "/r /t 0");
        }
    }
}
