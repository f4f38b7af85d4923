/*
 * Window code-behind that only loads its XAML-defined content through InitializeComponent.
 */
using System.Windows;

namespace Galvero.MelraLix.BootstrapperInstallerApp
{
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
