/*
 * Tests the student–device pairing, the group rules and the client command manager against the
 * services that the app's scene container resolves, without logging in, so outgoing host messages
 * pile up in the communication service's private send queue. The constructor takes the
 * repositories and that queue through the container and reflection. Sent drains the queue between
 * steps, so each assertion sees only the messages caused since the previous call. Pairs,
 * GroupSizes and GroupAt turn repository state into small values to compare. Each test builds its
 * own App and disposes it, and the "Engine" collection keeps xUnit from running these tests in
 * parallel with others in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Obletro.Dashboard.CreateGroups;
using Obletro.Dashboard.StartLessons;
using Obletro.Data.Api.Model;
using Obletro.DeviceCommunication;
using Obletro.DeviceCommunication.Data;
using Obletro.StudentDeviceManagement;
using Obletro.Tests.Support;
using Xunit;

namespace Obletro.Tests
{
    /// <summary>The repositories and the command manager as the scene's container made them (not logged in: messages stay queued).</summary>
    [Collection("Engine")]
    public class DevicesRulesTests : IDisposable
    {
        /// <summary>
        /// Built per test instance and torn down in Dispose, so no repository state is carried from
        /// one test to the next.
        /// </summary>
        readonly App app = new App();
        readonly StudentDevicesRepository students;
        readonly GroupsRepository groups;
        /// <summary>
        /// The service's own queue object, reached by reference, so clearing it here also empties
        /// what the service would later send.
        /// </summary>
        readonly Queue<(string deviceId, HostMessage message)> queue;
        /// <summary>
        /// Shared fixed students with ids 1, 2 and 3; tests pass their ids to the repositories and
        /// compare message texts by their names.
        /// </summary>
        static readonly Student Anna = new Student { Id = 1, Name = "Anna" }, Bram = new Student { Id = 2, Name = "Bram" }, Chloe = new Student { Id = 3, Name = "Chloe" };

        public DevicesRulesTests()
        {
            students = T<StudentDevicesRepository>();
            groups = T<GroupsRepository>();
            // Reads the private "sendingMessages" field by name, so renaming or retyping that
            // field in the service breaks every test here when the class is constructed.
            queue = (Queue<(string, HostMessage)>)typeof(ClientsCommunicationService)
                .GetField("sendingMessages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(T<ClientsCommunicationService>());
        }

        /// <summary>
        /// Generic resolve helper named T; every service in these tests comes from the scene
        /// context's container.
        /// </summary>
        T T<T>() => app.Scene.Context.Container.Resolve<T>();

        public void Dispose() => app.Dispose();

        /// <summary>The messages sent since the last call, as "device kind student".</summary>
        string[] Sent()
        {
            // Each entry reads "deviceId messageType studentName"; a null or empty name leaves a
            // trailing space, which Trim removes, so an unassigning message reads "H1
            // AssignStudent".
            var sent = queue.Select(m => $"{m.deviceId} {m.message.messageType} {m.message.StudentName}".Trim()).ToArray();
            // Clearing makes Sent consume what it returns: a second call with no new sends gives
            // an empty array, which the last assertion of the first test relies on.
            queue.Clear();
            return sent;
        }

        /// <summary>
        /// Pairs in repository order as name-deviceId joined by commas, or an empty string when
        /// nothing is paired.
        /// </summary>
        string Pairs() => string.Join(",", students.StudentAndDevices.Select(p => p.Student.Name + "-" + p.ConnectedDevice.Id));

        /// <summary>
        /// Sizes ordered by group Index, so position 0 is group 1; indexes shift when a group is
        /// removed, as the second test checks.
        /// </summary>
        int[] GroupSizes() => groups.Groups.OrderBy(g => g.Index).Select(g => g.Students.Count()).ToArray();

        /// <summary>
        /// Single throws when no group or more than one group has that index, which turns a wrong
        /// index into a failure.
        /// </summary>
        Group GroupAt(int index) => groups.Groups.Single(g => g.Index == index);

        [Fact]
        public void StudentsAndDevicesPairInOrderReassignAndPartOnRemoval()
        {
            // Devices take the waiting students in order; adding H1 again changes no pair and
            // sends nothing more.
            students.AddStudents(new[] { Anna, Bram, Chloe });
            students.AddDevice("H1");
            students.AddDevice("H2");
            students.AddDevice("H1");
            Assert.Equal("Anna-H1,Bram-H2", Pairs());
            // Each pairing sends two AssignStudent messages to the device: first one with no
            // student, then one naming the student.
            Assert.Equal(new[] { "H1 AssignStudent", "H1 AssignStudent Anna", "H2 AssignStudent", "H2 AssignStudent Bram" }, Sent());

            students.AddDevice("H3");
            Sent();
            // H3 had taken the third student; moving that student onto H1 sends an empty
            // assignment to H3 and leaves H1's former student waiting, and the new pair goes to
            // the end of the list.
            students.AssignDeviceToStudent("H1", Chloe.Id);
            Assert.Equal(new[] { "H3 AssignStudent", "H1 AssignStudent Chloe" }, Sent());
            Assert.Equal("Bram-H2,Chloe-H1", Pairs());
            Assert.Equal(new[] { Anna }, students.StudentsWaitingOnDevices);
            Assert.Equal("H3", students.DevicesWaitingOnStudent.Single().Id);
            // Division pairs the waiting student with the waiting device and appends that pair.
            students.DivideDevicesOverStudents();
            Assert.Equal("Bram-H2,Chloe-H1,Anna-H3", Pairs());

            students.RemoveStudent(Bram.Id);
            // The first message comes from the division, because Sent was not called after it; the
            // second clears H2 once its student is removed.
            Assert.Equal(new[] { "H3 AssignStudent Anna", "H2 AssignStudent" }, Sent());
            // Removing a device leaves its student waiting and sends nothing, and that student is
            // not paired with the waiting H2 on its own.
            students.RemoveDevice("H1");
            Assert.Equal("Anna-H3", Pairs());
            Assert.Equal(new[] { Chloe }, students.StudentsWaitingOnDevices);
            Assert.Equal("H2", students.DevicesWaitingOnStudent.Single().Id);
            Assert.Empty(Sent());
        }

        [Fact]
        public void EveryStudentIsInOneGroupAndRemovedGroupsGiveThemBackToGroupOne()
        {
            students.AddStudents(new[] { Anna, Bram, Chloe });
            // New students all start in group 1.
            Assert.Equal(new[] { 3 }, GroupSizes());
            groups.AddGroup();
            groups.AddGroup();
            // Adding students to another group takes them out of group 1.
            groups.AddStudents(GroupAt(2).Id, new[] { Anna.Id, Bram.Id });
            groups.AddStudents(GroupAt(3).Id, new[] { Bram.Id });
            // The second student moved from group 2 to group 3, so each student still counts in
            // exactly one group.
            Assert.Equal(new[] { 1, 1, 1 }, GroupSizes());
            // Removing a student from a group hands it back to group 1.
            groups.RemoveStudent(GroupAt(3).Id, new[] { Bram.Id });
            Assert.True(GroupAt(1).Contains(Bram.Id));

            // Kept by reference to show that its Index is renumbered when an earlier group goes.
            var third = GroupAt(3);
            groups.AddStudents(third.Id, new[] { Chloe.Id });
            // Group 2's remaining student returns to group 1, giving sizes 2 and 1, and old group
            // 3 becomes group 2.
            Assert.True(groups.TryRemoveGroup(GroupAt(2).Id));
            Assert.Equal(2, third.Index);
            Assert.Equal(new[] { 2, 1 }, GroupSizes());
            // Group 1 cannot be removed.
            Assert.False(groups.TryRemoveGroup(GroupAt(1).Id));

            // Removing a student from the devices repository also takes it out of its group.
            students.RemoveStudent(Chloe.Id);
            Assert.Equal(new[] { 2, 0 }, GroupSizes());
        }

        [Fact]
        public void GroupCommandsRememberLessonAndPauseAndJoinersGetThemOrAStop()
        {
            // Setup: the first two students get H1 and H2, the third waits without a device, and
            // the second student is in group 2, so group 1 holds the first and third.
            var commands = T<ClientCommandManager>();
            var lesson = new Video360ListResponse { Id = 7, Title = "Les" };
            students.AddStudents(new[] { Anna, Bram, Chloe });
            students.AddDevice("H1");
            students.AddDevice("H2");
            groups.AddGroup();
            groups.AddStudents(GroupAt(2).Id, new[] { Bram.Id });
            Sent();

            commands.SendPlayLessonCommand(lesson, GroupAt(1));
            commands.SendPauseLessonCommand(GroupAt(1));
            // Only H1 receives the commands, because the third student in group 1 has no device.
            Assert.Equal(new[] { "H1 PlayLesson", "H1 PauseLesson" }, Sent());
            // The lesson and the pause state are remembered per group index; group 2 has none.
            Assert.True(commands.TryGetLastGroupLesson(1, out var last) && last == lesson);
            Assert.True(commands.TryGetLastGroupPaused(1, out var paused) && paused);
            Assert.False(commands.TryGetLastGroupLesson(2, out _));

            groups.AddStudents(GroupAt(1).Id, new[] { Bram.Id });
            // A student joining a playing, paused group gets the lesson on its device, and the
            // pause is sent again to every device in the group.
            Assert.Equal(new[] { "H2 PlayLesson", "H1 PauseLesson", "H2 PauseLesson" }, Sent());
            groups.AddStudents(GroupAt(2).Id, new[] { Anna.Id });
            // Moving into a group with no remembered lesson sends a stop to that student's device.
            Assert.Equal(new[] { "H1 StopLesson" }, Sent());

            // Playing for a list of student ids records no lesson for their group.
            commands.SendPlayLessonCommand(lesson, new[] { Anna.Id });
            Assert.False(commands.TryGetLastGroupLesson(2, out _));
            commands.SendStopCommand(GroupAt(1));
            // A stop clears both the remembered lesson and the pause state of the group.
            Assert.False(commands.TryGetLastGroupLesson(1, out _) || commands.TryGetLastGroupPaused(1, out _));
        }

        [Fact]
        public void BinderTakesTheMessageTypesOnly()
        {
            // Builds the service's private nested binder by reflection.
            var binder = (SerializationBinder)Activator.CreateInstance(typeof(ClientsCommunicationService).GetNestedType("ClientMessageBinder", BindingFlags.NonPublic));
            // Binds by assembly name and full type name, as a deserializer would ask for them.
            Type Bind(Type type) => binder.BindToType(type.Assembly.FullName, type.FullName);

            Assert.Equal(typeof(ClientMessage), Bind(typeof(ClientMessage)));
            Assert.Equal(typeof(ClientMessageType), Bind(typeof(ClientMessageType)));
            // Other types, including the host message type, generic lists and a delegate type, are
            // refused with a SerializationException.
            foreach (var refused in new[] { typeof(StudentDevicesRepository), typeof(HostMessage), typeof(List<string>), typeof(System.IO.FileInfo), typeof(List<System.IO.FileInfo>), typeof(Action) })
                Assert.Throws<SerializationException>(() => Bind(refused));
        }

        [Fact]
        public void SendingGoesOnAfterASendToADroppedDeviceFails()
        {
            var service = T<ClientsCommunicationService>();
            // The service's private connected-clients table; a client placed there becomes the
            // send target for its device id.
            var clients = (Dictionary<string, Unclassified.Net.AsyncTcpClient>)typeof(ClientsCommunicationService)
                .GetField("connectedClients", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
            clients["H1"] = new Unclassified.Net.AsyncTcpClient(); // its connection is gone: a send throws
            // Two messages are queued for the broken client, so the loop must get past the first
            // failure to empty the queue.
            service.SendToDevice("H1", HostMessage.CreatePauseLesson());
            service.SendToDevice("H1", HostMessage.CreateStopLesson());
            // Starts the private send loop by reflection; the assertion then runs the app for up
            // to 3 seconds until the queue is empty.
            typeof(ClientsCommunicationService).GetMethod("UpdateLoop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
            Assert.True(app.RunUntil(() => queue.Count == 0, 3), "the update loop ended at the failed send");
        }
    }
}
