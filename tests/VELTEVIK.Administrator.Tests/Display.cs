using System;
using System.Diagnostics;
using System.IO;

namespace VELTEVIK.Administrator.Tests
{
    /// <summary>WinForms under Mono needs an X display: starts Xvfb once when DISPLAY is not set;
    /// a watcher shell stops it when this process ends.</summary>
    static class Display
    {
        static readonly object Gate = new object();

        public static void Ensure()
        {
            lock (Gate)
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                    return;
                int n = 90;
                while (File.Exists("/tmp/.X" + n + "-lock")) n++;
                string script = "exec >/dev/null 2>&1; Xvfb :" + n + " -screen 0 1024x768x24 & x=$!; while kill -0 " + Process.GetCurrentProcess().Id + "; do sleep 1; done; kill $x";
                Process.Start(new ProcessStartInfo("sh", "-c \"" + script + "\"") { UseShellExecute = false });
                for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + n); i++)
                    System.Threading.Thread.Sleep(100);
                System.Threading.Thread.Sleep(300);
                Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
            }
        }
    }
}
