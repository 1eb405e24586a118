using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for ViewOrdersView.xaml
    /// </summary>
    public partial class ViewOrdersView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout. There is no code-behind logic.
        /// </summary>
        public ViewOrdersView()
        {
            InitializeComponent();
        }
    }
}
