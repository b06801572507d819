// Stand-in for the RLY-8 relay board (eight relays on the network): listens on 127.0.0.1 at the
// port it is given and answers one JSON message a connection. {"get":"relayStatus"} answers the
// eight states; {"relayN":"on"|"off",...} sets those relays and answers the states.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RelayBoard
{
    static class Program
    {
        static readonly string[] States = Enumerable.Repeat("off", 8).ToArray();

        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine("usage: RelayBoard.exe PORT");
                return 2;
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("RLY-8 stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var buffer = new byte[1024];
                    int read = stream.Read(buffer, 0, buffer.Length);
                    var answer = Answer(Encoding.ASCII.GetString(buffer, 0, read));
                    Console.WriteLine("<< " + Encoding.ASCII.GetString(buffer, 0, read) + Environment.NewLine + ">> " + answer);
                    var bytes = Encoding.ASCII.GetBytes(answer);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        static string Answer(string message)
        {
            JObject command;
            try
            {
                command = JObject.Parse(message);
            }
            catch (Exception ex)
            {
                return new JObject { ["error"] = "invalid command: " + ex.Message }.ToString(Newtonsoft.Json.Formatting.None);
            }

            foreach (var property in command.Properties())
            {
                int relay;
                var value = ((string)property.Value ?? string.Empty).ToLowerInvariant();
                if (property.Name.StartsWith("relay") && int.TryParse(property.Name.Substring(5), out relay) && relay >= 1 && relay <= 8 && (value == "on" || value == "off"))
                    States[relay - 1] = value;
            }

            var status = new JObject();
            for (int i = 0; i < 8; i++)
                status["relay" + (i + 1)] = States[i];
            return status.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
