/*
 * Appends timestamped lines to daily log files under the local application data folder, filtered
 * by a level kept in the current user's registry. WriteLog builds the file path, asks
 * IsNeedWritelog whether the level passes, and appends under a process-wide lock. The configured
 * level is read once through GetLogLevel and cached in _log_level. WriteLevel stores a new level
 * and refreshes that cache, and IsLogLevelSet reports whether a valid stored level exists so
 * startup code can seed one.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;

namespace PPSign_WPF_Wrapper
{
    /// <summary>
    /// Lower numbers are more severe; a message is written when its number is at most the
    /// configured level.
    /// </summary>
    enum LOG_LEVEL
    {
        LL_SERIOUS_ERROR = 1,
        LL_SUB_FUNC = 2,
        LL_NORMAL_LOG = 3,
        LL_TRACE_LOG = 4,
    };

    internal class Logger
    {
        private const string LOGPATH = @"\SollaNo\PdfSdk\";

        private static readonly object m_sLockFlag = new object();

        private const string SUBKEY_PATH = @"SOFTWARE\SollaNo\PdfSdk";

        /// <summary>
        /// A value of 0 means not yet read. GetLogLevel never returns 0, so once loaded the cache
        /// stays within 1 to 4.
        /// </summary>
        private static int _log_level = 0;

        public static void WriteLog(string FileName, LOG_LEVEL llLogLevel, string LogStr)
        {
            string ext = Path.GetExtension(FileName);
            if(string.IsNullOrEmpty(ext))
            {
                ext = ".log";
            }
            string filenameWithoutExt = Path.GetFileNameWithoutExtension(FileName);
            string logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + LOGPATH;
            string dateToday = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // The extension falls back to ".log" and the day's yyyyMMdd stamp goes before it, so
            // "Wrapper" gives one file per day, named "Wrapper" plus the stamp plus ".log".
            string sConFileLocation = logPath + filenameWithoutExt + dateToday + ext;
            if(IsNeedWritelog(llLogLevel))
            {
                if(!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                // The lock keeps appends from threads in this process from interleaving. A failure
                // opening or writing the file is printed to the console and the message is dropped
                // instead of being thrown.
                lock(m_sLockFlag)
                {
                    try
                    {
                        using(StreamWriter sw = File.AppendText(sConFileLocation))
                        {
                            // Each line reads like "[yyyy/MM/dd HH:mm:ss:fff] (LL_TRACE_LOG)
                            // text", with the level shown by its enum name.
                            string sLevelStr = "(str)".Replace("str", llLogLevel.ToString());
                            dateToday = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                            string timestamp = "[" + dateToday + " " + DateTime.Now.ToString("HH:mm:ss:fff", CultureInfo.InvariantCulture) + "]";
                            sw.WriteLine("{0} {1} {2}", timestamp, sLevelStr, LogStr);
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
        }

        private static bool IsNeedWritelog(LOG_LEVEL iLevel)
        {
            // Only the first call reads the registry; later calls reuse the cache until WriteLevel
            // changes it.
            if(_log_level == 0)
            {
                _log_level = (int)GetLogLevel();
            }
            // Example: with 2 stored, LL_SERIOUS_ERROR (1) and LL_SUB_FUNC (2) pass, while
            // LL_NORMAL_LOG (3) and LL_TRACE_LOG (4) are dropped.
            if((int)iLevel > _log_level)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Several cases yield 0: a missing key or value, a non-DWORD value, or any registry
        /// exception. Like any number outside 1 to 4, that 0 becomes LL_SUB_FUNC; a stored 7 also
        /// returns LL_SUB_FUNC.
        /// </summary>
        public static LOG_LEVEL GetLogLevel()
        {
            int level = 0;
            try
            {
                RegistryKey folderKey = Registry.CurrentUser.OpenSubKey(SUBKEY_PATH);
                if(folderKey != null)
                {
                    object value = folderKey.GetValue("LogLevel");
                    if(value != null)
                    {
                        RegistryValueKind kind = folderKey.GetValueKind("LogLevel");
                        if(kind != RegistryValueKind.DWord)
                        {
                            level = 0;
                        }
                        else
                        {
                            level = Convert.ToInt32(value);
                        }
                    }
                    else
                    {
                        level = 0;
                    }
                    folderKey.Close();
                    folderKey.Dispose();
                }
            }
            catch
            {
            }
            level = (level == 0) ? ((int)LOG_LEVEL.LL_SUB_FUNC) : level;
            if(level > (int)LOG_LEVEL.LL_TRACE_LOG || level < (int)LOG_LEVEL.LL_SERIOUS_ERROR)
            {
                level = (int)LOG_LEVEL.LL_SUB_FUNC;
            }
            return (LOG_LEVEL)level;
        }

        /// <summary>
        /// Levels outside 1 to 4 are rejected before the registry is touched. The cache is updated
        /// only after a successful write, and any exception gives false.
        /// </summary>
        public static bool WriteLevel(LOG_LEVEL level)
        {
            int lvInt = (int)level;
            if(lvInt > (int)LOG_LEVEL.LL_TRACE_LOG || lvInt < (int)LOG_LEVEL.LL_SERIOUS_ERROR)
            {
                return false;
            }
            try
            {
                RegistryKey folderKey = Registry.CurrentUser.OpenSubKey(SUBKEY_PATH, true);
                if(folderKey != null)
                {
                    // An int passed to SetValue without a kind is stored as a DWORD, the only kind
                    // GetLogLevel accepts.
                    folderKey.SetValue("LogLevel", lvInt);
                    folderKey.Close();
                    folderKey.Dispose();
                }
                else
                {
                    folderKey = Registry.CurrentUser.CreateSubKey(SUBKEY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if(folderKey != null)
                    {
                        folderKey.SetValue("LogLevel", lvInt, RegistryValueKind.DWord);
                        folderKey.Close();
                        folderKey.Dispose();
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            _log_level = lvInt;
            return true;
        }

        /// <summary>
        /// Returns true only when the value exists, is a DWORD and equals one of the four defined
        /// levels; a read error gives false, and the key is closed in every path.
        /// </summary>
        public static bool IsLogLevelSet()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(SUBKEY_PATH, true);
                if(key != null)
                {
                    object value = key.GetValue("LogLevel");
                    if(value != null)
                    {
                        RegistryValueKind kind = key.GetValueKind("LogLevel");
                        if(kind == RegistryValueKind.DWord)
                        {
                            int level = Convert.ToInt32(value);
                            if(Enum.IsDefined(typeof(LOG_LEVEL), level))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                key?.Close();
            }
            return false;
        }
    }
}
