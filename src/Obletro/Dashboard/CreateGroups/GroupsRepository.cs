/*
 * Owns all groups, keyed by Guid. The group with Index 1 is the default pool: the constructor
 * creates it, TryRemoveGroup refuses it, new students join it, and students leaving another group
 * return to it. Every add first removes the students from all groups, so each student sits in at
 * most one group. Students who join a group are sent that group's last lesson, with its pause
 * state, or a stop command if it has none. Indices are renumbered to 1..n after each add or
 * remove.
 */
using Obletro.Dashboard.StartLessons;
using Obletro.StudentDeviceManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Obletro.Dashboard.CreateGroups
{
    public class GroupsRepository
    {
        public event Action ListChanged;

        public IEnumerable<Group> Groups => groups.Values;

        private readonly Dictionary<Guid, Group> groups = new Dictionary<Guid, Group>();
        private readonly StudentDevicesRepository studentDevicesRepository;
        private readonly ClientCommandManager commandManager;

        /// <summary>
        /// First throws if no group has Index 1; the constructor and TryRemoveGroup keep one
        /// present.
        /// </summary>
        private Guid firstGroup => groups.Values.First(v => v.Index == 1).Id;

        /// <summary>
        /// Snapshot of the previous student list, used to find students who arrived or left.
        /// </summary>
        private IEnumerable<Student> lastStudentList = Array.Empty<Student>();

        [Inject]
        public GroupsRepository(StudentDevicesRepository studentDevicesRepository, ClientCommandManager commandManager)
        {
            this.studentDevicesRepository = studentDevicesRepository;
            this.commandManager = commandManager;
            // The first group is created before subscribing, so firstGroup resolves when the first
            // student event arrives.
            AddGroup();
            this.studentDevicesRepository.StudentsListChanged += OnStudentsListChanged;
        }

        public void AddGroup()
        {
            var added = new Group()
            {
                Index = groups.Count + 1
            };
            groups[added.Id] = added;
            UpdateIndex();
            ListChanged?.Invoke();
        }

        public bool TryRemoveGroup(Guid id)
        {
            if(groups.TryGetValue(id, out var group))
            {
                if(group.Index == 1)
                {
                    return false;
                }

                // The members are moved to group 1 before the group is deleted, which also sends
                // them group 1's lesson commands.
                AddStudents(firstGroup, group.Students.ToArray());
                groups.Remove(id);
                UpdateIndex();
                ListChanged?.Invoke();
                return true;
            }

            return false;
        }

        public void AddStudents(Guid id, IEnumerable<long> studentIds)
        {
            if (groups.TryGetValue(id, out var group))
            {
                // studentIds is enumerated several times, so a lazy query is evaluated again at
                // each pass.
                RemoveStudentFromGroups(studentIds);
                group.AddStudents(studentIds);

                if(commandManager.TryGetLastGroupLesson(group.Index, out var lesson))
                {
                    commandManager.SendPlayLessonCommand(lesson, studentIds);

                    // Only a stored paused value of true pauses; otherwise the group is resumed.
                    if (commandManager.TryGetLastGroupPaused(group.Index, out var paused) && paused)
                    {
                        commandManager.SendPauseLessonCommand(group);
                    }
                    else
                    {
                        commandManager.SendResumeLessonCommand(group);
                    }
                } 
                else
                {
                    commandManager.SendStopCommand(studentIds);
                }
                
                ListChanged?.Invoke();
            }
            else
            {
                Debug.Log("Group not found");
            }

        }

        public void RemoveStudent(Guid id, IEnumerable<long> studentIds)
        {
            if (groups.TryGetValue(id, out var group))
            {
                group.RemoveStudents(studentIds);
                // Removed students go straight back into group 1. When id is group 1 itself, they
                // are added back to it.
                AddStudents(firstGroup, studentIds.ToArray());
                ListChanged?.Invoke();
            }
        }

        private void OnStudentsListChanged()
        {
            // Students present now but not in the snapshot join group 1; students in the snapshot
            // but gone now leave every group.
            var added = studentDevicesRepository.AllStudents.Except(lastStudentList).Select(s => s.Id);
            AddStudents(firstGroup, added);

            var removed = lastStudentList.Except(studentDevicesRepository.AllStudents).Select(s => s.Id);

            RemoveStudentFromGroups(removed);

            // Stores a copy, so the next diff compares against the list as it stands here.
            lastStudentList = studentDevicesRepository.AllStudents.ToArray();
        }

        private void RemoveStudentFromGroups(IEnumerable<long> ids)
        {
            foreach (var group in groups.Values)
            {
                group.RemoveStudents(ids);
                // This is raised once per group, so listeners may rebuild several times in one
                // call.
                ListChanged?.Invoke();
            }
        }

        /// <summary>
        /// Renumbers in the current order to close gaps: removing group 2 from 1, 2, 3 leaves 1, 3,
        /// which becomes 1, 2.
        /// </summary>
        private void UpdateIndex()
        {
            int index = 0;
            foreach (var group in groups.Values.OrderBy(g => g.Index))
            {
                index++;
                group.Index = index;
            }
        }
    }
}
