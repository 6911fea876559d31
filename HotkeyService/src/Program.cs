/*
 * Entry point that hands a single Service1 to the Service Control Manager. ServiceBase.Run blocks
 * until the service stops, and any exception escaping it is written as an error under the source
 * Service1 uses for OutLog.
 */
using System.ServiceProcess;

namespace HotkeyService
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        static void Main()
        {
            try
            {
                ServiceBase[]   ServicesToRun;
                ServicesToRun = new ServiceBase[] 
                { 
                    new Service1() 
                };
                ServiceBase.Run(ServicesToRun);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry("PowerBIOSServer_Out", ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
