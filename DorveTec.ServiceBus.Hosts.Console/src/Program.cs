/*
 * Creates, configures and starts a ServiceBusManager, then waits on console input so the host
 * process stays alive.
 */
using System;
using DorveTec.ServiceBus.Receiver;

namespace DorveTec.ServiceBus.Hosts.Console
{
    class Program
    {
        private static ServiceBusManager _serviceBusManager;

        static void Main(string[] args)
        {
            _serviceBusManager = new ServiceBusManager();
            _serviceBusManager.Configure();
            _serviceBusManager.Start();

            System.Console.WriteLine("Listening on Azure Service Bus");
            // Main returns after a line of input is read, which ends the process.
            System.Console.ReadLine();
        }
    }
}
