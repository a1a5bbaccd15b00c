/*
 * Detects which related programs are present on this machine, and each method answers from one
 * registry value, file or folder. The agent is found through a Windows service: the service's
 * registry ImagePath is cut back to the vendor folder, and IsAgentInstalled returns that folder.
 * Callers pass that folder and an agent version folder name to IsGDAPIInstalled, which looks for a
 * plugin directory beneath it. The other checks use fixed paths under Program Files (x86) or the
 * common application data folder.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.ServiceProcess;

namespace SupportCollector.Helper
{
    public class InstallCheckHelper
    {
        /// <summary>
        /// Returns the agent's base folder, or an empty string when the service is missing or its
        /// key can't be read. A null from GetServiceDirectory is also turned into an empty string
        /// here.
        /// </summary>
        public string IsAgentInstalled()
        {
            var serviceName = "RMM.Launcher";
            string path = GetServiceDirectory(serviceName);
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }

            return string.Empty;
        }

        public string GetServiceDirectory(string serviceName)
        {
            using (var serviceController = new ServiceController(serviceName))
            {
                try
                {
                    // Reading Status makes ServiceController throw InvalidOperationException when
                    // no service by that name exists, so a missing service ends in the catch below
                    // before the registry is opened.
                    var status = serviceController.Status;

                    using (var key = Registry.LocalMachine.OpenSubKey($@"SYSTEM\CurrentControlSet\Services\{serviceName}"))
                    {
                        if (key != null)
                        {
                            object imagePath = key.GetValue("ImagePath");

                            if (imagePath != null)
                            {
                                var path = imagePath.ToString();
                                path = path.Trim('"');
                                // Splitting on every invalid path character and concatenating the
                                // pieces drops those characters and keeps the rest in order.
                                var cleanPath = string.Concat(path.Split(Path.GetInvalidPathChars()));
                                // The path is cut after the first "Zenvirix"; for example
                                // "C:\Program Files\Zenvirix\Agent Launcher\x.exe" gives
                                // "C:\Program Files\Zenvirix".
                                var index = cleanPath.IndexOf("Zenvirix", StringComparison.OrdinalIgnoreCase);
                                if (index >= 0)
                                {
                                    cleanPath = cleanPath.Substring(0, index + "Zenvirix".Length);
                                }
                                return cleanPath;
                            }
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    return string.Empty;
                }
                catch (ArgumentException)
                {
                    return string.Empty;
                }
            }

            // Reached only when the service's registry key or its ImagePath value is absent.
            return null;
        }

        public bool IsSupremoInstalled()
        {

            var supremoExePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Supremo\\Supremo.exe";

            if (File.Exists(supremoExePath))
                return true;

            return false;
        }
        public bool IsWSInstalled()
        {
            var pathWSLogs = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Zenvirix\\Zenvirix Web-Service\\Logs";
            if (Directory.Exists(pathWSLogs))
                return true;

            return false;
        }

        /// <summary>
        /// Joins path, "\Agents\", agentVers and the gateway plugin folder exactly as given, with
        /// no checks on either argument.
        /// </summary>
        public bool IsGDAPIInstalled(string path, string agentVers)
        {
            var gdatapipath = path + "\\Agents\\" + agentVers + "\\plugins\\GDataGateway";
            if (Directory.Exists(gdatapipath))
                return true;
            return false;
        }

        public bool IsSuiteInstalled()
        {
            var pathLog = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Zenvirix\\RiverSuite Inventory\\Logs";
            if (Directory.Exists(pathLog))
                return true;

            return false;
        }
    }
}
