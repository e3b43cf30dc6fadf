/*
 * Shows one core task as a row of the queue. The constructor copies the task's ID, works out the
 * first status text from its state, and builds Name from its source and output path. The brushes,
 * Progress and Visibility read the task's state afresh on each get, so the row only changes on
 * screen when PropertyChanged is raised for them. The owner must therefore set Status after every
 * state change. UpdateOutputPath has to be called again whenever the task's settings may have
 * moved its output, as TaskCustomSettings does after saving.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;

using BS2BFrontendCore;

namespace WPFGUI
{
    /// <summary>
    /// A row of the main window's queue: what it shows of a scheduler task. Its colours, progress
    /// and progress bar follow the task's state, and are refreshed with its Status.
    /// </summary>
    public class GuiTask : INotifyPropertyChanged
    {
        /// <summary>
        /// The core task itself, held so the state-driven getters and the Failed message always
        /// read its current values.
        /// </summary>
        private readonly BS2BFrontendCore.Task task;
        private string name;
        private string status;
        private int numberInQueue;
        private bool selected;
        /// <summary>
        /// Starts true, so a new row counts as using the scheduler's settings until something sets
        /// it false.
        /// </summary>
        private bool defaultSettings = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public GuiTask(BS2BFrontendCore.Task task, int numberInQueue)
        {
            // Must be assigned before GetUIStatusOfTask runs below, since the Failed case reads
            // this.task.
            this.task = task;
            this.ID = task.ID;
            this.numberInQueue = numberInQueue;
            this.status = this.GetUIStatusOfTask(task.State);
            // Builds the initial Name. Nobody can be subscribed yet, so the null check in
            // RaisePropertyChanged is what keeps this call harmless.
            this.UpdateOutputPath(task);
        }

        #region Properties

        /// <summary>
        /// Copied once, so the row can find its task later through the scheduler's GetTaskByID.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// The source's name and where its output goes.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        public int NumberInQueue
        {
            get { return this.numberInQueue; }
            set
            {
                this.numberInQueue = value;
                this.RaisePropertyChanged("NumberInQueue");
            }
        }

        /// <summary>
        /// Bound two-way to the row's IsSelected.
        /// </summary>
        public bool Selected
        {
            get { return this.selected; }
            set
            {
                this.selected = value;
                this.RaisePropertyChanged("Selected");
                // SelectedBackground is derived from selected and has no setter of its own, so it
                // must be announced here or the highlight would lag behind.
                this.RaisePropertyChanged("SelectedBackground");
            }
        }

        /// <summary>
        /// False while the task has settings of its own.
        /// </summary>
        public bool DefaultSettings
        {
            get { return this.defaultSettings; }
            set
            {
                this.defaultSettings = value;
                this.RaisePropertyChanged("DefaultSettings");
            }
        }

        /// <summary>
        /// Setting it refreshes every binding, so the colours and the progress bar show the
        /// task's state with it.
        /// </summary>
        public string Status
        {
            get { return this.status; }
            set
            {
                this.status = value;
                // An empty property name tells WPF that every property changed, so Background,
                // BorderBrush, Progress and Visibility re-read the task's state along with the
                // text.
                this.RaisePropertyChanged(string.Empty);
            }
        }

        public Brush SelectedBackground
        {
            get { return this.selected ? Brushes.RoyalBlue : Brushes.Transparent; }
        }

        public Brush Background
        {
            get
            {
                // For example, Encoding gives LightYellow, and Waiting or any state not listed
                // falls to White.
                switch (this.task.State)
                {
                    case TaskState.Preparing:
                    case TaskState.Processing:
                    case TaskState.Encoding:
                        return Brushes.LightYellow;
                    case TaskState.Finished:
                        return Brushes.Honeydew;
                    case TaskState.Failed:
                        return Brushes.MistyRose;
                    case TaskState.Cancelled:
                        return Brushes.WhiteSmoke;
                    default:
                        return Brushes.White;
                }
            }
        }

        public Brush BorderBrush
        {
            get { return this.task.State == TaskState.Failed ? Brushes.IndianRed : Brushes.Silver; }
        }

        /// <summary>
        /// The steps done: decoding, crossfeeding and encoding.
        /// </summary>
        public int Progress
        {
            get
            {
                // The count is of steps completed, not started. Preparing gives 0 because decoding
                // is not done yet, and Finished gives 3, which equals ProgressBarMaximum and fills
                // the bar. Failed and Cancelled also give 0.
                switch (this.task.State)
                {
                    case TaskState.Processing:
                        return 1;
                    case TaskState.Encoding:
                        return 2;
                    case TaskState.Finished:
                        return 3;
                    default:
                        return 0;
                }
            }
        }

        public int ProgressBarMinimum
        {
            get { return 0; }
        }

        public int ProgressBarMaximum
        {
            get { return 3; }
        }

        /// <summary>
        /// The progress bar is shown while the task runs: the states from Preparing to Encoding.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                var state = this.task.State;
                // The range test depends on the declared order of TaskState. Any state declared
                // between Preparing and Encoding would show the bar as well.
                return state >= TaskState.Preparing && state <= TaskState.Encoding ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        /// <summary>
        /// The Failed text takes its message from this row's task, not from anything tied to the
        /// state argument.
        /// </summary>
        public string GetUIStatusOfTask(TaskState state)
        {
            switch (state)
            {
                case TaskState.Preparing:
                    return "Preparing (decoding)";
                case TaskState.Processing:
                    return "Processing (crossfeeding)";
                case TaskState.Encoding:
                    return "Encoding";
                case TaskState.Finished:
                    return "Finished";
                case TaskState.Failed:
                    return "Failed: " + this.task.ErrorMessage;
                case TaskState.Cancelled:
                    return "Cancelled";
                default:
                    return "Waiting";
            }
        }

        public void UpdateOutputPath(BS2BFrontendCore.Task task)
        {
            // For example, source C:\in\song.wav with output C:\in\song.mp3 gives "song.wav  →
            // C:\in\song.mp3". Only the source is cut to its file name; the output path is shown
            // in full.
            this.name = Path.GetFileName(task.FileName) + "  \u2192  " + task.OutputPath;
            this.RaisePropertyChanged("Name");
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a handler removed after the null check
            // cannot cause a null call.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
