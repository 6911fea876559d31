/*
 * Drives a WPF window for choosing keyboard backlight colors, lighting modes and brightness. The
 * chosen state lives in a KbLog object and is sent to the hardware through SetWMI. The constructor
 * sizes the window, loads localized text, gathers named canvas children into lists, applies
 * defaults, then overlays the saved log and applies it. Most handlers then follow one path: update
 * kbset, repaint the previews through FillKbColor and SetKbAndFrame, and push colors with
 * SetKbColor or SetKbColorPart. Element names act as data, because digits and underscore-separated
 * parts in names such as rect_set_0_4 or im_mode_1_custom_on select the zone, set or mode an
 * element belongs to. Three WinForms timers run on the UI thread: one blinks the touch pad
 * preview, and two end the click lockout after a set or color change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ServiceProcess;
using System.Management;
using System.Threading;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Forms = System.Windows.Forms;

namespace KbColorPicker
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Used only by MainWindow_Loaded, to raise the window of another running instance.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Design-time width and height, captured right after InitializeComponent and before any
        /// scaling. FitWindowSize always divides these raw values, so repeated display changes do
        /// not compound the scaling.
        /// </summary>
        double _dbRawWidth = 0.0;
        double _dbRawHeight = 0.0;

        /// <summary>
        /// defColor is blue (0,0,255) and is given to every zone on a fresh start; offColor is
        /// black and is applied to every zone by the off button.
        /// </summary>
        static System.Windows.Media.Color defColor = System.Windows.Media.Color.FromRgb(0, 0, 255);
        static System.Windows.Media.Color offColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
        /// <summary>
        /// InitList fills these lists once from myCanvas children by name substring, and nearly
        /// every paint method scans them by name. Renaming a XAML element can therefore change
        /// which zone, set or swatch it belongs to.
        /// </summary>
        List<System.Windows.Shapes.Rectangle> allRect = new List<System.Windows.Shapes.Rectangle>();
        List<System.Windows.Controls.Image> list_wheel8 = new List<System.Windows.Controls.Image>();
        List<System.Windows.Controls.Image> list_mode = new List<System.Windows.Controls.Image>();
        List<System.Windows.Controls.Label> list_lbl_set = new List<System.Windows.Controls.Label>();
        /// <summary>
        /// Keyboard zone image most recently clicked; im_keyboard_MouseDown replaces it and reads
        /// the zone digit from its name.
        /// </summary>
        System.Windows.Controls.Image kbImage = new System.Windows.Controls.Image();
        SetWMI _setwmi = new SetWMI();
        /// <summary>
        /// Backing field for the IsFullColor property, which also switches the visible color wheel.
        /// </summary>
        bool bFullColor = true;
        /// <summary>
        /// kbTimer blinks the touch pad preview while in mode 1, waitTimer ends the lockout started
        /// by ClickSet, and SetColorTimer ends the lockout started by a color wheel release.
        /// </summary>
        System.Windows.Forms.Timer kbTimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer waitTimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer SetColorTimer = new System.Windows.Forms.Timer();
        Win32ApiCall win32api = new Win32ApiCall();
        /// <summary>
        /// Mode image last hovered or clicked; its name carries the mode digit.
        /// </summary>
        System.Windows.Controls.Image imageTmp;

        /// <summary>
        /// Phase of the touch pad blink; kbTimer_Tick flips it on every tick.
        /// </summary>
        bool bChange = false;
        /// <summary>
        /// Holds the current set, zone, mode, brightness and five zone colors; created in the
        /// constructor after InitList and read by almost every method here.
        /// </summary>
        KbLog kbset;
        bool bSave = false;
        bool bDrag = false;
        /// <summary>
        /// Set when no saved log could be loaded, so the constructor sends the defaults to the
        /// hardware at its end.
        /// </summary>
        bool bFirst= false;
        /// <summary>
        /// Shared click gate. ClickSet and both wheel MouseUp handlers clear it; only
        /// waitTimer_Tick or SetColorTimer_Tick set it again, so clicks made while a change is in
        /// progress are ignored.
        /// </summary>
        bool bCanClickSet = true;
        /// <summary>
        /// Event log whose EntryWritten events carry the brightness messages that HandleLog
        /// interprets.
        /// </summary>
        EventLog outlog = new EventLog();

        /// <summary>
        /// Whether the touch pad UI is shown. LoadOemIni may clear it, and SetKbAndFrame,
        /// FillKbColor and kbTimer_Tick skip touch pad visuals while it is false.
        /// </summary>
        bool bShowTP = true;

#region DLL import
        /// <summary>
        /// Reads one key of an ini file into a StringBuilder. Callers pass "null" as the default
        /// and compare the result with "null" to tell that the key was absent.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);
#endregion

        /// <summary>
        /// Set windows size
        /// </summary>
        public MainWindow()
        {
            // Must run first: the size read next, the controls touched by LoadMultiLang, and the
            // canvas children scanned by InitList all come from the XAML.
            InitializeComponent();
            //change windows size
            _dbRawWidth = this.Width;
            _dbRawHeight = this.Height;

            // Loaded fires once the window is shown; the handler then looks for another instance
            // and brings it forward.
            this.Loaded += MainWindow_Loaded;

            //if not fit screen size, change setting
            FitWindowSize();

            //Load multi language
            LoadMultiLang();


            // Re-runs FitWindowSize whenever the display settings change, so the window follows
            // resolution changes while open.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // Must precede SetDefault, which walks allRect and list_lbl_set to paint and reset
            // them.
            InitList();
        
            // SetDefault overwrites every kbset field right after this, so saved values from Load
            // win only when a log exists.
            kbset = new KbLog(defColor, 4);
            //put default setting
            SetDefault();
            
            //input previous Log
            if (kbset.Load())
            {
                //If current mode is not default, setting mode offon
                if (kbset.CurrentMode != 1)
                {
                    // When the saved mode is not 1, DisKbMode receives that saved mode before
                    // SetKbColor applies the full state.
                    _setwmi.DisKbMode(kbset.CurrentMode);
                }
                // Sends the loaded colors, mode and brightness to the hardware.
                SetKbColor();

            }
            else
            {
                // With no log, the defaults are sent only at the end, after LoadUi and LoadOemIni
                // have run.
                bFirst = true;
            }
            //Refresh UI  
            LoadUi();
            //Load Oem ini
            LoadOemIni();
            //Timer init
            kbTimer.Interval = 1000;
            // At the 1000 ms interval set above, the touch pad preview toggles once per second.
            kbTimer.Tick += kbTimer_Tick;
            // Blinking only runs in mode 1; ClickSet, the wheel handlers and im_mode_MouseDown
            // start or stop it on later mode changes.
            if (kbset.CurrentMode==1)
            {
                kbTimer.Start();
            }
            // Two-second lockout after a set click; see waitTimer_Tick.
            waitTimer.Interval = 2000;
            waitTimer.Tick += waitTimer_Tick;
            // No Interval is assigned, so this WinForms timer uses its default of 100 ms before it
            // re-enables the wheels.
            SetColorTimer.Tick += SetColorTimer_Tick;

            // Subscribes to new entries of the named log. Without EnableRaisingEvents set to true,
            // EntryWritten would never fire.
            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log="OutLog";
            outlog.EnableRaisingEvents = true;
            outlog.EntryWritten += outlog_EntryWritten;

            // First run: defaults are sent now, after bShowTP has been settled by LoadOemIni.
            if (bFirst == true)
            {
                SetKbColor();
            }
        }

        /// <summary>
        /// Finds another process whose name contains "KbColorPicker" and is not this process, and
        /// brings its main window to the foreground.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //let exist window to top if open new window
            foreach (Process p in Process.GetProcesses())
            {
                if (p.ProcessName.Contains("KbColorPicker") && p.Id != Process.GetCurrentProcess().Id)
                {
                    // The loop ends at the first other process whose name contains "KbColorPicker";
                    // the window is also restored to Normal.
                    SetForegroundWindow(p.MainWindowHandle);

                    WindowState = WindowState.Normal;

                    return;
                }
            }
        }

        /// <summary>
        /// EntryWritten can be raised on a thread other than the UI thread. The message is copied
        /// out here, and HandleLog, which touches WPF controls, is queued on the Dispatcher.
        /// </summary>
        private void outlog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            string log = e.Entry.Message;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                HandleLog(log);
            }), null);
        }

        /// <summary>
        /// Parses messages split on '^'. Only "Arg001" followed by "129" or "130" does anything:
        /// "129" lowers the stored level and "130" raises it, clamped to 0..3. For example,
        /// "Arg001^129" at level "2" gives "1", and "Arg001^130" at "3" stays "3". Only kbset and
        /// the brightness bar change here.
        /// </summary>
        public void HandleLog(string log)
        {
            String[] terms = log.Split('^');
     
            // Messages with fewer than two '^'-separated terms are ignored.
            if (terms.Length >= 2)
            {
                if (terms[0] == "Arg001" && terms[1] == "129")
                {

                    Int16 _iBrightness = Convert.ToInt16(kbset.CurrentBrightness);
                    if (_iBrightness != 0)
                    {
                        // Lower bound: level 0 is not decremented further.
                        _iBrightness--;
                    }
                    kbset.CurrentBrightness = _iBrightness.ToString(); 
                    UiUpdate();


                }
                else if (terms[0] == "Arg001" && terms[1] == "130")
                {
                    Int16 _iBrightness = Convert.ToInt16(kbset.CurrentBrightness);
                    // Upper bound: level 3 is not incremented further.
                    if (_iBrightness != 3)
                    {
                        _iBrightness++;
                    }
                    kbset.CurrentBrightness = _iBrightness.ToString();
                    UiUpdate();


                }
            }
        }

        /// <summary>
        /// Hides all four brightness bars and grays all four labels, then lights exactly the one
        /// that matches kbset.CurrentBrightness. A value outside "0".."3" leaves every bar hidden
        /// and every label gray.
        /// </summary>
        private void UiUpdate()
        {
            im_bar_brightness_0.Visibility = Visibility.Hidden;
            im_bar_brightness_1.Visibility = Visibility.Hidden;
            im_bar_brightness_2.Visibility = Visibility.Hidden;
            im_bar_brightness_3.Visibility = Visibility.Hidden;

            lbl_brightness_0.Foreground = Brushes.Gray;
            lbl_brightness_1.Foreground = Brushes.Gray;
            lbl_brightness_2.Foreground = Brushes.Gray;
            lbl_brightness_3.Foreground = Brushes.Gray;

            switch (kbset.CurrentBrightness)
            {
                case "0":
                    im_bar_brightness_0.Visibility = Visibility.Visible;
                    lbl_brightness_0.Foreground = Brushes.White;
                    break;
                case "1":
                    im_bar_brightness_1.Visibility = Visibility.Visible;
                    lbl_brightness_1.Foreground = Brushes.White;
                    break;
                case "2":
                    im_bar_brightness_2.Visibility = Visibility.Visible;
                    lbl_brightness_2.Foreground = Brushes.White;
                    break;
                case "3":
                    im_bar_brightness_3.Visibility = Visibility.Visible;
                    lbl_brightness_3.Foreground = Brushes.White;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// One-shot: the timer stops itself, restores the crosshair cursors on both wheels and
        /// reopens the click gate closed by a wheel MouseUp.
        /// </summary>
        private void SetColorTimer_Tick(object sender, EventArgs e)
        {
            SetColorTimer.Stop();
            whellfull.Cursor = Cursors.Cross;
            wheel8.Cursor = Cursors.Cross;
            bCanClickSet = true;
        }

        /// <summary>
        /// One-shot end of the lockout started by ClickSet: cursors return to arrow and hand, and
        /// set clicks are accepted again.
        /// </summary>
        private void waitTimer_Tick(object sender, EventArgs e)
        {
            waitTimer.Stop();
            this.Cursor = Cursors.Arrow;
            lbl_set_0_name.Cursor = Cursors.Hand;
            lbl_set_1_name.Cursor = Cursors.Hand;
            lbl_set_2_name.Cursor = Cursors.Hand;

            im_set0.Cursor = Cursors.Hand;
            im_set1.Cursor = Cursors.Hand;
            im_set2.Cursor = Cursors.Hand;

            bCanClickSet = true;
        }
        
        #region Windows size
        /// <summary>
        /// Event windows size change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Rescales the window from its design size for the new primary screen resolution.
            FitWindowSize();
        }

        /// <summary>
        /// Load windows size, have fixed start location
        /// </summary>
        private void FitWindowSize()
        {
            // Scales the design size relative to 1920x1080. On a 1366x768 screen, scaleWidth =
            // 1920/1366 ≈ 1.4056, so the width becomes about 0.711 of the design width;
            // scaleHeight = 1080/768 = 1.40625. On 1920x1080 both factors are 1 and the design
            // size is kept; larger screens scale up.
            double _dbmywidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double _dbmyheight = System.Windows.SystemParameters.PrimaryScreenHeight;
            float scaleWidth = 1920f / (float)_dbmywidth;
            float scaleHeight = 1080f / (float)_dbmyheight;
            this.Width = _dbRawWidth / scaleWidth;
            this.Height = _dbRawHeight / scaleHeight;
            // The startup location only matters before the window is first shown; later calls from
            // the display-change handler only resize.
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.InvalidateVisual();
        }

        #endregion
        
        /// <summary>
        /// Load previous set color in .ini
        /// </summary>
        private void LoadUi()
        {
            // Temporarily sets kbset.CurrentSet to each of 0..2 so that FillKbColor paints each
            // set's preview squares, then restores it. With CurrentKb 0 one all-keyboard call per
            // set paints squares 0 to 3; otherwise four per-zone calls do. FillKbColor also writes
            // each color back into kbset and refreshes the labels.
            int iCurrentSet = kbset.CurrentSet;
            for (int i = 0; i < 3; i++)
            {
                //Set current set
                kbset.CurrentSet = i;
                //If current kb==0, only have all kb
                if (kbset.CurrentKb == 0)
                {
                    FillKbColor(kbset.KbColorAll, kbset.CurrentKb, i);
                }
                else
                {
                    FillKbColor(kbset.KbColorLeft, 1, i);
                    FillKbColor(kbset.KbColorRight, 3, i);
                    FillKbColor(kbset.KbColorMid, 2, i);
                    FillKbColor(kbset.KbColorTouchPad, 4, i);
                }
            }
            // Must be restored before Im_Set_Change, so that the highlighted set and the frames
            // match the saved set.
            kbset.CurrentSet = iCurrentSet;
            
            // In mode 1 the saved set is highlighted. Other modes pass 3, which matches no set, so
            // all three set buttons are drawn disabled and the All and Partial labels stay gray.
            if (kbset.CurrentMode==1)
            {
                Im_Set_Change(kbset.CurrentSet);
            }
            else
            {
                Im_Set_Change(3);
            }
            ChangeBrightness(kbset.CurrentBrightness);
            // SetDefault left the mode 1 "on" image shown; this resets it before the saved mode is
            // shown. The second call also leaves CurrentModeName equal to the saved mode's Tag.
            SwitchModeVisibility(1, false);
            SwitchModeVisibility(kbset.CurrentMode, true);
            // The touch pad zone only offers the eight-color wheel.
            if (kbset.CurrentKb == 4)
            {
                IsFullColor = false;
            }
        }

        /// <summary>
        /// If first start app, set all color 0000ff and only show all keyboard
        /// </summary>
        private void SetDefault()
        {
            // Resets both UI and kbset to blue on every zone, with set 0, mode 1, zone 0 and
            // brightness "3". The constructor calls it before Load, so saved values overlay these.
            SolidColorBrush _defsb = new SolidColorBrush(defColor);
            lbl_all.Foreground = Brushes.Gray;

            foreach (System.Windows.Shapes.Rectangle _rect in allRect)
            {
                _rect.Fill = _defsb;
            }
            kbset.CurrentKb = 0;
            kbset.CurrentMode = 1;
            kbset.CurrentSet = 0;
            kbset.CurrentBrightness = "3";
            kbset.KbColorAll = defColor;
            kbset.KbColorLeft = defColor;
            kbset.KbColorMid = defColor;
            kbset.KbColorRight = defColor;
            kbset.KbColorTouchPad = defColor;

            //set all rgb in set0 show 0000ff
            foreach (System.Windows.Controls.Label _lbl in list_lbl_set)
            {
                // Color labels are named like lbl_set_0_1_r; the fifth part picks the channel, and
                // "name" labels are skipped. The values 0, 0 and 255 mirror defColor.
                String[] str = _lbl.Name.Split('_');
                if (!_lbl.Name.Contains("name"))
                {
                    if (str[4] == "r")
                    {
                        _lbl.Content = "0";
                    }
                    if (str[4] == "g")
                    {
                        _lbl.Content = "0";
                    }
                    if (str[4] == "b")
                    {
                        _lbl.Content = "255";
                    }
                }
            }
            // Shows the all-keyboard frame, because CurrentKb was just set to 0.
            SetKbAndFrame(0, 0, true);
            SwitchModeVisibility(1, true);
            set_source(kbset.CurrentSet);
            // CurrentModeName was just set by SwitchModeVisibility from the Tag of the mode 1
            // image.
            lbl_mode_type.Content = kbset.CurrentModeName.ToUpper();
            lbl_brightness_0.Foreground = Brushes.Gray;
            lbl_brightness_1.Foreground = Brushes.Gray;
            lbl_brightness_2.Foreground = Brushes.Gray;
            lbl_brightness_3.Foreground = Brushes.Gray;

            // Shows the full-color wheel, matching zone 0 being selected.
            IsFullColor = true;

        }
        /// <summary>
        /// Init rectangle list from rectangle, label,canvas
        /// </summary>
        private void InitList()
        {
            // Sorts canvas children by name substring. An element can land in more than one list
            // if its name matches more than one pattern, and the casts assume that each matching
            // name belongs to the expected control type. List order follows the order of the
            // canvas children.
            foreach (FrameworkElement x in myCanvas.Children)
            {
                if (x.Name.Contains("rect"))
                {
                    allRect.Add((System.Windows.Shapes.Rectangle)x);
                }
                if (x.Name.Contains("im_pad_"))
                {
                    list_wheel8.Add((System.Windows.Controls.Image)x);
                }
                if (x.Name.Contains("lbl_set"))
                {
                    list_lbl_set.Add((System.Windows.Controls.Label)x);
                }
                if (x.Name.Contains("im_mode_"))
                {
                    list_mode.Add((System.Windows.Controls.Image)x);
                }
            }
        }

        /// <summary>
        /// Blink step: only while zone 4 is selected and the touch pad is shown, keyboard
        /// rectangles whose names contain "4" alternate between Hidden and Visible. The first tick
        /// hides them, because bChange starts false. For any other zone the tick only flips
        /// bChange.
        /// </summary>
        private void kbTimer_Tick(object sender, EventArgs e)
        {
            foreach (System.Windows.Shapes.Rectangle _rect in allRect)
            {
                if (_rect.Name.Contains(Convert.ToString(kbset.CurrentKb)) && _rect.Name.Contains("keyboard") && (kbset.CurrentKb == 4) && bShowTP)
                {
                    _rect.Visibility = ConvertBoolVisibility(bChange);
                }
            }
            bChange = !bChange;
        }

        /// <summary>
        /// Each mode has an "on" and an "off" image whose names contain its digit; showing one
        /// hides the other. Side effect: CurrentModeName is set from the Tag of the last matching
        /// image whether bVisible is true or false, and callers copy it into lbl_mode_type
        /// afterwards. For mode 2, the breathe "on" image becomes visible and the "off" image
        /// hidden.
        /// </summary>
        private void SwitchModeVisibility(int mode,bool bVisible)
        {
            foreach (System.Windows.Controls.Image _image in list_mode)
            {
                if (_image.Name.Contains(mode.ToString()))
                {
                    if (_image.Name.Contains("on"))
                    {
                        _image.Visibility = ConvertBoolVisibility(bVisible);
                        kbset.CurrentModeName = _image.Tag.ToString();
                    }
                    else if(_image.Name.Contains("off"))
                    {
                        _image.Visibility = ConvertBoolVisibility(!bVisible);
                        kbset.CurrentModeName = _image.Tag.ToString();
                    }
                }
                    
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so hidden elements keep their space in the layout.
        /// </summary>
        private System.Windows.Visibility ConvertBoolVisibility(bool bVisible)
        {
            if (bVisible)
            {
                return System.Windows.Visibility.Visible;
            }
            else
            {
                return System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Switches the active set. The order is: close the click gate, show wait cursors, stop
        /// blinking, leave any dynamic mode, force mode 1, select the set, pick the wheel, send
        /// colors, save, notify, then restart the blink and the two-second waitTimer that reopens
        /// the gate.
        /// </summary>
        private void ClickSet(int index)
        {
            int _iMode = kbset.CurrentMode;
           
            bCanClickSet = false;
            this.Cursor = Cursors.Wait;
            lbl_set_0_name.Cursor = Cursors.Wait;
            lbl_set_1_name.Cursor = Cursors.Wait;
            lbl_set_2_name.Cursor = Cursors.Wait;
            im_set0.Cursor = Cursors.Wait;
            im_set1.Cursor = Cursors.Wait;
            im_set2.Cursor = Cursors.Wait;
            kbTimer.Stop();
            // This first call runs while kbset.CurrentSet still holds the old set, so the previews
            // are drawn from the old set before the switch below.
            Im_Set_Change(index);

            //disable current dyn mode
            if (_iMode != 1)
            {
                // Leaving a dynamic mode: DisKbMode receives the old mode before custom mode 1 is
                // forced.
                _setwmi.DisKbMode(_iMode);

            }
          
            // Hides the old mode's "on" image and shows its "off" image before the mode number
            // changes.
            SwitchModeVisibility(kbset.CurrentMode, false);
            kbset.CurrentMode = 1;

            kbset.CurrentSet = index;
            Im_Set_Change(index);
            lbl_mode_type.Content = kbset.CurrentModeName.ToUpper();
            SwitchModeVisibility(kbset.CurrentMode, true);

            if (kbset.CurrentKb == 4)
            {
                IsFullColor = false;
            }
            else
            {
                IsFullColor = true;
            }
           
            SetKbColor();
            // Cleared because the state is saved immediately below.
            IsSave = false;
            kbset.Save();
            _setwmi.Notice_KbLedChange();
            kbTimer.Start();
            waitTimer.Start();

        }
        /// <summary>
        /// The set index is character 8 of names like lbl_set_0_name, since "lbl_set_" is eight
        /// characters. The active set in mode 1 keeps its highlight, so hovering does not repaint
        /// it.
        /// </summary>
        private void lbl_set_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.Label _lbl = (System.Windows.Controls.Label)sender;
            int iIndex = Convert.ToInt16(_lbl.Name.Substring(8, 1));
            if ((kbset.CurrentMode == 1) && (iIndex == kbset.CurrentSet))
            {
                return;
            }
            _lbl.Foreground = Brushes.White;
        }

        /// <summary>
        /// Returns the hovered set name to gray, except for the active set in mode 1.
        /// </summary>
        private void lbl_set_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.Label _lbl = (System.Windows.Controls.Label)sender;
            int iIndex = Convert.ToInt16(_lbl.Name.Substring(8, 1));
            if ((kbset.CurrentMode == 1) && (iIndex == kbset.CurrentSet))
            {
                return;
            }
            _lbl.Foreground = Brushes.Gray;
        }

        /// <summary>
        /// Ignored while the gate is closed; clicking the set that is already active in mode 1 does
        /// nothing.
        /// </summary>
        private void lbl_set_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!bCanClickSet)
            {
                return;
            }
            System.Windows.Controls.Label _lbl = (System.Windows.Controls.Label)sender;
            int iIndex = Convert.ToInt16(_lbl.Name.Substring(8, 1));
            if ((kbset.CurrentMode == 1) && (iIndex == kbset.CurrentSet))
            {
                return;
            }
            ClickSet(iIndex);
        }

        /// <summary>
        /// The set index is character 6 of names like im_set0, since "im_set" is six characters.
        /// Hovering the button whitens the matching name label.
        /// </summary>
        private void im_set_MouseMove(object sender, MouseEventArgs e)
        {
            if (!bCanClickSet)
            {
                return;
            }
            System.Windows.Controls.Image _image = (System.Windows.Controls.Image)sender;
            int iIndex = Convert.ToInt16(_image.Name.Substring(6, 1));
            if ((kbset.CurrentMode == 1) && (iIndex == kbset.CurrentSet))
            {
                return;
            }

            switch (iIndex)
            {
                case 0:
                    lbl_set_0_name.Foreground = Brushes.White;
                    break;
                case 1:
                    lbl_set_1_name.Foreground = Brushes.White;
                    break;
                case 2:
                    lbl_set_2_name.Foreground = Brushes.White;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reverses the hover highlight of im_set_MouseMove, with the same gate and active-set
        /// checks.
        /// </summary>
        private void im_set_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!bCanClickSet)
            {
                return;
            }
            System.Windows.Controls.Image _image = (System.Windows.Controls.Image)sender;
            int iIndex = Convert.ToInt16(_image.Name.Substring(6, 1));
            if ((kbset.CurrentMode == 1) && (iIndex == kbset.CurrentSet))
            {
                return;
            }
            switch (iIndex)
            {
                case 0:
                    lbl_set_0_name.Foreground = Brushes.Gray;
                    break;
                case 1:
                    lbl_set_1_name.Foreground = Brushes.Gray;
                    break;
                case 2:
                    lbl_set_2_name.Foreground = Brushes.Gray;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same guards as the label handler, then the same ClickSet path.
        /// </summary>
        private void im_set_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!bCanClickSet)
            {
                return;
            }
            System.Windows.Controls.Image _image = (System.Windows.Controls.Image)sender;
            int iIndex = Convert.ToInt16(_image.Name.Substring(6, 1));
            if ((kbset.CurrentMode == 1) && (iIndex == kbset.CurrentSet))
            {
                return;
            }
            ClickSet(iIndex);
        }
        
        /// <summary>
        /// Callers pass 3 to mean no active set: set_source highlights no button and both All and
        /// Partial stay gray. Otherwise the label for the current zone kind is whitened, and the
        /// frames are refreshed for the current zone.
        /// </summary>
        private void Im_Set_Change(int index)
        {
            set_source(index);
            if (index == 3)
            {
                lbl_all.Foreground = Brushes.Gray;
                lbl_partial.Foreground = Brushes.Gray;
            }
            else if(kbset.CurrentKb==0)
            {
                lbl_all.Foreground = Brushes.White;
                lbl_partial.Foreground = Brushes.Gray;
            }
            else
            {
                lbl_all.Foreground = Brushes.Gray;
                lbl_partial.Foreground = Brushes.White;
            }
            SetKbAndFrame(kbset.CurrentKb,kbset.CurrentSet,true);
        }
        
        /// <summary>
        /// if click set position, set to change on source.png position
        /// </summary>
        /// <param name="index"></param>
        private void set_source(int index)
        {
            //try fill all
            FillKbColor(kbset.KbColorAll, 0, kbset.CurrentSet);
            
            // Every fill here targets kbset.CurrentSet; index only chooses which button gets the
            // enabled image. Each FillKbColor call also stores its color back into kbset and
            // rewrites the labels.
            FillKbColor(kbset.KbColorLeft, 1, kbset.CurrentSet);
            
            FillKbColor(kbset.KbColorMid, 2, kbset.CurrentSet);
            
            FillKbColor(kbset.KbColorRight, 3, kbset.CurrentSet);
            
            FillKbColor(kbset.KbColorTouchPad, 4, kbset.CurrentSet);
           
            // All three buttons and labels are reset to disabled and gray before the one for index
            // is enabled; an index outside 0..2 leaves all of them disabled.
            im_set0.Source = im_disable.Source;
            im_set1.Source = im_disable.Source;
            im_set2.Source = im_disable.Source;

            lbl_set_0_name.Foreground = Brushes.Gray;
            lbl_set_1_name.Foreground = Brushes.Gray;
            lbl_set_2_name.Foreground = Brushes.Gray;
            switch (index)
            {
                case 0:
                    im_set0.Source = im_enable.Source;
                    lbl_set_0_name.Foreground = Brushes.White;
                    break;
                case 1:
                    im_set1.Source = im_enable.Source;
                    lbl_set_1_name.Foreground = Brushes.White;
                    break;
                case 2:
                    im_set2.Source = im_enable.Source;
                    lbl_set_2_name.Foreground = Brushes.White;
                    break;
                default:
                    break;
            }
            // Final repaint. With CurrentKb 0, FillKbColor(All, 0) paints squares 0 to 3 with the
            // all color, overriding the per-zone colors painted above; otherwise the left, mid and
            // right colors are painted last.
            if (kbset.CurrentKb != 0)
            {
                FillKbColor(kbset.KbColorLeft, 1, kbset.CurrentSet);
                FillKbColor(kbset.KbColorMid, 2, kbset.CurrentSet);
                FillKbColor(kbset.KbColorRight, 3, kbset.CurrentSet);
            }
            else
            {
                FillKbColor(kbset.KbColorAll, 0, kbset.CurrentSet);
            }
        }

        /// <summary>
        /// The full-color wheel cannot be chosen while the touch pad zone is selected.
        /// </summary>
        private void lbl_fullcolor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (kbset.CurrentKb != 4)
            {
                IsFullColor = true;
                im_fullColor.Source = im_enable.Source;
                im_8color.Source = im_disable.Source;
                lbl_fullcolor.Foreground = Brushes.White;
                lbl_8color.Foreground = Brushes.Gray;
            }
           
        }

        /// <summary>
        /// Shows the No cursor as the hint that the full-color wheel is unavailable for the touch
        /// pad zone.
        /// </summary>
        private void lbl_fullcolor_MouseMove(object sender, MouseEventArgs e)
        {
            if (kbset.CurrentKb==4)
            {
                lbl_fullcolor.Cursor = Cursors.No;
            }
            else
            {
                lbl_fullcolor.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// The eight-color wheel can be chosen for any zone.
        /// </summary>
        private void lbl_8color_MouseDown(object sender, MouseButtonEventArgs e)
        {
            im_fullColor.Source = im_disable.Source;
            im_8color.Source = im_enable.Source;
            lbl_fullcolor.Foreground = Brushes.Gray;
            lbl_8color.Foreground = Brushes.White;
            IsFullColor = false;
        }

        private void whellfull_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Live readout: takes the bitmap from win32api.GetDesktop on each move, reads the pixel at
        /// the cursor's screen position and disposes the bitmap. The labels show the color rendered
        /// under the pointer.
        /// </summary>
        private void whellfull_MouseMove(object sender, MouseEventArgs e)
        {
            System.Drawing.Bitmap img = win32api.GetDesktop();
            System.Drawing.Color _color = img.GetPixel(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
            img.Dispose();
            lbl_curr_R.Content = _color.R.ToString();
            lbl_curr_G.Content = _color.G.ToString();
            lbl_curr_B.Content = _color.B.ToString();
        }

        /// <summary>
        /// Applies the color under the pointer from the full-color wheel. It is ignored while the
        /// gate is closed and for zones 4 and 5. The gate closes here and SetColorTimer reopens it.
        /// </summary>
        private void whellfull_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!bCanClickSet)
            {
                return;
            }
            if ((kbset.CurrentKb == 5) || (kbset.CurrentKb==4))
            {
                return;
            }
            bCanClickSet = false;
            whellfull.Cursor = Cursors.Wait;
            wheel8.Cursor = Cursors.Wait;
            int _iMod = kbset.CurrentMode;
            //disable current mode on/off
            if (_iMod != 1)
            {
                // Leaving a dynamic mode: its "on" image is hidden and DisKbMode receives that
                // mode before custom mode 1 is set.
                SwitchModeVisibility(_iMod, false);
                _setwmi.DisKbMode(kbset.CurrentMode);
            }
            kbset.CurrentMode = 1;

            Im_Set_Change(kbset.CurrentSet);
            lbl_mode_type.Content = kbset.CurrentModeName.ToUpper();
            // Samples the screen pixel under the cursor and stores it as the current zone's color
            // through FillKbColor.
            ChangeColor();
            SwitchModeVisibility(kbset.CurrentMode, true);
            // Already in custom mode, only the changed zone is sent. Coming from another mode,
            // every zone is sent through SetKbColor and then the touch pad again.
            if (_iMod == 1)
            {
                SetKbColorPart(kbset.CurrentKb);
            }
            else
            {
                SetKbColor();
                SetKbColorPart(4);

            }
            // The color is not saved here; IsSave true whitens the Save label as a pending-change
            // marker.
            SetColorTimer.Start();
            kbTimer.Start();
            IsSave = true;
        }

        private void wheel8_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// Same flow as the full-color wheel, but only zone 5 is rejected, so the touch pad zone
        /// can be colored from this wheel.
        /// </summary>
        private void wheel8_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!bCanClickSet)
            {
                return;
            }
            if (kbset.CurrentKb == 5)
            {
                return;
            }

            bCanClickSet = false;
            whellfull.Cursor = Cursors.Wait;
            wheel8.Cursor = Cursors.Wait;
            int _iMod = kbset.CurrentMode;
            //disable current mode on/off
            if (_iMod != 1)
            {
                SwitchModeVisibility(_iMod, false);
                _setwmi.DisKbMode(kbset.CurrentMode);
            }
            kbset.CurrentMode = 1;

            Im_Set_Change(kbset.CurrentSet);
            lbl_mode_type.Content = kbset.CurrentModeName.ToUpper();
            ChangeColor();

            SwitchModeVisibility(kbset.CurrentMode, true);
            if (_iMod == 1)
            {
                SetKbColorPart(kbset.CurrentKb);
            }
            else
            {
                SetKbColor();
                SetKbColorPart(4);

            }
            SetColorTimer.Start();
            kbTimer.Start();
            IsSave = true;
        }

        /// <summary>
        /// Same live RGB readout as on the full-color wheel.
        /// </summary>
        private void wheel8_MouseMove(object sender, MouseEventArgs e)
        {
            System.Drawing.Bitmap img = win32api.GetDesktop();
            System.Drawing.Color _color = img.GetPixel(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
            img.Dispose();
            lbl_curr_R.Content = _color.R.ToString();
            lbl_curr_G.Content = _color.G.ToString();
            lbl_curr_B.Content = _color.B.ToString();
        }

        /// <summary>
        /// Writes the log, notifies the hardware side, and clears the Save highlight.
        /// </summary>
        private void lbl_save_MouseDown(object sender, MouseButtonEventArgs e)
        {
            kbset.Save();
            _setwmi.Notice_KbLedChange();
            IsSave = false;
        }

        /// <summary>
        /// Hover styling: IsSave doubles as the highlight, so leaving the button turns the label
        /// black even when changes are pending.
        /// </summary>
        private void lbl_save_MouseLeave(object sender, MouseEventArgs e)
        {
            IsSave = false;
            im_btn_save_normal.Visibility = Visibility.Visible;
            im_btn_save_mouseover.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hovering whitens the label through IsSave and swaps in the mouse-over image.
        /// </summary>
        private void lbl_save_MouseMove(object sender, MouseEventArgs e)
        {
            IsSave = true;
            im_btn_save_normal.Visibility = Visibility.Hidden;
            im_btn_save_mouseover.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Saves unconditionally, sends the close notice, and closes kbset before the window.
        /// </summary>
        private void lbl_back_MouseDown(object sender, MouseButtonEventArgs e)
        {
            kbset.Save();
            IsSave = false;
            _setwmi.Notice_KbClose();
            kbset.Close();
            Close();
            
        }

        /// <summary>
        /// Removes the hover styling of the Back button through IsExit.
        /// </summary>
        private void lbl_back_MouseLeave(object sender, MouseEventArgs e)
        {
            IsExit = false;
        }

        /// <summary>
        /// Applies the hover styling of the Back button through IsExit.
        /// </summary>
        private void lbl_back_MouseMove(object sender, MouseEventArgs e)
        {
            IsExit = true;
        }
        
        /// <summary>
        /// Preview on hover: the mode digit is character 8 of names like im_mode_1_custom_on, since
        /// "im_mode_" is eight characters. That mode's "on" image is shown and its name is put on
        /// lbl_mode_type.
        /// </summary>
        private void im_mode_MouseMove(object sender, MouseEventArgs e)
        {
            imageTmp=(System.Windows.Controls.Image) sender;
            int imodeindex = Convert.ToInt16(imageTmp.Name.Substring(8, 1));
            SwitchModeVisibility(imodeindex, true);
            lbl_mode_type.Content = kbset.CurrentModeName.ToUpper();
        }

        /// <summary>
        /// Undoes the hover preview. The hovered mode is hidden first and then the current mode is
        /// shown, so when they are the same the current mode stays visible and the label returns to
        /// its name.
        /// </summary>
        private void im_mode_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.Image _imageTmp = (System.Windows.Controls.Image)sender;
            int imodeindex = Convert.ToInt16(_imageTmp.Name.Substring(8, 1));
            SwitchModeVisibility(imodeindex, false);
            SwitchModeVisibility(kbset.CurrentMode, true);
            lbl_mode_type.Content = kbset.CurrentModeName.ToUpper();
        }

        /// <summary>
        /// Selects a lighting mode from the clicked image's name, for example 2 from
        /// im_mode_2_breathe_off. Mode 1 restarts the blink and re-highlights the active set; any
        /// other mode stops the blink, disables every set button and hides the zone frame. It then
        /// sends, saves and notifies.
        /// </summary>
        private void im_mode_MouseDown(object sender, MouseButtonEventArgs e)
        {
            imageTmp = (System.Windows.Controls.Image)sender;
            int imodeindex = kbset.CurrentMode;
            // The previous mode was kept in imodeindex above, so its image can be reset below.
            kbset.CurrentMode = Convert.ToInt16(imageTmp.Name.Substring(8, 1));
            if (kbset.CurrentMode==1)
            {
                kbTimer.Start();
                Im_Set_Change(kbset.CurrentSet);
                IsSave = true;
            }
            else
            {
                kbTimer.Stop();
                Im_Set_Change(3);
                // With bShow false the current zone's frame is hidden while a dynamic mode runs.
                SetKbAndFrame(kbset.CurrentKb, kbset.CurrentSet, false);
                IsSave = true;
            }

            lbl_mode_type.Content = kbset.CurrentModeName.ToUpper();
            // Hides the previous mode's "on" image; the new mode's image was already shown by the
            // hover preview.
            SwitchModeVisibility(imodeindex, false);
            // DisKbMode receives the newly chosen mode number before SetKbColor sends the state.
            _setwmi.DisKbMode(kbset.CurrentMode);
            SetKbColor();

            kbset.Save();
            _setwmi.Notice_KbLedChange();
        }


        /// <summary>
        /// Selects a zone. The zone digit is character 12 of names like im_keyboard_3_right, since
        /// "im_keyboard_" is twelve characters. Blinking is paused during the change and restarted
        /// at the end.
        /// </summary>
        private void im_keyboard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            kbTimer.Stop();
            kbImage = (System.Windows.Controls.Image)sender;

            //Reset all frame to origin
            SolidColorBrush _brush;
            // Hovering paints frames white, so every frame is first restored to its stored zone
            // color.
            _brush = new SolidColorBrush(kbset.KbColorAll);
            rect_keyboard_0_all_frame.Fill = _brush;
            _brush = new SolidColorBrush(kbset.KbColorLeft);
            rect_keyboard_1_left_frame.Fill = _brush;
            _brush = new SolidColorBrush(kbset.KbColorMid);
            rect_keyboard_2_mid_frame.Fill = _brush;
            _brush = new SolidColorBrush(kbset.KbColorRight);
            rect_keyboard_3_right_frame.Fill = _brush;
            _brush = new SolidColorBrush(kbset.KbColorTouchPad);
            rect_keyboard_4_pad_frame.Fill = _brush;

            //Restore all rect frame to origin position
            if (kbset.CurrentKb == 0)
            {
                // Coming from the all-keyboard zone, the per-zone previews are repainted with
                // their own colors before the new zone is read.
                FillKbColor(kbset.KbColorLeft, 1, kbset.CurrentSet);
                FillKbColor(kbset.KbColorMid, 2, kbset.CurrentSet);
                FillKbColor(kbset.KbColorRight, 3, kbset.CurrentSet);
            }
            //value currentrect with click current index number
            kbset.CurrentKb = Convert.ToInt16(kbImage.Name.Substring(12, 1));
            //If index is select current ligth, fill color now set
            if (kbset.CurrentKb == 0)
            {
                // Choosing the all-keyboard zone repaints squares 0 to 3 with the all color and
                // whitens the All label.
                FillKbColor(kbset.KbColorAll, 0, kbset.CurrentSet);
                lbl_all.Foreground = Brushes.White;
                lbl_partial.Foreground = Brushes.Gray;

            }
            else
            {
                lbl_all.Foreground = Brushes.Gray;
                lbl_partial.Foreground = Brushes.White;
            }

            // Shows only the new zone's frame.
            SetKbAndFrame(kbset.CurrentKb, kbset.CurrentSet, true);
            if (kbset.CurrentKb == 4)
            {
                // The touch pad zone forces the eight-color wheel; every other zone gets the
                // full-color wheel.
                IsFullColor = false;
            }
            else
            {
                IsFullColor = true;
            }
            // Sends every zone's color to the hardware after a zone change.
            SetKbColor();
            kbTimer.Start();
           
           
        }

        /// <summary>
        /// Hidden not select and visible select index rectangle
        /// </summary>
        /// <param name="iCurrentKb"></param>
        private System.Windows.Media.Color SetKbAndFrame(int iCurrentKb, int iCurrentSet, bool bShow)
        {
            // Shows every keyboard rectangle, then shows or hides only the frame of
            // kbset.CurrentKb and hides the other frames. Returns that frame's color, parsed from
            // the brush's string form, which ColorConverter accepts; it returns a default Color
            // when no frame matches.
            System.Windows.Media.Color _NowColor=new System.Windows.Media.Color();
            String[] _nowName;
            foreach (System.Windows.Shapes.Rectangle _rect in allRect)
            {
                // Names split like rect_keyboard_4_pad_frame into rect, keyboard, 4, pad and
                // frame. While the touch pad is hidden its rectangles are skipped entirely and
                // keep the Hidden state set by LoadOemIni.
                _nowName = _rect.Name.Split('_');
                if (_nowName[1] == "keyboard" && _nowName[3] == "pad" && !bShowTP)
                {
                    continue;
                }
                // Every keyboard rectangle is made visible first; the frame checks below then
                // narrow which frames stay shown.
                if (_rect.Name.Contains("keyboard"))
                {
                    _rect.Visibility = Visibility.Visible;
                }
                //if current is all kb, fill recttangle with name == current kb
                if ((_rect.Name.Contains("keyboard")) && (_rect.Name.Contains(Convert.ToString(kbset.CurrentKb))) && (_rect.Name.Contains("frame")))
                {
                    // The frame is chosen by the digit of kbset.CurrentKb appearing in its name.
                    // With bShow false it is hidden, as im_mode_MouseDown does for dynamic modes.
                    if (bShow)
                    {
                        _rect.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _rect.Visibility = Visibility.Hidden;
                    }
                    Brush _nowBrush = _rect.Fill;
                    _NowColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(_nowBrush.ToString());
                }
                    //hidden not select kbimage
                else if ((_rect.Name.Contains("keyboard")) && (!_rect.Name.Contains(Convert.ToString(kbset.CurrentKb))) && (_rect.Name.Contains("frame")))
                {
                    // Frames of the other zones are hidden.
                    _rect.Visibility = Visibility.Hidden;
                }
            }
          
            return _NowColor;
        }

        /// <summary>
        /// Get current screen color
        /// </summary>
        private void ChangeColor()
        {
            // Converts the sampled System.Drawing.Color to a WPF color, keeping its alpha, and
            // fills the current zone of the current set through FillKbColor.
            System.Drawing.Bitmap img = win32api.GetDesktop();
            System.Drawing.Color _color = img.GetPixel(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
            img.Dispose();
            System.Windows.Media.Color nowColor = System.Windows.Media.Color.FromArgb(_color.A, _color.R, _color.G, _color.B);
            FillKbColor(nowColor, kbset.CurrentKb, kbset.CurrentSet);
        }

        /// <summary>
        /// Fill c color in index color area
        /// </summary>
        /// <param name="c">Color will be filled</param>
        /// <param name="iCurrentKb">Filllter index</param>
        /// <param name="iCurrentSet">Which set kb color</param>
        private void FillKbColor(System.Windows.Media.Color c,int iCurrentKb,int iCurrentSet)
        {
            // Central paint-and-store step. It fills keyboard rectangles and set squares by name,
            // updates the RGB labels, paints the large preview rectangles, and stores c into the
            // matching kbset color. For example, FillKbColor(red, 2, 1) fills rectangles named
            // with keyboard and 2, fills square rect_set_1_2 and rect_mid, and sets KbColorMid to
            // red.
            SolidColorBrush _brush = new SolidColorBrush(c);
            String[] _rectName;
            foreach (System.Windows.Shapes.Rectangle _rect in allRect)
            {
                _rectName = _rect.Name.Split('_');
                // fill keyboard[0,1,2,3]
                if (_rect.Name.Contains(Convert.ToString(iCurrentKb)) && _rect.Name.Contains("keyboard"))
                {
                    // Keyboard rectangles are matched by the zone digit appearing anywhere in
                    // their names together with "keyboard".
                    _rect.Fill = _brush;
                }
                //fill set[0,1,2]
                if (_rectName[1] == "set" && _rectName[2] == iCurrentSet.ToString())
                {
                    // Zone 0 fills squares 0 to 3 of the set but never the touch pad square 4.
                    if (iCurrentKb==0)
                    {
                        if (_rectName[3] != Convert.ToString(4))
                        {
                            _rect.Fill = _brush;
                        }
                    }
                    //current kb==4, only fill [4] index
                    else if (iCurrentKb==4)
                    {
                        // Zone 4 fills only square 4 of the set.
                        if (_rectName[3]==Convert.ToString(4))
                        {
                            _rect.Fill = _brush;
                        }
                    }
                    //current kb != 4 0 fill, only square index
                    else if (_rectName[3] == iCurrentKb.ToString())
                    {
                        // Zones 1 to 3 fill only the square with their own index.
                        _rect.Fill = _brush;
                    }
                }
            }

            // Labels are refreshed before the color is stored, using the current kbset zone and
            // set rather than the iCurrentKb argument.
            FillColorValue2Lbl(c.R, c.G, c.B);
            // Zone 0 paints all three large rectangles; zone 4 has none and only updates the
            // swatch markers.
            switch (iCurrentKb)
            {
                case 0:
                    rect_left.Fill = _brush;
                    rect_mid.Fill = _brush;
                    rect_right.Fill = _brush;

                    kbset.KbColorAll = c;
                    break;
                case 1:
                    rect_left.Fill = _brush;
                    kbset.KbColorLeft = c;
                    break;
                case 3:
                    rect_right.Fill = _brush;
                    kbset.KbColorRight = c;
                    break;
                case 2:
                    rect_mid.Fill = _brush;
                    kbset.KbColorMid = c;
                    break;
                case 4:
                    kbset.KbColorTouchPad = c;
                    // Hides every eight-color swatch marker, then shows the one whose name encodes
                    // c. For c = (255, 0, 0), the R field "255" matches, and the G and B fields
                    // "000" become "0" and match.
                    foreach (System.Windows.Controls.Image _imageTmp in list_wheel8)
                    {

                        _imageTmp.Visibility = Visibility.Hidden;

                        // With the touch pad hidden, the loop stops after hiding the first marker;
                        // LoadOemIni has already hidden all of them.
                        if (!bShowTP)
                        {
                            break;
                        }

                        // R, G and B are read as three-character fields at characters 8–10, 12–14
                        // and 16–18 of the marker name.
                        String _strTmpR = _imageTmp.Name.Substring(8, 3);
                        if (_strTmpR == "000")
                        {
                            _strTmpR = "0";
                        }

                        if (_strTmpR == c.R.ToString())
                        {
                            String _strTmpG = _imageTmp.Name.Substring(12, 3);
                            if (_strTmpG == "000")
                            {
                                _strTmpG = "0";
                            }
                            if (_strTmpG == c.G.ToString())
                            {
                                String _strTmpB = _imageTmp.Name.Substring(16, 3);
                                if (_strTmpB == "000")
                                {
                                    _strTmpB = "0";
                                }
                                if (_strTmpB == c.B.ToString())
                                {
                                    if (bShowTP)
                                    {
                                        _imageTmp.Visibility = Visibility.Visible;
                                    }
                                   
                                }
                            }
                        }
                    }
                    break;     
                default:
                    break;
            }
        }

        /// <summary>
        /// Labels are named lbl_set_&lt;set&gt;_&lt;zone&gt;_&lt;r|g|b&gt; or
        /// lbl_set_&lt;set&gt;_name. All are grayed first, and only the current set's labels are
        /// rewritten. For set 1, zone 0 and color (10, 20, 30), the labels of zones 1 to 3 in set 1
        /// show 10, 20 and 30; the zone 4 labels change only when zone 4 is selected.
        /// </summary>
        private void FillColorValue2Lbl(int r,int g,int b)
        {
            foreach (System.Windows.Controls.Label _lbl in list_lbl_set)
            {
                _lbl.Foreground = Brushes.Gray;
                String[] _lblname = _lbl.Name.Split('_');
                // Name labels are excluded here because their fourth part is not a number.
                if (_lblname[2] == kbset.CurrentSet.ToString() && _lblname[3] != "name")
                {
                    // The fourth name part is the zone index the label belongs to.
                    int ikbindex = Convert.ToInt16(_lblname[3]);
                    // In mode 1 every value label of the current set is shown white, whether or
                    // not its value changes.
                    if (kbset.CurrentMode == 1)
                    {
                        _lbl.Foreground = Brushes.White;
                    }
                    // Zones 1 to 3 update their own labels; the all-keyboard zone writes the same
                    // values onto the labels of zones 1 to 3.
                    if (ikbindex == kbset.CurrentKb || kbset.CurrentKb == 0)
                    {
                        if (ikbindex != 4)
                        {
                            switch (_lblname[4])
                            {
                                case "r":
                                    _lbl.Content = r.ToString();
                                    if (kbset.CurrentMode == 1)
                                    {
                                        _lbl.Foreground = Brushes.White;
                                    }
                                    break;
                                case "g":
                                    _lbl.Content = g.ToString();
                                    if (kbset.CurrentMode == 1)
                                    {
                                        _lbl.Foreground = Brushes.White;
                                    }
                                    break;
                                case "b":
                                    _lbl.Content = b.ToString();
                                    if (kbset.CurrentMode == 1)
                                    {
                                        _lbl.Foreground = Brushes.White;
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }                    
                    }
                        //treat set4 behind level   
                        if (kbset.CurrentKb == 4 && ikbindex == 4)
                    {
                        // Touch pad labels are written only when the touch pad zone itself is
                        // selected.
                        switch (_lblname[4])
                        {
                            case "r":
                                _lbl.Content = r.ToString();
                                if (kbset.CurrentMode == 1)
                                {
                                    _lbl.Foreground = Brushes.White;
                                }
                                break;
                            case "g":
                                _lbl.Content = g.ToString();
                                if (kbset.CurrentMode == 1)
                                {
                                    _lbl.Foreground = Brushes.White;
                                }
                                break;
                            case "b":
                                _lbl.Content = b.ToString();
                                if (kbset.CurrentMode == 1)
                                {
                                    _lbl.Foreground = Brushes.White;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                // The current set's name label is whitened in mode 1.
                if (_lblname[2] == kbset.CurrentSet.ToString() && _lblname[3]=="name" && kbset.CurrentMode == 1)
                {
                    _lbl.Foreground = Brushes.White;
                }
            }
        }
        /// <summary>
        /// Write-only flag: white Save text marks a pending change or a hover, black clears it. The
        /// value is kept in bSave.
        /// </summary>
        public bool IsSave
        {
            set
            {
                bSave = value;
                if (value)
                {
                    lbl_save.Foreground = Brushes.White;
                }
                else
                {
                    lbl_save.Foreground = Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Hover styling for the Back button: the label color and the normal or mouse-over image
        /// swap together.
        /// </summary>
        public bool IsExit
        {
            set
            {
                if (value)
                {
                    lbl_back.Foreground = Brushes.White;
                    im_btn_back_mouseover.Visibility = Visibility.Visible;
                    im_btn_back_normal.Visibility = Visibility.Hidden;
                 
                }
                else
                {
                    lbl_back.Foreground = Brushes.Black;
                    im_btn_back_mouseover.Visibility = Visibility.Hidden;
                    im_btn_back_normal.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Switches between the full-color wheel and the eight-color wheel. It also sets the
        /// selector images and label colors, so callers need no extra repainting.
        /// </summary>
        public bool IsFullColor
        {
            set
            { 
                bFullColor = value;
                if (value)
                {
                    im_fullColor.Source = im_enable.Source;
                    im_8color.Source = im_disable.Source;
                    whellfull.Visibility = Visibility.Visible;
                    wheel8.Visibility = Visibility.Hidden;
                    lbl_fullcolor.Foreground = Brushes.White;
                    lbl_8color.Foreground = Brushes.Gray;

                }
                else
                {
                    im_fullColor.Source = im_disable.Source;
                    im_8color.Source = im_enable.Source;
                    whellfull.Visibility = Visibility.Hidden;
                    wheel8.Visibility = Visibility.Visible;
                    lbl_fullcolor.Foreground = Brushes.Gray;
                    lbl_8color.Foreground = Brushes.White;
                }
            }
            get
            {
                return bFullColor;
            }
        }

        /// <summary>
        /// Brightness labels are named like lbl_brightness_2, and the third part is the level.
        /// Clicking the current level does nothing; otherwise the level is stored first, because
        /// ChangeBrightness reads it back from kbset.
        /// </summary>
        private void lbl_brightness_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Label _lbl = (System.Windows.Controls.Label)sender;
            String[] _lbl_brightness=_lbl.Name.Split('_');//brightness_0
            if (kbset.CurrentBrightness==_lbl_brightness[2])
            {
                return;
            }
            kbset.CurrentBrightness = _lbl_brightness[2];
            ChangeBrightness(kbset.CurrentBrightness);
            _setwmi.Notice_KbLedChange();
            IsSave = true;
        }

        /// <summary>
        /// UiUpdate reads kbset.CurrentBrightness rather than strLevel, so callers store the level
        /// before calling. The string is then parsed and sent to the hardware.
        /// </summary>
        private void ChangeBrightness(string strLevel)
        {
            UiUpdate();
            int iLevel = Convert.ToInt16(strLevel);
            _setwmi.SetKbBrightness(iLevel);

        }

        /// <summary>
        /// Turns every zone black, then ClickSet applies the change to the current set, sends it
        /// and saves. IsSave is set true afterwards, although ClickSet has just cleared it.
        /// </summary>
        private void im_color_off_white_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //fill my keyboard become black
            kbset.KbColorAll = offColor;
            kbset.KbColorLeft = offColor;
            kbset.KbColorMid = offColor;
            kbset.KbColorRight = offColor;
            kbset.KbColorTouchPad = offColor;
            FillKbColor(kbset.KbColorAll, 0, kbset.CurrentSet);
            FillKbColor(kbset.KbColorLeft, 1, kbset.CurrentSet);
            FillKbColor(kbset.KbColorRight, 3, kbset.CurrentSet);
            FillKbColor(kbset.KbColorMid, 2, kbset.CurrentSet);
            FillKbColor(kbset.KbColorTouchPad, 4, kbset.CurrentSet);

            //only set current set serve as all off actin
          ClickSet(kbset.CurrentSet);

            IsSave = true;
        }

        /// <summary>
        /// Seperates set color and led on to dynamic, allkb, touchpad
        /// </summary>
        /// <param name="part"><0>Dynamic</0><1>AllKeyboard,</1><4>TouchPad</4></param>
        public void SetKbColorPart(int part)
        {
            //Diff set LED on, otherwise keep now status
            bool bCurStatus = kbset.GetKbStatus(part);
            // Before coloring, if kbset reports the part's status or the all-light status as off,
            // the part's status is recorded, the LEDs are switched on and a change notice is sent.
            // Otherwise only the color call follows.
            bool bAllStatus = kbset.GetKbAllLight();

            if (!bAllStatus || !bCurStatus)
            {
                kbset.SetKbStatus(part);
                _setwmi.SetLEDKBOn();
                _setwmi.Notice_KbLedChange();
            }
            //Change color
            switch (part)
            {
                //Set all keyboard color
                case 0:
                    // Zone 0 uses the single all-keyboard call; zones 1 to 4 pass their own index
                    // to SetColor; any other part sends no color.
                    _setwmi.SetColorAll(kbset.KbColorAll.R,kbset.KbColorAll.G, kbset.KbColorAll.B);
                    break;
                //Set left keyboard color
                case 1:
                    _setwmi.SetColor(kbset.KbColorLeft.R, kbset.KbColorLeft.G, kbset.KbColorLeft.B, 1);
                    break;
                //Set Mid keyboard color
                case 2:
                    _setwmi.SetColor(kbset.KbColorMid.R, kbset.KbColorMid.G, kbset.KbColorMid.B, 2);
                    break;
                //Set Right keyboard color
                case 3:
                    _setwmi.SetColor(kbset.KbColorRight.R, kbset.KbColorRight.G, kbset.KbColorRight.B, 3);
                    break;
                //Set Touch color
                case 4:
                    _setwmi.SetColor(kbset.KbColorTouchPad.R, kbset.KbColorTouchPad.G, kbset.KbColorTouchPad.B, 4);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Modes 1 and 2 send zone colors: the all color when zone 0 is selected, else left, mid
        /// and right. Mode 1 also sends the touch pad color, and mode 2 then sets the mode and
        /// brightness. Every other mode only makes sure the LEDs are on and sets the mode and
        /// brightness.
        /// </summary>
        private void SetKbColor()
        {
            //if current mode =custom
            if (kbset.CurrentMode == 1 || kbset.CurrentMode==2)
            {
                //all kb use this function to fill color.
                if (kbset.CurrentKb == 0)
                {
                    //set All keyboard color, mode==1, and set kbmode
                    SetKbColorPart(0);

                }
                else
                {
                    // Partial zones are sent one by one, each through its own on-check.
                    SetKbColorPart(1);
                    SetKbColorPart(2);
                    SetKbColorPart(3);             
                }
                // Only mode 1 sends the touch pad color.
                if (kbset.CurrentMode==1)
                {
                    SetKbColorPart(4);
                }
                // In mode 2 the mode and brightness are set after the colors.
                if (kbset.CurrentMode == 2)
                {
                    _setwmi.SetKbMode(kbset.CurrentMode);
                    _setwmi.SetKbBrightness(Convert.ToInt16(kbset.CurrentBrightness));
                }
            }
            else
            {
                // Dynamic modes reuse the part 0 status check to switch the LEDs on before setting
                // the mode.
                bool bCurStatus = kbset.GetKbStatus(0);
                bool bAllStatus = kbset.GetKbAllLight();

                if (!bAllStatus || !bCurStatus)
                {
                    kbset.SetKbStatus(0);
                    _setwmi.SetLEDKBOn();
                    _setwmi.Notice_KbLedChange();
                }
                _setwmi.SetKbMode(kbset.CurrentMode);
                _setwmi.SetKbBrightness(Convert.ToInt16(kbset.CurrentBrightness));


            }
        }

        /// <summary>
        /// Rectangles that act as brightness buttons carry the level in the third
        /// underscore-separated part of their names; the behavior matches lbl_brightness_MouseDown.
        /// </summary>
        private void lblr_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Shapes.Rectangle _lblr = (System.Windows.Shapes.Rectangle)sender;
            String[] _lblr_brightness = _lblr.Name.Split('_');//brightness_0
            if (kbset.CurrentBrightness == _lblr_brightness[2])
            {
                return;
            }
            kbset.CurrentBrightness = _lblr_brightness[2];
            ChangeBrightness(kbset.CurrentBrightness);
            _setwmi.Notice_KbLedChange();
            IsSave = true;
        }

        private void lblr_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Shapes.Rectangle _lblr = (System.Windows.Shapes.Rectangle)sender;
            String[] _lblr_brightness = _lblr.Name.Split('_');//brightness_0
            // Names with fewer than three parts are ignored.
            if (_lblr_brightness.Length < 3)
            {
                return;
            }
            // The current level keeps its highlight, so leaving its rectangle does not gray it.
            if (_lblr_brightness[2] == kbset.CurrentBrightness)
            {
                return;
            }
            switch (_lblr_brightness[2])
            {
                case "0":
                    lbl_brightness_0.Foreground = Brushes.Gray;
                    break;
                case "1":
                    lbl_brightness_1.Foreground = Brushes.Gray;
                    break;
                case "2":
                    lbl_brightness_2.Foreground = Brushes.Gray;
                    break;
                case "3":
                    lbl_brightness_3.Foreground = Brushes.Gray;
                    break;
            }
           
        }

        private void lblr_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Shapes.Rectangle _lblr = (System.Windows.Shapes.Rectangle)sender;
            String[] _lblr_brightness = _lblr.Name.Split('_');//brightness_0
            if (_lblr_brightness.Length < 3)
            {
                return;
            }
            // Hover whitens the level label unless it is already the current level.
            if (_lblr_brightness[2] == kbset.CurrentBrightness)
            {
                return;
            }
            switch (_lblr_brightness[2])
            {
                case "0":
                    lbl_brightness_0.Foreground = Brushes.White;
                    break;
                case "1":
                    lbl_brightness_1.Foreground = Brushes.White;
                    break;
                case "2":
                    lbl_brightness_2.Foreground = Brushes.White;
                    break;
                case "3":
                    lbl_brightness_3.Foreground = Brushes.White;
                    break;
            }
        }

        /// <summary>
        /// Hover preview for zones: image names split so that the third part is the zone digit. The
        /// frame of a zone other than the selected one is painted white and shown;
        /// im_keyboard_MouseDown restores the real colors.
        /// </summary>
        private void im_keyboard_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.Image _img = (System.Windows.Controls.Image)sender;
            string[] _imgname = _img.Name.Split('_');
            if (_imgname[2] == kbset.CurrentKb.ToString())
            {
                return;
            }
            switch (_imgname[2])
            {
                case "0":
                    rect_keyboard_0_all_frame.Fill = Brushes.White;
                    rect_keyboard_0_all_frame.Visibility = Visibility.Visible;
                    break;
                case "1":
                    rect_keyboard_1_left_frame.Fill = Brushes.White;
                    rect_keyboard_1_left_frame.Visibility = Visibility.Visible;
                    break;
                case "2":
                    rect_keyboard_2_mid_frame.Fill = Brushes.White;
                    rect_keyboard_2_mid_frame.Visibility = Visibility.Visible;
                    break;
                case "3":
                    rect_keyboard_3_right_frame.Fill = Brushes.White;
                    rect_keyboard_3_right_frame.Visibility = Visibility.Visible;
                    break;
                case "4":
                    rect_keyboard_4_pad_frame.Fill = Brushes.White;
                    rect_keyboard_4_pad_frame.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Hides the hovered frame again, unless it belongs to the selected zone.
        /// </summary>
        private void im_keyboard_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.Image _img = (System.Windows.Controls.Image)sender;
            string[] _imgname = _img.Name.Split('_');
            if (_imgname[2] == kbset.CurrentKb.ToString())
            {
                return;
            }
            switch (_imgname[2])
            {
                case "0":
                    rect_keyboard_0_all_frame.Visibility = Visibility.Hidden;
                    break;
                case "1":
                    rect_keyboard_1_left_frame.Visibility = Visibility.Hidden;
                    break;
                case "2":
                    rect_keyboard_2_mid_frame.Visibility = Visibility.Hidden;
                    break;
                case "3":
                    rect_keyboard_3_right_frame.Visibility = Visibility.Hidden;
                    break;
                case "4":
                    rect_keyboard_4_pad_frame.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void LoadOemIni()
        {

            // The ini file is looked up in the folder of the running executable.
            string _currentdir = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            StringBuilder _stmp = new StringBuilder(255);
            String _sdefault = "null";
            int _iSize = 255;
            Boolean bSupportTp = true;

            try
            {
                //Tp Color
                String _sTmp = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "SupportTpColor", ""));
                // A registry value of "1" enables touch pad color and any other non-empty value
                // disables it. An empty result keeps the default of true. A non-numeric value
                // throws and is caught below.
                if(_sTmp!="")
                {
                    int _iTmp = System.Convert.ToInt32(_sTmp);
                    if (_iTmp == 1)
                    {
                        bSupportTp = true;
                    }
                    else
                    {
                        bSupportTp = false;
                    }
                }

                //kbtype=2: < 1920*1080 panel kb, Tp Color disable
                int _iKbtype = System.Convert.ToInt16(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\userdefine", "kbtype", "999"));

                // Values other than 2 or 3, including the "999" returned when the value is absent,
                // leave the earlier decision unchanged.
                if (_iKbtype == 2)
                {
                    bSupportTp = false;
                }
                else if (_iKbtype == 3)
                {
                    bSupportTp = true;
                }

                //Hide TP color, remove all tp relational ui
                GetPrivateProfileString("KbColorPicker", "ShowTp", _sdefault, _stmp, _iSize, _currentdir + "\\oem.ini");
                // ShowTp "0" always hides the touch pad UI, "2" hides it only when unsupported,
                // and "1" shows it. Any other value, including the "null" default, leaves bShowTP
                // true.
                if (_stmp.ToString() == "0" ||(_stmp.ToString() == "2" && bSupportTp==false))
                {
                    rect_keyboard_4_pad_flag.Visibility = Visibility.Hidden;
                    rect_keyboard_4_pad_frame.Visibility = Visibility.Hidden;
                    im_keyboard_4_pad.Visibility = Visibility.Hidden;
                    im_set1_t.Visibility = Visibility.Hidden;
                    im_set2_t.Visibility = Visibility.Hidden;
                    im_set3_t.Visibility = Visibility.Hidden;
                    rect_set_0_4.Visibility = Visibility.Hidden;
                    rect_set_1_4.Visibility = Visibility.Hidden;
                    rect_set_2_4.Visibility = Visibility.Hidden;
                    // This flag is read by several paint methods and by kbTimer_Tick, which then
                    // skip touch pad visuals.
                    bShowTP = false;
                }
                else if(_stmp.ToString()== "1")
                {
                    bShowTP = true;
                }
            }
            catch
            {
                // Any exception returns early, so the touch pad labels and markers below are not
                // hidden.
                return;
            }

            //actually readonly color while set4 can't be used
            if (!bShowTP)
            {
                // Touch pad value labels have "4" as their fourth name part.
                foreach (System.Windows.Controls.Label _lbl in list_lbl_set)
                {
                    string[] _lblname = _lbl.Name.Split('_');
                    if (_lblname[1] == "set" && _lblname[3] == "4")
                    {
                        _lbl.Visibility = Visibility.Hidden;
                    }
                }
                foreach (System.Windows.Controls.Image _imageTmp in list_wheel8)
                {
                    _imageTmp.Visibility = Visibility.Hidden;
                }
            }
        }
        private void LoadMultiLang()
        {
            StringBuilder _langbuilder=new StringBuilder(255);
            string _defaultResult = "null";
            int _langsize = 255;
            string _currentdir = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

            // Lowercases the culture name and maps it to an ini section. English cultures return
            // before any change, so the XAML text remains. Cultures matching none of the checks
            // use their full lowercase name, so "pt-br" stays "pt-br", while "ja-jp" becomes "ja".
            string _strSysLang = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
            System.Windows.Media.FontFamily _ff;

            try
            {
                if(_strSysLang.Contains("en-"))
                {
                    return;
                }
                else if(_strSysLang.Contains("es"))
                {
                    _strSysLang = "es";
                }
                else if (_strSysLang.Contains("de"))
                {
                    _strSysLang = "de";
                }
                else if (_strSysLang.Contains("it"))
                {
                    _strSysLang = "it";
                }
                else if (_strSysLang.Contains("ja"))
                {
                    _strSysLang = "ja";
                }
                else if (_strSysLang.Contains("ko"))
                {
                    _strSysLang = "ko";
                }
                else if (_strSysLang.Contains("th-th"))
                {
                    _strSysLang = "th-th";
                }
                else if (_strSysLang.Contains("tr-tr"))
                {
                    _strSysLang = "tr-tr";
                }
                else if (_strSysLang.Contains("vi-vn"))
                {
                    _strSysLang = "vi-vn";
                }

                // Calibri is applied to the mode label for every culture that passes the English
                // check, even when no ini file exists.
                _ff = new System.Windows.Media.FontFamily("Calibri");
                lbl_mode_type.FontFamily = _ff;

                // Without kblang.ini every control keeps its XAML text.
                if (System.IO.File.Exists(_currentdir + "\\kblang.ini"))
                {
                    
                    // One StringBuilder is reused; each call overwrites it, and "null" means the
                    // key is absent, so that control keeps its text.
                    GetPrivateProfileString(_strSysLang, "lbl_set_0_name", _defaultResult, _langbuilder, _langsize,_currentdir+ "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_set_0_name.Content = _langbuilder.ToString();
                        lbl_set_0_name.FontFamily = _ff;
                    } 
                    GetPrivateProfileString(_strSysLang, "lbl_set_1_name", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_set_1_name.Content = _langbuilder.ToString();
                        lbl_set_1_name.FontFamily = _ff;
                    } 
                    GetPrivateProfileString(_strSysLang, "lbl_set_2_name", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_set_2_name.Content = _langbuilder.ToString();
                        lbl_set_2_name.FontFamily = _ff;
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_brightness", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_brightness.Content = _langbuilder.ToString();
                        lbl_brightness.FontFamily = _ff;
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_fullcolor", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_fullcolor.Content = _langbuilder.ToString();
                        lbl_fullcolor.FontFamily = _ff;
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_8color", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_8color.Content = _langbuilder.ToString();
                        lbl_8color.FontFamily = _ff;
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_all", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_all.Content = _langbuilder.ToString();
                        lbl_all.FontFamily = _ff;
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_partial", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_partial.Content = _langbuilder.ToString();
                        lbl_partial.FontFamily = _ff;
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_back", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_back.Content = _langbuilder.ToString();
                        lbl_back.FontFamily = _ff;
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_save", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_save.Content = _langbuilder.ToString();
                        lbl_save.FontFamily = _ff;
                        // Only "fr-ca" and "fr-fr" reach this check unchanged, because no mapping
                        // above rewrites them; they get a smaller Save font.
                        if ((_strSysLang == "fr-ca") || (_strSysLang == "fr-fr"))
                        {
                            lbl_save.FontSize = 17;
                        }
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_mode", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_mode.Content = _langbuilder.ToString();
                        lbl_mode.FontFamily = _ff;
                    }
                    GetPrivateProfileString(_strSysLang, "im_mode_7_falsh_on", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        // Both mode images get the translated text as Tag and ToolTip.
                        // SwitchModeVisibility copies Tag into CurrentModeName, so the translation
                        // also reaches lbl_mode_type.
                        im_mode_7_falsh_on.Tag = im_mode_7_falsh_off.Tag = im_mode_7_falsh_on.ToolTip = im_mode_7_falsh_off.ToolTip = _langbuilder.ToString();
                    }
                    GetPrivateProfileString(_strSysLang, "im_mode_6_tempo_on", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        im_mode_6_tempo_on.Tag = im_mode_6_tempo_off.Tag = im_mode_6_tempo_on.ToolTip = im_mode_6_tempo_off.ToolTip = _langbuilder.ToString();
                    }
                    GetPrivateProfileString(_strSysLang, "im_mode_5_dance_on", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        im_mode_5_dance_on.Tag = im_mode_5_dance_off.Tag = im_mode_5_dance_on.ToolTip = im_mode_5_dance_off.ToolTip = _langbuilder.ToString();
                    }
                    GetPrivateProfileString(_strSysLang, "im_mode_4_wave_on", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        im_mode_4_wave_on.Tag = im_mode_4_wave_off.Tag = im_mode_4_wave_off.ToolTip = im_mode_4_wave_on.ToolTip = _langbuilder.ToString();
                    }
                    GetPrivateProfileString(_strSysLang, "im_mode_3_cycle_on", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        im_mode_3_cycle_on.Tag = im_mode_3_cycle_off.Tag = im_mode_3_cycle_on.ToolTip = im_mode_3_cycle_off.ToolTip = _langbuilder.ToString();
                    }
                    GetPrivateProfileString(_strSysLang, "im_mode_2_breathe_on", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        im_mode_2_breathe_on.Tag = im_mode_2_breathe_off.Tag = im_mode_2_breathe_on.ToolTip = im_mode_2_breathe_off.ToolTip = _langbuilder.ToString();
                    }
                    GetPrivateProfileString(_strSysLang, "im_mode_1_custom_on", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        im_mode_1_custom_on.Tag = im_mode_1_custom_off.Tag = im_mode_1_custom_on.ToolTip = im_mode_1_custom_off.ToolTip = _langbuilder.ToString();
                    }
                    GetPrivateProfileString(_strSysLang, "im_mode_0_random_on", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        im_mode_0_random_on.Tag = im_mode_0_random_off.Tag = im_mode_0_random_on.ToolTip = im_mode_0_random_off.ToolTip = _langbuilder.ToString();
                    }
                    GetPrivateProfileString(_strSysLang, "lbl_curr", _defaultResult, _langbuilder, _langsize, _currentdir + "\\kblang.ini");
                    if (_langbuilder.ToString() != "null")
                    {
                        lbl_curr.Content = _langbuilder.ToString();
                        lbl_curr.FontFamily = _ff;
                    }

                }
            }
            catch
            {
                // Errors are swallowed, so a failure partway through leaves the earlier
                // translations applied.
                return;
            }
        }
        #region DragFormEvent
        /// <summary>
        /// Click background image drag
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void im_background_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left press on the background arms dragging; the actual move happens in MouseMove.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                bDrag = true;
            }
        }

        /// <summary>
        /// stop drag form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void im_background_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Disarms dragging and restores the arrow cursor once the left button is released.
            if (e.LeftButton == MouseButtonState.Released)
            {
                bDrag = false;
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// Mouse wheel down, start drag form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void im_background_MouseMove(object sender, MouseEventArgs e)
        {
            if (bDrag)
            {
                // DragMove requires the left button to be down, so it is only called while the
                // button is still pressed.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.Cursor = System.Windows.Input.Cursors.ScrollAll;
                    // Moves the window with the pointer and shows the move cursor.
                    DragMove();
                }
                else if (e.LeftButton == MouseButtonState.Released)
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }
        #endregion
    }
}
