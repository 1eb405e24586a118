/*
 * Code-behind for the ManageRestaurantsView user control; construction only loads its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for ManageRestaurantsView.xaml
    /// </summary>
    public partial class ManageRestaurantsView : UserControl
    {
        public ManageRestaurantsView()
        {
            InitializeComponent();
        }
    }
}
