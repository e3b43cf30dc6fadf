using System;
using System.Windows;

using BS2BFrontendCore;

namespace WPFGUI
{
    /// <summary>
    /// Sets up processing for the selected tasks alone. The controls edit a copy of the first
    /// task's settings, so Cancel changes nothing.
    /// </summary>
    public partial class TaskCustomSettings : Window
    {
        private readonly GuiTask[] tasks;
        private readonly Scheduler scheduler;
        private readonly BS2BFrontendCore.Settings settings;

        public TaskCustomSettings(GuiTask[] tasks, Scheduler scheduler)
        {
            if (scheduler == null)
                throw new ArgumentNullException("scheduler");

            this.tasks = tasks;
            this.scheduler = scheduler;
            this.settings = scheduler.Tasks.GetTaskByID(tasks[0].ID).Settings.Clone();

            this.InitializeComponent();

            this.ccCrossfeeder.TheCrossfeeder = this.settings.Crossfeeder;
            this.ccEncoding.PrefferedEncoder = this.settings.PrefferedEncoder;
            this.ccEncoding.Encoders = this.settings.Encoders;
            this.ccOutputSettings.Settings = this.settings.OutputSettings;
        }

        /// <summary>
        /// Each selected task is given the edited settings. A bad value is reported and the
        /// window stays open.
        /// </summary>
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ccCrossfeeder.SaveChanges();

                BS2BFrontendCore.Encoder encoder;
                this.ccEncoding.SaveChanges(out encoder);
                this.settings.PrefferedEncoder = encoder;

                this.ccOutputSettings.SaveChanges();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            foreach (var guiTask in this.tasks)
            {
                var task = this.scheduler.Tasks.GetTaskByID(guiTask.ID);

                task.Settings = this.settings;
                guiTask.DefaultSettings = false;
                guiTask.UpdateOutputPath(task);
            }

            this.Close();
        }
    }
}
