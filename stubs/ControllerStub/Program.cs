// Stand-in for the keyboard controller, not the device: it speaks just enough of its line protocol
// on 127.0.0.1:25 for the program to connect and run its jobs without the hardware. Commands
// arrive as text ending in "\0\n"; each is answered with the command and "done".
// Start argument: the firmware version to report (5.25 when none is given).
using System.Net;
using System.Net.Sockets;
using System.Text;

string firmware = args.Length > 0 ? args[0] : "5.25";
TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
listener.Start();
Console.WriteLine("Controller stand-in on 127.0.0.1:25, firmware " + firmware);

while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    using NetworkStream stream = client.GetStream();
    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
    StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true };
    Console.WriteLine("connected");
    try
    {
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            string command = line.Trim('\0', '\r');
            if (command == "")
            {
                continue;
            }
            Console.WriteLine("> " + command);

            if (command == "g$")
            {
                // The banner that TcpDataParser reads the firmware version from.
                writer.Write("Espressivo_" + firmware + ">");
                continue;
            }
            if (command == "rm")
            {
                // A restarting controller drops the connection.
                writer.Write("reset master done\r\n");
                break;
            }

            string reply = command + "\r\n";
            if (command.Length > 2 && command.StartsWith("sc") && char.IsDigit(command[2]))
            {
                reply += "CONFIG" + command.Substring(2) + ".TXT written\r\n";
            }
            writer.Write(reply + "done\r\n");
            if (command == "q")
            {
                break;
            }
        }
    }
    catch (IOException)
    {
    }
    Console.WriteLine("disconnected");
}
