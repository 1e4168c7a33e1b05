/*
 * Startup seeds a default log level and uses a named mutex to let only one instance run. It then
 * reads the parent window handle, device type and logo path from the command line and shows
 * MainWindow modally until it closes. Exit code -1 means the mutex could not be taken, and -2
 * means no arguments or a missing or invalid handle or type.
 */
using System;
using System.Threading;
using System.Windows;
namespace PPSign_WPF_Wrapper
{
    /// <summary>
    /// Interaction logic for WrapperApp.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Initial ownership is requested when the type is first used; the zero-timeout WaitOne
        /// below then decides without waiting whether this process holds the mutex.
        /// </summary>
        static readonly Mutex mutex = new Mutex(true, "{CED2DBCB-3301-4770-B91B-E43876EFEE09}");

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //set default log level if not set
            if(!Logger.IsLogLevelSet())
            {
                Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
            }

            //Check Unique app
            if(!mutex.WaitOne(TimeSpan.Zero, true))
            {
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SUB_FUNC, "Cannot get mutex. App will close.");
                Shutdown(-1);
                return;
            }

            int? handle = null;
            int? deviceType = null;
            string logo = null;

            if(e.Args.Length >= 1)
            {
                foreach(var item in e.Args)
                {
                    //get parent window handle
                    if(item.StartsWith("-handle="))
                    {
                        int value;
                        // Substring(8) drops the "-handle=" prefix; an unparsable number leaves
                        // handle null.
                        if(int.TryParse(item.Substring(8, item.Length - 8), out value))
                        {
                            handle = value;
                        }
                    }
                    //get device type
                    else if(item.StartsWith("-type="))
                    {
                        int res;
                        // Only 0 or 1 is accepted, so "-type=2" leaves deviceType null and ends
                        // the app with -2.
                        if(int.TryParse(item.Substring(6, item.Length - 6), out res) && res >= 0 && res <= 1)
                        {
                            deviceType = res;
                        }
                    }
                    //get logo file name
                    else if(item.StartsWith("-logo="))
                    {
                        logo = item.Substring(6, item.Length - 6);
                    }
                }
                // Every exit after WaitOne succeeded releases the mutex on this same thread, which
                // owns it, so a later launch can acquire it.
                if(handle == null || deviceType == null)
                {
                    Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SUB_FUNC, "handle or deviceType is empty.");

                    //release mutex
                    mutex.ReleaseMutex();
                    Shutdown(-2);
                    return;
                }

                MainWindow win = new MainWindow(new IntPtr(handle.Value), (PdfSign.DeviceType)deviceType.Value, logo);
                // ShowDialog blocks until the window closes; after that the mutex is released and
                // the application shuts down.
                win.ShowDialog();
            }
            else
            {
                //release mutex
                mutex.ReleaseMutex();
                Shutdown(-2);
                return;
            }

            mutex.ReleaseMutex();
            Application.Current.Shutdown();
        }
    }
}
