using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.IO;

using BS2BFrontendCore;

namespace WPFGUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        protected Scheduler sc;
        private string lastSelectedDir;


        /// <summary>
        /// The buttons bind to this. The click handlers check it as well, because they can also be
        /// reached by keys, drag and drop and the context menu.
        /// </summary>
        public static readonly DependencyProperty IsNotRunningProperty = 
            DependencyProperty.Register("IsNotRunning", typeof(bool), typeof(MainWindow));

        public bool IsNotRunning
        {
            get { return (bool)GetValue(IsNotRunningProperty); }
            set { SetValue(IsNotRunningProperty, value); }
        }

        private ObservableCollection<GuiTask> GuiTasks;


        

        /// <summary>
        /// MainWindow's Constructor. Creates an instance of Scheduler and does some preparations to work with it.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();


            // A registered bool property defaults to false, so without this line the Start and add
            // buttons would start disabled.
            this.IsNotRunning = true;

                  
            this.sc = new Scheduler();
            this.sc.OnStatusChanged += this.sc_OnStatusChanged;
             


            this.GuiTasks = new ObservableCollection<GuiTask>();

            this.DataContext  = this;
            this.lbTasks.ItemsSource = this.GuiTasks;

            // To delete tasks with 'Del' key. Visit this topic to know how it works:
            // http://stackoverflow.com/questions/3555631/how-can-i-delete-the-selected-item-in-a-data-bound-listbox-for-silverlight
            this.lbTasks.AddHandler(CommandManager.CanExecuteEvent,
                new CanExecuteRoutedEventHandler(
                    (object source, CanExecuteRoutedEventArgs e) =>
                    {
                        var command = e.Command as RoutedCommand;

                        // Removal runs from the CanExecute query for Delete. The handler is
                        // registered with handledEventsToo set, so it still runs when the list box
                        // has already handled the query.
                        if (command != null && command.Name == "Delete")
                            this.bRemoveFile_Click(null, null);
                    }
                ), true);
        }


        /// <summary>
        /// The scheduler may raise this off the UI thread, so the update is marshalled through the
        /// dispatcher. The Action's bool argument is unused and is filled by the trailing true.
        /// </summary>
        void sc_OnStatusChanged(Scheduler sender)
        {
            this.Dispatcher.BeginInvoke(
            DispatcherPriority.Normal,
            new Action<bool>(
                fake =>
                {
                    this.IsNotRunning = (sender.State == Scheduler.SchedulerState.NotRunning);


                    // Every task's output path is refreshed on each scheduler state change.
                    foreach (var guiTask in this.GuiTasks)
                        guiTask.UpdateOutputPath(this.sc.Tasks.GetTaskByID(guiTask.ID));
                }
            ),
            true);
        }


        #region Adding tasks

        /// <summary>
        /// Is called when clicked on a "File" button. Adds a selectted from a dialog window audio file to the tasks queue. 
        /// Note: Accepted audio files: .wav, .mp3, .flac
        /// Note: Does nothing if files are being processed already.
        /// </summary>
        private void bAddFile_Click(object sender, RoutedEventArgs e)
        {
            // Prevents a user from adding tasks being processed, otherwise unstable behaviour of scheduler and guitasks could be giving an error
            if (!this.IsNotRunning)
                return;

            var ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "Supported audio files (.wav, .mp3, .flac)|*.wav;*.mp3;*flac|All files (*.*)|*.*";

            if (!String.IsNullOrEmpty(this.lastSelectedDir))
                ofd.InitialDirectory = this.lastSelectedDir;

            if (ofd.ShowDialog() == true)
            {
                // The folder is remembered so the next file or folder dialog opens in the same
                // place.
                this.lastSelectedDir = System.IO.Path.GetDirectoryName(ofd.FileName);
                this.AddTask(ofd.FileName);
            }
        }


        /// <summary>
        /// Is called when clicked on a "Directory" button. Adds all audio files from a selected directory (from the dialog window) 
        /// to the tasks queue. This procedures affects all subdirectories of the selected directory.
        /// 
        /// Note: Accepted audio files: .wav, .mp3, .flac
        /// Note: Does nothing if files are being processed already.
        /// </summary>
        private void bAddDir_Click(object sender, RoutedEventArgs e)
        {
            // Prevents a user from adding tasks being processed, otherwise unstable behaviour of scheduler and guitasks could be giving an error
            if (!this.IsNotRunning)
                return;

            var folderBrowserDialog        = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            folderBrowserDialog.Description = "All files from selected directory (and from all subdirectories) will be added to the tasks list.";

            if (!String.IsNullOrEmpty(this.lastSelectedDir))
                folderBrowserDialog.SelectedPath = this.lastSelectedDir;
            
            var result = folderBrowserDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.lastSelectedDir = folderBrowserDialog.SelectedPath;
                this.RecursiveAddFilesFromAllDirs(folderBrowserDialog.SelectedPath);
            }
        }

        /// <summary>
        /// Recursive procedure to add all audio files from any selected directory to the tasks queue.
        /// 
        /// Note: Accepted audio files: .wav, .mp3, .flac
        /// </summary>
        private void RecursiveAddFilesFromAllDirs(string dir)
        {
            // Subfolders are walked before the folder's own files, so deeper files get earlier
            // queue numbers. An access error is caught in the call for the folder that raised it:
            // the rest of that folder is skipped, while its siblings and its parent's files are
            // still added. Other exceptions propagate to the caller.
            try
            {
                foreach (var subdir in Directory.GetDirectories(dir))
                    RecursiveAddFilesFromAllDirs(subdir);

                foreach (var filename in Directory.GetFiles(dir))
                    AddTask(filename);
            }
            catch (UnauthorizedAccessException)
            {
                // Conversation is not needed, just do nothing, it's OK if we don't have access to a folder...
                // User is allowed to configure tasks of an unknown length for now...
                return;
            }
        }

        /// <summary>
        /// Adds currently processed/recently selected file to the tasks collection...
        /// 
        /// Note: Accepted audio files: .wav, .mp3, .flac
        /// Note: Does nothing if files are being processed already.
        /// 
        /// </summary>
        /// <param name="filename">File that should be added to the tasks list.</param>
        private void AddTask(string filename)
        {
            // Double-checking for fail-safeness
            if (!this.IsNotRunning)
                return;

            // The comparison is case-insensitive. Files with any other extension, or none, are
            // silently skipped.
            var extension = System.IO.Path.GetExtension(filename).ToUpper();
            if ((extension == ".WAV") || (extension == ".MP3") || (extension == ".FLAC"))
            {
                // We should assign status-changing EventHandler BEFORE we add the task to the scheduler,
                // otherwise we miss a few statuses!

                var newTask = new BS2BFrontendCore.Task(this.sc, filename);
                newTask.OnStatusChanged += this.task_OnStatusChanged;


                this.sc.AddNewTask(newTask);

                if (newTask != null)
                {
                    // The queue number is the task's index in the scheduler right after it was
                    // added.
                    this.GuiTasks.Add(new GuiTask(newTask, this.sc.Tasks.IndexOf(newTask)));
                }
            }
        }

        /// <summary>
        /// Event Handler for the OnStatusChange event. Is used to update GUI. 
        /// E.g. when the task changes case to "Preparing" or "Processing" an item in the ListBox with tasks should change its background color, progress bar assigned to it should change its state (maximum value, status), etc.
        /// </summary>
        private void task_OnStatusChanged(BS2BFrontendCore.Task sender)
        {
            // ID and state are read on the raising thread, so the UI shows the state as of this
            // event even if the task moves on before the dispatcher runs.
            Guid senderGuid = sender.ID;
            TaskState taskState = sender.State;


            GuiTask theTask = null;
            foreach (var eachTask in this.GuiTasks)
                if (eachTask.ID == senderGuid)
                {
                    theTask = eachTask;
                    break;
                }

            // We need a dispatcher to be sure we are in the same thread in which all these visual controls are made
            this.Dispatcher.BeginInvoke(
            DispatcherPriority.Normal,
            new Action<bool>(
                fake =>
                {
                    theTask.Status = theTask.GetUIStatusOfTask(taskState);
                }
            ),
            true);
        }

        #endregion


        #region Removal of tasks

        /// <summary>
        /// Is called when clicked on a "Remove" button (also works with 'Del') key. Removes selected tasks from the scheduler and the tasks collection.
        /// Note: Does nothing if files are being processed already.
        /// </summary>
        private void bRemoveFile_Click(object sender, RoutedEventArgs e)
        {
            // Prevents a user from removing tasks being processed, otherwise unstable behaviour of scheduler and guitasks could be giving an error
            if (!this.IsNotRunning)
                return;


            // The selection is copied first because removing items from GuiTasks changes
            // SelectedItems during the loop.
            var selectedItems = new GuiTask[this.lbTasks.SelectedItems.Count];

            int i = 0;
            for (; i < selectedItems.Length; i++)
                selectedItems[i] = this.lbTasks.SelectedItems[i] as GuiTask;


            // This is the position of the last selected item minus the selection count plus one,
            // which is the first row of a contiguous block. Selecting rows 3, 4 and 5 gives 5 - 3
            // + 1 = 3, so whatever slides into row 3 is selected next. With nothing selected the
            // index is 0.
            int index = (i > 0) ? this.lbTasks.Items.IndexOf(this.lbTasks.SelectedItems[i - 1]) - this.lbTasks.SelectedItems.Count + 1 : 0;

            foreach (var elem in selectedItems)
            {
                this.sc.RemoveTask(this.sc.Tasks.GetTaskByID(elem.ID));

                this.GuiTasks.Remove(elem);
            }


            // To have a selected item focused afterwards
            if (this.lbTasks.Items.Count > 0)
            {
                // The index is clamped to the remaining range. Removing rows 3 and 4 of five gives
                // 3, which becomes 2 once three rows remain.
                index = (index < 0 ? 0 : index);
                index = (this.lbTasks.Items.Count <= index ? this.lbTasks.Items.Count - 1 : index);

                this.lbTasks.SelectedItem = this.lbTasks.Items[index];
                this.lbTasks.ScrollIntoView(this.lbTasks.SelectedItem);

                // ContainerFromIndex returns null when no container exists yet for that row, and
                // keyboard focus is then left where it was.
                var selectedListBoxItem = this.lbTasks.ItemContainerGenerator.ContainerFromIndex(this.lbTasks.SelectedIndex);
                if (selectedListBoxItem != null)
                    Keyboard.Focus(selectedListBoxItem as IInputElement);
            }


            // Numbers are recomputed from scheduler order because each removal shifts the tasks
            // behind it.
            this.UpdateQueueNumbersOfEachGUITask();
        }

        /// <summary>
        /// Is called when clicked on a "Clear" button. Removes all tasks from the scheduler and the tasks collection.
        /// Note: Does nothing if files are being processed already.
        /// Note: The method is needed only for the purpose of making data-binding look fancy.
        /// </summary>
        private void bClear_Click(object sender, RoutedEventArgs e)
        {            
            if (!this.IsNotRunning)
                return;

            this.sc.RemoveAllTasks();
            this.GuiTasks.Clear();
        }

        /// <summary>
        /// Private procedure to update numbers of tasks in a queue
        /// </summary>
        private void UpdateQueueNumbersOfEachGUITask()
        {
            // To change all tasks numbers in the queue (needed after each removal)
            foreach (GuiTask guiTask in GuiTasks)
                guiTask.NumberInQueue = this.sc.Tasks.IndexOf(guiTask.ID);
        }

        #endregion

        #region Controlling Scheduler

        /// <summary>
        /// Is called when clicked on a "Start" button. Runs the scheduler.
        /// Note: Does nothing if the Scheduler is already running
        /// </summary>
        private void bStart_Click(object sender, RoutedEventArgs e)
        {
            // If we are already processing...
            if (!this.IsNotRunning)
                return;

            //Waiting for processing asynchronously...
            this.sc.StartProcessingAsync();
        }

        /// <summary>
        /// Is called when clicked on a "Stop" button. Stops the scheduler after asking about the type of stopping procedure.
        /// Note: Does nothing if the Scheduler is already stopped
        /// </summary>
        private void bStop_Click(object sender, RoutedEventArgs e)
        {
            var dialogWindow = new TypeOfStopDialog();

            WindowInteropHelper helper = new WindowInteropHelper(dialogWindow);
            // Setting the owner by native handle keeps the dialog above this window.
            helper.Owner = new WindowInteropHelper(this).Handle;

            bool? dialogResult = dialogWindow.ShowDialog();

            // Waiting for stopping asynchronously... 
            //it may take some time to finish all current processor's instances (so all files) if "Stop with the end of current" option is chosen
            if (dialogResult.GetValueOrDefault() && !this.IsNotRunning)
                this.sc.StopProcessingAsync(dialogWindow.ChosenType);
        }

        /// <summary>
        /// Is called when clicked on a "Settings" button. Opens a Settings dialog.
        /// </summary>
        private void bSettings_Click(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new Settings(this.sc);

            WindowInteropHelper helper = new WindowInteropHelper(settingsWindow);
            helper.Owner = new WindowInteropHelper(this).Handle;

            settingsWindow.ShowDialog();
        }

        #endregion

        #region ContextMenu

        /// <summary>
        /// Checks if at least one item is selected and checks if specific options of context menu are enabled or not
        /// </summary>
        private void Tasks_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // We can't open context menu if no one item is selected
            // Also we can't open it when processing is ongoing
            if (!this.IsNotRunning || this.lbTasks.SelectedItems.Count < 1)
            {
                e.Handled = true;
                return;
            }


            // Reset is enabled if any selected task has custom settings, and Setup only when all
            // of them use defaults. A mixed selection therefore offers Reset only.
            bool customTasks = false;
            foreach (GuiTask item in this.lbTasks.SelectedItems)
                customTasks |= !item.DefaultSettings;

            this.cmiReset.IsEnabled   =  customTasks;
            this.cmiSetup.IsEnabled = !customTasks;
        }

        private void cmiReset_Click(object sender, RoutedEventArgs e)
        {
            foreach(GuiTask item in this.lbTasks.SelectedItems)
                if (this.IsNotRunning)
                {
                    // The scheduler task is reset first, then the GuiTask's flag and output path
                    // are brought in line with it.
                    var task = this.sc.Tasks.GetTaskByID(item.ID);

                    task.ApplyDefaultSettings();
                    item.DefaultSettings = true;

                    item.UpdateOutputPath(task);
                }
        }

        /// <summary>
        /// Handles context menu click of "Setup" menu item. Creates a TaskCustomSettings window, which allows for a user to setup processing individually for each specific file in the queue.
        /// </summary>
        private void cmiSetup_Click(object sender, RoutedEventArgs e)
        {
            // A fixed copy of the selection is handed to the dialog.
            var selectedItems = new GuiTask[this.lbTasks.SelectedItems.Count];

            for (int i = 0; i < selectedItems.Length; i++)
                selectedItems[i] = this.lbTasks.SelectedItems[i] as GuiTask;

            var wnd = new TaskCustomSettings(selectedItems, this.sc);

            WindowInteropHelper helper = new WindowInteropHelper(wnd);
            helper.Owner = new WindowInteropHelper(this).Handle;

            wnd.ShowDialog();
        }

        #endregion

        #region Drag'n'drop
        
        private void lbTasks_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
                this.bRemoveFile_Click(sender, null);
        }

        private void lbTasks_Drop(object sender, DragEventArgs e)
        {    
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Folders are walked recursively, and plain files still pass AddTask's extension
                // filter. Paths that are neither are skipped.
                var items = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                
                try
                {
                    foreach (var s in items)
                    {
                        if (Directory.Exists(s))
                            this.RecursiveAddFilesFromAllDirs(s);
                        else
                            if (File.Exists(s))
                                this.AddTask(s);
                    }
                }
                catch (IOException)
                {
                    // An IOException abandons the remaining dropped items. Those already added
                    // stay queued, and the event is left unhandled.
                    return;
                }
            }

            e.Handled = true;
        }

        #endregion
    }
}
