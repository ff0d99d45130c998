// Stand-in for the students' VR headsets (DESIGN §6): simulates --count headsets HEADSET-1..n on loopback.
// Discovery (UDP, as the NetworkDiscovery stand-in): answers every request datagram on 127.0.0.1:<discovery-port>
// with one JSON answer a headset, and every 2 s asks the teacher on 127.0.0.1:<teacher-port>; a type=host answer
// gives the TCP serverPort, and forcedConnection the ids the teacher pulls in (all that --wait headsets follow).
// Console: slide <id> <slide-guid> <name> | battery <id> <n> | drop <id> | connect <id> | list | quit
// (<id> is the number or the full id). End of input keeps it running (started in the background). Under ./start.sh it reads
// commands from the pipe /tmp/obletro-headsets.in (echo 'drop 1' > /tmp/obletro-headsets.in) and takes its arguments from OBLETRO_HEADSETS.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace HeadsetStandIn
{
    internal static class Program
    {
        private static readonly List<SimulatedHeadset> headsets = new List<SimulatedHeadset>();

        private static int Main(string[] args)
        {
            int count = 3, discoveryPort = 18889, teacherPort = 18888;
            bool wait = false;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--count": count = int.Parse(args[++i]); break;
                        case "--wait": wait = true; break;
                        case "--discovery-port": discoveryPort = int.Parse(args[++i]); break;
                        case "--teacher-port": teacherPort = int.Parse(args[++i]); break;
                        default: throw new FormatException(args[i]);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine($"bad argument ({e.Message}); usage: Headset [--count 3] [--wait] [--discovery-port 18889] [--teacher-port 18888]");
                return 2;
            }

            for (int i = 1; i <= count; i++) headsets.Add(new SimulatedHeadset(i, wait));
            var answering = new UdpClient(new IPEndPoint(IPAddress.Loopback, discoveryPort));
            var asking = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            _ = Task.Run(() => AnswerRequests(answering));
            _ = Task.Run(() => ReadTeacherAnswers(asking));
            _ = Task.Run(() => AskTeacher(asking, new IPEndPoint(IPAddress.Loopback, teacherPort)));
            Console.WriteLine($"headsets {string.Join(", ", headsets.Select(h => h.Id))}: discovery on 127.0.0.1:{discoveryPort}, " +
                              $"asking 127.0.0.1:{teacherPort}" + (wait ? ", connecting only when forced" : ""));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!RunCommand(line.Trim())) return 0;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static bool RunCommand(string line)
        {
            var words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            SimulatedHeadset headset = null;
            if (words.Length > 1)
            {
                string id = words[1].ToUpperInvariant();
                headset = headsets.FirstOrDefault(h => h.Id == id || h.Number.ToString() == id);
            }
            switch (words[0])
            {
                case "quit":
                    foreach (var h in headsets) h.Drop(quitting: true);
                    return false;
                case "list":
                    foreach (var h in headsets) Console.WriteLine(h.Describe());
                    return true;
                case "slide" when headset != null && words.Length >= 3 && Guid.TryParse(words[2], out var slide):
                    headset.SetSlide(slide, words.Length > 3 ? words[3] : string.Empty);
                    return true;
                case "battery" when headset != null && words.Length == 3 && int.TryParse(words[2], out var battery):
                    headset.SetBattery(battery);
                    return true;
                case "drop" when headset != null:
                    headset.Drop();
                    return true;
                case "connect" when headset != null:
                    headset.WaitsForTeacher = false;
                    Console.WriteLine($"{headset.Id}: connects at the next discovery round");
                    return true;
                default:
                    Console.WriteLine("commands: slide <id> <slide-guid> <name> | battery <id> <n> | drop <id> | connect <id> | list | quit");
                    return true;
            }
        }

        // A request is any datagram; each headset answers it with its own datagram.
        private static async Task AnswerRequests(UdpClient socket)
        {
            while (true)
            {
                UdpReceiveResult request;
                try { request = await socket.ReceiveAsync(); }
                catch (SocketException) { continue; }
                foreach (var headset in headsets)
                {
                    var answer = headset.DiscoveryAnswer();
                    try { await socket.SendAsync(answer, answer.Length, request.RemoteEndPoint); }
                    catch (SocketException) { }
                }
            }
        }

        private static async Task AskTeacher(UdpClient socket, IPEndPoint teacher)
        {
            var request = Encoding.UTF8.GetBytes("discover");
            while (true)
            {
                try { await socket.SendAsync(request, request.Length, teacher); }
                catch (SocketException) { }
                await Task.Delay(2000);
            }
        }

        private static async Task ReadTeacherAnswers(UdpClient socket)
        {
            while (true)
            {
                Dictionary<string, string> pairs;
                try
                {
                    var answer = await socket.ReceiveAsync();
                    pairs = JsonSerializer.Deserialize<Dictionary<string, string>>(answer.Buffer);
                }
                catch (Exception e) when (e is SocketException || e is JsonException) { continue; }
                if (pairs == null || !pairs.TryGetValue("type", out var type) || type != "host"
                    || !pairs.TryGetValue("serverPort", out var portText) || !int.TryParse(portText, out int port)) continue;
                pairs.TryGetValue("forcedConnection", out var forced);
                // One at a time and in order, so the teacher registers (and pairs) them in headset order.
                foreach (var headset in headsets.Where(h => h.ShouldConnect(forced)))
                {
                    await headset.ConnectAsync(port);
                    await Task.Delay(200);
                }
            }
        }
    }
}
