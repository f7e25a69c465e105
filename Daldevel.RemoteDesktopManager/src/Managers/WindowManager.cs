/*
 * Drives the desktop through the external xdotool program. Each public call builds an xdotool
 * command line, and RunXdotool starts one process for it, waits for the process and returns its
 * standard output. Key codes are translated to xdotool key names, and text is sent one character
 * at a time as Unicode keysyms. Window search parses window IDs from the output.
 */
using Daldevel.RemoteDesktopManager;
using Services.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class WindowManager
    {
        public static bool IsSupported()
        {
            try
            {
                // True when xdotool is found on the command paths; any exception from the lookup
                // counts as unsupported.
                return TerminalHelper.GetCommandPaths("xdotool").Length > 0;
            }
            catch
            {
                return false;
            }
        }

        public static void FocusWindow(int wid)
        {
            // --sync makes xdotool wait until the window is actually active before returning.
            RunXdotool("windowactivate", $"--sync {wid}");
        }

        public static void SendFocusPreviousWindow()
        {
            // Sent as alt+Tab with a 400 ms delay between keystrokes.
            SendKey(new VirtualKeyCode[] { VirtualKeyCode.MENU, VirtualKeyCode.TAB }, 400);
        }

        public static int[] FindWindowsByTitle(string title)
        {
            // Double quotes in the title are escaped so it stays one quoted argument; a null title
            // searches for an empty name.
            string[] output = RunXdotool("search", "--name --onlyvisible \"" + title?.Replace("\"", "\\\"") + "\"").Split("\n");
            List<int> windows = new List<int>();

            foreach (string line in output)
            {
                // A piece that does not parse, such as the empty one after the last newline, is
                // skipped.
                if (int.TryParse(line, out int window))
                {
                    windows.Add(window);
                }
            }

            return windows.ToArray();
        }

        public static void SendText(string text)
        {
            foreach(var ch in text)
            {
                SendChar(ch);
            }
        }

        public static void SendKey(VirtualKeyCode[] keyCodes, int delay = 100)
        {
	        var mappedKeyCodes = VirtualKeyCodeToXdotoolValue(keyCodes);

            // Example: {MENU, TAB} maps to "alt+Tab", giving "key --delay 400 alt+Tab"; a code
            // outside the five mapped ones is dropped without notice.
            var keyCodeStr = string.Join("+", mappedKeyCodes);

            RunXdotool("key", $"--delay {delay} {keyCodeStr}");
        }

        public static void SendChar(char c)
        {
            // Four upper-case hex digits of the UTF-16 code unit, so 'é' (0xE9) becomes "U00E9"
            // and the full command is "key --clearmodifiers U00E9".
            string hexValue = String.Format("{0:X4}", (int)c);
            RunXdotool("key --clearmodifiers", "U" + hexValue);
        }

        private static string[] VirtualKeyCodeToXdotoolValue(params VirtualKeyCode[] keyCodes)
        {
            List<string> convertedCodes = new List<string>();

            foreach (var keyCode in keyCodes)
            {
                switch (keyCode)
                {
                    case VirtualKeyCode.MENU:
                        convertedCodes.Add("alt");
                        break;
                    case VirtualKeyCode.CONTROL:
                        convertedCodes.Add("ctrl");
                        break;
                    case VirtualKeyCode.DELETE:
                        convertedCodes.Add("Delete");
                        break;
                    case VirtualKeyCode.TAB:
                        convertedCodes.Add("Tab");
                        break;
                    case VirtualKeyCode.RETURN:
                        convertedCodes.Add("Return");
                        break;
                }
            }

            return convertedCodes.ToArray();
        }

        private static string RunXdotool(string command, string arguments = null)
        {
            using Process xdotool = Process.Start(new ProcessStartInfo("xdotool")
            {
                UseShellExecute = false,
                Arguments = command + " " + (arguments ?? string.Empty),
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            });

            // Process.Start can return null, in which case output is null; standard output is read
            // fully before waiting for exit.
            string output = xdotool?.StandardOutput.ReadToEnd();
            xdotool?.WaitForExit();

            return output;
        }
    }
}
