/*
 * Tests ZipHelper's copying of log files into per-application folders under "C:\TEMP\Logs", and
 * its export of boot and wake events to a CSV. xUnit builds a new instance for each test, so the
 * constructor moves the process into a fresh temporary directory and Dispose moves back and
 * deletes it with everything collected there. WriteLog creates each source file with a chosen
 * last-write time, and Collected reads back the sorted names in the folder ZipHelper filled. The
 * period in all date tests runs from 10 to 12 December.
 */
using System;
using System.Diagnostics;
using System.IO;
using SupportCollector.Helper;
using Xunit;

namespace SupportCollector.Tests
{
    /// <summary>
    /// ZipHelper writes under "C:\TEMP\Logs", which on Linux is a folder of that name under the
    /// current directory; each test runs in its own temporary directory.
    /// </summary>
    public class ZipHelperTests : IDisposable
    {
        private static readonly DateTime StartDate = new DateTime(2026, 12, 10);
        private static readonly DateTime EndDate = new DateTime(2026, 12, 12);

        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        private readonly string _workDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly ZipHelper _zipper = new ZipHelper();

        public ZipHelperTests()
        {
            Directory.CreateDirectory(_workDirectory);
            Directory.SetCurrentDirectory(_workDirectory);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousDirectory);
            Directory.Delete(_workDirectory, true);
        }

        /// <summary>
        /// The file's text is its own name, and the last-write time is what ZipHelper's date filter
        /// sees.
        /// </summary>
        private string WriteLog(string folder, string name, DateTime lastWriteTime)
        {
            var path = Path.Combine(_workDirectory, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, lastWriteTime);
            return path;
        }

        /// <summary>
        /// The relative "C:\TEMP\Logs" path resolves under the work directory. Names are sorted so
        /// assertions don't depend on listing order, and a missing folder throws rather than giving
        /// an empty array.
        /// </summary>
        private static string[] Collected(string applicationName)
        {
            var files = Directory.GetFiles(Path.Combine("C:\\TEMP\\Logs", applicationName));
            for (var i = 0; i < files.Length; i++)
                files[i] = Path.GetFileName(files[i]);
            Array.Sort(files);
            return files;
        }

        [Fact]
        public void GetDataPeriod_CopiesFilesOfThePeriodIncludingTheEndDay_AndReplacesAnEarlierRun()
        {
            WriteLog("src", "inside.log", StartDate.AddDays(1));
            // This is 23:00 on the 9th, one hour before the period, so it is left out.
            WriteLog("src", "before.log", StartDate.AddHours(-1));
            // This is 15:00 on the 12th, after EndDate's midnight, so its presence shows the whole
            // end day counts.
            WriteLog("src", "endday.log", EndDate.AddHours(15));
            WriteLog("other", "second.log", StartDate.AddHours(2));

            _zipper.GetDataPeriod(Path.Combine(_workDirectory, "src"), "Agent", StartDate, EndDate);
            Assert.Equal(new[] { "endday.log", "inside.log" }, Collected("Agent"));

            // Only second.log may remain, so a second run must clear the files of the first run.
            _zipper.GetDataPeriod(Path.Combine(_workDirectory, "other"), "Agent", StartDate, EndDate);
            Assert.Equal(new[] { "second.log" }, Collected("Agent"));
        }

        [Fact]
        public void GetRiverSuiteData_AlwaysCopiesTheDocuBoardFiles_AndIncludesTheEndDay()
        {
            // These are thirty days before the period: the DocuBoard files must appear anyway and
            // other.log must not.
            var old = StartDate.AddDays(-30);
            WriteLog("suite", "DocuBoardBLL.txt", old);
            WriteLog("suite", "DocuBoardDAL.txt", old);
            WriteLog("suite", "DocuBoardUI.txt", StartDate.AddDays(1));
            WriteLog("suite", "other.log", old);
            WriteLog("suite", "endday.log", EndDate.AddHours(15));

            _zipper.GetRiverSuiteData(Path.Combine(_workDirectory, "suite"), "RiverSuite", StartDate, EndDate);

            Assert.Equal(new[] { "DocuBoardBLL.txt", "DocuBoardDAL.txt", "DocuBoardUI.txt", "endday.log" }, Collected("RiverSuite"));
        }

        [Fact]
        public void GetWinUpdateData_CopiesTheFile_AndLeavesTheFolderEmptyWhenItIsMissing()
        {
            var file = WriteLog("win", "ReportingEvents.log", StartDate);

            _zipper.GetWinUpdateData(file, "Windows Update");
            Assert.Equal(new[] { "ReportingEvents.log" }, Collected("Windows Update"));

            // Collected would throw if the folder were gone, so this proves the folder is kept but
            // emptied.
            _zipper.GetWinUpdateData(Path.Combine(_workDirectory, "win", "missing.log"), "Windows Update");
            Assert.Empty(Collected("Windows Update"));
        }

        [Fact]
        public void SaveBootTimeEntriesToCsv_WritesOnlyBootAndWakeEntries()
        {
            // Mono's file-based event log, read by EventLog("System") in ZipHelper.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_workDirectory, "eventlog"));
            // This is relative too, so it lands under the work directory.
            var csvPath = Path.Combine("C:\\TEMP\\Logs", "Event Logs", "BootTimeEntries.csv");
            foreach (var source in new[] { "Microsoft-Windows-Kernel-Boot", "Microsoft-Windows-Power-Troubleshooter", "OtherSource" })
                EventLog.CreateEventSource(source, "System");

            // Id 28 from the boot source and id 27 from another source each match only half the
            // filter, so no CSV may be written yet.
            EventLog.WriteEntry("Microsoft-Windows-Kernel-Boot", "other id", EventLogEntryType.Information, 28);
            EventLog.WriteEntry("OtherSource", "other source", EventLogEntryType.Information, 27);
            // Both dates are today, the day the entries are written, so only the filter decides
            // which rows appear.
            _zipper.SaveBootTimeEntriesToCsv(DateTime.Today, DateTime.Today);
            Assert.False(File.Exists(csvPath));

            EventLog.WriteEntry("Microsoft-Windows-Kernel-Boot", "boot", EventLogEntryType.Information, 27);
            EventLog.WriteEntry("Microsoft-Windows-Power-Troubleshooter", "wake", EventLogEntryType.Information, 1);

            _zipper.SaveBootTimeEntriesToCsv(DateTime.Today, DateTime.Today);

            var rows = File.ReadAllLines(csvPath);
            // Three lines are one header plus the two matching entries.
            Assert.Equal(3, rows.Length);
            // Each row starts with the event id, followed later by the source and the quoted
            // message.
            Assert.StartsWith("27,", rows[1]);
            Assert.Contains(",Microsoft-Windows-Kernel-Boot,\"boot\",", rows[1]);
            Assert.StartsWith("1,", rows[2]);
            Assert.Contains(",Microsoft-Windows-Power-Troubleshooter,\"wake\",", rows[2]);
        }
    }
}
