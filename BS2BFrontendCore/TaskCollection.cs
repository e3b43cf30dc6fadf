using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BS2BFrontendCore
{
    /// <summary>
    /// The scheduler's queue, in its order. It is read-only outside; the scheduler changes the
    /// list behind it.
    /// </summary>
    public class TaskCollection : ReadOnlyCollection<Task>
    {
        internal TaskCollection(IList<Task> tasks)
            : base(tasks)
        {
        }

        /// <summary>
        /// Null when no task has this ID.
        /// </summary>
        public Task GetTaskByID(Guid id)
        {
            int index = this.IndexOf(id);
            return index < 0 ? null : this[index];
        }

        public int IndexOf(Guid id)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].ID == id)
                    return i;

            return -1;
        }
    }
}
