/*
 * Lists orders between two dates and lets the user preview an invoice or flip the paid flag of the
 * selected order. Orders load once in the constructor and again whenever StartDate or EndDate
 * actually changes, each load replacing the whole collection. Selecting an order re-queries the
 * enabled state of the invoice and toggle commands, which both require a selection.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenteRix.Models;
using RenteRix.Services;
using Microsoft.Extensions.DependencyInjection;

namespace RenteRix.ViewModels
{
    public class ViewOrdersViewModel : ObservableObject
    {
        private readonly DatabaseService _dbService;
        private readonly InvoiceService _invoiceService;
        /// <summary>
        /// Defaults go straight into the fields, so the reloading setters do not run before
        /// LoadOrdersCommand exists.
        /// </summary>
        private DateTime _startDate = DateTime.Today.AddMonths(-1);
        private DateTime _endDate = DateTime.Today;
        private Order _selectedOrder;

        public ObservableCollection<Order> Orders { get; set; }

        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                if (SetProperty(ref _startDate, value))
                {
                    // Setting a date to its current value does nothing, since SetProperty returns
                    // false and no reload runs.
                    LoadOrdersCommand.Execute(null);
                }
            }
        }

        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                if (SetProperty(ref _endDate, value))
                {
                    LoadOrdersCommand.Execute(null);
                }
            }
        }

        public Order SelectedOrder
        {
            get => _selectedOrder;
            set
            {
                if (SetProperty(ref _selectedOrder, value))
                {
                    ViewInvoiceCommand.NotifyCanExecuteChanged();
                    TogglePaidStatusCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public IRelayCommand LoadOrdersCommand { get; }
        public IRelayCommand ViewInvoiceCommand { get; }
        public IRelayCommand TogglePaidStatusCommand { get; }

        public ViewOrdersViewModel()
        {
            _dbService = App.ServiceProvider.GetRequiredService<DatabaseService>();
            _invoiceService = App.ServiceProvider.GetRequiredService<InvoiceService>();
            Orders = new ObservableCollection<Order>();

            LoadOrdersCommand = new RelayCommand(LoadOrders);
            // Both commands are disabled while nothing is selected, matching the null guards in
            // their methods.
            ViewInvoiceCommand = new RelayCommand(ShowInvoice, () => SelectedOrder != null);
            TogglePaidStatusCommand = new RelayCommand(TogglePaidStatus, () => SelectedOrder != null);

            LoadOrders();
        }

        private void LoadOrders()
        {
            Orders.Clear();
            // The end date is widened to the last tick of that day, so an EndDate of today at
            // midnight becomes today at 23:59:59.9999999 and orders placed later that day are
            // included.
            foreach (var order in _dbService.GetOrders(StartDate, EndDate.AddDays(1).AddTicks(-1)))
            {
                Orders.Add(order);
            }
        }

        private void ShowInvoice()
        {
            if (SelectedOrder == null) return;

            // Details are fetched fresh by Id rather than taken from the list row, and a null
            // result stops before any window is built.
            var orderDetails = _dbService.GetOrderWithDetails(SelectedOrder.Id);
            if (orderDetails == null)
            {
                MessageBox.Show("Could not load order details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var invoiceDocument = _invoiceService.CreateSingleInvoiceDocument(orderDetails);

            var viewer = new System.Windows.Controls.FlowDocumentScrollViewer { Document = invoiceDocument };
            var window = new Window 
            { 
                Title = $"Invoice Preview - Order #{orderDetails.Id}", 
                Content = viewer, 
                Width = 800, 
                Height = 600 
            };
            // The preview is modal; this method returns only after it is closed.
            window.ShowDialog();
        }

        private void TogglePaidStatus()
        {
            if (SelectedOrder == null) return;

            // Toggle the status
            SelectedOrder.IsPaid = !SelectedOrder.IsPaid;

            // The flag is flipped in memory, then saved; the property-changed event raised next
            // makes bindings re-read the same object, which SetProperty would not signal for an
            // unchanged reference.
            _dbService.UpdateOrderPaymentStatus(SelectedOrder.Id, SelectedOrder.IsPaid);

            // Refresh the UI
            OnPropertyChanged(nameof(SelectedOrder));
        }
    }
}
