/*
 * Code-behind for the ManageRestaurantBanhMiView user control; construction only loads its
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for ManageRestaurantBanhMiView.xaml
    /// </summary>
    public partial class ManageRestaurantBanhMiView : UserControl
    {
        public ManageRestaurantBanhMiView()
        {
            InitializeComponent();
        }
    }
}
