// Stand-in for one student's VR headset (the headset app): its simulated state, its discovery answer and its TCP
// connection to the teacher's ClientsCommunicationService (ClientMessage out, HostMessage in, BinaryFormatter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json;
using System.Threading.Tasks;
using Obletro.DeviceCommunication.Data;

namespace HeadsetStandIn
{
    internal sealed class SimulatedHeadset
    {
        public const string Version = "1.0.0";
        private readonly object gate = new object();
        private TcpClient tcp;
        private bool connecting;
        private int battery;
        private readonly long totalSpace = 64000, availableSpace;
        private string student = string.Empty, teacher = string.Empty;
        private long lessonId = -1;
        private string lessonName;
        private Guid slideId;
        private string slideName;
        private bool paused;
        private double slideSeconds;     // time on the current slide before the clock last started
        private DateTime? clockStarted; // set while the lesson plays

        public SimulatedHeadset(int number, bool waitForTeacher)
        {
            Number = number;
            Id = "HEADSET-" + number;
            WaitsForTeacher = waitForTeacher;
            battery = Math.Max(5, 100 - 7 * (number - 1));
            availableSpace = 40000 - 1500 * (number - 1);
        }

        public int Number { get; }
        public string Id { get; }

        /// <summary>Connects only when the teacher's forcedConnection names it (--wait, and after every lost connection).</summary>
        public bool WaitsForTeacher { get; set; }

        public bool ShouldConnect(string forcedConnection)
        {
            lock (gate) return tcp == null && !connecting && (!WaitsForTeacher || Names(forcedConnection, Id));
        }

        // The teacher concatenates the forced ids without separator; HEADSET-1 must not match HEADSET-12.
        private static bool Names(string forced, string id)
        {
            for (int i = forced?.IndexOf(id, StringComparison.Ordinal) ?? -1; i >= 0; i = forced.IndexOf(id, i + 1, StringComparison.Ordinal))
            {
                int end = i + id.Length;
                if (end == forced.Length || !char.IsDigit(forced[end])) return true;
            }
            return false;
        }

        private string State =>
            tcp == null ? "Not connected"
            : lessonId >= 0 ? (paused ? "Paused" : "Playing")
            : student.Length == 0 ? "Waiting for student" : "Ready";

        private double SlideTime => slideSeconds + (clockStarted.HasValue ? (DateTime.UtcNow - clockStarted.Value).TotalSeconds : 0);

        /// <summary>The UTF-8 JSON discovery answer with the keys DiscoveredDevice reads.</summary>
        public byte[] DiscoveryAnswer()
        {
            lock (gate)
            {
                var c = CultureInfo.InvariantCulture;
                return JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string>
                {
                    ["type"] = "client",
                    ["id"] = Id,
                    ["applicationVersion"] = Version,
                    ["battery"] = battery.ToString(c),
                    ["availableSpace"] = availableSpace.ToString(c),
                    ["totalSpace"] = totalSpace.ToString(c),
                    ["assignedStudentName"] = student,
                    ["assignedTeacherName"] = teacher,
                    ["deviceState"] = State,
                    ["currentLessonId"] = lessonId.ToString(c),
                    ["currentLessonName"] = lessonName ?? string.Empty,
                    ["currentSlideId"] = slideId == Guid.Empty ? string.Empty : slideId.ToString(),
                    ["currentSlideName"] = slideName ?? string.Empty,
                    ["currentSlideTime"] = SlideTime.ToString("0.0", c),
                });
            }
        }

        public string Describe()
        {
            lock (gate)
                return $"{Id}: {State}, student=\"{student}\" teacher=\"{teacher}\" lesson={lessonId} \"{lessonName}\" " +
                       $"slide={(slideId == Guid.Empty ? "-" : slideId.ToString())} \"{slideName}\" time={SlideTime:0} battery={battery}%" +
                       (WaitsForTeacher && tcp == null ? " (waits for forcedConnection)" : "");
        }

        public void SetBattery(int value)
        {
            lock (gate) battery = Math.Clamp(value, 0, 100);
            Log($"battery {battery}%");
        }

        public void SetSlide(Guid id, string name)
        {
            lock (gate)
            {
                slideId = id;
                slideName = name;
                slideSeconds = 0;
                if (clockStarted.HasValue) clockStarted = DateTime.UtcNow;
            }
            Log($"slide {id} \"{name}\"" + (lessonId < 0 ? " (no lesson playing)" : ""));
        }

        /// <summary>Opens the TCP connection and registers, as the headset app does on finding its teacher.</summary>
        public async Task ConnectAsync(int port)
        {
            lock (gate) connecting = true;
            var client = new TcpClient(AddressFamily.InterNetwork);
            try
            {
                await client.ConnectAsync(IPAddress.Loopback, port);
                await client.GetStream().WriteAsync(Serialize(new ClientMessage(ClientMessageType.RegisterAttendance, Id)));
                lock (gate) tcp = client;
                Log($"connected to 127.0.0.1:{port}, sent RegisterAttendance");
                _ = Task.Run(() => ReadLoop(client));
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                client.Dispose();
                Log($"cannot connect to 127.0.0.1:{port}: {e.Message}");
            }
            finally
            {
                lock (gate) connecting = false;
            }
        }

        /// <summary>The headset leaves: closes its connection (the teacher sees ConnectionLost).</summary>
        public void Drop(bool quitting = false)
        {
            TcpClient client;
            lock (gate) client = tcp;
            if (client == null) { if (!quitting) Log("not connected"); return; }
            Closed(client, "dropped the connection");
            client.Close();
        }

        private static byte[] Serialize(ClientMessage message)
        {
            using var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, message);
            return stream.ToArray();
        }

        // The teacher writes each HostMessage as one bare BinaryFormatter graph (no length prefix), so messages are
        // taken off the front of the received bytes one graph at a time, as the teacher reads ours.
        private async Task ReadLoop(TcpClient client)
        {
            var received = new MemoryStream();
            var chunk = new byte[8192];
            try
            {
                var stream = client.GetStream();
                int n;
                while ((n = await stream.ReadAsync(chunk)) > 0)
                {
                    received.Write(chunk, 0, n);
                    while (TryTakeMessage(received, out var message)) Apply(message);
                }
                Closed(client, "connection closed by the teacher");
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Closed(client, "connection lost: " + e.Message);
            }
        }

        private static bool TryTakeMessage(MemoryStream received, out HostMessage message)
        {
            message = null;
            int length = (int) received.Length;
            if (length == 0) return false;
            var binder = new HostMessageBinder();
            using var graph = new MemoryStream(received.GetBuffer(), 0, length, false);
            object value;
            try
            {
                value = new BinaryFormatter { Binder = binder }.Deserialize(graph);
            }
            catch (Exception e) when (!binder.Refused && (e is SerializationException || e is EndOfStreamException) && length < (1 << 20))
            {
                return false; // incomplete: wait for more bytes
            }
            catch (SerializationException e)
            {
                throw new IOException("unreadable message: " + e.Message);
            }
            var rest = received.GetBuffer().AsSpan((int) graph.Position, length - (int) graph.Position).ToArray();
            received.SetLength(0);
            received.Write(rest);
            message = value as HostMessage ?? throw new IOException("not a HostMessage: " + value?.GetType());
            return true;
        }

        private void Apply(HostMessage m)
        {
            lock (gate)
            {
                switch (m.messageType)
                {
                    case HostMessage.MessageType.AssignStudent:
                        student = m.StudentName ?? string.Empty;
                        teacher = m.TeacherName ?? string.Empty;
                        break;
                    case HostMessage.MessageType.PlayLesson:
                        lessonId = m.LessonId;
                        lessonName = m.LessonName;
                        slideId = Guid.Empty; // the slide is reported by the `slide` console command
                        slideName = null;
                        slideSeconds = 0;
                        paused = false;
                        clockStarted = DateTime.UtcNow;
                        break;
                    case HostMessage.MessageType.PauseLesson when lessonId >= 0 && !paused:
                        slideSeconds = SlideTime;
                        clockStarted = null;
                        paused = true;
                        break;
                    case HostMessage.MessageType.ResumeLesson when lessonId >= 0 && paused:
                        clockStarted = DateTime.UtcNow;
                        paused = false;
                        break;
                    case HostMessage.MessageType.StopLesson:
                        StopLesson();
                        break;
                }
            }
            Log(m.messageType switch
            {
                HostMessage.MessageType.AssignStudent => $"AssignStudent student=\"{m.StudentName}\" teacher=\"{m.TeacherName}\"",
                HostMessage.MessageType.PlayLesson => $"PlayLesson lesson={m.LessonId} name=\"{m.LessonName}\"",
                _ => m.messageType.ToString()
            });
        }

        private void StopLesson()
        {
            lessonId = -1;
            lessonName = null;
            slideId = Guid.Empty;
            slideName = null;
            slideSeconds = 0;
            clockStarted = null;
            paused = false;
        }

        // A headset that lost its teacher forgets its pairing and lesson, and reconnects only when the teacher forces
        // it (DeviceActions/DiscoveredDevicesList) or the `connect` command says so: otherwise a drop or the teacher's
        // Disconnect would be undone by the next discovery round.
        private void Closed(TcpClient client, string why)
        {
            lock (gate)
            {
                if (tcp != client) return;
                tcp = null;
                student = teacher = string.Empty;
                StopLesson();
                WaitsForTeacher = true;
            }
            Log(why);
        }

        private void Log(string text) => Console.WriteLine($"{Id}: {text}");

        /// <summary>Accepts only the project's own types (HostMessage and its enum); the rest is refused.</summary>
        private sealed class HostMessageBinder : SerializationBinder
        {
            public bool Refused { get; private set; }

            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType($"{typeName}, {assemblyName}");
                if (type != null && type.Assembly == typeof(HostMessage).Assembly) return type;
                Refused = true;
                throw new SerializationException($"Type {typeName} is not allowed");
            }
        }
    }
}
