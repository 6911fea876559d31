/*
 * Bridge between text commands and a firmware WMI interface in root\WMI. ExecuteWMI maps a command
 * number to a method of one bound WMI instance, and every outcome is reported as an entry in
 * OutLog. Replies use a fixed text form: s^r_arg<n>^<value> after a read, s^w_arg<n>^<data> after
 * a write, and Arg001^<id> for each firmware event. The method-calling commands need one
 * successful WatchWMI first, because that is where classInstance is bound; StopWatchWmi stops the
 * event watchers but leaves the instance bound. Power and shutdown events are watched from
 * construction on, and ExecuteProcess launches programs found in the service's folder or the
 * system folders.
 */
using System;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

namespace HotkeyService
{
    public class Talk2Wmi
    {   
        /// <summary>
        /// Set by WatchWMI and used by every ExecMethod, InvokeMethod and event read. While it is
        /// null those calls throw, and their catch blocks log the error and report failure.
        /// </summary>
        ManagementObject classInstance;
        /// <summary>
        /// Watcher for the firmware event class; it stays null until WatchWMI gets as far as
        /// creating it.
        /// </summary>
        ManagementEventWatcher watcher;
        ManagementEventWatcher sleepWatcher;
        ManagementEventWatcher shutdownWatcher;
        /// <summary>
        /// Written by each InvokeMethod and ExecMethod call, so their values only describe the
        /// latest call.
        /// </summary>
        ManagementBaseObject outParams, inParams;
        /// <summary>
        /// True from a successful WatchWMI until StopWatchWmi. WatchWMI returns it, and Service1
        /// uses that result to decide whether to build a new object.
        /// </summary>
        Boolean startWmi = false;
        /// <summary>
        /// Every reply and error of this class is written here, to the same OutLog that Service1
        /// writes.
        /// </summary>
        private EventLog outlog = new EventLog();

        /// <summary>
        /// Folder of the assembly file. FindFile searches it first for bare names, and
        /// InSearchFolder accepts it.
        /// </summary>
        String strMyPath = "";
        /// <summary>
        /// Data text of the latest ExecMethod call. It is emptied at the start of each call, so a
        /// failed read leaves it empty; case 74 branches on it.
        /// </summary>
        String _strGetData = "";

        /// <summary>
        /// With redirection off, a 32-bit process addresses the real 64-bit system folder instead
        /// of the redirected 32-bit one. ExecuteProcess and FindFile switch it off around their
        /// file work.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool Wow64EnableWow64FsRedirection(bool Wow64FsEnableRedirection);

        // Import SetThreadExecutionState Win32 API and necessary flags
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint SetThreadExecutionState(EXECUTION_STATE esFlags);

        // Enum containing required power state flags
        [FlagsAttribute]
        public enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }

        /// <summary>
        /// A failure in any step is logged, and the constructor returns normally with the later
        /// steps undone. For example, if the power watcher cannot start, shutdownWatcher stays
        /// null.
        /// </summary>
        public Talk2Wmi()
        {
            try
            {
                outlog.Source = "PowerBIOSServer_Out";
                outlog.Log = "OutLog";

                // CodeBase is a file URI, so its LocalPath is taken before the file name is cut
                // off.
                strMyPath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetAssembly(typeof(Talk2Wmi)).CodeBase).LocalPath);

                // wmi event handle
                WqlEventQuery query1 = new WqlEventQuery("Win32_PowerManagementEvent");
                // Both watchers use the default WMI scope, separate from WatchWMI's root\WMI
                // scope. sleepWatcher is also stopped by StopWatchWmi and restarted by WatchWMI;
                // shutdownWatcher is stopped only by a shutdown event.
                sleepWatcher = new ManagementEventWatcher(query1);
                sleepWatcher.EventArrived += new EventArrivedEventHandler(SleepWatcher_EventArrived);
                sleepWatcher.Start();

                WqlEventQuery query2 = new WqlEventQuery("Win32_ComputerShutdownEvent");
                shutdownWatcher = new ManagementEventWatcher(query2);
                shutdownWatcher.EventArrived += new EventArrivedEventHandler(shutdownWatcher_EventArrived);
                shutdownWatcher.Start();

            }
            catch (Exception ex)
            {
                outlog.WriteEntry(ex.Message);
            }
        }
        /// <summary>
        /// Runs on a WMI callback thread. On a shutdown it stops all three watchers, checking
        /// watcher for null because WatchWMI may never have created it.
        /// </summary>
        void shutdownWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Any Type other than 0 or 1 falls through the switch without a log entry.
                UInt32 eventType = Convert.ToUInt32(e.NewEvent.Properties["Type"].Value);
                switch (eventType)
                {
                    case 0: //Log off
                        outlog.WriteEntry("Log off");
                        break;
                    case 1://Shutdown
                        outlog.WriteEntry("Shutdown");
                        shutdownWatcher.Stop();
                        watcher?.Stop();
                        sleepWatcher.Stop();
                        outlog.WriteEntry("Stop WMI");
                        break;
                }
            }
            catch(Exception ex)
            {
                outlog.WriteEntry(ex.Message);
            }
        }
        void SleepWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Any other EventType is ignored; a failure to read or convert the property is
                // logged by the catch.
                UInt16 eventType = Convert.ToUInt16(e.NewEvent.Properties["EventType"].Value);
                switch (eventType)
                {
                    case 4://Suspend
                        outlog.WriteEntry("Suspend");
                        break;
                    case 7://Resume
                        outlog.WriteEntry("Resume");
                        // Without ES_CONTINUOUS this is a one-time request that resets the display
                        // idle timer, turning the display on after resume rather than holding it
                        // on.
                        SetThreadExecutionState(EXECUTION_STATE.ES_DISPLAY_REQUIRED);
                        break;
                }
            }
            catch(Exception ex)
            {
                outlog.WriteEntry(ex.Message);
            }
        }
        /// <summary>
        /// A repeated call while started only repeats the two notices. Otherwise it binds
        /// classInstance, connects to root\WMI and starts the firmware event watcher. A failure
        /// there is logged and returns false, which makes Service1 build a new Talk2Wmi on its next
        /// w_arg0.
        /// </summary>
        public Boolean WatchWMI()
        {
            try
            {
                if (startWmi)
                {
                    outlog.WriteEntry("Start WMI");
                    outlog.WriteEntry("s^w_arg0"); //notify GUI that servie has started.
                }
                else
                {
                    try
                    {
                        // classInstance is bound before the watcher starts, so
                        // watcher_EventArrived can call GetEvent as soon as the first event
                        // arrives.
                        classInstance = new ManagementObject("root\\WMI","GARNELIA_GET.InstanceName='ACPI\\PNP0C14\\0_0'",null);
                        ManagementScope scope = new ManagementScope("root\\WMI");
                        // Connecting explicitly makes an unreachable root\WMI namespace throw
                        // here, inside the try, before startWmi is set.
                        scope.Connect();
                        WqlEventQuery query = new WqlEventQuery("SELECT * FROM GARNELIA_EVENT");
                        watcher = new ManagementEventWatcher(scope, query);
                        watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);

                        watcher.Start();
                        // sleepWatcher is started again here because StopWatchWmi stops it.
                        sleepWatcher.Start();
                        outlog.WriteEntry("Start WMI");
                        outlog.WriteEntry("s^w_arg0");
                        // Set only after both notices are written; if writing throws, the catch
                        // leaves it false.
                        startWmi = true;

                    }
                    catch (Exception ex)
                    {
                        
                        outlog.WriteEntry(ex.Message);                       
                        startWmi = false;
                    }
                }
            }
            catch { }

            return startWmi;
        }
        /// <summary>
        /// The arrived event object itself is not read. Instead, the handler asks the bound
        /// instance for the pending event through GetEvent and posts its Data; for example, Data 5
        /// gives Arg001^5.
        /// </summary>
        void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // A local outParams shadows the field, so an event on the watcher thread does not
                // overwrite a command's stored result.
                ManagementBaseObject outParams = classInstance.InvokeMethod("GetEvent", null, null);

                string eventid = outParams["Data"].ToString();
                outlog.WriteEntry("Arg001^"+eventid, EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                outlog.WriteEntry(ex.Message, EventLogEntryType.FailureAudit);
            }
        }
        /// <summary>
        /// Maps a command number, given as text, to one firmware call. Reads go through ExecMethod
        /// and writes through InvokeMethod. The result is the success of the last call the case
        /// made; a number without a case, such as 48 or 114, makes no call and returns false.
        /// </summary>
        public Boolean ExecuteWMI(string arg2, string data)
        {
            Boolean bRet = false;

            try
            {   
                // Labels match the text exactly, so 023, or 23 with a space, matches no case.
                switch (arg2)
                {
                    // 0 binds classInstance through WatchWMI and 1 stops the watchers; neither
                    // depends on an earlier bind.
                    case "0":
                        bRet = WatchWMI();
                        break;
                    case "1":
                        bRet = StopWatchWmi();
                        break;
                    case "2":
                        // Read cases: the named method is called with no input and its Data is
                        // reported; data from the command is ignored.
                        bRet = ExecMethod(arg2,"GetCPUtemp");
                        break;
                    case "3":
                        bRet = ExecMethod(arg2,"GetCPUtempThermalIC");
                        break;
                    case "4":
                        bRet = ExecMethod(arg2,"GetCPUFANState");
                        break;
                    case "5":
                        bRet = ExecMethod(arg2,"GetRadioStateForWirless");
                        break;
                    case "6":
                        bRet = ExecMethod(arg2,"GetPowerStateForCamera");
                        break;
                    case "7":
                        bRet = ExecMethod(arg2,"GetPowerStateForBluetooth");
                        break;
                    case "8":
                        bRet = ExecMethod(arg2,"GetSRSState");
                        break;
                    case "9":
                        bRet = ExecMethod(arg2,"GetTouchPadState");
                        break;
                    case "10":
                        bRet = ExecMethod(arg2, "GetPowerStateFor3G");
                        break;
                    case "11":
                        bRet = ExecMethod(arg2, "GetPowerStateForODD");
                        break;
                    case "12":
                        bRet = ExecMethod(arg2, "GetVGA1temp");
                        break;
                    case "13":
                       bRet = ExecMethod(arg2, "GetVGA1tempThermalIC");
                        break;
                    case "14":
                        bRet = ExecMethod(arg2, "GetVGA2temp");
                        break;
                    case "15":
                        bRet = ExecMethod(arg2, "GetVGA2tempThermalIC");
                        break;
                    case "16":
                        bRet = ExecMethod(arg2, "GetCPUPerformance");
                        break;
                    case "17":
                        bRet = ExecMethod(arg2, "GetCPUFANControl");
                        break;
                    case "18":
                        bRet = ExecMethod(arg2, "GetLCDAutoDimmer");
                        break;
                    case "19":
                        bRet = ExecMethod(arg2, "GetBatteryFCC");
                        break;
                    case "20":
                        // Write cases: data must parse as a decimal uint. For example, 1 for case
                        // 26 sends Data=1 to SetWLan and replies s^w_arg26^1. Empty, negative or
                        // non-numeric data makes InvokeMethod log the error and return false
                        // before any call.
                        bRet = InvokeMethod(arg2, data, "SetTenKey");
                        break;
                    case "21":
                        bRet = InvokeMethod(arg2, data, "SetEmailLEDOFF");
                        break;
                    case "22":
                        bRet = InvokeMethod(arg2, data, "SetEmailLEDON");
                        break;
                    case "23":
                        bRet = InvokeMethod(arg2, data, "SetCPUPerformance");
                        break;
                    case "24":
                        bRet = InvokeMethod(arg2, data, "SetCPUFANControl");
                        break;
                    case "25":
                        bRet = InvokeMethod(arg2, data, "SetLCDAutoDimmer");
                        break;
                    case "26":
                        bRet = InvokeMethod(arg2, data, "SetWLan");
                        break;
                    case "27":
                        bRet = InvokeMethod(arg2, data, "SetBT");
                        break;
                    case "28":
                        bRet = InvokeMethod(arg2, data, "SetCamera");
                        break;
                    case "29":
                        bRet = InvokeMethod(arg2, data, "SetGPIO12");
                        break;
                    case "30":
                        bRet = InvokeMethod(arg2, data, "SetWhiteLedKB");
                        break;
                    case "31":
                        bRet = InvokeMethod(arg2, data, "SetYearMonth");
                        break;
                    case "32":
                        bRet = InvokeMethod(arg2, data, "SetDayHour");
                        break;
                    case "33":
                        bRet = InvokeMethod(arg2, data, "SetTP");
                        break;
                    case "34":
                        bRet = InvokeMethod(arg2, data, "SetupRotationdegree");
                        break;
                    case "35":
                        bRet = InvokeMethod(arg2, data, "ReturnHDTemp");
                        break;
                    case "36":
                        bRet = InvokeMethod(arg2, data, "ReturnPopupMode");
                        break;
                     case "37":
                        bRet = InvokeMethod(arg2, data, "SetRFID");
                        break;
                    case "38":
                        bRet = InvokeMethod(arg2, data, "SetGPS");
                        break;
                    case "39":
                        bRet = InvokeMethod(arg2, data, "SetBarCode");
                        break;
                    case "40":
                        bRet = InvokeMethod(arg2, data, "SetVolumeLED");
                        break;
                    case "41":
                        bRet = ExecMethod(arg2, "GetBatteryDesignCpacity");
                        break;
                    case "42":
                        bRet = ExecMethod(arg2, "GetBatteryAverageTimeToFullCharge");
                        break;
                    case "43":
                        bRet = ExecMethod(arg2, "GetBatteryAverageTimeToEmpty");
                        break;
                    case "44":
                        bRet = ExecMethod(arg2, "GetCPUFANDuty");
                        break;
                    case "45":
                        bRet = ExecMethod(arg2, "GetVGA1FANDuty");
                        break;
                    case "46":
                        bRet = ExecMethod(arg2, "GetVGA2FANDuty");
                        break;
                    case "47":
                        bRet = ExecMethod(arg2, "GetFANCount");
                        break;
                    case "50":
                        bRet = ExecMethod(arg2, "GetLCDResolution");
                        break;
                    case "51":
                        bRet = ExecMethod(arg2, "GetHDMIport");
                        break;
                    case "52":
                        bRet = ExecMethod(arg2, "GetWhiteLedKB");
                        break;
                    case "53":
                        bRet = ExecMethod(arg2, "GetGSensorMode");
                        break;
                    case "54":
                        bRet = ExecMethod(arg2, "GetHDPollingTime");
                        break;
                    case "55":
                        bRet = ExecMethod(arg2, "GetRFID");
                        break;
                    case "56":
                        bRet = ExecMethod(arg2, "GetGPS");
                        break;
                    case "57":
                        bRet = ExecMethod(arg2, "GetBarCode");
                        break;
                    case "58":
                        bRet = ExecMethod(arg2, "GetBIOS_SF");
                        break;
                    case "59":
                        bRet = ExecMethod(arg2, "GetVolumeLED");
                        break;
                    case "60":
                        bRet = ExecMethod(arg2, "GetCurrentBrightness");
                        break;
                    case "61":
                        bRet = ExecMethod(arg2, "GetAP");
                        break;
                    case "62":
                        // SetFactoryMode, OS_S3_S4 and RapidStarMode are called through
                        // ExecMethod, so they get no input and their Data is reported as a read.
                        bRet = ExecMethod(arg2, "SetFactoryMode");
                        break;
                    case "63":
                        bRet = ExecMethod(arg2, "OS_S3_S4");
                        break;
                    case "64":
                        bRet = ExecMethod(arg2, "RapidStarMode");
                        break;
                    case "65":
                        // Write then read back: two replies are written, and bRet reflects only
                        // the read.
                        bRet = InvokeMethod(arg2, data, "SetXPBrightness");
                        bRet = ExecMethod(arg2, "GetCurrentBrightness");
                        break;
                    case "66":
                        bRet = InvokeMethod(arg2, data, "Set3G");
                        break;
                    case "67":
                        bRet = InvokeMethod(arg2, data, "SetColorKey");
                        break;
                    case "68":
                        bRet = InvokeMethod(arg2, data, "SetSensor");
                        break;
                    case "69":
                        bRet = InvokeMethod(arg2, data, "SetEnergyStar");
                        break;
                    case "70":
                        bRet = ExecMethod(arg2, "GetACmA");
                        break;
                    case "71":
                        bRet = ExecMethod(arg2, "GetDCmAmV");
                        break;
                    case "72":
                        bRet = ExecMethod(arg2, "BIOS_special_feature_list");
                        break;
                    case "73":
                        bRet = ExecMethod(arg2, "GetLux");
                        break;
                    case "74":
                        // The Aero read stores its Data in _strGetData. A value of 1 starts
                        // aero.exe with argument 0, and 0 starts it with argument 1; any other or
                        // empty value starts nothing, and bRet stays the read's result.
                        bRet = ExecMethod(arg2, "Aero");
                        if (_strGetData == "1")
                            bRet = ExecuteProcess("aero.exe^0");
                        else if (_strGetData == "0")
                            bRet = ExecuteProcess("aero.exe^1");
                        break;
                    case "75":
                        bRet = InvokeMethod(arg2, data, "SetOS");
                        break;
                    case "76":
                        bRet = InvokeMethod(arg2, data, "SetNVIDIA");
                        break;
                    case "77":
                        bRet = InvokeMethod(arg2, data, "SetMuteButton");
                        break;
                    case "78":
                        bRet = InvokeMethod(arg2, data, "SetDocking");
                        break;
                    case "79":
                        bRet = InvokeMethod(arg2, data, "SetMenu");
                        break;
                    case "80":
                        bRet = InvokeMethod(arg2, data, "EmulatedButton");
                        break;
                    case "81":
                        bRet = InvokeMethod(arg2, data, "USB");
                        break;
                    case "82":
                        bRet = InvokeMethod(arg2, data, "SetBrightnessLevel");
                        break;
                    case "83":
                        bRet = InvokeMethod(arg2, data, "SetBrightnessLevel");
                        break;
                    case "84":
                        bRet = InvokeMethod(arg2, data, "SetBacklightOff");
                        break;
                    case "85":
                        bRet = ExecMethod(arg2, "GetTP_SW");
                        break;
                    case "86":
                        bRet = ExecMethod(arg2, "GetFanStatus");
                        break;
                    case "87":
                        bRet = ExecMethod(arg2, "RapidStar");
                        break;
                    case "88":
                        bRet = ExecMethod(arg2, "Fan1Info");
                        break;
                    case "89":
                        bRet = ExecMethod(arg2, "Fan2Info");
                        break;
                    case "90":
                        bRet = InvokeMethod(arg2, data, "SetKBLED");
                        break;
                    case "91":
                        bRet = InvokeMethod(arg2, data, "SetFanDuty");
                        break;
                    case "92":
                        bRet = InvokeMethod(arg2, data, "SetFanAutoDuty");
                        break;
                    case "93":
                        bRet = InvokeMethod(arg2, data, "SetECResumerTimer");
                        break;
                    case "94":
                        // SetH2RAMIndex runs first, then GetH2RAMData; bRet reflects only the
                        // read.
                        bRet = InvokeMethod(arg2, data, "SetH2RAMIndex");
                        bRet = ExecMethod(arg2, "GetH2RAMData");
                        break;
                    case "95":
                        bRet = InvokeMethod(arg2, data, "SetCCDLED");
                        break;
                    case "96":
                        bRet = ExecMethod(arg2, "AirplaneButton");
                        break;
                    case "97":
                        bRet = ExecMethod(arg2, "Fan3Info");
                        break;
                    case "98":
                        bRet = ExecMethod(arg2, "Fan4Info");
                        break;
                    case "99":
                        bRet = ExecMethod(arg2, "GetFan12RPM");
                        break;                         
                    case "100":
                        bRet = ExecMethod(arg2, "GetFan34RPM");
                        break;
                    case "101":
                        // Reads GetH2RAMData without setting an index first.
                        bRet = ExecMethod(arg2, "GetH2RAMData");
                        break;
                    case "102":
                        bRet = InvokeMethod(arg2, data, "TalkECVolume");
                        break;
                    case "103":
                        // data packs two 16-bit halves: the upper half is sent to SetH2RAMIndex,
                        // then the lower half to WritetH2RAM. For example, 65538 (0x00010002)
                        // gives index 1 and value 2. Non-numeric or negative data throws before
                        // either call and is caught below.
                        uint index, value;
                        index = Convert.ToUInt32(data) >> 16;
                        value = Convert.ToUInt32(data) & 0x0000FFFF;
                        bRet = InvokeMethod(arg2, index.ToString(), "SetH2RAMIndex");
                        bRet = InvokeMethod(arg2, value.ToString(), "WritetH2RAM");
                        break;
                    case "104":
                        bRet = InvokeMethod(arg2, data, "TalkECTime");
                        break;
                    case "105":
                        bRet = ExecMethod(arg2, "GetChargingStatus");
                        break;
                   case "106":
                        bRet = InvokeMethod(arg2, data, "TalkBIOS3G");
                        break;
                    case "107":
                        bRet = InvokeMethod(arg2, data, "SystemControlFunction");
                        break;
                    // Accepted but makes no call, so it returns false.
                    case "114":
                        break;
                    case "255":
                        // data is taken as exe[^args]. Service1 lowercases the whole message, so
                        // the path arrives in lower case.
                        bRet = ExecuteProcess(data);
                        break;
                    default:
                        break;  
                }
            }   
            catch (Exception ex)
            {
                // Reached by exceptions thrown in a case itself, such as the conversion in 103;
                // bRet keeps what the last completed call returned.
                outlog.WriteEntry(ex.Message, EventLogEntryType.FailureAudit);
            }
            return bRet;         
        }
        /// <summary>
        /// Sends data as the single uint parameter Data of the named method. The reply echoes the
        /// caller's data text rather than anything the method returned.
        /// </summary>
        Boolean InvokeMethod(string arg2, string data, string name)
        {
            try
            {
                // Parsed before any WMI call, so bad data fails without touching the firmware.
                uint uData = Convert.ToUInt32(data);
                inParams = classInstance.GetMethodParameters(name);
                inParams["Data"] = uData;
                outParams = classInstance.InvokeMethod(name, inParams, null);

                outlog.WriteEntry("s^w_arg" + arg2 + "^" + data);
                return true;
            }
            catch (Exception ex)
            {
                outlog.WriteEntry(ex.Message,EventLogEntryType.FailureAudit);
                return false;
            }
        }
        /// <summary>
        /// Calls the named method with no input and reports its Data; for example, Data 45 for case
        /// 2 gives s^r_arg2^45. A missing or null Data throws, which is logged and returns false.
        /// </summary>
        Boolean ExecMethod(string arg2, string name)
        {
            try
            {
                // Emptied first so a failed read does not leave the previous result for case 74 to
                // act on.
                _strGetData = "";
                outParams = classInstance.InvokeMethod(name, null, null);
                string result = outParams["Data"].ToString();
                _strGetData = result;
                outlog.WriteEntry("s^r_arg" + arg2 + "^" + result);
                return true;
            }
            catch (Exception ex)
            {
                outlog.WriteEntry(ex.Message, EventLogEntryType.FailureAudit);
                return false;
            }
        }
        /// <summary>
        /// Splits at the first ^ into program and arguments; for example, aero.exe^0 gives aero.exe
        /// with argument 0. The program starts only when FindFile resolves it and InSearchFolder
        /// accepts its folder. The reply is s^w_arg255^&lt;exe&gt;, with ^fail appended when
        /// nothing was started. Start is not waited on, so true means launched, not finished.
        /// </summary>
        public Boolean ExecuteProcess(string exe)
        {
            string strArgs = "";
            string strExe = "";
            string finalpath = "";
            bool bRet = false;

            try
            {
                if (exe.Contains("^"))
                {
                    int nIndex = exe.IndexOf("^");
                    strArgs = exe.Substring(nIndex + 1, exe.Length - nIndex - 1);
                    strExe = exe.Substring(0, nIndex);
                }
                else
                {
                    strExe = exe;
                }

                if (FindFile(strExe, out finalpath) && InSearchFolder(finalpath))
                {
                    // Redirection stays off across Start, so a 32-bit host launches the same file
                    // FindFile checked in the real system folder. It is turned back on right
                    // after, and again in finally in case Start throws.
                    Wow64EnableWow64FsRedirection(false);

                    using (System.Diagnostics.Process myproc = new System.Diagnostics.Process())
                    {
                        myproc.StartInfo.FileName = finalpath;
                        if (strArgs != "")
                            myproc.StartInfo.Arguments = strArgs;

                        myproc.StartInfo.CreateNoWindow = true;
                        // Shell execute with the runas verb asks for the program to run elevated.
                        myproc.StartInfo.UseShellExecute = true;
                        myproc.StartInfo.Verb = "runas";

                        myproc.Start();
                    }

                    Wow64EnableWow64FsRedirection(true);


                    outlog.WriteEntry("s^w_arg255^" + exe);
                    bRet = true;
                }
                else
                {
                    // Also reached when the file exists but its folder is not one that
                    // InSearchFolder accepts.
                    outlog.WriteEntry("s^w_arg255^" + exe + "^fail");
                    bRet = false;
                }
            }
            catch(Exception ex)
            {
                outlog.WriteEntry(ex.Message, EventLogEntryType.FailureAudit);
            }
            finally 
            {
                Wow64EnableWow64FsRedirection(true);
            }
            return bRet;
        }
        /// <summary>
        /// A name containing a backslash is checked as given. A bare name is tried in the service
        /// folder, then the system folder, then, on 64-bit Windows, the 32-bit system folder; the
        /// first existing file wins. On success it returns with redirection still off, which
        /// ExecuteProcess turns back on.
        /// </summary>
        Boolean FindFile(string exe, out string finalpath)
        {
            finalpath = "";
            try
            {
                // Redirection is off during the checks so File.Exists sees the same folders the
                // launch will use.
                Wow64EnableWow64FsRedirection(false);
                if (exe.Contains("\\"))
                {
                    // Whether this path's folder is allowed is left to InSearchFolder.
                    finalpath = exe;
                    if (System.IO.File.Exists(finalpath))
                    {
                        return true;
                    }
                }
                else
                {
                    finalpath = strMyPath + "\\" + exe;
                    if (System.IO.File.Exists(finalpath))
                    {
                        return true;
                    }
                    finalpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System)+"\\"+exe;
                    if (System.IO.File.Exists(finalpath))
                    {
                        return true;
                    }

                    // SystemX86 is only tried on a 64-bit OS, where it is a separate folder.
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        finalpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86) + "\\" + exe;
                        if (System.IO.File.Exists(finalpath))
                        {
                            return true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                outlog.WriteEntry(ex.Message,EventLogEntryType.FailureAudit);
            }

            // Every miss and every caught exception ends here: redirection is restored and
            // finalpath cleared, so a false result always comes with an empty path.
            Wow64EnableWow64FsRedirection(true);
            finalpath = "";            
            return false;
        }
        // Only a program in the folders that FindFile searches is started: the service's own, or the system's.
        Boolean InSearchFolder(string path)
        {
            // GetFullPath resolves . and .. before comparison, so c:\windows\system32\..\x.exe is
            // compared as c:\windows. Case is ignored because Service1 lowercases every message,
            // paths included.
            string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            return new[] { strMyPath, System.Environment.GetFolderPath(System.Environment.SpecialFolder.System),
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86) }.Contains(folder, StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// When started, stops the firmware event watcher and sleepWatcher and announces s^w_arg1;
        /// otherwise it does nothing and still returns true. classInstance stays bound, and
        /// shutdownWatcher keeps running.
        /// </summary>
        public Boolean StopWatchWmi()
        {
            try
            {
                if (startWmi)
                {
                    watcher.Stop();
                    sleepWatcher.Stop();
                    outlog.WriteEntry("Stop WMI", EventLogEntryType.SuccessAudit);
                    outlog.WriteEntry("s^w_arg1");
                    startWmi = false;
                }

                return true;
            }
            catch (Exception ex)
            {
                outlog.WriteEntry(ex.Message, EventLogEntryType.FailureAudit);                                
                return false;
            }
        }
    }
}
