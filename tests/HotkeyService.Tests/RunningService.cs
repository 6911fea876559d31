/*
 * Each instance makes a temporary Root with log and device folders. It points Mono's local event
 * log at that log folder, both in this process and in the mono-service child, and then waits for
 * "Service start". Send writes to the log, and WaitFor polls OutLog for up to 10 seconds. Dispose
 * stops the process and deletes Root. The assembly attribute turns off parallel tests, because
 * MONO_EVENTLOG_TYPE is set for the whole test process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HotkeyService.Tests
{
    /// <summary>
    /// The built service started under mono-service as the README does, on a fresh event-log
    /// folder and stand-in device folder. This process only writes and reads entries.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        readonly Process process;

        public string Root { get; }
        public string Device { get; }

        public RunningService(bool withDevice = true)
        {
            Root = Path.Combine(Path.GetTempPath(), "hotkey-" + Guid.NewGuid().ToString("N"));
            Device = Path.Combine(Root, "device");
            string logs = Path.Combine(Root, "log");
            Directory.CreateDirectory(logs);
            // Without a device, the Device path is never created.
            if (withDevice)
            {
                Directory.CreateDirectory(Device);
            }
            // Set here as well, so EventLog in this process reads and writes the same folder as
            // the service.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logs);

            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // --no-daemon keeps the service as this child process so Kill works, and the lock file
            // under Root keeps runs apart.
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(Root, "lock") + " HotkeyService.exe");
            info.WorkingDirectory = bin;
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + logs;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["WMI_STANDIN_DIR"] = Device;
            info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(bin, "kernel32stub.so");
            process = Process.Start(info);

            // The service hooks its listener just after writing "Service start".
            WaitFor("Service start");
            Thread.Sleep(1000);
        }

        public bool HasExited
        {
            get { return process.HasExited; }
        }

        public void Send(string command)
        {
            using (EventLog inlog = new EventLog("PowerBiosServerLog", ".", "PowerBiosServerSource"))
            {
                inlog.WriteEntry(command);
            }
        }

        public EventLogEntry[] OutLog()
        {
            while (true)
            {
                try
                {
                    using (EventLog outlog = new EventLog("OutLog"))
                    {
                        // Before the service writes its first entry, the log does not exist yet,
                        // so this returns an empty array.
                        return EventLog.Exists("OutLog") ? outlog.Entries.Cast<EventLogEntry>().ToArray() : new EventLogEntry[0];
                    }
                }
                catch (NullReferenceException)
                {
                    // Mono's local log read an entry file that the service is still writing.
                    Thread.Sleep(50);
                }
            }
        }

        public EventLogEntry WaitFor(Func<EventLogEntry, bool> match)
        {
            EventLogEntry found = null;
            // found is set inside the lambda and stays null on timeout.
            SpinWait.SpinUntil(() => (found = OutLog().FirstOrDefault(match)) != null, 10000);
            return found;
        }

        public EventLogEntry WaitFor(string message)
        {
            return WaitFor(e => e.Message.Trim() == message);
        }

        public void Raise(string eventClass, string properties)
        {
            string temp = Path.Combine(Root, eventClass);
            // Written under Root first and then moved into Device, so the stub's poll never reads
            // a half-written event file.
            File.WriteAllText(temp, properties);
            File.Move(temp, Path.Combine(Device, eventClass));
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            // Waits for the exit before deleting Root, so the service's files are released.
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
