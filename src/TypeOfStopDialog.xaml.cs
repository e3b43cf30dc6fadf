using System.Windows;

using BS2BFrontendCore;

namespace WPFGUI
{
    /// <summary>
    /// Asks how to stop: now, or with the end of the running tasks. ShowDialog is true when a
    /// stop was chosen.
    /// </summary>
    public partial class TypeOfStopDialog : Window
    {
        public TypeOfStopDialog()
        {
            this.InitializeComponent();
        }

        public Scheduler.StopType ChosenType
        {
            get { return this.rbWithTheEndOfCurrent.IsChecked == true ? Scheduler.StopType.WithTheEndOfCurrent : Scheduler.StopType.Now; }
        }

        private void bStop_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
