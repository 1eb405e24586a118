/*
 * Dashboard user control whose code-behind only loads its XAML layout.
 */
using System.Windows.Controls;

namespace RenteRix.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
