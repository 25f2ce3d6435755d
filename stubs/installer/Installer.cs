// Stand-in for a vendor installer (sp<digits>.exe): waits a moment, starts a child, and exits with a code.
// Its file version is 0.x, as CheckDownloadedFileVersion wants for sp packages (1.x when built with NEWER).
using System.Diagnostics;
using System.Reflection;
using System.Threading;

#if NEWER
[assembly: AssemblyFileVersion("1.0.0.0")]
#else
[assembly: AssemblyFileVersion("0.1.0.0")]
#endif
[assembly: AssemblyProduct("IXVEVO stub installer")]

class Installer
{
    static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "/child")
        {
            Thread.Sleep(500);
            return 5;
        }
        Thread.Sleep(1000);
        Process child = Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "/child") { UseShellExecute = false });
        child.WaitForExit();
        return 42;
    }
}
