// Plain stand-in for the CNC controller device: see ControllerStandIn.
using System;

namespace Controller
{
    class Program
    {
        static void Main()
        {
            ControllerStandIn controller = new ControllerStandIn();
            controller.Start();
            Console.WriteLine("Controller stand-in: REP tcp://127.0.0.1:5555, PUB tcp://127.0.0.1:5556. Enter stops it.");
            Console.ReadLine();
            controller.Stop();
        }
    }
}
