using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceProcess;

namespace VideoOS.LPR.Server
{
    /// <summary>
    /// Starts the LPR server: as a service, or in a window when a user starts it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Folder of the server's data: the log, the plate cache and the engine settings.
        /// </summary>
        public static string AppDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VideoOS", "LPR Server"); }
        }

        [STAThread]
        public static void Main()
        {
            if (!Environment.UserInteractive)
            {
                ServiceBase.Run(new LPRService());
            }
            else
            {
                RunServiceWindow();
            }
        }

        /// <summary>
        /// Kept apart from Main, so the service path never compiles a method that names a WPF type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunServiceWindow()
        {
            new System.Windows.Application().Run(new UI.ServiceWindow());
        }
    }
}
