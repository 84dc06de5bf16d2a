// Stand-in for SharePoint 2010's stsadm.exe, written for CalviRa from its callers; not SharePoint's. It runs
// the solution operations on the stand-in farm through the API stand-in (SPFarm.cs, built in); a failure prints a
// message on stderr and exits 1. Without a farm it fails as stsadm does without farm rights.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Administration;

namespace StsAdm
{
    static class Program
    {
        static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-"))
                    options[args[i].Substring(1).ToLower()] = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : "";
            }
            SPSolutionCollection solutions = SPFarm.Local.Solutions;
            string sFile = options.ContainsKey("filename") ? options["filename"] : "";
            string sName = options.ContainsKey("name") ? options["name"] : sFile.Substring(sFile.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            SPSolution sol = solutions[sName];
            string sError = null;
            switch (options["o"])
            {
                case "addsolution":
                    if (!File.Exists(sFile)) sError = "The file \"" + sFile + "\" does not exist.";
                    else if (sol != null) sError = "A solution with the same name \"" + sName + "\" already exists in the solution store.";
                    else solutions.Add(sName);
                    break;
                case "deploysolution":
                    if (sol == null) sError = "The solution \"" + sName + "\" does not exist in the solution store.";
                    else sol.Deploy(options.ContainsKey("allcontenturls"));
                    break;
                case "retractsolution":
                    if (sol == null || !sol.Deployed) sError = "The solution \"" + sName + "\" is not deployed.";
                    else sol.Retract();
                    break;
                case "deletesolution":
                    if (sol == null) sError = "The solution \"" + sName + "\" does not exist in the solution store.";
                    else if (sol.Deployed) sError = "The solution \"" + sName + "\" is deployed. Retract it first.";
                    else sol.Delete();
                    break;
                default:
                    sError = "Command line error.";
                    break;
            }
            if (sError != null)
            {
                Console.Error.WriteLine(sError);
                return 1;
            }
            Console.WriteLine("Operation completed successfully.");
            return 0;
        }
    }
}
