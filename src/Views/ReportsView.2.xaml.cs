using System.Windows.Controls;

namespace RenteRix.Views;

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
