/*
 * Runs a setup window that installs or removes a SharePoint solution package and registers or
 * unregisters the product's license entry, all driven by command-line arguments. On load it parses
 * the arguments, finds stsadm.exe through the registry and enables a timer. The first tick then
 * runs one path to its end. The install path writes the license, then runs addsolution and
 * deploysolution and waits for the deployment job. The remove path deletes the license entry, then
 * runs retractsolution, waits for the job and runs deletesolution. The fields filled during load
 * are shared by every later step, and a failed stsadm call, a timeout or an exception leaves the
 * error panel open instead of closing the form.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
namespace CalviRa
{
    public class Form1 : System.Windows.Forms.Form
    {
        System.Windows.Forms.PictureBox pictureBox1;
        System.Windows.Forms.Label lbProductName;
        System.Windows.Forms.TextBox tbInfo;
        System.Windows.Forms.Label lbWarning;
        /// <summary>
        /// Its Interval is 3000 ms, so the work starts about three seconds after a successful load;
        /// the tick turns it off again, so it acts as a one-shot delayed start.
        /// </summary>
        System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Stays hidden until ShowError makes it visible; its Close button is then the only way out
        /// of a failed run.
        /// </summary>
        System.Windows.Forms.Panel pError;
        System.Windows.Forms.Button bContinue;
        System.Windows.Forms.Label lbErrorComments;
        System.Windows.Forms.Label lbError;

        /// <summary>
        /// Filled from "pack=". It is used as the package file name in the setup folder and as the
        /// solution name in the farm; when empty, only the license work is done.
        /// </summary>
        private string sSolutionName = "";
        private string sProductName = "";
        private string sProductID = "";
        /// <summary>
        /// Stored in upper case. Only "INSTALL" selects installation; any other value, including a
        /// missing argument, makes timer1_Tick run the removal path.
        /// </summary>
        private string sOperation = "";
        /// <summary>
        /// The folder of the running executable, with a trailing backslash. The license image, the
        /// logo and the package are all read from this folder.
        /// </summary>
        private string sPath = "";
        private string sVersion = "";
        private string sStsAdm = "";
        /// <summary>
        /// The license image file name from "lic=". Its first two characters are replaced by "lg"
        /// to form the logo file name, so it must be at least two characters long.
        /// </summary>
        private string sLicenseFile = "";
        private string sWssRoot = "";
        /// <summary>
        /// WaitForJob polls every 3 s, so this allows about 100 checks (300 s / 3 s) before it
        /// gives up.
        /// </summary>
        private TimeSpan JobTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Set only by the exact argument "deploy=webapp". It adds -allcontenturls to the retract
        /// and deploy commands.
        /// </summary>
        private bool bWebAppDeploy;
        private System.ComponentModel.IContainer components = null;

        public Form1()
        {
            InitializeComponent();
            bWebAppDeploy = false;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            sPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Keeps everything up to and including the last backslash, so "C:\Setup\x.exe" becomes
            // "C:\Setup\".
            sPath = sPath.Substring(0, sPath.LastIndexOf("\\") + 1);
            // read arguments
            SetArguments();
            pictureBox1.ImageLocation = sPath + sLicenseFile;
            System.Threading.Thread.Sleep(300);
            lbProductName.Text = sProductName;
            System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Builds the title from the assembly version; Major 1, Minor 3, Build 0 gives "v.1.3.0
            // - " followed by the product name.
            Text = "CalviRa v."+ v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString() + " - " + sProductName;

            // If the key is missing, OpenSubKey returns null and the chained call throws. The
            // catch then shows the error and returns before the timer is enabled, so no install or
            // remove step runs.
            try
            {
                // read SharePoin root location
                sWssRoot = Microsoft.Win32.Registry.LocalMachine.
                    OpenSubKey("SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\14.0").GetValue("Location").ToString();
                // The trailing backslash lets "bin\stsadm.exe" be appended directly below.
                if (!sWssRoot.EndsWith("\\")) sWssRoot += "\\";
            }
            catch
            {
                ShowError("Can't read location from registry. Probably you are trying to run this setup on machine without SPS/WSS installed or you are not server administrator");
                return;
            }
            sStsAdm = sWssRoot + "bin\\stsadm.exe";
            timer1.Enabled = true;

        }

        /// <summary>
        /// Stops the timer so no pending operation starts, and swaps the warning for the error
        /// panel. Because the label is overwritten with its own formatted text, the {0} placeholder
        /// is filled only on the first call; later calls leave that text as it is.
        /// </summary>
        private void ShowError(string sError)
        {
            timer1.Enabled = false;
            lbWarning.Visible = false;
            pError.Visible = true;
            lbError.Text = sError;
            lbErrorComments.Text = String.Format(lbErrorComments.Text, 
                (sPath+sSolutionName));
        }

        /// <summary>
        /// Write info step by step into textbox
        /// </summary>
        /// <param name="sInfo"></param>
        private void WriteInfo(string sInfo)
        {
            // Adds a line break only between entries, so the first entry has no blank line in
            // front of it.
            if (tbInfo.Text != "") tbInfo.Text = tbInfo.Text + "\r\n";
            tbInfo.Text = tbInfo.Text+ System.DateTime.Now.ToShortTimeString()+"   "+sInfo;
            // All the work runs on the UI thread inside the timer tick, so DoEvents lets the text
            // box repaint between the long stsadm steps.
            Application.DoEvents();
        }

        /// <summary>
        /// This routine remove license file from WLM store
        /// </summary>
        private void RemoveLicenseFile()
        {
            string sLicPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (!sLicPath.EndsWith("\\")) sLicPath += "\\";
            sLicPath += "Lorlevo Information Solutions\\Lorlevo License Manager\\";
            // Without the license manager executable, removal shows a message and returns.
            // RemoveSolution still goes on to retract the solution.
            if (!File.Exists(sLicPath + "LorlevoLicenseManager.exe"))
            {
                MessageBox.Show("Please install Lorlevo License Manager and run this setup again", 
                    "CalviRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Every error in this block is swallowed, so a damaged or locked products.xml never
            // stops the solution removal that follows.
            try
            {
                if (File.Exists(sLicPath + "products.xml"))
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(File.ReadAllText(sLicPath + "products.xml"));
                    // Only the first PRODUCT whose LOGO text exactly equals the lowercased license
                    // file name is removed.
                    System.Xml.XmlNode nd = doc.SelectSingleNode("PRODUCTS/PRODUCT[LOGO=\"" +
                        sLicenseFile.ToLower() + "\"]");
                    if (nd != null)
                    {
                        nd.ParentNode.RemoveChild(nd);
                        doc.Save(sLicPath + "products.xml");
                    }
                }
                if (File.Exists(sLicPath + "\\images\\" + sLicenseFile))
                    File.Delete(sLicPath + "\\images\\" + sLicenseFile);
            }
            catch 
            {
            }
        }

        /// <summary>
        /// This routine install license file to WLM
        /// </summary>
        /// <returns></returns>
        private bool CreateLicenseFile()
        {
            // All four of lic, product, ver and id must be given and not blank before any license
            // file is touched.
            if (sLicenseFile.Trim() == "" || sProductName.Trim() == "" || sVersion.Trim() == "" || sProductID.Trim() == "")
            {
                MessageBox.Show("Setup files are incorrect or damaged", "CalviRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            

            string sLicPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (!sLicPath.EndsWith("\\")) sLicPath += "\\";
            sLicPath += "Lorlevo Information Solutions\\Lorlevo License Manager\\";
            if (!File.Exists(sLicPath + "LorlevoLicenseManager.exe"))
            {
                MessageBox.Show("Please install Lorlevo License Manager and run this setup again", 
                    "CalviRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            string sProductLic = sLicenseFile;
            // For example "ab_x.png" gives the logo name "lg_x.png".
            string sProductLogo = "lg" + sLicenseFile.Substring(2);
            // The logo is placed in the SharePoint template images folder. prod.Info holds that
            // path and is also the file that CheckCurrentLicense reads and wsu.Write writes.
            string sImgPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                "\\Microsoft Shared\\Web Server Extensions\\14\\template\\images\\";
            
            LorlevoServerUtilities.ProductInfo prod = new LorlevoServerUtilities.ProductInfo();
            prod.Info = sImgPath + sProductLogo;
            prod.ProductID = sProductID;
            // These defaults survive only when no license file exists yet, because
            // CheckCurrentLicense overwrites prod from the existing file.
            prod.LicenseType = LorlevoServerUtilities.LorlevoLicType.Trial;
            // trial license
            prod.TrialExpirationDate = DateTime.Today;
            // check current installed license
            bool bTrialLicense = false;
            // A false result means reading the existing file threw; the caller treats that as a
            // rights problem.
            if (!CheckCurrentLicense(prod, ref bTrialLicense))
            {
                MessageBox.Show("Please run this setup under account with the next roles: Server Administrator and SharePoint Farm Administrator",
                               "CalviRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The license type read back decides what is written. WLM and developer licenses
            // become a trial that expired 20 days ago. An existing trial has its expiry moved back
            // 30 days. Commercial and evaluation licenses keep their type but take on the new
            // version, subject to the support check. A fresh install falls into the trial case
            // with bTrialLicense false, so its expiry stays today.
            switch (prod.LicenseType)
            {
                case LorlevoServerUtilities.LorlevoLicType.WLM :
                case LorlevoServerUtilities.LorlevoLicType.DevelopersLicense:
                    prod.LicenseType = LorlevoServerUtilities.LorlevoLicType.Trial;
                    prod.TrialExpirationDate = DateTime.Today.AddDays(-20);
                    break;
                case LorlevoServerUtilities.LorlevoLicType.Trial:
                    // license already exists
                    if (prod.TrialExpired) MessageBox.Show("You've used trial version of the product on this computer. Trial period is expired. Installation will be continued but you'll not be able to use the product. Write to support@vendor.example to receive trial extension key.", "CalviRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    if (bTrialLicense)
                    {
                        prod.TrialExpirationDate = prod.TrialExpirationDate.AddDays(-30);
                    }
                    break;
                case LorlevoServerUtilities.LorlevoLicType.Commercial :
                case LorlevoServerUtilities.LorlevoLicType.Evaluation:
                    // Compares the versions as integers, so "2.1" (20100) counts as newer than
                    // "2.0.9" (20009).
                    int JobVersion = GetVersion(sVersion);
                    int CurrVersion = GetVersion(prod.VersionID);
                    // Moving to a newer version needs a support agreement other than NONE whose
                    // expiry date is not before today; otherwise installation stops.
                    if (JobVersion > CurrVersion)
                    {
                        // JobVersion need support
                        if (prod.SupportAgreement == LorlevoServerUtilities.LorlevoSupportType.NONE ||
                            prod.SupportExpirationDate < DateTime.Today)
                        {
                            MessageBox.Show("You don't have valid support agreement and cannot install this version. Please write to sales@vendor.example.",
                                            "CalviRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                    prod.VersionID = sVersion;
                    break;
            }

            // update/add license
            if (!File.Exists(prod.Info))
            {
                File.Copy(sPath + sProductLogo, prod.Info);
                AddFullPermissionsOnFileForUser(prod.Info);
            }
            
            Lorlevo.Helper.Crypto cr = new Lorlevo.Helper.Crypto();
            // write license file
            LorlevoServerUtilities.LorlevoUtilities wsu = new LorlevoServerUtilities.LorlevoUtilities();
            // Uses the same code value as CheckCurrentLicense, so the file written here can be
            // read back by that method on a later run.
            wsu.SetCode(cr.EncryptedString("LICENSE_CODE_PLACEHOLDER"));
            if (!wsu.Write(prod.Info, prod))
            {
                MessageBox.Show("Please run this setup under account with the next roles: Server Administrator and SharePoint Farm Administrator (1)",
                                   "CalviRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Creates an empty PRODUCTS root so that the LoadXml and SelectSingleNode calls below
            // always find the root element.
            if (!File.Exists(sLicPath + "products.xml"))
            {
                StreamWriter sw = new StreamWriter(sLicPath + "products.xml");
                sw.Write("<PRODUCTS/>");
                sw.Flush();
                sw.Close();
            }
            if (!Directory.Exists(sLicPath+"\\images"))
                Directory.CreateDirectory(sLicPath + "\\images");
            // Overwrites any previous copy of the license image.
            File.Copy(sPath + sProductLic, sLicPath + "\\images\\" + sProductLic, true);
            System.Xml.XmlDocument doc2 = new System.Xml.XmlDocument();
            doc2.LoadXml(File.ReadAllText(sLicPath + "products.xml"));
            System.Xml.XmlNode root = doc2.SelectSingleNode("PRODUCTS");
            // Entries are keyed by product ID. A new entry gets ID, NAME, LOGO and an empty
            // VERSION; an existing entry keeps its NAME and LOGO.
            System.Xml.XmlNode node2 = root.SelectSingleNode("PRODUCT[ID=\"" + sProductID + "\"]");
            if (node2 == null)
            {
                node2 = doc2.CreateElement("PRODUCT");
                root.AppendChild(node2);
                System.Xml.XmlNode node3 = doc2.CreateElement("ID");
                node3.InnerText = sProductID;
                node2.AppendChild(node3);
                node3 = doc2.CreateElement("NAME");
                node3.InnerText = sProductName;
                node2.AppendChild(node3);
                node3 = doc2.CreateElement("LOGO");
                node3.InnerText = sProductLic;
                node2.AppendChild(node3);
                node3 = doc2.CreateElement("VERSION");
                node2.AppendChild(node3);
            }
            // Runs for both new and existing entries, so VERSION always holds the version just
            // installed.
            node2.SelectSingleNode("VERSION").InnerText = sVersion;

            doc2.Save(sLicPath + "products.xml");
            return true;
        }

        /// <summary>
        /// Packs up to three dot-separated parts as major*10000 + minor*100 + build, so "2.1.5"
        /// gives 20105 and any fourth part is ignored. A minor or build part of 100 or more reaches
        /// into the next field's range, so "1.100" also gives 20000. A non-numeric or empty part
        /// throws FormatException, which the catch in timer1_Tick reports.
        /// </summary>
        private int GetVersion(string sVersion)
        {
            string st = sVersion;
            string[] arr = st.Split('.');
            Int32 iVersion = Int32.Parse(arr[0]) * 10000;
            if (arr.Length > 1) iVersion += Int32.Parse(arr[1]) * 100;
            if (arr.Length > 2) iVersion += Int32.Parse(arr[2]);
            
            return iVersion;
        }

        /// <summary>
        /// Returns true with oldLicenseFound false when no license file exists. Otherwise it reads
        /// the file into prod and returns true, and any exception while reading returns false.
        /// </summary>
        private bool CheckCurrentLicense(LorlevoServerUtilities.ProductInfo prod, ref bool oldLicenseFound)
        {
            try
            {
                if (!File.Exists(prod.Info))
                {
                    oldLicenseFound = false;
                    return true;
                }
                oldLicenseFound = true;
                Lorlevo.Helper.Crypto cr = new Lorlevo.Helper.Crypto();
                LorlevoServerUtilities.LorlevoUtilities wsu = new LorlevoServerUtilities.LorlevoUtilities();
                wsu.SetCode(cr.EncryptedString("LICENSE_CODE_PLACEHOLDER"));
                wsu.Read(prod.Info, prod, true);
            }
            // rights error
            catch
            {
                return false;
            }
            return true;

        }




        /// <summary>
        /// Used for security
        /// </summary>
        /// <param name="p_strPath">File path</param>
        /// <returns>Success if the Authenticated user has full control rights on the given file</returns>
        public static string AddFullPermissionsOnFileForUser(string p_strPath)
        {
            try
            {
                System.Security.Principal.SecurityIdentifier everyoneSID = new System.Security.Principal.SecurityIdentifier("S-1-1-0");
                FileInfo fi = new FileInfo(p_strPath);

                System.Security.AccessControl.FileSecurity fSecurity = fi.GetAccessControl();

                fSecurity.AddAccessRule(
                       new System.Security.AccessControl.FileSystemAccessRule(everyoneSID,
                                               System.Security.AccessControl.FileSystemRights.FullControl,
                                               System.Security.AccessControl.AccessControlType.Allow));
                fi.SetAccessControl(fSecurity);
                return "OK";
            }
            catch (Exception ex)
            {
                return string.Format("An unhandled exception was thrown while attempting to set full permissions on '{0}', The message returned was: {1}", p_strPath, ex.Message);
            }
        }

        /// <summary>
        /// Method wait for job complete
        /// </summary>
        /// <returns>operation complete</returns>
        private bool WaitForJob( string sDo)
        {
            Microsoft.SharePoint.Administration.SPFarm farm = Microsoft.SharePoint.Administration.SPFarm.Local;
            if (farm == null)
            {
                ShowError("You have not enough rights to delete solutions from SharePoint!");
                // Exit code 2 marks the failure for whatever process launched this setup.
                Environment.ExitCode = 2;
                return false;
            }
            Microsoft.SharePoint.Administration.SPSolution sol = Microsoft.SharePoint.Administration.SPFarm.Local.Solutions[sSolutionName];
            DateTime dt = DateTime.Now;
            while(sol.JobExists)
            {
                // The deadline is measured from when waiting started, which is JobTimeout after
                // the first check.
                if (DateTime.Now > dt.Add(JobTimeout))
                {
                    // job not completed, show info
                    ShowError("Timeout waiting for job complete. Please open SharePoint Central Administration->Solution Management and "+sDo+" solution "+sSolutionName+" manually");
                    return false;
                }
                // wait 3 sec for next check
                Thread.Sleep(3000);
            }
            return true;
        }

          
       
        /// <summary>
        /// Parse user's arguments
        /// </summary>
        private void SetArguments()
        {
            // Index 0 is the program path, so parsing starts at 1. Unknown arguments are ignored,
            // and a repeated key keeps its last value.
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                // Split('=')[1] keeps only the text between the first and second '=', so
                // "pack=a=b.wsp" yields "a".
                if (args[i].StartsWith("pack="))
                    sSolutionName = args[i].Split('=')[1];
                else if (args[i].StartsWith("product="))
                    sProductName = args[i].Split('=')[1];
                else if (args[i].StartsWith("id="))
                    sProductID = args[i].Split('=')[1];
                else if (args[i].StartsWith("operation="))
                    sOperation = args[i].Split('=')[1].ToUpper();
                else if (args[i].StartsWith("lic="))
                    sLicenseFile = args[i].Split('=')[1];
                else if (args[i].StartsWith("ver="))
                    sVersion = args[i].Split('=')[1];
                else if (args[i]=="deploy=webapp")
                    bWebAppDeploy =true;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Disabled first so the tick cannot fire again while DoEvents and Sleep run inside the
            // long operation.
            timer1.Enabled = false;
            try
            {
                // Every exception from either path ends up in the error panel instead of closing
                // the window.
                if (sOperation == "INSTALL")
                    InstallSolution();
                else
                    RemoveSolution();
            }
            catch (Exception err)
            {
                ShowError(err.Message);
            }

        }

        /// <summary>
        /// Retract and delete solution
        /// </summary>
        private void RemoveSolution()
        {
            // The license entry is removed even when no solution name was given, in which case the
            // form simply closes.
            RemoveLicenseFile();
            if (sSolutionName == "")
            {
                Close();
                return;
            }
            // -immediate creates a timer job; the delete below has to wait until WaitForJob sees
            // that job finish.
            string args = "-o retractsolution -name " + QuoteArg(sSolutionName) + " -immediate";
            if (bWebAppDeploy) args += " -allcontenturls";
            WriteInfo("Retracting solution...");
            if (!ExecuteCommand(sStsAdm, args)) return;
            // wait until currently executing job has complete
            if (!WaitForJob("retract")) return;
            
            args = "-o deletesolution -name " + QuoteArg(sSolutionName);
            // The form closes only when the delete succeeds; on failure ExecuteCommand has already
            // shown the error panel.
            if (ExecuteCommand(sStsAdm, args)) Close();
        }

        /// <summary>
        /// Add solution to SPS and deploy it
        /// </summary>
        private void InstallSolution()
        {
            // CreateLicenseFile shows its own message box, so on failure the form closes with exit
            // code 2 and without the error panel.
            if (!CreateLicenseFile())
            {
                Environment.ExitCode = 2;
                Close();
                return;
            }
            if (sSolutionName == "")
            {
                WriteInfo("Completed");
                Close();
                return;
            }
            // check solution exists
            try
            {
                Microsoft.SharePoint.Administration.SPFarm farm = Microsoft.SharePoint.Administration.SPFarm.Local;
                // If the solution is already in the farm, nothing is added or deployed. Errors
                // reaching the farm are swallowed, and addsolution is tried anyway.
                if (farm != null)
                {
                    Microsoft.SharePoint.Administration.SPSolution sol = Microsoft.SharePoint.Administration.SPFarm.Local.Solutions[sSolutionName];
                    if (sol != null)
                    {
                        WriteInfo("Completed");
                        Close();
                        return;
                    }
                }
            }
            catch {};
            string args = "-o addsolution -filename " + QuoteArg(sPath + sSolutionName);
            WriteInfo("Adding solution...");
            if (!ExecuteCommand(sStsAdm, args))
                return;
            WriteInfo("Completed");
            
            // -force and -allowgacdeployment are passed every time, and -allcontenturls only when
            // bWebAppDeploy is set.
            args = "-o deploysolution -name " + QuoteArg(sSolutionName) + " -immediate -allowgacdeployment -force";
            if (bWebAppDeploy) args += " -allcontenturls";
            WriteInfo("Deploying solution. This process may take some minutes");
            if (!ExecuteCommand(sStsAdm, args))
                return;
            // wait until currently executing job has complete
             if (WaitForJob("deploy"))
            {
                WriteInfo("Completed");
                Close();
            }
        }

        /// <summary>
        /// Quote a value for the command line
        /// </summary>
        private static string QuoteArg(string sValue)
        {
            // Strips embedded double quotes and wraps the value in quotes. A"b becomes "Ab", and
            // null becomes "".
            return "\"" + (sValue ?? "").Replace("\"", "") + "\"";
        }

        /// <summary>
        /// Execute STSADM command
        /// </summary>
        /// <param name="sCommand"></param>
        /// <param name="sArgs"></param>
        /// <returns></returns>
        private bool ExecuteCommand(string sCommand, string sArgs)
        {
            
            // Returns true only for exit code 0; any other exit code logs the command and shows
            // stderr in the error panel.
            using (System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                p.StartInfo.FileName = sCommand;
                p.StartInfo.Arguments = sArgs;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.ErrorDialog = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                // read both streams while stsadm runs, so that a full pipe can't block it
                System.Threading.Tasks.Task<string> tError = System.Threading.Tasks.Task.Run(() => p.StandardError.ReadToEnd());
                string sOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Read only after WaitForExit, once the background reader has reached the end of
                // the stream.
                string sError = tError.Result;

                // error
                if (p.ExitCode != 0)
                {
                    // Replaces the whole log with a header, so the failing command line is the
                    // only entry that remains visible.
                    tbInfo.Text = "Error raised by command: \r\n";
                    WriteInfo(sCommand + " " + sArgs);
                    // stsadm error text containing "object reference" is reported as a
                    // missing-permissions problem instead of being shown as is.
                    if (sError.ToLower().IndexOf("object reference") >= 0)
                    {
                        ShowError("Not enough permissions. You must me Server Administrator and SharePoint Farm Administrator");
                    } 
                    else
                        ShowError(sError);
                    
                    return false;
                }
                return true;
            }
        }

        private void bContinue_Click(object sender, EventArgs e)
        {
            // Closing here ends Application.Run, and the process exits with whatever ExitCode was
            // set earlier.
            Close();
        }

        private void tbInfo_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbProductName = new System.Windows.Forms.Label();
            this.tbInfo = new System.Windows.Forms.TextBox();
            this.lbWarning = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pError = new System.Windows.Forms.Panel();
            this.lbError = new System.Windows.Forms.Label();
            this.lbErrorComments = new System.Windows.Forms.Label();
            this.bContinue = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pError.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(2, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(138, 187);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lbProductName
            // 
            this.lbProductName.AutoSize = true;
            this.lbProductName.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbProductName.ForeColor = System.Drawing.Color.DarkBlue;
            this.lbProductName.Location = new System.Drawing.Point(146, 33);
            this.lbProductName.Name = "lbProductName";
            this.lbProductName.Size = new System.Drawing.Size(58, 18);
            this.lbProductName.TabIndex = 1;
            this.lbProductName.Text = "label1";
            // 
            // tbInfo
            // 
            this.tbInfo.BackColor = System.Drawing.SystemColors.Window;
            this.tbInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbInfo.Location = new System.Drawing.Point(146, 104);
            this.tbInfo.Multiline = true;
            this.tbInfo.Name = "tbInfo";
            this.tbInfo.ReadOnly = true;
            this.tbInfo.Size = new System.Drawing.Size(402, 143);
            this.tbInfo.TabIndex = 2;
            this.tbInfo.TabStop = false;
            this.tbInfo.TextChanged += new System.EventHandler(this.tbInfo_TextChanged);
            // 
            // lbWarning
            // 
            this.lbWarning.AutoSize = true;
            this.lbWarning.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbWarning.ForeColor = System.Drawing.Color.OrangeRed;
            this.lbWarning.Location = new System.Drawing.Point(146, 62);
            this.lbWarning.Name = "lbWarning";
            this.lbWarning.Size = new System.Drawing.Size(235, 16);
            this.lbWarning.TabIndex = 3;
            this.lbWarning.Text = "Please don\'t close this window!";
            // 
            // timer1
            // 
            this.timer1.Interval = 3000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // pError
            // 
            this.pError.Controls.Add(this.lbError);
            this.pError.Controls.Add(this.lbErrorComments);
            this.pError.Controls.Add(this.bContinue);
            this.pError.Location = new System.Drawing.Point(2, 247);
            this.pError.Name = "pError";
            this.pError.Size = new System.Drawing.Size(541, 181);
            this.pError.TabIndex = 4;
            this.pError.Visible = false;
            // 
            // lbError
            // 
            this.lbError.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbError.ForeColor = System.Drawing.Color.Red;
            this.lbError.Location = new System.Drawing.Point(3, 3);
            this.lbError.Name = "lbError";
            this.lbError.Size = new System.Drawing.Size(528, 116);
            this.lbError.TabIndex = 6;
            this.lbError.Text = "Please don\'t close this window!";
            // 
            // lbErrorComments
            // 
            this.lbErrorComments.BackColor = System.Drawing.Color.Yellow;
            this.lbErrorComments.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbErrorComments.ForeColor = System.Drawing.Color.Navy;
            this.lbErrorComments.Location = new System.Drawing.Point(3, 119);
            this.lbErrorComments.Name = "lbErrorComments";
            this.lbErrorComments.Size = new System.Drawing.Size(440, 62);
            this.lbErrorComments.TabIndex = 5;
            this.lbErrorComments.Text = "Automatic install process failed. You can add/remove solution {0} manually using" +
    " stsadm or Power Shell\r\n";
            // 
            // bContinue
            // 
            this.bContinue.Location = new System.Drawing.Point(456, 155);
            this.bContinue.Name = "bContinue";
            this.bContinue.Size = new System.Drawing.Size(75, 23);
            this.bContinue.TabIndex = 1;
            this.bContinue.Text = "Close";
            this.bContinue.UseVisualStyleBackColor = true;
            this.bContinue.Click += new System.EventHandler(this.bContinue_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(545, 429);
            this.Controls.Add(this.pError);
            this.Controls.Add(this.lbWarning);
            this.Controls.Add(this.tbInfo);
            this.Controls.Add(this.lbProductName);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CalviRa 1.3.0";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pError.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
} 
