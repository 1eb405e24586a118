using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for ManageAreasView.xaml
    /// </summary>
    public partial class ManageAreasView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout. There is no code-behind logic.
        /// </summary>
        public ManageAreasView()
        {
            InitializeComponent();
        }
    }
}
