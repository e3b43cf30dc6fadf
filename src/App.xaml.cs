using System.Windows;

namespace WPFGUI
{
    // Interaction logic for App.xaml
    public partial class App : Application
    {
    }
}
