/*
 * Tests Logger's level store and log writer against the real current-user registry and the day's
 * log file under local application data. Each test sets the level it relies on, by WriteLevel or
 * by writing the registry value directly, before checking what IsLogLevelSet, GetLogLevel or
 * WriteLog then do.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace PPSign_WPF_Wrapper.Tests
{
    // The Logger's cached level and the registry value are shared, so these run in one class.
    public class LoggerTests
    {
        [Fact]
        public void WriteLevelStoresOnlyLevelsOneToFour()
        {
            Assert.True(Logger.WriteLevel(LOG_LEVEL.LL_TRACE_LOG));
            Assert.True(Logger.IsLogLevelSet());
            Assert.Equal(LOG_LEVEL.LL_TRACE_LOG, Logger.GetLogLevel());

            // Values outside 1 to 4 are refused and leave the stored level unchanged, so both 5
            // and 0 return false and LL_TRACE_LOG remains.
            Assert.False(Logger.WriteLevel((LOG_LEVEL)5));
            Assert.False(Logger.WriteLevel((LOG_LEVEL)0));
            Assert.Equal(LOG_LEVEL.LL_TRACE_LOG, Logger.GetLogLevel());
        }

        [Fact]
        public void LevelStoredAsStringIsNotSetAndFallsBack()
        {
            using(RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SollaNo\PdfSdk"))
            {
                // A string-kind value is not counted as set even when it holds a valid digit, so
                // GetLogLevel falls back to LL_SUB_FUNC.
                key.SetValue("LogLevel", "4", RegistryValueKind.String);
            }
            Assert.False(Logger.IsLogLevelSet());
            Assert.Equal(LOG_LEVEL.LL_SUB_FUNC, Logger.GetLogLevel());
        }

        [Fact]
        public void WriteLogAppendsOnlyMessagesWithinTheLevel()
        {
            // A fresh GUID in every message picks out this run's lines from a daily file that
            // other runs also append to.
            string text = Guid.NewGuid().ToString();
            Assert.True(Logger.WriteLevel(LOG_LEVEL.LL_TRACE_LOG));
            Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, "traced " + text);
            Assert.True(Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC));
            // Under LL_SUB_FUNC this trace message is not written, but the serious error below is,
            // so exactly two matching lines are expected.
            Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, "dropped " + text);
            Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SERIOUS_ERROR, "serious " + text);

            DateTime today = DateTime.Now;
            string file = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SollaNo\PdfSdk\Wrapper"
                + today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
            string[] lines = File.ReadAllLines(file).Where(l => l.Contains(text)).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("] (LL_TRACE_LOG) traced " + text, lines[0]);
            // Each line starts with the bracketed date and time to milliseconds, then the level
            // name in parentheses, then the text.
            Assert.Matches(@"^\[" + today.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)
                + @" \d\d:\d\d:\d\d:\d{3}\] \(LL_SERIOUS_ERROR\) serious " + text + "$", lines[1]);
        }
    }
}
