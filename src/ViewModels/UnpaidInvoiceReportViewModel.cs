/*
 * Builds a per-restaurant report of unpaid orders between two dates and lets the user preview,
 * print or settle them. Choosing a restaurant empties any earlier results; GenerateReport then
 * fills UnpaidOrders from the database and takes the total from a separate database query. Print
 * and mark-all stay disabled until that list holds at least one order, and each step that changes
 * the list re-queries their CanExecute state. Paying orders, one at a time or all at once, writes
 * to the database first and then trims or clears the shown list and total.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenteRix.Models;
using RenteRix.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Documents.DocumentStructures;

namespace RenteRix.ViewModels
{
    public class UnpaidInvoiceReportViewModel : ObservableObject
    {
        private readonly DatabaseService _dbService;
        private readonly InvoiceService _invoiceService;
        /// <summary>
        /// The range starts 30 days before today and ends today at midnight; changing either date
        /// reloads nothing until the report is generated again.
        /// </summary>
        private DateTime _startDate = DateTime.Today.AddDays(-30); // Default to last 30 days
        private DateTime _endDate = DateTime.Today;
        private Restaurant _selectedRestaurant;
        /// <summary>
        /// Holds the figure from the database query, lowered by single-order payments and reset to
        /// zero whenever the list is cleared.
        /// </summary>
        private decimal _totalUnpaidAmount;

        public ObservableCollection<Restaurant> Restaurants { get; set; }
        public ObservableCollection<Order> UnpaidOrders { get; set; }

        public Restaurant SelectedRestaurant
        {
            get => _selectedRestaurant;
            set
            {
                // SetProperty returns false when the same restaurant is chosen again, so
                // reselecting keeps the current results.
                if (SetProperty(ref _selectedRestaurant, value))
                {
                    // When restaurant changes, refresh available commands
                    GenerateReportCommand.NotifyCanExecuteChanged();
                    PrintReportCommand.NotifyCanExecuteChanged();
                    MarkAllAsPaidCommand.NotifyCanExecuteChanged();
                    
                    // Clear existing orders when changing restaurants
                    ClearUnpaidOrders();
                }
            }
        }

        public DateTime StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value);
        }

        public DateTime EndDate
        {
            get => _endDate;
            set => SetProperty(ref _endDate, value);
        }

        public decimal TotalUnpaidAmount
        {
            get => _totalUnpaidAmount;
            set => SetProperty(ref _totalUnpaidAmount, value);
        }

        /// <summary>
        /// GenerateReportCommand needs only a selected restaurant; print and mark-all also need a
        /// non-empty UnpaidOrders, so each change to that list is followed by
        /// NotifyCanExecuteChanged on both.
        /// </summary>
        public IRelayCommand GenerateReportCommand { get; }
        public IRelayCommand PrintReportCommand { get; }
        public IRelayCommand MarkAllAsPaidCommand { get; }
        public IRelayCommand<Order> ToggleOrderPaidStatusCommand { get; }

        public UnpaidInvoiceReportViewModel()
        {
            _dbService = App.ServiceProvider.GetService<DatabaseService>();
            _invoiceService = App.ServiceProvider.GetService<InvoiceService>();

            Restaurants = new ObservableCollection<Restaurant>();
            UnpaidOrders = new ObservableCollection<Order>();

            // The commands exist before LoadRestaurants runs; with no restaurant selected yet, the
            // three guarded commands start disabled.
            GenerateReportCommand = new RelayCommand(GenerateReport, CanGenerateReport);
            PrintReportCommand = new RelayCommand(PrintReport, CanPrintReport);
            MarkAllAsPaidCommand = new RelayCommand(MarkAllAsPaid, CanMarkAllAsPaid);
            // This command has no CanExecute, so a null parameter is handled inside
            // ToggleOrderPaidStatus.
            ToggleOrderPaidStatusCommand = new RelayCommand<Order>(ToggleOrderPaidStatus);

            LoadRestaurants();
        }

        private void LoadRestaurants()
        {
            Restaurants.Clear();
            foreach (var restaurant in _dbService.GetRestaurants())
            {
                Restaurants.Add(restaurant);
            }
        }

        private bool CanGenerateReport()
        {
            return SelectedRestaurant != null;
        }

        private void GenerateReport()
        {
            // The guard repeats CanExecute because Execute can be called directly without checking
            // it.
            if (!CanGenerateReport()) return;
            
            // Old rows are dropped before the query so a new range never mixes with the previous
            // results.
            UnpaidOrders.Clear();
            var orders = _dbService.GetUnpaidOrdersForRestaurant(SelectedRestaurant.Id, StartDate, EndDate);
            
            foreach (var order in orders)
            {
                UnpaidOrders.Add(order);
            }
            
            // The total comes from its own query over the same restaurant and dates, not from
            // summing the loaded orders.
            TotalUnpaidAmount = _dbService.GetTotalUnpaidAmountForRestaurant(SelectedRestaurant.Id, StartDate, EndDate);
            
            PrintReportCommand.NotifyCanExecuteChanged();
            MarkAllAsPaidCommand.NotifyCanExecuteChanged();
        }

        private bool CanPrintReport()
        {
            return SelectedRestaurant != null && UnpaidOrders.Any();
        }

        private void PrintReport()
        {
            if (!CanPrintReport()) return;
            
            // An exception while building the report or the preview is shown as a message, and the
            // window is not opened.
            try
            {
                // Generate a printable report document
                var document = _invoiceService.CreateUnpaidInvoiceReport(
                    SelectedRestaurant,
                    UnpaidOrders.ToList(),
                    StartDate,
                    EndDate,
                    TotalUnpaidAmount
                );
                
                // Create preview window
                var printPreview = new Window
                {
                    Title = $"Unpaid Invoice Report - {SelectedRestaurant.Name}",
                    Width = 900,
                    Height = 700,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                
                var grid = new Grid();
                // Row 0 takes all leftover height for the document; row 1 sizes to the button
                // panel, keeping the buttons at the bottom.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                
                // Document viewer
                var viewer = new FlowDocumentScrollViewer
                {
                    Document = document,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Margin = new Thickness(0)
                };
                Grid.SetRow(viewer, 0);
                grid.Children.Add(viewer);
                
                // Button panel
                var buttonPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(10)
                };
                Grid.SetRow(buttonPanel, 1);
                
                // Print button
                var printButton = new Button
                {
                    Content = "Print",
                    Width = 100,
                    Height = 30,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                // The handler reuses the document shown in the viewer and reads SelectedRestaurant
                // at click time for the job name.
                printButton.Click += (s, e) => 
                {
                    try
                    {
                        var printDialog = new PrintDialog();
                        // Portrait is set on the ticket before the dialog opens, so it is the
                        // default the user sees and can still change.
                        printDialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
                        
                        // ShowDialog returns a nullable bool; only an explicit true prints, and
                        // cancelling leaves the preview open.
                        if (printDialog.ShowDialog() == true)
                        {
                            // The document reaches the printer through its paginator, which lays
                            // it out in pages for the chosen printer.
                            DocumentPaginator paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                            printDialog.PrintDocument(paginator, $"Unpaid Invoice - {SelectedRestaurant.Name}");
                            
                            MessageBox.Show("Report printed successfully!", "Print Complete", 
                                         MessageBoxButton.OK, MessageBoxImage.Information);
                            // The preview closes only after a successful print; on an error the
                            // catch below reports it and the window stays open.
                            printPreview.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error printing: {ex.Message}", "Print Error", 
                                     MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                };
                
                // Close button
                var closeButton = new Button
                {
                    Content = "Close",
                    Width = 100,
                    Height = 30
                };
                closeButton.Click += (s, e) => printPreview.Close();
                
                buttonPanel.Children.Add(printButton);
                buttonPanel.Children.Add(closeButton);
                grid.Children.Add(buttonPanel);
                
                printPreview.Content = grid;
                // ShowDialog blocks until the preview is closed, so the command returns only after
                // the user is done with it.
                printPreview.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error creating report: {ex.Message}", "Error", 
                             MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool CanMarkAllAsPaid()
        {
            return SelectedRestaurant != null && UnpaidOrders.Any();
        }

        private void MarkAllAsPaid()
        {
            if (!CanMarkAllAsPaid()) return;
            
            // The count shown is the number of orders currently listed, which is how many will be
            // updated.
            var result = MessageBox.Show(
                $"Are you sure you want to mark all {UnpaidOrders.Count} orders as paid?", 
                "Confirm Action", 
                MessageBoxButton.YesNo, 
                MessageBoxImage.Question);
                
            if (result != MessageBoxResult.Yes) return;
            
            try
            {
                // ToList snapshots the orders and each one is written separately, so if an update
                // throws, those before it stay paid while the list and total are left as they
                // were.
                foreach (var order in UnpaidOrders.ToList())
                {
                    _dbService.UpdateOrderPaymentStatus(order.Id, true);
                }
                
                MessageBox.Show("All orders have been marked as paid.", "Success", 
                             MessageBoxButton.OK, MessageBoxImage.Information);
                
                // Clearing works because every listed order is now paid; it also zeroes the total
                // and disables print and mark-all.
                ClearUnpaidOrders();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error updating payment status: {ex.Message}", "Error", 
                             MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ToggleOrderPaidStatus(Order order)
        {
            if (order == null) return;
            
            try
            {
                // The database is written before the in-memory order, so a failed write leaves the
                // order showing its old status.
                bool newStatus = !order.IsPaid;
                _dbService.UpdateOrderPaymentStatus(order.Id, newStatus);
                
                // Update the UI
                order.IsPaid = newStatus;
                
                // Only the paid direction changes the report: the order leaves the list and its
                // amount comes off the total, e.g. a total of 500 with a 120 order paid becomes
                // 380; setting it back to unpaid only updates the order's flag.
                if (newStatus)
                {
                    // If marked as paid, remove from unpaid list and update totals
                    UnpaidOrders.Remove(order);
                    TotalUnpaidAmount -= order.TotalAmount;
                    PrintReportCommand.NotifyCanExecuteChanged();
                    MarkAllAsPaidCommand.NotifyCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error updating payment status: {ex.Message}", "Error", 
                             MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ClearUnpaidOrders()
        {
            UnpaidOrders.Clear();
            // Zero matches the now-empty list, so the total never refers to orders no longer
            // displayed.
            TotalUnpaidAmount = 0;
            PrintReportCommand.NotifyCanExecuteChanged();
            MarkAllAsPaidCommand.NotifyCanExecuteChanged();
        }
    }
}
