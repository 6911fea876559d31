/*
 * Windows service whose work happens in an event-log callback. Each entry written to the input log
 * PowerBiosServerLog is read as a command and passed to a Talk2Wmi object, which writes its
 * replies to OutLog. OnStart and OnStop are empty. A message containing w_arg0 must come first,
 * because it creates that object and later messages call into it.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Management;
namespace HotkeyService
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        private EventLog outlog = new EventLog();
        private EventLog inlog = new EventLog();
        private Talk2Wmi wmi;
        private Boolean bStartWmi = false;
        
        public Service1()
        {

            InitializeComponent();

            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log = "OutLog";

            inlog.Source = "PowerBiosServerSource";
            inlog.Log = "PowerBiosServerLog";
            try
            {
                outlog.WriteEntry("Service start");
                inlog.WriteEntry("Service start");
                inlog.EnableRaisingEvents = true;
                // OverwriteAsNeeded with zero retention lets both logs keep accepting entries once
                // full by replacing the oldest ones.
                inlog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                outlog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
            }
            catch (Exception ex)
            {
                outlog.WriteEntry(ex.Message);
            }

            // Create the source, if it does not already exist.
            if (!EventLog.Exists(inlog.Log))
            {
                EventLog.CreateEventSource(inlog.Source, inlog.Log);
            }

            // Create the source, if it does not already exist.
            if (!EventLog.Exists(outlog.Log))
            {
                EventLog.CreateEventSource(outlog.Source, outlog.Log);
            }

            inlog.EntryWritten += new EntryWrittenEventHandler(inlog_EntryWritten);
        }

        /// <summary>
        /// Expects a lowercased message that starts with a five-character prefix such as w_arg,
        /// then the command number and optionally ^data. For example, "w_arg23^2" gives nIndex 7,
        /// arg "23" and data "2", while "w_arg1" gives arg "1" and empty data.
        /// </summary>
        void inlog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            string input = e.Entry.Message.ToLower();
            string strKey = "w_arg";
            int nIndex = input.IndexOf("^");
            string arg;
            string data;

            try
            {
                if (input.Contains("w_arg0"))
                {
                    // A new Talk2Wmi is built only while the last WatchWMI has not reported
                    // success, so repeated w_arg0 messages reuse the running object.
                    if (!bStartWmi)
                    {
                        wmi = new Talk2Wmi();
                    }

                    bStartWmi = wmi.WatchWMI();
                    return;
                }
                else if (input.Contains("_arg"))
                {
                    if (input.Contains("^"))
                    {
                        arg = input.Substring(strKey.Length, nIndex - strKey.Length);
                        data = input.Substring(nIndex + 1, input.Length - nIndex - 1);
                        // Before any w_arg0 has been handled, wmi is null, so this call throws and
                        // the catch below logs the message.
                        wmi.ExecuteWMI(arg, data);
                    }
                    else
                    {
                        arg = input.Substring(strKey.Length, input.Length - strKey.Length);
                        wmi.ExecuteWMI(arg, "");
                    }
                }
            }
            catch (Exception ex)
            {
                 outlog.WriteEntry(ex.Message,EventLogEntryType.FailureAudit);                
            }
        }

        protected override void OnStart(string[] args)
        {
        }
 
        protected override void OnStop()
        {
        }
    }
}
