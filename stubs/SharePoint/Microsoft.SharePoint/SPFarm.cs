// Stand-in for SharePoint 2010's server API (Microsoft.SharePoint.dll), written for CalviRa from its callers;
// not SharePoint. The farm is the file farm.txt, a line a solution, in the folder that the value Location of
// HKLM\SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0 names (register.sh lays it);
// the stsadm.exe stand-in changes it through this API. A deployment or retraction is a job of a few seconds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        private string sFile;

        /// <summary>
        /// The farm of this machine, or null where there is no farm to read
        /// </summary>
        public static SPFarm Local
        {
            get
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\14.0");
                if (key == null) return null;
                string sFile = Path.Combine(key.GetValue("Location").ToString(), "farm.txt");
                return File.Exists(sFile) ? new SPFarm { sFile = sFile } : null;
            }
        }

        public SPSolutionCollection Solutions
        {
            get { return new SPSolutionCollection(this); }
        }

        internal List<SPSolution> ReadSolutions()
        {
            return File.ReadAllLines(sFile).Select(sLine => new SPSolution(this, sLine.Split('\t'))).ToList();
        }

        internal void SaveSolutions(IEnumerable<SPSolution> solutions)
        {
            File.WriteAllLines(sFile, solutions.Select(sol => sol.ToString()));
        }
    }

    public class SPSolutionCollection
    {
        private SPFarm farm;

        internal SPSolutionCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        /// <summary>
        /// The solution added under this name, or null
        /// </summary>
        public SPSolution this[string sName]
        {
            get { return farm.ReadSolutions().Find(sol => sol.Name.Equals(sName, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Add(string sName)
        {
            List<SPSolution> solutions = farm.ReadSolutions();
            solutions.Add(new SPSolution(farm, new[] { sName, "False", "False", "0" }));
            farm.SaveSolutions(solutions);
        }
    }

    public class SPSolution
    {
        private static readonly TimeSpan JobDuration = TimeSpan.FromSeconds(2);
        private SPFarm farm;
        private bool bDeployed;
        private bool bAllContentUrls;
        private DateTime dtJobEnd;

        internal SPSolution(SPFarm farm, string[] arrFields)
        {
            this.farm = farm;
            Name = arrFields[0];
            bDeployed = Boolean.Parse(arrFields[1]);
            bAllContentUrls = Boolean.Parse(arrFields[2]);
            dtJobEnd = new DateTime(Int64.Parse(arrFields[3]));
        }

        public string Name { get; private set; }

        /// <summary>
        /// Deployed once a deployment's job has ended, until a retraction's job ends
        /// </summary>
        public bool Deployed
        {
            get { return dtJobEnd > DateTime.Now ? !bDeployed : bDeployed; }
        }

        /// <summary>
        /// A deployment or retraction has not ended yet; read from the farm on each call
        /// </summary>
        public bool JobExists
        {
            get
            {
                SPSolution sol = farm.Solutions[Name];
                return sol != null && sol.dtJobEnd > DateTime.Now;
            }
        }

        public void Deploy(bool bToAllContentUrls)
        {
            bAllContentUrls = bToAllContentUrls;
            StartJob(true);
        }

        public void Retract()
        {
            StartJob(false);
        }

        public void Delete()
        {
            farm.SaveSolutions(farm.ReadSolutions().Where(sol => sol.Name != Name));
        }

        private void StartJob(bool bDeploy)
        {
            bDeployed = bDeploy;
            dtJobEnd = DateTime.Now + JobDuration;
            farm.SaveSolutions(farm.ReadSolutions().Select(sol => sol.Name == Name ? this : sol));
        }

        public override string ToString()
        {
            return String.Join("\t", Name, bDeployed, bAllContentUrls, dtJobEnd.Ticks);
        }
    }
}
