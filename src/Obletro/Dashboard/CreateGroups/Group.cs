/*
 * A group of student ids with a fixed Guid and a 1-based Index that GroupsRepository renumbers.
 * Adding skips ids already present and removing skips absent ones, but both always raise
 * StudentListChanged, even when nothing changed.
 */
using System;
using System.Collections.Generic;

namespace Obletro.Dashboard.CreateGroups
{
    public class Group
    {
        public event Action StudentListChanged;

        public Guid Id { get; } = Guid.NewGuid();
        public int Index { get; set; }
        /// <summary>
        /// This exposes the live list, so callers that change the group while enumerating it need a
        /// copy first.
        /// </summary>
        public IEnumerable<long> Students => students;

        private readonly List<long> students = new List<long>();

        public void AddStudents(IEnumerable<long> studentIds)
        {

            foreach (var studentId in studentIds)
            {
                if (!students.Contains(studentId))
                {
                    students.Add(studentId);
                }
            }
            StudentListChanged?.Invoke();
        }

        public void RemoveStudents(IEnumerable<long> studentIds)
        {

            foreach (var studentId in studentIds)
            {
                if (students.Contains(studentId))
                {
                    students.Remove(studentId);
                }
            }
            StudentListChanged?.Invoke();
        }

        public bool Contains(long studentId)
        {
            return students.Contains(studentId);
        }
    }
}
