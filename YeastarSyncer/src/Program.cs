/*
 * Starts the program as a Windows service that hosts a single Service1 instance.
 */
namespace Yeastar_Syncer
{
    using System.ServiceProcess;

    public static class Program
    {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            // Blocks while the services in the array run, and returns once they stop.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
