using System.Diagnostics;

namespace KbColorPicker
{
    /// <summary>
    /// Sends the window's requests to the hotkey service through the event log it reads:
    /// "w_arg&lt;N&gt;^&lt;data&gt;", N a case of the service's Talk2Wmi.ExecuteWMI.
    /// </summary>
    public class SetWMI
    {
        EventLog inlog = new EventLog("PowerBiosServerLog", ".", "PowerBiosServerSource");
        EventLog outlog = new EventLog("OutLog", ".", "PowerBIOSServer_Out");

        /// <summary>
        /// Starts the service's WMI side; it answers "s^w_arg0".
        /// </summary>
        public SetWMI()
        {
            inlog.WriteEntry("w_arg0");
        }

        private void Send(int arg, uint data)
        {
            inlog.WriteEntry("w_arg" + arg + "^" + data);
        }

        /// <summary>
        /// SetColorKey: zone in the top byte, then red, green and blue.
        /// </summary>
        public void SetColor(byte r, byte g, byte b, int part)
        {
            Send(67, (uint)part << 24 | (uint)r << 16 | (uint)g << 8 | b);
        }

        public void SetColorAll(byte r, byte g, byte b)
        {
            SetColor(r, g, b, 0);
        }

        /// <summary>
        /// SetKBLED: what to set in the top byte, its value below.
        /// </summary>
        private void SetKbLed(uint code, int value)
        {
            Send(90, code << 24 | (uint)value);
        }

        public void SetKbMode(int mode)
        {
            SetKbLed(1, mode);
        }

        public void SetKbBrightness(int level)
        {
            SetKbLed(2, level);
        }

        public void SetLEDKBOn()
        {
            SetKbLed(3, 1);
        }

        public void DisKbMode(int mode)
        {
            SetKbLed(4, mode);
        }

        public void Notice_KbLedChange()
        {
            outlog.WriteEntry("KbLedChange");
        }

        public void Notice_KbClose()
        {
            outlog.WriteEntry("KbClose");
        }
    }
}
