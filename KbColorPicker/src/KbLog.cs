/*
 * Holds the colour picker's state in memory and saves it to an INI file beside the running
 * executable through the Win32 profile-string calls. Colours sit in a grid with one row per set
 * and one column per zone, and the zone properties read and write the row chosen by CurrentSet.
 * Load refills every field from the file, and each missing key falls back to the value already in
 * memory. Save writes all of them back. The LED on/off flags exist only in memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media;

namespace KbColorPicker
{
    /// <summary>
    /// The window's saved state: three sets of zone colours (0 all, 1 left, 2 mid, 3 right,
    /// 4 touch pad), the zone, mode, set and brightness in use, kept in KbLog.ini beside the exe.
    /// </summary>
    public class KbLog
    {
        /// <summary>
        /// Copies the key's value into retStr, or def when the key or file is missing, and cuts it
        /// to bufferSize minus one characters.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        const string Section = "KbLog";
        string _file;
        /// <summary>
        /// Indexed [set, zone]; the n + 1 columns hold zone 0 (the whole keyboard) plus zones 1 to
        /// n.
        /// </summary>
        Color[,] _colors;
        /// <summary>
        /// Whether each zone's LED was switched on since the window opened; not saved.
        /// </summary>
        bool[] _lightOn;

        public int CurrentKb { get; set; }
        public int CurrentMode { get; set; }
        public int CurrentSet { get; set; }
        public string CurrentBrightness { get; set; }
        public string CurrentModeName { get; set; }

        /// <summary>
        /// def fills every slot of all three sets, so Load falls back to it for keys that were
        /// never saved; with n = 4 each set holds 5 colours.
        /// </summary>
        public KbLog(Color def, int n)
        {
            _file = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\KbLog.ini";
            _colors = new Color[3, n + 1];
            _lightOn = new bool[n + 1];
            for (int set = 0; set < 3; set++)
            {
                for (int kb = 0; kb <= n; kb++)
                {
                    _colors[set, kb] = def;
                }
            }
        }

        /// <summary>
        /// CurrentSet must be 0 to 2, or these properties throw IndexOutOfRangeException;
        /// KbColorTouchPad also needs n of at least 4.
        /// </summary>
        public Color KbColorAll { get { return _colors[CurrentSet, 0]; } set { _colors[CurrentSet, 0] = value; } }
        public Color KbColorLeft { get { return _colors[CurrentSet, 1]; } set { _colors[CurrentSet, 1] = value; } }
        public Color KbColorMid { get { return _colors[CurrentSet, 2]; } set { _colors[CurrentSet, 2] = value; } }
        public Color KbColorRight { get { return _colors[CurrentSet, 3]; } set { _colors[CurrentSet, 3] = value; } }
        public Color KbColorTouchPad { get { return _colors[CurrentSet, 4]; } set { _colors[CurrentSet, 4] = value; } }

        private string Read(string key, string def)
        {
            // Values longer than 254 characters come back truncated.
            StringBuilder value = new StringBuilder(255);
            GetPrivateProfileString(Section, key, def, value, value.Capacity, _file);
            return value.ToString();
        }

        /// <summary>
        /// Reads the saved state; false when nothing was saved yet.
        /// </summary>
        public bool Load()
        {
            if (!System.IO.File.Exists(_file))
            {
                return false;
            }
            // A value saved for one of these keys that is not a number makes Convert.ToInt32 throw
            // FormatException, and Load stops part way.
            CurrentKb = Convert.ToInt32(Read("CurrentKb", CurrentKb.ToString()));
            CurrentMode = Convert.ToInt32(Read("CurrentMode", CurrentMode.ToString()));
            CurrentSet = Convert.ToInt32(Read("CurrentSet", CurrentSet.ToString()));
            CurrentBrightness = Read("CurrentBrightness", CurrentBrightness);
            CurrentModeName = Read("CurrentModeName", CurrentModeName);
            for (int set = 0; set < 3; set++)
            {
                for (int kb = 0; kb < _colors.GetLength(1); kb++)
                {
                    // For example, set 1, zone 3 gives the key "Set1Kb3", the same name Save
                    // writes.
                    string key = "Set" + set + "Kb" + kb;
                    // Color.ToString writes "#AARRGGBB" text, which ColorConverter parses back;
                    // text it cannot parse throws.
                    _colors[set, kb] = (Color)ColorConverter.ConvertFromString(Read(key, _colors[set, kb].ToString()));
                }
            }
            return true;
        }

        public void Save()
        {
            // The API creates the file if it is missing, so Load returns true after the first
            // Save.
            WritePrivateProfileString(Section, "CurrentKb", CurrentKb.ToString(), _file);
            WritePrivateProfileString(Section, "CurrentMode", CurrentMode.ToString(), _file);
            WritePrivateProfileString(Section, "CurrentSet", CurrentSet.ToString(), _file);
            WritePrivateProfileString(Section, "CurrentBrightness", CurrentBrightness, _file);
            WritePrivateProfileString(Section, "CurrentModeName", CurrentModeName, _file);
            for (int set = 0; set < 3; set++)
            {
                for (int kb = 0; kb < _colors.GetLength(1); kb++)
                {
                    WritePrivateProfileString(Section, "Set" + set + "Kb" + kb, _colors[set, kb].ToString(), _file);
                }
            }
        }

        /// <summary>
        /// Flushes the file and ends its use.
        /// </summary>
        public void Close()
        {
            WritePrivateProfileString(null, null, null, _file);
        }

        public bool GetKbStatus(int part)
        {
            // part must be 0 to n, or this throws.
            return _lightOn[part];
        }

        /// <summary>
        /// Marks a zone's LED as on; part 0, the whole keyboard, marks every zone.
        /// </summary>
        public void SetKbStatus(int part)
        {
            if (part == 0)
            {
                for (int kb = 0; kb < _lightOn.Length; kb++)
                {
                    _lightOn[kb] = true;
                }
            }
            // For part 0 the loop has already set index 0; for any other part only that zone's
            // flag is set.
            _lightOn[part] = true;
        }

        /// <summary>
        /// Whether every zone of the keyboard (1 to n) is on.
        /// </summary>
        public bool GetKbAllLight()
        {
            // Starts at 1, so the whole-keyboard flag is not counted; after SetKbStatus(0) this
            // returns true, and with n = 0 it returns true at once.
            for (int kb = 1; kb < _lightOn.Length; kb++)
            {
                if (!_lightOn[kb])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
