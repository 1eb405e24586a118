/*
 * Order-creation user control that copies the data grid's multi-selection into the bound view
 * model's SelectedOrders collection each time the selection changes.
 */
using RenteRix.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for CreateOrderView.xaml
    /// </summary>
    public partial class CreateOrderView : UserControl
    {
        public CreateOrderView()
        {
            InitializeComponent();
        }

        private void OrdersDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is CreateOrderViewModel viewModel)
            {
                // Clearing and then re-adding mirrors the grid's whole current selection. Each
                // item is cast to Order, so a row of any other type would throw.
                viewModel.SelectedOrders.Clear();
                foreach (var item in OrdersDataGrid.SelectedItems)
                {
                    viewModel.SelectedOrders.Add((Models.Order)item);
                }
            }
        }
    }
}
