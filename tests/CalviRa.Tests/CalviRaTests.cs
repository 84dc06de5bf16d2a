/*
 * End-to-end tests that run the setup program as a child process in a temporary folder holding
 * copies of the example files, the stub SharePoint farm and a Mono registry of its own. They then
 * check what it printed, its exit code, the farm file, the products list and the licence block in
 * the logo. Start is the one launcher and leaves each child's exit code in iExitCode, so an
 * assertion on it must follow the call it checks. Tests that need a farm or the licence manager
 * call RegisterSharePoint and LayLicenseManager before those runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using LorlevoServerUtilities;
using Xunit;

namespace CalviRa.Tests
{
    /// <summary>
    /// Each run starts CalviRa's Program.Main (through Runner) in a setup folder of its own, as a user starts it there
    /// </summary>
    public class CalviRaTests
    {
        private const string sManager = "\\Lorlevo Information Solutions\\Lorlevo License Manager\\";
        private const string sLogo = "\\Microsoft Shared\\Web Server Extensions\\14\\template\\images\\lgdemo.png";
        /// <summary>
        /// Five folders up from the folder the test assembly runs from; the example and stubs
        /// folders are looked up under this root.
        /// </summary>
        private static readonly string sRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        /// <summary>
        /// xUnit builds a new instance for each test, so no two tests share a folder, farm or
        /// registry.
        /// </summary>
        private readonly string sFolder = Path.Combine(Path.GetTempPath(), "calvira-" + Guid.NewGuid().ToString("N"));
        private int iExitCode;

        public CalviRaTests()
        {
            Directory.CreateDirectory(sFolder);
            // Only top-level files of example are copied; WriteLicense takes lgdemo.png from this
            // copy.
            foreach (string sFile in Directory.GetFiles(Path.Combine(sRoot, "example")))
                File.Copy(sFile, Path.Combine(sFolder, Path.GetFileName(sFile)));
        }

        private void RegisterSharePoint()
        {
            // Start points MONO_REGISTRY_PATH into this test's folder, so the farm the script lays
            // and any registry value it writes are seen only by this test's processes.
            Start("sh", "\"" + Path.Combine(sRoot, "stubs/SharePoint/register.sh") + "\" \"" + Path.Combine(sFolder, "SharePoint") + "\"");
            Assert.Equal(0, iExitCode);
        }

        private void LayLicenseManager()
        {
            // An empty file is enough, since its content is never read here; the one test that
            // skips this expects the prompt to install the licence manager.
            File.WriteAllText(Path.Combine(sFolder, sManager + "LorlevoLicenseManager.exe"), "");
        }

        private string Start(string sProgram, string sArgs)
        {
            // Only stdout is redirected, so a child's stderr never appears in the returned text.
            ProcessStartInfo info = new ProcessStartInfo(sProgram, sArgs)
            {
                WorkingDirectory = sFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(sFolder, "registry");
            using (Process p = Process.Start(info))
            {
                // Reading all output before WaitForExit lets a child write more than a pipe holds
                // without both processes waiting on each other; the remove test's script relies on
                // it.
                string sOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                iExitCode = p.ExitCode;
                return sOutput;
            }
        }

        private string Run(string sArgs)
        {
            // The child is this test assembly, whose entry point Runner.Main invokes the program's
            // Main, clicks through its dialogs and prints each message box and the window's
            // control texts.
            return Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalviRa.Tests.exe") + "\" " + sArgs);
        }

        private string Farm()
        {
            // Each line is a solution as the SPSolution stub writes it: name, deployed,
            // all-content-URLs flag and job end ticks, joined by tabs.
            return File.ReadAllText(Path.Combine(sFolder, "SharePoint/farm.txt"));
        }

        private string Products()
        {
            return File.ReadAllText(Path.Combine(sFolder, sManager + "products.xml"));
        }

        private LorlevoUtilities Utilities()
        {
            LorlevoUtilities wsu = new LorlevoUtilities();
            // The code goes through the Crypto hash, then SetCode hashes it again into the AES
            // key; a key other than the program's makes Read fail and ReadLicense throw.
            wsu.SetCode(new Lorlevo.Helper.Crypto().EncryptedString("LICENSE_CODE_PLACEHOLDER"));
            return wsu;
        }

        private ProductInfo ReadLicense()
        {
            ProductInfo prod = new ProductInfo();
            // A logo without a block gives back a fresh ProductInfo: Trial, expiring today.
            Utilities().Read(Path.Combine(sFolder, sLogo), prod, true);
            return prod;
        }

        private void WriteLicense(ProductInfo prod)
        {
            // File.Copy won't overwrite, so a test writing a second licence deletes the logo
            // first.
            File.Copy(Path.Combine(sFolder, "lgdemo.png"), Path.Combine(sFolder, sLogo));
            prod.ProductID = "D1";
            // Write stores a Trial's TrialExpirationDate plus 30 days and any other type's date as
            // given.
            Assert.True(Utilities().Write(Path.Combine(sFolder, sLogo), prod));
        }

        [Fact]
        public void Window_ShowsProductInItsTitle()
        {
            RegisterSharePoint();
            string sOutput = Run("product=Demo lic=lcdemo.png ver=1.0.0");
            // Runner prints each control as name and text, the window first, when the window
            // closes.
            Assert.Contains("Form1: CalviRa v.1.3.0 - Demo\n", sOutput);
            Assert.Contains("lbProductName: Demo\n", sOutput);
        }

        [Fact]
        public void Install_AddsAndDeploysThePackage_AndLeavesOneAlreadyInTheFarm()
        {
            RegisterSharePoint();
            LayLicenseManager();
            // deploy=webapp shows in the farm line below as True for both deployed and all content
            // URLs.
            string sOutput = Run("operation=install pack=Demo.wsp product=Demo id=D1 lic=lcdemo.png ver=1.0.0 deploy=webapp");
            Assert.Equal(0, iExitCode);
            Assert.Contains("Deploying solution", sOutput);
            Assert.Contains("Completed\nlbProductName: ", sOutput);
            Assert.StartsWith("Demo.wsp\tTrue\tTrue\t", Farm());

            // The package is already in the farm, so this run must succeed without adding it
            // again.
            sOutput = Run("operation=install pack=Demo.wsp product=Demo id=D1 lic=lcdemo.png ver=1.0.0");
            Assert.Equal(0, iExitCode);
            Assert.Contains("Completed", sOutput);
            Assert.DoesNotContain("Adding solution", sOutput);
        }

        [Fact]
        public void Remove_TakesTheProductOutAndRetractsAndDeletesThePackage()
        {
            RegisterSharePoint();
            LayLicenseManager();
            Run("operation=install pack=Demo.wsp product=Demo id=D1 lic=lcdemo.png ver=1.0.0");
            Assert.Contains("<ID>D1</ID>", Products());
            Assert.StartsWith("Demo.wsp\tTrue", Farm());

            // an stsadm that writes more than a pipe holds before it works (fails if it can't write it in 20 s)
            string sBin = Path.Combine(sFolder, "SharePoint/bin/");
            // The script writes 10000 lines of Working. (90000 bytes, more than a 64 KiB Linux
            // pipe) before running the renamed stub.
            File.Move(sBin + "stsadm.exe", sBin + "farm.exe");
            File.WriteAllText(sBin + "stsadm.exe", "#!/bin/sh\ntimeout 20 sh -c 'yes Working. | head -n 10000' || exit 1\nexec mono \"$(dirname \"$0\")/farm.exe\" \"$@\"\n");
            // WriteAllText gives no execute bit; this Start also overwrites iExitCode, so the
            // assert after Run reads Run's code.
            Start("chmod", "+x \"" + sBin + "stsadm.exe\"");
            Run("operation=remove pack=Demo.wsp product=Demo id=D1 lic=lcdemo.png ver=1.0.0");
            Assert.Equal(0, iExitCode);
            // PRODUCT> matches the opening and closing tag alike, so no product entry may be left.
            Assert.DoesNotContain("PRODUCT>", Products());
            Assert.False(File.Exists(Path.Combine(sFolder, sManager + "\\images\\lcdemo.png")));
            // Delete rewrites farm.txt without the solution; with none left the file is empty.
            Assert.Equal("", Farm());
        }

        [Fact]
        public void Licence_NewInstallWritesATrial_AndAReinstallKeepsItsExpiry()
        {
            RegisterSharePoint();
            LayLicenseManager();
            Run("operation=install product=Demo id=D1 lic=lcdemo.png ver=1.0.0");
            Assert.Equal(0, iExitCode);
            ProductInfo prod = ReadLicense();
            Assert.Equal(LorlevoLicType.Trial, prod.LicenseType);
            Assert.Equal(DateTime.Today.AddDays(30), prod.TrialExpirationDate);
            Assert.Contains("<PRODUCT>\n    <ID>D1</ID>\n    <NAME>Demo</NAME>\n    <LOGO>lcdemo.png</LOGO>\n    <VERSION>1.0.0</VERSION>", Products().Replace("\r", ""));
            Assert.True(File.Exists(Path.Combine(sFolder, sManager + "\\images\\lcdemo.png")));

            Run("operation=install product=Demo id=D1 lic=lcdemo.png ver=1.1.0");
            // Still today plus 30, not plus 60: the reinstall keeps the trial's expiry.
            Assert.Equal(DateTime.Today.AddDays(30), ReadLicense().TrialExpirationDate);
            Assert.Contains("<VERSION>1.1.0</VERSION>", Products());
        }

        [Fact]
        public void Licence_DeveloperLicenceBecomesATrial_AndAnExpiredTrialWarns()
        {
            RegisterSharePoint();
            LayLicenseManager();
            // A non-trial type, so the stored expiry is today; after the install it must read as a
            // trial ending in 10 days.
            WriteLicense(new ProductInfo { LicenseType = LorlevoLicType.DevelopersLicense });
            Run("operation=install product=Demo id=D1 lic=lcdemo.png ver=1.0.0");
            Assert.Equal(LorlevoLicType.Trial, ReadLicense().LicenseType);
            Assert.Equal(DateTime.Today.AddDays(10), ReadLicense().TrialExpirationDate);

            File.Delete(Path.Combine(sFolder, sLogo));
            // Default type Trial, so Write stores today minus 40 plus 30, ten days past.
            WriteLicense(new ProductInfo { TrialExpirationDate = DateTime.Today.AddDays(-40) });
            string sOutput = Run("operation=install product=Demo id=D1 lic=lcdemo.png ver=1.0.0");
            Assert.Equal(0, iExitCode);
            Assert.Contains("MessageBox: You've used trial version of the product on this computer. Trial period is expired.", sOutput);
            Assert.True(ReadLicense().TrialExpired);
        }

        [Fact]
        public void Licence_NewerVersionOverACommercialLicenceNeedsValidSupport()
        {
            RegisterSharePoint();
            LayLicenseManager();
            // Support ended yesterday, so installing 1.1.0 over 1.0.0 is refused with exit code 2
            // and the licence stays at 1.0.0.
            WriteLicense(new ProductInfo { LicenseType = LorlevoLicType.Commercial, VersionID = "1.0.0",
                SupportAgreement = LorlevoSupportType.STANDARD, SupportExpirationDate = DateTime.Today.AddDays(-1) });
            string sOutput = Run("operation=install product=Demo id=D1 lic=lcdemo.png ver=1.1.0");
            Assert.Equal(2, iExitCode);
            Assert.Contains("MessageBox: You don't have valid support agreement", sOutput);
            Assert.Equal("1.0.0", ReadLicense().VersionID);

            File.Delete(Path.Combine(sFolder, sLogo));
            // Support ending today still counts: the install passes and the licence takes 1.1.0.
            WriteLicense(new ProductInfo { LicenseType = LorlevoLicType.Commercial, VersionID = "1.0.0",
                SupportAgreement = LorlevoSupportType.STANDARD, SupportExpirationDate = DateTime.Today });
            Run("operation=install product=Demo id=D1 lic=lcdemo.png ver=1.1.0");
            Assert.Equal(0, iExitCode);
            Assert.Equal(LorlevoLicType.Commercial, ReadLicense().LicenseType);
            Assert.Equal("1.1.0", ReadLicense().VersionID);
        }

        [Fact]
        public void Licence_RefusesDamagedSetupFilesAndAMissingLicenseManager()
        {
            RegisterSharePoint();
            // No ver= gives the damaged-files message; with ver= but no licence manager laid, the
            // next run asks for it.
            Assert.Contains("MessageBox: Setup files are incorrect or damaged", Run("operation=install product=Demo id=D1 lic=lcdemo.png"));
            Assert.Equal(2, iExitCode);
            Assert.Contains("MessageBox: Please install Lorlevo License Manager", Run("operation=install product=Demo id=D1 lic=lcdemo.png ver=1.0.0"));
            Assert.Equal(2, iExitCode);
        }

        [Fact]
        public void Errors_ShowTheErrorPanel()
        {
            // Before RegisterSharePoint this test's registry holds no SharePoint location.
            Assert.Contains("lbError: Can't read location from registry.", Run("operation=install pack=Demo.wsp product=Demo id=D1 lic=lcdemo.png ver=1.0.0"));

            RegisterSharePoint();
            LayLicenseManager();
            string sOutput = Run("operation=install pack=Missing.wsp product=Demo id=D1 lic=lcdemo.png ver=1.0.0");
            // Missing.wsp is not among the copied files, so the stsadm stub's addsolution error
            // reaches lbError.
            Assert.Contains("stsadm.exe -o addsolution -filename \"Missing.wsp\"", sOutput);
            Assert.Contains("lbError: The file \"Missing.wsp\" does not exist.", sOutput);
            Assert.Contains("You can add/remove solution Missing.wsp manually", sOutput);

            // Without farm.txt SPFarm.Local gives null, which the program reports as missing
            // permissions.
            File.Delete(Path.Combine(sFolder, "SharePoint/farm.txt"));
            Assert.Contains("lbError: Not enough permissions.", Run("operation=install pack=Demo.wsp product=Demo id=D1 lic=lcdemo.png ver=1.0.0"));
        }
    }
}
