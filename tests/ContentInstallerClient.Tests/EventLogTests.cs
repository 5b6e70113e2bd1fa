namespace ContentInstallerClient.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using ContentInstallerClient.Model;
    using ContentInstallerClient.Services;
    using Xunit;

    [Collection("StandInServer")]
    public class EventLogTests
    {
        private readonly StandInServerFixture fixture;

        public EventLogTests(StandInServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ConcurrentEventLog_HandsEveryEntryToTheTelemetryService()
        {
            // telemetry.log keeps growing across runs, so a fresh id in every message picks out
            // only the lines that this run wrote.
            string run = Guid.NewGuid().ToString("N");
            var log = new ConcurrentEventLog(new TelemetryEventLog(new TelemetryService(this.fixture.Url("telemetry/")), "ContentInstaller"));
            log.Start();
            var writers = new[] { EventLogEntryType.Information, EventLogEntryType.Error }.Select(
                type => new Thread(() =>
                {
                    for (int i = 0; i < 5; i++)
                    {
                        log.WriteEntry(string.Format("{0} {1} {2}\nsecond line", run, type, i), type, "Category" + type);
                    }
                })).ToList();
            writers.ForEach(w => w.Start());
            writers.ForEach(w => w.Join());

            // The file is read only after ProcessAndStop returns, and the assertions expect all
            // ten entries to be in telemetry.log by then.
            log.ProcessAndStop();

            var lines = File.ReadAllLines(Path.Combine(this.fixture.Server.DataFolder, "telemetry.log")).Where(l => l.Contains(run)).ToList();
            Assert.Equal(10, lines.Count);
            // The server writes a line break in a message as the two characters \n, so each entry
            // stays on one line of the log.
            Assert.Contains(string.Format("ContentInstaller\tCategoryError\tError\t{0} Error 4\\nsecond line", run), lines);
            Assert.Equal(5, lines.Count(l => l.StartsWith("ContentInstaller\tCategoryInformation\tInformation\t" + run + " Information ")));
        }
    }
}
