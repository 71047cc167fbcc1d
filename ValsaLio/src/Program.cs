/*
 * Runs the process as a Windows service, handing one ValsaLio instance to ServiceBase.Run.
 */
using System.ServiceProcess;

namespace ValsaLio;

internal static class Program
{
    private static void Main()
    {
        var ServicesToRun = new ServiceBase[]
        {
            new ValsaLio()
        };
        ServiceBase.Run(ServicesToRun);
    }
}
