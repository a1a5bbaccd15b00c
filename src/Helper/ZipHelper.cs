/*
 * Gathers support files into a staging folder and packs it into a ZIP. Each Get… or Save… method
 * empties and refills one named subfolder of that folder, chosen by `applicationName` or fixed as
 * "Event Logs". The copy methods filter by file last-write time, and the event method filters by
 * System event log write time. `Compress` must run last, because it zips the whole staging folder
 * and then deletes it. Only `Compress` catches errors; the other public methods pass any IO or
 * event log exception to their caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Diagnostics;

namespace SupportCollector.Helper
{
    public class ZipHelper
    {
        /// <summary>
        /// Static staging root shared by every instance. All subfolders are built under it and
        /// `Compress` zips and removes it.
        /// </summary>
        static string sourceDirectoryPath = "C:\\TEMP\\Logs";

        /// <summary>
        /// Returns true after the ZIP is written and staging is removed. On any exception it shows
        /// a German error dialog and returns false.
        /// </summary>
        public bool Compress(string zipFilePath)
        {
            try
            {
                // Removes an existing archive first, because `ZipFile.CreateFromDirectory` throws
                // when the destination file already exists.
                if (File.Exists(zipFilePath))
                    File.Delete(zipFilePath);

                ZipFile.CreateFromDirectory(sourceDirectoryPath, zipFilePath);


                // Reached only if zipping succeeded. A failed zip jumps to the catch, so the
                // staging folder stays for another attempt.
                DeleteDirectory(sourceDirectoryPath);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Fehler beim Erstellen der ZIP-Datei: {ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Deletes a directory tree bottom-up: files first, then each subdirectory recursively,
        /// then the now-empty directory itself.
        /// </summary>
        private void DeleteDirectory(string directoryPath)
        {
            foreach (string file in Directory.GetFiles(directoryPath))
            {
                File.Delete(file);
            }

            foreach (string subDirectory in Directory.GetDirectories(directoryPath))
            {
                DeleteDirectory(subDirectory);
            }

            // Without the recursive flag, `Directory.Delete` needs an empty directory, which is
            // why the loops above must run first.
            Directory.Delete(directoryPath);
        }

        public void GetData(string directoryPath, string applicationName)
        {
            // Each call clears and recreates this subfolder. A second call with the same
            // `applicationName` replaces what the first one copied.
            string destinationDirectoryPath = Path.Combine(sourceDirectoryPath, applicationName);

            if (Directory.Exists(destinationDirectoryPath))
                DeleteDirectory(destinationDirectoryPath);

            Directory.CreateDirectory(destinationDirectoryPath);

            // The cutoff keeps the current time of day. Run at 10:00, a file written fourteen days
            // earlier at 09:59 is left out.
            var lastTwoWeeks = DateTime.Now.AddDays(-14);

            // Kopiere Dateien, die innerhalb des Datumsbereichs liegen

            foreach (var sourceFilePath in Directory.GetFiles(directoryPath))
            {
                // Only files directly in `directoryPath` are checked; subdirectories are not
                // searched.
                DateTime lastWriteTime = File.GetLastWriteTime(sourceFilePath);

                if (lastWriteTime >= lastTwoWeeks)
                {
                    string destinationFilePath = Path.Combine(destinationDirectoryPath, Path.GetFileName(sourceFilePath));
                    // Copy does not overwrite. The destination was just emptied, and top-level
                    // names in one folder are unique, so no collision occurs here.
                    File.Copy(sourceFilePath, destinationFilePath);
                }
            }
        }

        public void GetWinUpdateData(string filePath, string applicationName)
        {
            string destinationDirectoryPath = Path.Combine(sourceDirectoryPath, applicationName);

            if (Directory.Exists(destinationDirectoryPath))
                DeleteDirectory(destinationDirectoryPath);

            Directory.CreateDirectory(destinationDirectoryPath);


            // If the file is missing, an empty subfolder still remains and ends up in the archive.
            if (File.Exists(filePath))
            {
                string destinationFilePath = Path.Combine(destinationDirectoryPath, Path.GetFileName(filePath));
                File.Copy(filePath, destinationFilePath);
            }
        }

        public void GetRiverSuiteData(string directoryPath, string applicationName, DateTime startDate, DateTime endDate)
        {
            string destinationDirectoryPath = Path.Combine(sourceDirectoryPath, applicationName);

            if (Directory.Exists(destinationDirectoryPath))
                DeleteDirectory(destinationDirectoryPath);

            Directory.CreateDirectory(destinationDirectoryPath);

            // Kopiere Dateien, die im angegebenen Datumsbereich liegen
            foreach (var sourceFilePath in Directory.GetFiles(directoryPath))
            {
                // Files matching the date window are copied first. The fixed names below are then
                // added regardless of their dates.
                DateTime lastWriteTime = File.GetLastWriteTime(sourceFilePath);

                // Both bounds are inclusive and compared against local last-write time. The end
                // date's whole day is included, as in SaveBootTimeEntriesToCsv.
                if (lastWriteTime >= startDate && lastWriteTime <= endDate.AddDays(1))
                {
                    string destinationFilePath = Path.Combine(destinationDirectoryPath, Path.GetFileName(sourceFilePath));
                    File.Copy(sourceFilePath, destinationFilePath);
                }
            }

            // Kopiere zusätzlich die spezifischen Dateinamen
            string[] additionalFiles = { "DocuBoardBLL.txt", "DocuBoardDAL.txt", "DocuBoardUI.txt" };

            foreach (var fileName in additionalFiles)
            {
                string sourceFilePath = Path.Combine(directoryPath, fileName);
                string destinationFilePath = Path.Combine(destinationDirectoryPath, fileName);

                // The destination check skips a file the date loop already copied, since
                // `File.Copy` without overwrite would throw on it.
                if (File.Exists(sourceFilePath) && !File.Exists(destinationFilePath))
                {
                    File.Copy(sourceFilePath, destinationFilePath);
                }
            }
        }

        /// <summary>
        /// Same date window as `GetRiverSuiteData`, without the extra fixed files.
        /// </summary>
        public void GetDataPeriod(string directoryPath, string applicationName, DateTime startDate, DateTime endDate)
        {
            string destinationDirectoryPath = Path.Combine(sourceDirectoryPath, applicationName);

            if (Directory.Exists(destinationDirectoryPath))
                DeleteDirectory(destinationDirectoryPath);

            Directory.CreateDirectory(destinationDirectoryPath);

            // Kopiere Dateien, die innerhalb des Datumsbereichs liegen
            foreach (var sourceFilePath in Directory.GetFiles(directoryPath))
            {
                DateTime lastWriteTime = File.GetLastWriteTime(sourceFilePath);

                if (lastWriteTime >= startDate && lastWriteTime <= endDate.AddDays(1))
                {
                    string destinationFilePath = Path.Combine(destinationDirectoryPath, Path.GetFileName(sourceFilePath));
                    File.Copy(sourceFilePath, destinationFilePath);
                }
            }
        }

        public void SaveBootTimeEntriesToCsv(DateTime startDate, DateTime endDate)
        {
            string destinationDirectoryPath = Path.Combine(sourceDirectoryPath, "Event Logs");

            if (Directory.Exists(destinationDirectoryPath))
                DeleteDirectory(destinationDirectoryPath);

            Directory.CreateDirectory(destinationDirectoryPath);

            using EventLog systemEventLog = new EventLog("System");

            // `&&` binds tighter than `||`, so an entry matches either ID 27 from the Kernel-Boot
            // source or ID 1 from the Power-Troubleshooter source. Source names are compared
            // case-insensitively.
            var bootEntries = systemEventLog.Entries.Cast<EventLogEntry>()
                .Where(x => x.InstanceId == 27 && x.Source.Equals("Microsoft-Windows-Kernel-Boot", StringComparison.InvariantCultureIgnoreCase) ||
                            x.InstanceId == 1 && x.Source.Equals("Microsoft-Windows-Power-Troubleshooter", StringComparison.InvariantCultureIgnoreCase))
                .Where(x => x.TimeWritten >= startDate && x.TimeWritten <= endDate.AddDays(1))
                .Select(x => new { x.InstanceId, x.TimeWritten, x.Source, x.Message, x.Category })
                .ToList();

            // With no matching entries, no CSV is written and only the empty "Event Logs" folder
            // is left for zipping.
            if (bootEntries.Any())
            {
                var csvBuilder = new System.Text.StringBuilder();
                csvBuilder.AppendLine("InstanceId,TimeWritten,Source,Message,Category");

                foreach (var entry in bootEntries)
                {
                    // Message is quoted, with its quotes doubled, so commas or line breaks inside it
                    // stay in its field. TimeWritten uses the current culture's date format.
                    csvBuilder.AppendLine($"{entry.InstanceId},{entry.TimeWritten},{entry.Source},\"{entry.Message.Replace("\"", "\"\"")}\",{entry.Category}");
                }

                // The file is always named BootTimeEntries.csv, and any earlier copy was removed
                // with the subfolder above.
                string csvFilePath = Path.Combine(destinationDirectoryPath, "BootTimeEntries.csv");
                File.WriteAllText(csvFilePath, csvBuilder.ToString());
            }
        }
    }
}
