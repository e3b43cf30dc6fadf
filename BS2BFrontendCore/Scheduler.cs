using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace BS2BFrontendCore
{
    /// <summary>
    /// Holds the queue and the settings, keeps the settings in the config file, and runs the
    /// queue's tasks, several at once.
    /// </summary>
    public class Scheduler
    {
        public enum SchedulerState
        {
            NotRunning,
            Running,
            /// <summary>A stop was asked for, and running tasks are ending.</summary>
            Stopping
        }

        public enum StopType
        {
            /// <summary>The running programs are ended and their tasks cancelled.</summary>
            Now,
            /// <summary>Running tasks finish, and no new one starts.</summary>
            WithTheEndOfCurrent
        }

        private readonly List<Task> tasks = new List<Task>();
        private readonly string configFile;
        private readonly object sync = new object();
        private bool writingPaused;
        private CancellationTokenSource cancellation;
        private System.Threading.Tasks.Task run = System.Threading.Tasks.Task.FromResult(true);

        /// <summary>
        /// Raised on each change of State, also from worker threads.
        /// </summary>
        public event Action<Scheduler> OnStatusChanged;

        /// <summary>
        /// Keeps the settings in the user's application-data folder.
        /// </summary>
        public Scheduler()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BS2BFrontend", "settings.cfg"))
        {
        }

        /// <summary>
        /// Reads the settings from the config file, if there is one, and writes each change of
        /// them there.
        /// </summary>
        public Scheduler(string configFile)
        {
            this.configFile = configFile;
            this.Tasks = new TaskCollection(this.tasks);
            this.Settings = new Settings();

            if (File.Exists(configFile))
                this.Settings.Read(File.ReadAllLines(configFile));

            this.Settings.Changed += () =>
            {
                if (!this.writingPaused)
                    this.FlushSettingsToConfig();
            };
        }

        #region Properties

        public SchedulerState State { get; private set; }

        public TaskCollection Tasks { get; private set; }

        public Settings Settings { get; private set; }

        #endregion

        #region Queue

        /// <summary>
        /// Appends the task. No task event is raised here: the main window subscribes before
        /// and adds its own item only after this call.
        /// </summary>
        public void AddNewTask(Task task)
        {
            this.tasks.Add(task);
        }

        public void RemoveTask(Task task)
        {
            this.tasks.Remove(task);
        }

        public void RemoveAllTasks()
        {
            this.tasks.Clear();
        }

        #endregion

        #region Config

        /// <summary>
        /// Lets many settings change with one write of the config at the end.
        /// </summary>
        public void PauseWritingSettingToTheConfig()
        {
            this.writingPaused = true;
        }

        public void ResumeWritingSettingToTheConfig()
        {
            this.writingPaused = false;
        }

        public void FlushSettingsToConfig()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.configFile)));
            File.WriteAllLines(this.configFile, this.Settings.ToConfigLines());
        }

        #endregion

        #region Processing

        /// <summary>
        /// Returns at once. The unfinished tasks run in queue order, at most MaxTasksAtOnce at a
        /// time; the returned task ends when the scheduler is back to NotRunning.
        /// </summary>
        public System.Threading.Tasks.Task StartProcessingAsync()
        {
            lock (this.sync)
            {
                if (this.State != SchedulerState.NotRunning)
                    return this.run;

                this.cancellation = new CancellationTokenSource();
                var queue = this.tasks.Where(task => task.State != TaskState.Finished).ToList();

                this.SetState(SchedulerState.Running);
                var token = this.cancellation.Token;
                this.run = System.Threading.Tasks.Task.Run(() => this.RunQueue(queue, token));

                return this.run;
            }
        }

        /// <summary>
        /// Returns at once; the returned task ends when the scheduler is back to NotRunning.
        /// </summary>
        public System.Threading.Tasks.Task StopProcessingAsync(StopType type)
        {
            lock (this.sync)
            {
                if (this.State == SchedulerState.NotRunning)
                    return this.run;

                this.SetState(SchedulerState.Stopping);

                if (type == StopType.Now)
                    this.cancellation.Cancel();

                return this.run;
            }
        }

        private void RunQueue(List<Task> queue, CancellationToken token)
        {
            var running = new List<System.Threading.Tasks.Task>();

            try
            {
                using (var slots = new SemaphoreSlim(Math.Max(1, this.Settings.MaxTasksAtOnce)))
                {
                    foreach (var task in queue)
                    {
                        slots.Wait();

                        // Under the lock, so a stop either comes before this task starts or
                        // sees it running.
                        lock (this.sync)
                        {
                            if (this.State != SchedulerState.Running)
                                break;

                            running.Add(System.Threading.Tasks.Task.Run(() =>
                            {
                                try
                                {
                                    task.Process(token);
                                }
                                finally
                                {
                                    slots.Release();
                                }
                            }));
                        }
                    }

                    System.Threading.Tasks.Task.WaitAll(running.ToArray());
                }
            }
            finally
            {
                lock (this.sync)
                    this.SetState(SchedulerState.NotRunning);
            }
        }

        private void SetState(SchedulerState state)
        {
            if (this.State == state)
                return;

            this.State = state;
            this.OnStatusChanged?.Invoke(this);
        }

        #endregion
    }
}
