/*
 * Starts the app as a single instance using a named mutex. The first process sets up visual styles
 * and exception handlers, then runs Commns.MW. A later process instead brings the running copy's
 * main window forward and exits.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyteNo;

namespace App
{
    internal static class ApplicationStartup
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool newProcess = true;

            // newProcess is true only if this call created the mutex; the using block keeps it
            // held until Application.Run returns.
            using (new Mutex(true, "CyteNo207", out newProcess))
            {
                if (newProcess)
                {
                    Application.EnableVisualStyles();
                    Application.DoEvents();

                    Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                    TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
                    
                    Application.Run(Commns.MW);
                }
                else
                {
                    Process current = Process.GetCurrentProcess();
                    foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                    {
                        // Skips this process itself and activates only the first other process
                        // found with the same name.
                        if (process.Id != current.Id)
                        {
                            Commns.ActivateWindow(process.MainWindowHandle);
                            break;
                        }
                    }
                }
            }
        }

        static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking it observed keeps the runtime from treating it as unhandled, and the details
            // are then shown.
            e.SetObserved();
            Commns.ShowExceptionDetails(e.Exception);
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Exceptions on the UI thread go to the same display as task exceptions.
            Commns.ShowExceptionDetails(e.Exception);
        }
    }
}
