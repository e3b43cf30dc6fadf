/*
 * Edits the settings of a BS2BProcessor that the host window passes in through TheCrossfeeder. On
 * load, the processor becomes the DataContext and the combo item for its Options is selected. The
 * browse button only writes the chosen path into the text box. SaveChanges copies the check box,
 * the path text and the selected combo item back onto the processor, so it needs TheCrossfeeder to
 * be set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using BS2BFrontendCore;
using System.Windows.Controls;
using Microsoft.Win32;

namespace WPFGUI.Controls {
	/// <summary>
	/// Interaction logic for Crossfeeder.xaml
	/// </summary>
  public partial class Crossfeeder : UserControl {
    public BS2BProcessor TheCrossfeeder {
      get { return (BS2BProcessor)GetValue(CrossfeederProperty); }
      set { SetValue(CrossfeederProperty, value); }
    }
    /// <summary>
    /// The property is registered under the name "Crossfeeder", while the CLR wrapper is
    /// TheCrossfeeder.
    /// </summary>
    public static readonly DependencyProperty CrossfeederProperty = DependencyProperty.Register("Crossfeeder", typeof(BS2BProcessor), typeof(Crossfeeder));

    public Crossfeeder() {
      this.InitializeComponent();
      this.Loaded += new System.Windows.RoutedEventHandler(this.Crossfeeder_Loaded);
    }

    private void Crossfeeder_Loaded(object sender, RoutedEventArgs e) {
      if (DesignerProperties.GetIsInDesignMode(this))
        return;  // Don't fill in the data context in the design mode

      // The processor must be assigned before the control loads, or loading fails here.
      if (TheCrossfeeder == null) {
        throw new NullReferenceException("Crossfeeder object has not been passed to the \"Crossfeeder\" window!");
      } // if (TheCrossfeeder == null)

      DataContext = TheCrossfeeder;

      // Any other Options value leaves no item selected, so SaveChanges throws unless the user
      // picks one.
      switch (TheCrossfeeder.Options) {
        case CrossfeedOptions.D:
          cmbiD.IsSelected = true;
          break;
        case CrossfeedOptions.C:
          cmbiC.IsSelected = true;
          break;
        case CrossfeedOptions.M:
          cmbiM.IsSelected = true;
          break;
        default:
          break;
      }

    }

    protected void bChooseEXEFilePath_Click(object source, RoutedEventArgs e) {
      var fDialog = new OpenFileDialog();
      fDialog.Filter = "Console BS2B executable (.exe)|*.exe";
      bool? fResult = fDialog.ShowDialog();
      if (fResult == true) {
        tbEXEFilePath.Text = fDialog.FileName;
      }
    } // bChooseEXEFilePath_Click (void)

    public void SaveChanges() {
      // A null (indeterminate) check state counts as false.
      TheCrossfeeder.PerformCrossfeeding = cbPerformCrossfeeding.IsChecked == true;
      TheCrossfeeder.EXEFilePath = tbEXEFilePath.Text;

      // PerformCrossfeeding and EXEFilePath are already written when this throws.
      if (cmbiD.IsSelected)
        TheCrossfeeder.Options = CrossfeedOptions.D;
      else if (cmbiC.IsSelected)
        TheCrossfeeder.Options = CrossfeedOptions.C;
      else if (cmbiM.IsSelected)
        TheCrossfeeder.Options = CrossfeedOptions.M;
      else
        throw new Exception("The crossfeeding type is not selected");

    } // SaveChanges (void)
  } // partial class Crossfeeder (class)
} // WPFGUI.Controls (namespace)
