using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for ReportsView.xaml
    /// </summary>
    public partial class ReportsView : UserControl
    {
        /// <summary>
        /// Its data and commands come from the DataContext.
        /// </summary>
        public ReportsView()
        {
            InitializeComponent();
        }
    }
}
