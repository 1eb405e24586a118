using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for ManageReturnsView.xaml
    /// </summary>
    public partial class ManageReturnsView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout. There is no code-behind logic.
        /// </summary>
        public ManageReturnsView()
        {
            InitializeComponent();
        }
    }
}
