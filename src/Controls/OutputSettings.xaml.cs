using System.Windows;
using System.Windows.Controls;

namespace WPFGUI.Controls
{
    /// <summary>
    /// Edits where the outputs go. It needs no Loaded event, so Save can read it whether its tab
    /// was opened or not.
    /// </summary>
    public partial class OutputSettings : UserControl
    {
        private BS2BFrontendCore.OutputSettings settings;

        public OutputSettings()
        {
            this.InitializeComponent();
        }

        public BS2BFrontendCore.OutputSettings Settings
        {
            get { return this.settings; }
            set
            {
                this.settings = value;
                this.tbOutputDirectory.Text = value.OutputDirectory;
            }
        }

        private void bChooseOutputDirectory_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Choose the directory for the output files.";
            fbd.SelectedPath = this.tbOutputDirectory.Text;

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                this.tbOutputDirectory.Text = fbd.SelectedPath;
        }

        public void SaveChanges()
        {
            this.settings.OutputDirectory = this.tbOutputDirectory.Text;
        }
    }
}
