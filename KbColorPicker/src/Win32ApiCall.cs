using System.Drawing;
using System.Windows.Forms;

namespace KbColorPicker
{
    public class Win32ApiCall
    {
        /// <summary>
        /// A capture of the primary screen: pixel (x, y) is screen point (x, y).
        /// </summary>
        public Bitmap GetDesktop()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            Bitmap desktop = new Bitmap(bounds.Right, bounds.Bottom);
            using (Graphics g = Graphics.FromImage(desktop))
            {
                g.CopyFromScreen(0, 0, 0, 0, desktop.Size);
            }
            return desktop;
        }
    }
}
