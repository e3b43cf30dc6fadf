using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using BS2BFrontendCore;

namespace WPFGUI.Controls.Processors
{
    /// <summary>
    /// The FLAC encoder's panel in the Encoding control.
    /// </summary>
    public partial class FLAC : UserControl
    {
        public FLACEncoder Encoder { get; set; }

        public FLAC(FLACEncoder Encoder)
        {
            this.InitializeComponent();

            // Checked after InitializeComponent, so a null encoder still fails before it becomes
            // the DataContext the bindings read.
            if (Encoder == null)
                throw new NullReferenceException("The Encoder object has not been passed to the \"FLAC\" usercontrol!");

            this.Encoder = Encoder;
            this.DataContext = Encoder;
        }

        protected void bChooseEXEFilePath_Click(object source, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Console FLAC encoder executable (.exe)|*.exe";

            // The browse button only fills the box; the encoder keeps its old path until
            // SaveChanges copies the text across.
            if (dialog.ShowDialog() == true)
                this.tbEXEFilePath.Text = dialog.FileName;
        }

        public void SaveChanges()
        {
            this.Encoder.EXEFilePath = this.tbEXEFilePath.Text;
        }
    }
}
