/*
 * Sends hex command codes to a Dvd from the command line and prints each call's boolean result.
 * With "com" first, it opens the serial link and sends with Send232Command. Otherwise it connects
 * to HOST and PORT, sends with SendCommand, then disconnects.
 */
using System;
using Tordevo.Device;

namespace Tordevo.Device.Example
{
    public class Program
    {
        // dotnet run --project example -- HOST PORT ADDR...   or   dotnet run --project example -- com ADDR...
        public static void Main(string[] args)
        {
            Dvd dvd = Dvd.GetInstance();
            if (args[0] == "com")
            {
                bool opened = dvd.TComConnect();
                Console.WriteLine("TComConnect: " + opened);
                // Sending stops at once if the port did not open.
                for (int i = 1; opened && i < args.Length; i++)
                {
                    // Base 16 parsing turns "1A" into 26, and a non-hex argument throws.
                    Console.WriteLine("Send232Command(" + args[i] + "): " + dvd.Send232Command(Convert.ToInt32(args[i], 16)));
                }
            }
            else
            {
                bool connected = dvd.Connect(args[0], int.Parse(args[1]));
                Console.WriteLine("Connect: " + connected);
                if (connected)
                {
                    for (int i = 2; i < args.Length; i++)
                    {
                        Console.WriteLine("SendCommand(" + args[i] + "): " + dvd.SendCommand(Convert.ToInt32(args[i], 16)));
                    }
                    Console.WriteLine("DisConnect: " + dvd.DisConnect());
                }
            }
        }
    }
}
