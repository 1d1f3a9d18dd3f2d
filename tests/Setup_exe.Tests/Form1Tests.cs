/*
 * Drives Form1 end to end the way Main would build it: each test clicks its buttons, pumps
 * messages until the label shows the expected text, then checks what the stub tools left in a
 * per-test state folder. The constructor resets the shared Module1 fields and the current
 * directory, and it points STUB_STATE at a fresh folder. Dispose removes that folder and any Lang
 * folder a test wrote. Tests run one at a time because they share the current directory, PATH,
 * environment variables and Module1's static fields.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Setup_exe;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup_exe.Tests
{
    // Form1 as Module1.Main makes it: Form1(nFunc, bDriver), nFunc 0 install, 1 /u, 2 /a; bDriver false with /nodriver.
    // The working folder is the build output with the package files; stubs/ is first on PATH.
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Labels are compared exactly, so any change to Form1's wording breaks these tests.
        /// </summary>
        const string strInstall = "Do you want to install VelteVik VGA driver and utilities?";
        const string strUtilities = "Do you want to install VelteVik VGA utilities?";
        const string strSuccess = "Installation success!\nWould you like to view the ReadMe file now?";
        const string strRestart = "Do you want to restart your computer to take effect?";

        static readonly string strOutput = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own unused state
        /// folder.
        /// </summary>
        readonly string strState = Path.Combine(Path.GetTempPath(), "stub-state-" + Guid.NewGuid());
        Form1 form;

        public Form1Tests()
        {
            Directory.SetCurrentDirectory(strOutput);
            Environment.SetEnvironmentVariable("STUB_STATE", strState);
            Module1.g_nInstallState = 0;
            Module1.g_nProgress = 0;
            // Callbacks posted through the synchronization context then run on this thread
            // whenever WaitFor pumps messages.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public void Dispose()
        {
            if (form != null)
                form.Dispose();
            Directory.SetCurrentDirectory(strOutput);
            if (Directory.Exists("Lang"))
                Directory.Delete("Lang", true);
            if (Directory.Exists(strState))
                Directory.Delete(strState, true);
        }

        /// <summary>
        /// Disposing the previous form lets one test start the form twice. Resetting the install
        /// state keeps a value from an earlier run from carrying into the new form.
        /// </summary>
        void Start(int nFunc, bool bDriver, string strQuestion)
        {
            if (form != null)
                form.Dispose();
            Module1.g_nInstallState = 0;
            form = new Form1(nFunc, bDriver);
            form.Show();
            Assert.Equal(strQuestion, Label);
        }

        /// <summary>
        /// Looks the label up by control name on every read, so it always shows the current text.
        /// </summary>
        string Label { get { return form.Controls["label1"].Text; } }

        // clicks a button and pumps the messages until the label reads strExpect
        void Click(string strButton, string strExpect)
        {
            ((Button)form.Controls[strButton]).PerformClick();
            // WaitFor returns silently on timeout, so this Assert is what reports a label that
            // never changed.
            WaitFor(() => Label == strExpect);
            Assert.Equal(strExpect, Label);
        }

        static void WaitFor(Func<bool> done)
        {
            // Polls for up to 20 seconds, every 20 ms, and checks the condition before each pump.
            // On timeout it simply returns, and the caller decides whether that is a failure.
            for (DateTime end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
        }

        string State(string strName)
        {
            string strPath = Path.Combine(strState, strName);
            // The stub may write its file after the label has changed, so the check waits for the
            // file. After 20 seconds it returns null.
            WaitFor(() => File.Exists(strPath));
            return File.Exists(strPath) ? File.ReadAllText(strPath).Trim() : null;
        }

        string[] DriverStore()
        {
            string strStore = Path.Combine(strState, "driverstore");
            // A missing driverstore folder counts as an empty store.
            return Directory.Exists(strStore) ? Directory.GetFiles(strStore) : new string[0];
        }

        [Fact]
        public void InstallStoresDriverAndUtilities()
        {
            Start(0, true, strInstall);
            Click("btnYes", strSuccess);
            Assert.Single(DriverStore());
            Assert.NotNull(State("VelteVik.msi.installed"));
        }

        [Fact]
        public void NoDriverInstallsUtilitiesOnly()
        {
            Start(0, false, strUtilities);
            Click("btnYes", strSuccess);
            Assert.Empty(DriverStore());
            Assert.NotNull(State("VelteVik.msi.installed"));
        }

        [Fact]
        public void PreviousVersionIsRemovedOnYesAndKeptOnNo()
        {
            // Installing directly through DoWork first means the form starts by finding a previous
            // version.
            Assert.Equal(0, Module1.DoWork(0, true));
            const string strPrevious = "A previous version of VGA driver was detected. Would you like to remove the existing driver now?";

            Start(0, true, strPrevious);
            // No keeps the old package and moves on to the normal install question.
            Click("btnNo", strInstall);
            Assert.Single(DriverStore());

            Start(0, true, strPrevious);
            Click("btnYes", "Uninstallation success!\n" + strRestart);
            Assert.Empty(DriverStore());
        }

        [Fact]
        public void UninstallRemovesDriverAndUtilities()
        {
            Assert.Equal(0, Module1.DoWork(0, true));
            Start(1, true, "Do you want to uninstall VelteVik VGA driver and utilities?");
            Click("btnYes", "Uninstallation success!\n" + strRestart);
            Assert.Empty(DriverStore());
            Assert.False(File.Exists(Path.Combine(strState, "VelteVik.msi.installed")));
        }

        [Fact]
        public void AuditRunsWinSat()
        {
            Start(2, true, "Do you want to run Windows System Assessment Tool?");
            Click("btnYes", "It's finished!\n" + strRestart);
            // The winsat stub's report includes the processor count.
            Assert.Contains("Processors : " + Environment.ProcessorCount, State("winsat.txt"));
        }

        [Fact]
        public void ReadMeOpensInWordPad()
        {
            Assert.Equal(0x0409, Module1.GetSystemDefaultLangID());	//the test command runs with LANG=en_US.UTF-8
            Start(0, false, strUtilities);
            Click("btnYes", strSuccess);
            // The second Yes answers the ReadMe question, and the restart question follows.
            Click("btnYes", strRestart);
            Assert.Equal("ReadME.rtf", State("wordpad.txt"));
        }

        [Fact]
        public void RestartAsksWindowsAndCloses()
        {
            Start(2, true, "Do you want to run Windows System Assessment Tool?");
            Click("btnYes", "It's finished!\n" + strRestart);
            ((Button)form.Controls["btnYes"]).PerformClick();
            Assert.Equal("/r /t 0", State("shutdown.txt"));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void FailureShowsExitCodeAndOkCloses()
        {
            Start(1, true, "Do you want to uninstall VelteVik VGA driver and utilities?");
            // msiexec's 1605 (not installed), as Linux passes it on: the low byte
            Click("btnYes", "Uninstallation failure!\nError code : " + (1605 & 0xFF) + "\n\nPlease Run Setup.exe as an Administrator!");
            // After a failure only one button is left, and it closes the form.
            Assert.False(form.Controls["btnYes"].Visible);
            Assert.Equal("OK", form.Controls["btnNo"].Text);
            ((Button)form.Controls["btnNo"]).PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void LanguageFileGivesTextsAndEnglishFillsMissingOnes()
        {
            Directory.CreateDirectory("Lang");
            // The file is named after the current LCID in four hex digits, the same name
            // GetLangStr builds. btnNo has no entry, so it keeps its English text.
            File.WriteAllLines(Path.Combine("Lang", CultureInfo.InstalledUICulture.LCID.ToString("X4") + ".ini"),
                new[] { "01001=Instalador VGA", "01002=¿Desea instalar el controlador?", "00005=Sí" });
            Start(0, true, "¿Desea instalar el controlador?");
            Assert.Equal("Instalador VGA", form.Text);
            Assert.Equal("Sí", form.Controls["btnYes"].Text);
            Assert.Equal("No", form.Controls["btnNo"].Text);
        }

        [Fact]
        public void ProgressAdvancesWhileTheWorkRuns()
        {
            // a slow msiexec.exe first on PATH
            string strBin = Path.Combine(strState, "bin");
            Directory.CreateDirectory(strBin);
            // The seven-second sleep keeps the work running long enough to watch the bar move.
            File.WriteAllText(Path.Combine(strBin, "msiexec.exe"), "#!/bin/sh\nsleep 7\n");
            Process.Start("chmod", "+x " + Path.Combine(strBin, "msiexec.exe")).WaitForExit();
            string strPath = Environment.GetEnvironmentVariable("PATH");
            // The ':' separator and the chmod call both assume a Unix host.
            Environment.SetEnvironmentVariable("PATH", strBin + ":" + strPath);
            try
            {
                Start(0, false, strUtilities);
                Click("btnYes", "Installing . . .");
                ProgressBar bar = (ProgressBar)form.Controls["progressBar1"];
                // The label still shows "Installing . . ." while the bar passes 8, and the bar
                // matches g_nProgress. It reaches 100 once the label changes.
                WaitFor(() => bar.Value >= 8);
                Assert.Equal("Installing . . .", Label);
                Assert.Equal(Module1.g_nProgress, bar.Value);
                Assert.True(bar.Value >= 8);
                WaitFor(() => Label != "Installing . . .");
                Assert.Equal(100, bar.Value);
            }
            finally
            {
                // PATH is restored even when an assertion fails, so later tests still find the
                // normal stubs.
                Environment.SetEnvironmentVariable("PATH", strPath);
            }
        }

        [Fact]
        public void FirstFailingStepStopsTheRest()
        {
            // a package folder without Driver\VelteVik.inf
            Directory.CreateDirectory(Path.Combine(strState, "pkg", "Utility"));
            File.Copy(Path.Combine("Utility", "VelteVik.msi"), Path.Combine(strState, "pkg", "Utility", "VelteVik.msi"));
            Directory.SetCurrentDirectory(Path.Combine(strState, "pkg"));
            Assert.Equal(2, Module1.DoWork(0, true));
            Assert.False(File.Exists(Path.Combine(strState, "VelteVik.msi.installed")));
        }

        [Fact]
        public void OnlyVelteVikPackagesCountAndAreRemoved()
        {
            string strOther = Path.Combine(strState, "other.inf");
            Directory.CreateDirectory(strState);
            File.WriteAllText(strOther, "[Version]\nClass=Display\nProvider=Contoso\n");
            // A package from another provider must neither count as a previous version nor be
            // removed.
            Process.Start("pnputil.exe", "-i -a " + strOther).WaitForExit();
            Assert.False(Module1.DetectPreVersion());

            Assert.Equal(0, Module1.DoWork(0, true));
            Assert.True(Module1.DetectPreVersion());
            Assert.Equal(0, Module1.DoWork(1, true));
            Assert.False(Module1.DetectPreVersion());
            // After the uninstall only the other provider's package is left.
            Assert.Single(DriverStore());
        }
    }
}
