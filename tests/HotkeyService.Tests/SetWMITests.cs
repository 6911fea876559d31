/*
 * Drives the picker's SetWMI against a live service. The constructor's "w_arg0" starts WMI, then a
 * colour, a brightness and a notice are each checked through the answer in OutLog and the device
 * file.
 */
using System.IO;
using KbColorPicker;
using Xunit;

namespace HotkeyService.Tests
{
    public class SetWMITests
    {
        [Fact]
        public void PickerRequestsReachTheFirmware()
        {
            using (RunningService service = new RunningService())
            {
                SetWMI setwmi = new SetWMI();
                Assert.NotNull(service.WaitFor("s^w_arg0"));

                uint color = (1u << 24) | (255u << 16) | 16u;
                setwmi.SetColor(255, 0, 16, 1);
                Assert.NotNull(service.WaitFor("s^w_arg67^" + color));
                Assert.Equal(color.ToString(), File.ReadAllText(Path.Combine(service.Device, "SetColorKey")));

                // Code 2 in the top byte, level 2 below: 33554432 + 2 = 33554434.
                uint brightness = (2u << 24) | 2u;
                setwmi.SetKbBrightness(2);
                Assert.NotNull(service.WaitFor("s^w_arg90^" + brightness));
                Assert.Equal(brightness.ToString(), File.ReadAllText(Path.Combine(service.Device, "SetKBLED")));

                setwmi.Notice_KbLedChange();
                Assert.NotNull(service.WaitFor("KbLedChange"));
            }
        }
    }
}
