/*
 * Code-behind for the CompanySettingsView user control; construction only loads its XAML-defined
 * layout, and the class adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for CompanySettingsView.xaml
    /// </summary>
    public partial class CompanySettingsView : UserControl
    {
        public CompanySettingsView()
        {
            InitializeComponent();
        }
    }
}
