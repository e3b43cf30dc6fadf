/*
 * Edits a LAME MP3 encoder's settings. The constructor loads the encoder's encoding type and VBR
 * quality into combo boxes and binds the rest through DataContext. SaveChanges copies the
 * executable path, encoding type, VBR quality and CBR rate back into the same encoder object.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using BS2BFrontendCore;
using System.ComponentModel;

namespace WPFGUI.Controls.Processors
{
    /// <summary>
    /// Interaction logic for LameMP3.xaml
    /// </summary>
    public partial class LameMP3 : UserControl
    {
        public LameMP3Encoder Encoder { get; set; }

        public LameMP3(LameMP3Encoder Encoder)
        {
            this.InitializeComponent();

            // To avoid errors in the designer

            if (DesignerProperties.GetIsInDesignMode(this))
                return;


            // This check comes after the designer test, so the designer can build the panel
            // without an encoder.
            if (Encoder == null)
                throw new NullReferenceException("The Encoder object has not been passed to the \"LAME\" usercontrol!");


            this.Encoder = Encoder;

            this.DataContext = Encoder;

            // The combo box index is the numeric value of MP3EncodingType, and SaveChanges casts
            // it back the same way.
            this.cbTypeOfEncoding.SelectedIndex = (int)Encoder.EncType;
            this.cbVBRQuality.SelectedIndex = Encoder.VBRQuality;
        }

        protected void bChooseEXEFilePath_Click(object source, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Console LAME encoder executable (.exe)|*.exe";
            
            if (dialog.ShowDialog() == true)
                this.tbEXEFilePath.Text = dialog.FileName;
        }

        public void SaveChanges()
        {
            this.Encoder.EXEFilePath = this.tbEXEFilePath.Text;
            // An index of -1 means nothing is selected; it falls back to enum value 0 and VBR
            // quality 4.
            this.Encoder.EncType = (LameMP3Encoder.MP3EncodingType)(this.cbTypeOfEncoding.SelectedIndex != -1 ? this.cbTypeOfEncoding.SelectedIndex : 0);
            this.Encoder.VBRQuality = (this.cbVBRQuality.SelectedIndex != -1 ? this.cbVBRQuality.SelectedIndex : 4);


            // int.Parse throws on non-numeric text after the path, type and quality are already
            // written; Settings.bSave_Click shows that error. Rates below 32 are raised, e.g. 16
            // becomes 32 while 128 stays 128.
            var rate = int.Parse(this.tbCBRRate.Text);
            this.Encoder.CBRRate = (rate >= 32 ? rate : 32);
        }
    }
}
