/*
 * Tests the built hotkey service end to end through RunningService. Each test starts a fresh
 * service, writes commands to its input log, and polls OutLog for answers. The device folder plays
 * the firmware: a file named after a WMI method holds the value that method returns. Writes are
 * answered as "s^w_arg<N>" and reads as "s^r_arg<N>^<value>". Most tests send "w_arg0" first, and
 * BadCommandsReportTheirError shows that a read sent before it fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace HotkeyService.Tests
{
    public class HotkeyServiceTests
    {
        [Fact]
        public void StartWritesServiceStartAndKeepsRunning()
        {
            using (RunningService service = new RunningService())
            {
                // WaitFor gives null after 10 seconds without a match, so NotNull is the pass
                // check.
                Assert.NotNull(service.WaitFor("Service start"));
                Assert.False(service.HasExited);
            }
        }

        [Fact]
        public void StartWmiAnswersStarted()
        {
            using (RunningService service = new RunningService())
            {
                service.Send("w_arg0");
                Assert.NotNull(service.WaitFor("Start WMI"));
                Assert.NotNull(service.WaitFor("s^w_arg0"));
            }
        }

        [Fact]
        public void StartWmiWithoutFirmwareWritesOnlyTheError()
        {
            // With no device folder, the stub's Device.Folder throws, and its message contains the
            // Device path, which is what the test looks for.
            using (RunningService service = new RunningService(withDevice: false))
            {
                service.Send("w_arg0");
                Assert.NotNull(service.WaitFor(e => e.Message.Contains(service.Device)));
                // Checks OutLog only at this moment, which is after the error entry has already
                // appeared.
                Assert.DoesNotContain(service.OutLog(), e => e.Message.Trim() == "s^w_arg0");
            }
        }

        [Fact]
        public void ReadAnswersTheFirmwareValue()
        {
            using (RunningService service = new RunningService())
            {
                // The test expects case 2 to read this file's value and answer with it.
                File.WriteAllText(Path.Combine(service.Device, "GetCPUtemp"), "45");
                service.Send("w_arg0");
                service.Send("w_arg2");
                Assert.NotNull(service.WaitFor("s^r_arg2^45"));
            }
        }

        [Fact]
        public void WriteHandsTheDataToTheFirmware()
        {
            using (RunningService service = new RunningService())
            {
                // Zone 1 in the top byte, red 255, green 0, blue 16: 16777216 + 16711680 + 16 =
                // 33488912.
                uint color = (1u << 24) | (255u << 16) | 16u;
                // Index 0x12 (18) in the upper half, data 0x3456 (13398) in the low 16 bits, which
                // match the two file values checked below.
                uint ram = (0x12u << 16) | 0x3456u;
                service.Send("w_arg0");
                service.Send("w_arg67^" + color);
                service.Send("w_arg103^" + ram);
                Assert.NotNull(service.WaitFor("s^w_arg67^" + color));
                // The answer for case 103 carries only the low data part, not the whole value.
                Assert.NotNull(service.WaitFor("s^w_arg103^" + 0x3456u));
                Assert.Equal(color.ToString(), File.ReadAllText(Path.Combine(service.Device, "SetColorKey")));
                Assert.Equal("18", File.ReadAllText(Path.Combine(service.Device, "SetH2RAMIndex")));
                Assert.Equal("13398", File.ReadAllText(Path.Combine(service.Device, "WritetH2RAM")));
            }
        }

        [Fact]
        public void CombinedCasesWriteThenReadOrRun()
        {
            using (RunningService service = new RunningService())
            {
                // Preloads the values that cases 94 and 74 are expected to read back.
                File.WriteAllText(Path.Combine(service.Device, "GetH2RAMData"), "7");
                File.WriteAllText(Path.Combine(service.Device, "Aero"), "1");
                service.Send("w_arg0");
                service.Send("w_arg94^5");
                service.Send("w_arg74");
                Assert.NotNull(service.WaitFor("s^r_arg94^7"));
                Assert.Equal("5", File.ReadAllText(Path.Combine(service.Device, "SetH2RAMIndex")));
                Assert.NotNull(service.WaitFor("s^r_arg74^1"));
                // Aero on: aero.exe is run to turn it off; no folder here holds it.
                Assert.NotNull(service.WaitFor("s^w_arg255^aero.exe^0^fail"));
            }
        }

        [Fact]
        public void HotkeyEventReportsItsId()
        {
            using (RunningService service = new RunningService())
            {
                service.Send("w_arg0");
                Assert.NotNull(service.WaitFor("s^w_arg0"));
                // Written before the event is raised, so the service reads 130 instead of the
                // stub's default of 0.
                File.WriteAllText(Path.Combine(service.Device, "GetEvent"), "130");
                service.Raise("GARNELIA_EVENT", "");
                Assert.NotNull(service.WaitFor("Arg001^130"));
            }
        }

        [Fact]
        public void StopWmiAnswersStoppedAndStartsAgain()
        {
            using (RunningService service = new RunningService())
            {
                service.Send("w_arg0");
                Assert.NotNull(service.WaitFor("s^w_arg0"));
                // After Stop, the second Start must again produce both hotkey and power reports.
                service.Send("w_arg1");
                Assert.NotNull(service.WaitFor("Stop WMI"));
                Assert.NotNull(service.WaitFor("s^w_arg1"));

                // Started again, it reports hotkey and power events again.
                service.Send("w_arg0");
                File.WriteAllText(Path.Combine(service.Device, "GetEvent"), "129");
                service.Raise("GARNELIA_EVENT", "");
                // EventType 4 is entering suspend, and 7 (used below) is resuming.
                service.Raise("Win32_PowerManagementEvent", "EventType=4");
                Assert.NotNull(service.WaitFor("Arg001^129"));
                Assert.NotNull(service.WaitFor("Suspend"));
            }
        }

        [Fact]
        public void RunProgramStartsItFromTheServiceFolderOnly()
        {
            using (RunningService service = new RunningService())
            {
                // One copy sits beside the test binaries, where the service runs; the other sits
                // outside it under Root. Each touches Root/ran<argument>.
                string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run.sh");
                string outside = Path.Combine(service.Root, "run.sh");
                foreach (string script in new[] { beside, outside })
                {
                    File.WriteAllText(script, "#!/bin/sh\ntouch " + Path.Combine(service.Root, "ran") + "$1\n");
                    Process.Start("chmod", "+x " + script).WaitForExit();
                }
                // Written with backslashes as a Windows path; MONO_IOMAP maps it on the service
                // side.
                string outsidePath = outside.Replace('/', '\\');
                try
                {
                    service.Send("w_arg0");
                    service.Send("w_arg255^run.sh^1");
                    service.Send("w_arg255^missing.sh");
                    // An absolute path outside the service folder must fail, and the ran2 check
                    // below confirms the script never ran.
                    service.Send("w_arg255^" + outsidePath + "^2");
                    Assert.NotNull(service.WaitFor("s^w_arg255^run.sh^1"));
                    Assert.NotNull(service.WaitFor("s^w_arg255^missing.sh^fail"));
                    Assert.NotNull(service.WaitFor("s^w_arg255^" + outsidePath + "^2^fail"));
                    Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(service.Root, "ran1")), 10000));
                    Assert.False(File.Exists(Path.Combine(service.Root, "ran2")));
                }
                finally
                {
                    // Only the copy beside the binaries needs deleting, since Dispose removes
                    // Root.
                    File.Delete(beside);
                }
            }
        }

        [Fact]
        public void PowerEventsAreReported()
        {
            using (RunningService service = new RunningService())
            {
                service.Send("w_arg0");
                Assert.NotNull(service.WaitFor("s^w_arg0"));
                service.Raise("Win32_PowerManagementEvent", "EventType=4");
                Assert.NotNull(service.WaitFor("Suspend"));
                service.Raise("Win32_PowerManagementEvent", "EventType=7");
                Assert.NotNull(service.WaitFor("Resume"));
                // A shutdown is reported and is followed by the service stopping WMI.
                service.Raise("Win32_ComputerShutdownEvent", "Type=1");
                Assert.NotNull(service.WaitFor("Shutdown"));
                Assert.NotNull(service.WaitFor("Stop WMI"));
            }
        }

        [Fact]
        public void BadCommandsReportTheirError()
        {
            using (RunningService service = new RunningService())
            {
                // A read sent before WMI is started must produce a FailureAudit entry.
                service.Send("w_arg2");
                Assert.NotNull(service.WaitFor(e => e.EntryType == EventLogEntryType.FailureAudit));
                service.Send("w_arg0");
                Assert.NotNull(service.WaitFor("s^w_arg0"));
                // "abc" cannot be parsed as a number, so the error text is expected to mention
                // "format".
                service.Send("w_arg20^abc");
                Assert.NotNull(service.WaitFor(e => e.EntryType == EventLogEntryType.FailureAudit && e.Message.Contains("format")));
            }
        }
    }
}
