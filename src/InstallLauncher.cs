/*
 * Launches the executable whose path is given as the first command-line argument and waits for it
 * to finish. Main checks the argument, LaunchProcess starts the child, and every step or failure
 * is appended to one log file in the temp folder through WriteLog.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Installer.InstallLauncher
{
    internal class InstallLauncher
    {
        /// <summary>
        /// The name is fixed once, using local time when the type is first used, and the parts are
        /// not zero-padded: for example, 9:05:07 gives the suffix _9'5'7.
        /// </summary>
        private static readonly string LogFileName = Path.Combine(Path.GetTempPath(), string.Format("{0}_{1}-{2}-{3}_{4}'{5}'{6}.log", "InstallLauncher", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second ));

        private static void Main(string[] args)
        {
            try
            {
                // Only args[0] is used and any further arguments are ignored; a missing or blank
                // first argument falls through to the message below.
                if (args.Length >= 1 && !string.IsNullOrWhiteSpace(args[0]))
                {
                    if (!File.Exists(args[0]))
                    {
                        WriteLog(string.Format("Filename [{0}] does not exists.", args[0]));
                        return;
                    }
                    string filename = args[0];
                    WriteLog(string.Format("Main method --> Executable to launch: {0}", filename));
                    LaunchProcess(filename);
                    return;
                }

                WriteLog("Expected parameter(s) was not supplied");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Exception in Main --> \n\tMessage: {0}\n\tInnerException: {1}\n\tStactTrace: {2}", ex.Message, ex.InnerException, ex.StackTrace));
                // The exception is rethrown after logging, so the launcher still ends with an
                // unhandled exception.
                throw;
            }
        }

        private static void LaunchProcess(string filename)
        {
            if (!File.Exists(filename))
            {
                WriteLog(string.Format("The file to launch [{0}] was not found", filename));
                return;
            }

            try
            {
                // With UseShellExecute false, FileName is started directly rather than opened
                // through a file association.
                var processInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = false,
                        UseShellExecute = false,
                        FileName = filename,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };

                using var process = new Process
                    {
                        StartInfo = processInfo
                    };

                WriteLog(string.Format("Launching process [{0}]", processInfo.FileName));
                process.Start();
                // This blocks until the child exits, so the launcher stays alive as long as the
                // child.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                // Start failures are logged here and not rethrown, so Main returns normally.
                WriteLog(string.Format("Exception in LaunchProcess --> \n\tMessage: {0}\n\tInnerException: {1}\n\tStactTrace: {2}", ex.Message, ex.InnerException, ex.StackTrace));
            }
        }

        private static void WriteLog(string logString)
        {
            // The first entry creates the file and later entries append to it; opening and closing
            // on each call writes every entry to disk straight away.
            StreamWriter w = !File.Exists(LogFileName) ? new StreamWriter(LogFileName) : File.AppendText(LogFileName);

            w.Write("\r\nLog Entry : ");
            w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
            w.WriteLine(logString);
            w.WriteLine();

            w.Close();
        }
    }
}
