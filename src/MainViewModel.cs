/*
 * Backs the collector window. At construction it probes which products exist and sets two flags
 * for each: one that decides collection and one Enable flag. On command it collects the chosen
 * logs for the From–To range into a ZIP file. CreateZipAsync asks for a target file, runs one
 * ZipHelper step per set flag and finishes with Compress. CalculateTotalOperations counts the same
 * flags so each step can report its share of the progress bar. IsLoading also serves as the
 * command's can-execute state: it is cleared for the run and restored on each return.
 */
using DevExpress.Mvvm;
using SupportCollector.Helper;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SupportCollector
{
    public class MainViewModel : BindableBase
    {
        private DateTime _from;
        private DateTime _to;
        private string _agentVers;
        private bool _rmmInstalled;
        private bool _gdataInstalled;
        private bool _suiteInstalled;
        private bool _wsInstalled;
        private bool _supremoInstalled;
        private bool _gdapiInstalled;
        private bool _eventLogSystemChannel;
        private bool _isLoading;
        private ZipHelper _zipper;
        private InstallCheckHelper _checker;
        private string _progressMessage;
        private double _progressBarValue;
        private bool _validPath;
        private bool _validName;

        public DateTime From
        {
            get { return _from; }
            set
            {
                // These checks compare the incoming value; it is stored either way.
                if (value > DateTime.Today)
                    MessageBox.Show("Der Zeitraum kann nicht in der Zukunft liegen");
                if (value > _to)
                    MessageBox.Show("Das Startdatum kann nicht nach dem Enddatum sein");
                SetProperty(ref _from, value, nameof(From));
            }
        }

        public DateTime To
        {
            get => _to;
            set => SetProperty(ref _to, value, nameof(To));
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value, nameof(IsLoading));
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            set
            {
                SetProperty(ref _progressMessage, value, nameof(ProgressMessage));
            }
        }

        public double ProgressBarValue
        {
            get => _progressBarValue;
            set => SetProperty(ref _progressBarValue, value, nameof(ProgressBarValue));
        }

        public ICommand CreateZipCommand { get; }

        /// <summary>
        /// This property and the flags below assign their fields directly, so changes raise no
        /// property notification. They are set in the constructor.
        /// </summary>
        public string AgentVers
        {
            get => _agentVers;
            set => _agentVers = value;
        }

        public bool RmmInstalled
        {
            get => _rmmInstalled;
            set => _rmmInstalled = value;
        }

        public bool SuiteInstalled
        {
            get => _suiteInstalled;
            set => _suiteInstalled = value;
        }

        public bool WSInstalled
        {
            get => _wsInstalled;
            set => _wsInstalled = value;
        }

        public bool SupremoInstalled
        {
            get => _supremoInstalled;
            set => _supremoInstalled = value;
        }

        public bool GDAPIInstalled
        {
            get => _gdapiInstalled;
            set => _gdapiInstalled = value;
        }

        public bool EventLogSystemChannel
        {
            get => _eventLogSystemChannel;
            set
            {
                SetProperty(ref _eventLogSystemChannel, value, nameof(EventLogSystemChannel));
            }
        }

        public ZipHelper zipper
        {
            get => _zipper;
            set => _zipper = value;
        }

        public InstallCheckHelper checker
        {
            get => _checker;
            set => _checker = value;
        }

        public string Infotext { get; set; }

        public bool EnableRmm { get; set; }
        public bool EnableGDATA { get; set; }
        public bool EnableSuite { get; set; }
        public bool EnableWS { get; set; }
        public bool EnableSupremo { get; set; }

        public string AgentPath { get; set; }

        public string ApiVers { get; set; }

        public bool IsWinUpdate { get; set; }

        /// <summary>
        /// Fills the flags from the checker in a fixed order. The agent folder must be known before
        /// its version, and that version before the API plugin check and the API version.
        /// </summary>
        public MainViewModel(ZipHelper zipper, InstallCheckHelper checker)
        {
            Infotext = Resources.en.Info1;
            ProgressMessage = " ";
            IsLoading = true;

            // The command can run only while IsLoading is true. CreateZipAsync sets it to false at
            // the start of a run.
            CreateZipCommand = new DelegateCommand(async () => await CreateZipAsync(), () => IsLoading);

            this.zipper = zipper;
            this.checker = checker;

            // To is set before From, so the From setter compares against the real end date.
            To = DateTime.Now;
            // Now minus one day falls before today's midnight and before To, so neither message
            // box in the From setter appears at startup.
            From = DateTime.Now.AddDays(-1);

            // Each product is probed twice: once for the Installed flag that decides what
            // CreateZipAsync collects, and once for the matching Enable flag.
            SuiteInstalled = checker.IsSuiteInstalled();
            EnableSuite = checker.IsSuiteInstalled();

            AgentPath = checker.IsAgentInstalled();
            if (!string.IsNullOrEmpty(AgentPath))
            {
                RmmInstalled = true;
                EnableRmm = true;
                AgentVers = GetAgentvers();
                // The plugin check needs both the agent folder and its version, so it happens only
                // inside this branch.
                GDAPIInstalled = checker.IsGDAPIInstalled(AgentPath, AgentVers);
                EnableGDATA = checker.IsGDAPIInstalled(AgentPath, AgentVers);
                // GetGdataApiVers lists the plugin folder, which must exist, so the API version is
                // read only after the check succeeds.
                if (GDAPIInstalled)
                    ApiVers = GetGdataApiVers();
            }
            else
            {
                // GDAPIInstalled keeps its default false here, so neither the API version nor the
                // API collection step is used.
                RmmInstalled = false;
                EnableRmm = false;
                EnableGDATA = false;
            }
            WSInstalled = checker.IsWSInstalled();
            EnableWS = checker.IsWSInstalled();

            SupremoInstalled = checker.IsSupremoInstalled();
            EnableSupremo = checker.IsSupremoInstalled();

            // Windows Update and system event collection are switched on unconditionally, unlike
            // the product flags above.
            IsWinUpdate = true;

            EventLogSystemChannel = true;
        }

        /// <summary>
        /// Picks the highest version among the AgentPath\Agents subfolders whose names, minus their
        /// first character, parse as a Version, and returns it with a "v" prefix. For folders
        /// "v1.2.0", "v1.10.0" and "logs": "logs" becomes "ogs" and fails, and Version ordering
        /// puts 1.10.0 above 1.2.0, so "v1.10.0" is returned. Directory.GetDirectories throws when
        /// the Agents folder is absent.
        /// </summary>
        private string GetAgentvers()
        {
            string agentspath = AgentPath + "\\Agents\\";
            var versionedDirectories = Directory.GetDirectories(agentspath)
                .Select(Path.GetFileName);

            var validVersions = versionedDirectories
               .Select(s => { s = s.Remove(0, 1); return Version.TryParse(s, out var version) ? version : null; })
               .Where(v => v != null)
               .OrderByDescending(v => v)
               .ToList();

            var latestVersion = validVersions.FirstOrDefault();
            if (latestVersion != null)
            {
                return "v" + latestVersion.ToString();
            }
            else
            {
                // This text is returned in place of a version and so becomes AgentVers.
                return "No versioned directories found.";
            }
        }

        /// <summary>
        /// Uses the same selection as GetAgentvers but removes no first character, so plugin
        /// folders must be named as bare versions such as "2.1.0". The result has no prefix.
        /// </summary>
        private string GetGdataApiVers()
        {
            string apipath = AgentPath + "\\Agents\\" + AgentVers + "\\plugins\\GDataGateway\\";
            var versionedDirectories = Directory.GetDirectories(apipath)
               .Select(Path.GetFileName);

            var validVersions = versionedDirectories
               .Select(s => { return Version.TryParse(s, out var version) ? version : null; })
               .Where(v => v != null)
               .OrderByDescending(v => v)
               .ToList();

            var latestVersion = validVersions.FirstOrDefault();
            if (latestVersion != null)
            {
                return latestVersion.ToString();
            }
            else
            {
                return "No versioned directories found.";
            }
        }

        private async Task CreateZipAsync()
        {
            // Setting IsLoading to false disables the command for the run. Each return below sets
            // it back to true.
            IsLoading = false;

            Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = Resources.en.MainViewModel_CreateZipAsync_Save_File,
                Filter = "ZIP Folders (.ZIP)|*.zip",
                DefaultExt = "zip",
                AddExtension = true,
                FileName = From.ToShortDateString() + "-" + To.ToShortDateString() + " Logs"
            };

            // ShowDialog returns a nullable bool, and only an explicit true continues. Cancelling
            // or closing the dialog ends the run with the command enabled again.
            var result = saveDialog.ShowDialog();
            if (result != true)
            {
                IsLoading = true;
                saveDialog.Reset();
                return;
            }

            string zipFilePath = saveDialog.FileName;

            // The total counts the same flags as the steps below, plus one for compression. With
            // four flags set it is 5, and the bar reads 20, 40, 60, 80, then 100 at the
            // compression step.
            var totalOperations = CalculateTotalOperations();
            var currentOperation = 0;

            if (SuiteInstalled)
            {
                currentOperation++;
                // The short awaits yield to the UI thread so the new message and bar value can
                // render before the zipper call, which runs synchronously on this thread.
                await Task.Delay(100);
                ProgressMessage = Resources.en.MainViewModel_CreateZipAsync_Loading_RiverSuite_logs;
                // This step updates the bar before collecting; the later steps update it after
                // their zipper call.
                ProgressBarValue = (double)currentOperation / totalOperations * 100;
                await Task.Delay(100);
                zipper.GetRiverSuiteData(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Zenvirix\\RiverSuite Inventory\\Logs", "RiverSuite", From, To);
            }

            if (GDAPIInstalled)
            {
                currentOperation++;

                ProgressMessage = Resources.en.MainViewModel_CreateZipAsync_Lade_G_DATA_Logs;
                await Task.Delay(100);
                // The path is built as AgentPath\Agents\agent version\plugins\gateway\API
                // version\logs, from values found at startup.
                zipper.GetDataPeriod(AgentPath + "\\Agents\\" + AgentVers + "\\plugins\\GDataGateway\\" + ApiVers + "\\logs", "GDATA API", From, To);
                ProgressBarValue = (double)currentOperation / totalOperations * 100;
            }

            if (RmmInstalled)
            {
                currentOperation++;
                ProgressMessage = Resources.en.MainViewModel_CreateZipAsync_Lade_Agent_Logs;
                await Task.Delay(100);
                // The agent step gathers two folders: the versioned agent's logs and the
                // launcher's logs.
                zipper.GetDataPeriod(AgentPath + "\\Agents\\" + AgentVers + "\\Logs", "Agent", From, To);
                zipper.GetDataPeriod(AgentPath + "\\Agent Launcher\\Logs", "Agent Launcher", From, To);
                ProgressBarValue = (double)currentOperation / totalOperations * 100;
            }

            if (WSInstalled)
            {
                currentOperation++;

                ProgressMessage = Resources.en.MainViewModel_CreateZipAsync_Lade_WebService_Logs;
                await Task.Delay(100);
                zipper.GetDataPeriod(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Zenvirix\\Zenvirix Web-Service\\Logs", "Webservice", From, To);
                ProgressBarValue = (double)currentOperation / totalOperations * 100;
            }

            if (SupremoInstalled)
            {
                currentOperation++;

                ProgressMessage = Resources.en.MainViewModel_CreateZipAsync_Lade_Supremo_Logs;
                await Task.Delay(100);
                zipper.GetDataPeriod(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\SupremoRemoteDesktop\\Log", "Supremo", From, To);
                ProgressBarValue = (double)currentOperation / totalOperations * 100;
            }

            if (IsWinUpdate)
            {
                currentOperation++;

                ProgressMessage = Resources.en.MainViewModel_CreateZipAsync_Lade_Reporting_Events;
                await Task.Delay(100);
                // This step passes a single log file rather than a folder, and no date range.
                zipper.GetWinUpdateData(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\SoftwareDistribution\\ReportingEvents.log", "Windows Update");
                ProgressBarValue = (double)currentOperation / totalOperations * 100;
            }

            if (EventLogSystemChannel)
            {
                currentOperation++;

                ProgressMessage = Resources.en.MainViewModel_CreateZipAsync_Lade_System_Event_Logs;
                await Task.Delay(100);
                // Only the date range is passed; where the entries come from and where they are
                // written is decided inside ZipHelper.
                zipper.SaveBootTimeEntriesToCsv(From, To);
                ProgressBarValue = (double)currentOperation / totalOperations * 100;
            }

            // Compression counts as the final operation, so its share brings the bar to the total.
            currentOperation++;
            ProgressBarValue = (double)currentOperation / totalOperations * 100;

            ProgressMessage = Resources.en.MainViewModel_CreateZipAsync_Erstelle_Zip_File;
            await Task.Delay(100);
            // A false result from Compress ends the run without the Done message and without
            // opening the folder.
            if (!zipper.Compress(zipFilePath))
            {
                IsLoading = true;
                return;
            }

            ProgressMessage = "Done";
            ProgressBarValue = 100;
            await Task.Delay(100);
            IsLoading = true;
            await Task.Delay(100);

            // Opens the folder that holds the saved archive.
            Process.Start(Path.GetDirectoryName(zipFilePath));
        }

        /// <summary>
        /// Must match the flag checks in CreateZipAsync one for one. A flag counted here but not
        /// stepped there, or the reverse, leaves the bar short of or past 100 before the final
        /// assignment.
        /// </summary>
        private int CalculateTotalOperations()
        {
            var operations = 0;
            if (SuiteInstalled) operations++;
            if (GDAPIInstalled) operations++;
            if (RmmInstalled) operations++;
            if (WSInstalled) operations++;
            if (SupremoInstalled) operations++;
            if (IsWinUpdate) operations++;
            if (EventLogSystemChannel) operations++;
            // The extra one is the compression step.
            operations++;
            return operations;
        }
    }
}
