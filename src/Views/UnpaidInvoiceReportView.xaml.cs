/*
 * Code-behind for UnpaidInvoiceReportView; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
namespace RenteRix.Views
{
    public partial class UnpaidInvoiceReportView : UserControl
    {
        public UnpaidInvoiceReportView()
        {
            InitializeComponent();
        }
    }
}
