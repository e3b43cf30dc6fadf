/*
 * Settings dialog for a Scheduler. It edits the scheduler's Settings object, binding simple fields
 * through DataContext and passing the crossfeeder, encoder and output sections to child controls.
 * Saving reads the controls into the settings while the scheduler's config writing is paused, then
 * resumes writing and flushes. The window closes only when saving succeeds; otherwise the error
 * message is shown and the dialog stays open.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using BS2BFrontendCore;

using System.Diagnostics;

namespace WPFGUI
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        private Scheduler scheduler;
        private BS2BFrontendCore.Settings settings;

        public Settings(Scheduler scheduler)
        {
            if (scheduler == null)
                throw new ArgumentNullException("scheduler");

            this.scheduler     = scheduler;
            this.settings      = scheduler.Settings;
            this.DataContext   = this.settings;

            InitializeComponent();

            // Encoding reads Encoders in its Loaded handler, so these properties are set before
            // the Loaded events raised below.
            this.ccCrossfeeder.TheCrossfeeder = this.settings.Crossfeeder;
            this.ccEncoding.PrefferedEncoder  = this.settings.PrefferedEncoder;
            this.ccEncoding.Encoders          = this.settings.Encoders;
            this.ccOutputSettings.Settings    = this.settings.OutputSettings;

            // A TabControl loads only the tab it shows, so the two controls are loaded here, and
            // Save can read them although their tabs were never opened.
            this.ccCrossfeeder.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
            this.ccEncoding.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
        }


        private void SaveChanges()
        {
            try
            {
                // Config writing is paused while the fields are assigned. The finally block
                // resumes it and flushes, even when a parse or cast throws, and fields assigned
                // before such a failure stay changed.
                this.scheduler.PauseWritingSettingToTheConfig();

                // int.Parse throws on non-numeric text; bSave_Click turns that into a message box.
                this.settings.MaxTasksAtOnce            = int.Parse(this.ntbNumberOfTasks.Text);
                this.settings.PriorityOfProcessing      = (ProcessPriorityClass)this.cbPriority.SelectedItem;
                this.settings.TempDirectory             = this.tbTMPPath.Text;
                this.settings.DeleteFilesOfUnfinishedTasks = this.cbDeleteUnfinished.IsChecked == true;


                this.ccCrossfeeder.SaveChanges();

                // The encoder comes back through an out parameter and is null when "None" is
                // chosen.
                BS2BFrontendCore.Encoder encoder;
                this.ccEncoding.SaveChanges(out encoder);
                this.settings.PrefferedEncoder = encoder;

                this.ccOutputSettings.SaveChanges();
            }
            finally
            {
                scheduler.ResumeWritingSettingToTheConfig();
                scheduler.FlushSettingsToConfig();
            }
        }

        // TMP file/path
        private void bChooseTMPPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Choose the directory for temporary files.";
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
                this.tbTMPPath.Text = fbd.SelectedPath;
        }

        // Save
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            // success stays false on any exception, so a failed save keeps the window open with
            // the user's edits.
            bool success = false;
            
            try
            {
                SaveChanges();
                success = true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            if (success)
                Close();
        }
    }
}
