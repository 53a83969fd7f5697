using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace drariZa.Tests
{
    // What a user does at the desktop: copy text in another program, and the host's message loop.
    static class Desktop
    {
        public static void Copy(string text)
        {
            var xclip = new ProcessStartInfo("xclip", "-selection clipboard")
            {
                UseShellExecute = false,
                RedirectStandardInput = true
            };
            using (var process = Process.Start(xclip))
            {
                process.StandardInput.Write(text);
                process.StandardInput.Close();
                process.WaitForExit();
            }
        }

        // Runs the message loop of this thread until done() holds or the time is up.
        public static bool PumpUntil(Func<bool> done, int milliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }
    }
}
