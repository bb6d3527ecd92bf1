using System.ServiceProcess;
namespace DopDFDiscover
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[]
            ServicesToRun = new ServiceBase[] { new Service1() };
            // Blocks until the service control manager stops the service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
