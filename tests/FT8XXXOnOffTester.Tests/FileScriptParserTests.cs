/*
 * Checks that FileScriptParser settings survive SaveConfig then LoadConfig, that the shipped
 * default file loads with the values shown, and that a malformed boolean makes LoadConfig return 1
 * and append an entry to the error log. SaveConfig and LoadConfig return 0 on success. Each
 * temporary file is named by a new Guid, so tests and runs never share a file.
 */
using System;
using System.IO;
using Xunit;

namespace FT8XXXOnOffTester.Tests
{
    public class FileScriptParserTests
    {
        [Fact]
        public void SavedSettingsLoadBackWithSWGDMAlwaysOff()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfd");
            FileScriptParser saved = new FileScriptParser
            {
                chipType = 1, VoltageShutdown = true, StartDutyBox = "80", StartTime = "7", StopDutyBox = "5",
                StopTime = "12", TotalCout = "300", HasPassword = true, PasswordString = "pw", IsShowWindow = true, SWGDM = true,
            };
            Assert.Equal(0, saved.SaveConfig(file));

            FileScriptParser loaded = new FileScriptParser();
            Assert.Equal(0, loaded.LoadConfig(file));
            Assert.Equal(1, loaded.chipType);
            Assert.True(loaded.VoltageShutdown);
            Assert.Equal(("80", "7", "5", "12", "300"), (loaded.StartDutyBox, loaded.StartTime, loaded.StopDutyBox, loaded.StopTime, loaded.TotalCout));
            Assert.True(loaded.HasPassword);
            Assert.Equal("pw", loaded.PasswordString);
            Assert.True(loaded.IsShowWindow);
            // SWGDM is set true before saving, yet the test expects false after loading.
            Assert.False(loaded.SWGDM);
        }

        [Fact]
        public void ShippedDefaultsLoadAsTheWindowShowsThem()
        {
            FileScriptParser loaded = new FileScriptParser();
            // The defaults file is read from UserConfigFile under the test output folder, so it
            // must be copied there with the build.
            Assert.Equal(0, loaded.LoadConfig(Path.Combine(AppContext.BaseDirectory, "UserConfigFile", "OnOffTester.pfd")));
            Assert.Equal(("90", "5", "0", "10", "100"), (loaded.StartDutyBox, loaded.StartTime, loaded.StopDutyBox, loaded.StopTime, loaded.TotalCout));
            Assert.Equal((0, string.Empty), (loaded.chipType, loaded.PasswordString));
            Assert.False(loaded.HasPassword || loaded.VoltageShutdown || loaded.IsShowWindow || loaded.SWGDM);
        }

        [Fact]
        public void BooleanOtherThanTrueOrFalseFailsTheLoadAndIsLogged()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfd");
            File.WriteAllText(file, "<UserConfig><IsChange>yes</IsChange></UserConfig>");
            // LOG.Write puts ErrInfo.log in a Log folder under the base directory and swallows any
            // failure, so the folder is created first; without it nothing would be logged and the
            // assertions below would fail.
            string logFile = Path.Combine(Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Log")).FullName, "ErrInfo.log");
            // The length is taken before the load, so only the text appended by this load is
            // checked, whatever earlier runs left in the log.
            long logLength = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

            Assert.Equal(1, new FileScriptParser().LoadConfig(file));
            string logged = File.ReadAllText(logFile).Substring((int)logLength);
            // "Time:\t" is the prefix LOG.Write puts before each entry.
            Assert.StartsWith("Time:\t", logged);
            // The logged text is expected to carry the FormatException raised by the value "yes".
            Assert.Contains("FormatException", logged);
        }
    }
}
