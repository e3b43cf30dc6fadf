/*
 * Lets the user pick the preferred encoder from the scheduler's encoder list and shows the
 * settings panel for the chosen one. The owner sets Encoders, and optionally PrefferedEncoder,
 * before the control loads. On the first Loaded event it builds one LameMP3 and one FLAC panel,
 * fills the combo box with a "None" entry followed by every encoder, and selects the preferred
 * one. Changing the selection swaps the panel shown in the placeholder. SaveChanges returns the
 * selected encoder, or null for "None", and has both panels write back their values, so it must
 * only run after the first load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WPFGUI.Controls.Processors;

namespace WPFGUI.Controls
{
    /// <summary>
    /// Interaction logic for Encoding.xaml
    /// </summary>
    public partial class Encoding : UserControl
    {
        public BS2BFrontendCore.Encoder PrefferedEncoder { get; set; }
        public System.Collections.ObjectModel.ReadOnlyCollection<BS2BFrontendCore.Encoder> Encoders { get; set; }

        // uc is for UserControl
        private LameMP3 ucLameMp3;
        private FLAC ucFLAC;

        // Solution for this issue of WPF http://www.codeproject.com/Articles/37724/Deferred-ComboBox-selection-WPF
        private bool LoadedFirstTime = true;

        public Encoding()
        {
            this.InitializeComponent();

            // Outer event handlers must be ensured to be only unsubscribed
            this.Loaded += new RoutedEventHandler(Encoding_Loaded);
        }

        /// <summary>
        /// Loaded can fire more than once: Settings raises it by hand, and it is raised again when
        /// the tab is shown. The one-time setup is therefore guarded by LoadedFirstTime.
        /// </summary>
        private void Encoding_Loaded(object sender, RoutedEventArgs e)
        {
            // To avoid errors in the designer

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // PrefferedEncoder may stay null, which leaves "None" selected, but Encoders must be
            // set before loading.
            if (Encoders == null)
                throw new NullReferenceException("List of encoders has not been passed to the \"Encoding\" window!");


            if (this.LoadedFirstTime)
            {
                // GetEncoderFromList throws if no encoder has exactly this type, so Encoders must
                // hold both a LameMP3Encoder and a FLACEncoder.
                this.ucLameMp3 = new LameMP3(this.GetEncoderFromList(typeof(BS2BFrontendCore.LameMP3Encoder))
                                             as BS2BFrontendCore.LameMP3Encoder);
                this.ucFLAC = new FLAC(this.GetEncoderFromList(typeof(BS2BFrontendCore.FLACEncoder)) as BS2BFrontendCore.FLACEncoder);

                // Index 0 is the "None" entry with a null Encoder. It stays selected when no
                // listed encoder equals PrefferedEncoder.
                this.cbEncoder.Items.Add(new GUIEncoder(null));
                this.cbEncoder.SelectedIndex = 0;

                int newIndex = 0;

                foreach (var enc in this.Encoders)
                {
                    newIndex = this.cbEncoder.Items.Add(new GUIEncoder(enc));

                    if (this.PrefferedEncoder == enc)
                        this.cbEncoder.SelectedIndex = newIndex;
                }

                this.LoadedFirstTime = false;
            }
        }

        private void cbEncoder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.EncodersPlaceholder.Children.Clear();

            // Panels are chosen by display name, so "None", or any encoder whose Name matches
            // neither string, leaves the placeholder empty.
            switch ((this.cbEncoder.SelectedItem as GUIEncoder).Name)
            {
                case "LAME MP3 Encoder":
                    EncodersPlaceholder.Children.Add(this.ucLameMp3);
                    break;
                case "FLAC Free Lossless Audio Codec":
                    EncodersPlaceholder.Children.Add(this.ucFLAC);
                    break;
            }
        }

        private BS2BFrontendCore.Encoder GetEncoderFromList(Type t)
        {
            foreach (var enc in this.Encoders)
            {
                // Exact type match, so a subclass of t is not found.
                if (enc.GetType() == t)
                    return enc;
            }
            throw new NotSupportedException(t.Name + " encoder has not been found");
        }

        public void SaveChanges(out BS2BFrontendCore.Encoder prefferedEncoder)
        {
            // Null when "None" is selected.
            prefferedEncoder = (this.cbEncoder.SelectedItem as GUIEncoder).Encoder;

            // Both panels save whatever the selection, so edits made on an encoder that is not
            // selected are kept too.
            this.ucLameMp3.SaveChanges();
            this.ucFLAC.SaveChanges();
        }
    }

    public class GUIEncoder
    {
        public readonly string Name;
        public readonly BS2BFrontendCore.Encoder Encoder;

        public GUIEncoder(BS2BFrontendCore.Encoder Encoder)
        {
            // A null encoder yields the "None" entry, and Encoder stays null for SaveChanges to
            // pass on.
            if (Encoder == null)
            {
                this.Name = "None";
                return;
            }
            
            this.Name = Encoder.Name;   
            this.Encoder = Encoder;
        }

        // This overriden method is for drop down list of encoders
        public override string ToString()
        {
            return this.Name;
        }
    }

}
