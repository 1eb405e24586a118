/*
 * Drives a WPF order-entry screen: the user picks an area, then a restaurant, builds a list of
 * order items and saves them as one order, with any pending returns credit taken off the total.
 * Data comes from a DatabaseService and invoices from an InvoiceService, both resolved from
 * App.ServiceProvider in the constructor. Setters cascade. A new area reloads the restaurants and
 * clears the chosen restaurant, and a new restaurant reloads its templates, item types and
 * returns. Any change to the item list or the date runs RecalculateTotals, which reloads the
 * returns credit against the new order total. Saving, editing, deleting and printing write to the
 * database and then update OrdersForDate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenteRix.Models;
using RenteRix.Services;
using Microsoft.Extensions.DependencyInjection;

namespace RenteRix.ViewModels
{
    /// <summary>
    /// The state is read by bindings, and every action runs through a command. Commands that have a
    /// CanExecute predicate are refreshed by hand through NotifyCanExecuteChanged wherever an input
    /// they depend on changes.
    /// </summary>
    public class CreateOrderViewModel : ObservableObject
    {
        /// <summary>
        /// Every load, save, delete and returns lookup goes through this service; the view model
        /// keeps no data of its own between loads beyond the collections below.
        /// </summary>
        private readonly DatabaseService _dbService;
        private readonly InvoiceService _invoiceService;
        // The order loaded by EditOrder. Saving replaces it, and ClearForm forgets it.
        private Order _editingOrder;

        /// <summary>
        /// Holds every restaurant when the area is "All Areas" (Id 0), otherwise only those from
        /// GetRestaurantsByArea.
        /// </summary>
        public ObservableCollection<Restaurant> Restaurants { get; set; }
        public ObservableCollection<Area> Areas { get; set; }
        /// <summary>
        /// Holds the full type list while no restaurant is chosen, or only the restaurant's types
        /// once one is selected.
        /// </summary>
        public ObservableCollection<BanhMiType> BanhMiTypes { get; set; }
        /// <summary>
        /// Each entry is one line of the order being built. Adding, removing or clearing entries
        /// fires the CollectionChanged handler set up in the constructor.
        /// </summary>
        public ObservableCollection<OrderItem> CurrentOrderItems { get; set; }
        public ObservableCollection<Order> OrdersForDate { get; set; }
        public ObservableCollection<OrderTemplate> OrderTemplates { get; set; }
        
        /// <summary>
        /// Counts order lines, not units: two lines of quantity 5 give 2. It is set only by the
        /// CollectionChanged handler.
        /// </summary>
        private int _totalItems;
        public int TotalItems
        {
            get => _totalItems;
            set => SetProperty(ref _totalItems, value);
        }
        
        private Area _selectedArea;
        public Area SelectedArea
        {
            get => _selectedArea;
            set
            {
                // SetProperty returns true only when the value actually changes, so picking the
                // same area again does not reload or clear the restaurant.
                if (SetProperty(ref _selectedArea, value))
                {
                    FilterRestaurantsByArea();
                }
            }
        }
        
        private Restaurant _selectedRestaurant;
        public Restaurant SelectedRestaurant
        {
            get => _selectedRestaurant;
            set
            {
                // Saving and saving as a template both need a restaurant, so their CanExecute
                // state is refreshed here.
                if (SetProperty(ref _selectedRestaurant, value))
                {
                    SaveOrderCommand.NotifyCanExecuteChanged();
                    SaveAsTemplateCommand.NotifyCanExecuteChanged();
                    if (_selectedRestaurant != null)
                    {
                        LoadOrderTemplatesForRestaurant(_selectedRestaurant.Id);
                        LoadBanhMiTypesForRestaurant(_selectedRestaurant.Id);
                        LoadReturnedItems(); // Load returns when restaurant is selected
                    }
                    else
                    {
                        // With no restaurant, the templates are emptied, the full type list comes
                        // back, and the credit is zeroed, so FinalTotal falls back to
                        // CurrentOrderTotal.
                        OrderTemplates.Clear();
                        LoadAllBanhMiTypes();
                        ReturnedItems.Clear();
                        ReturnsCredit = 0;
                        HasReturns = false;
                    }
                    // This runs after the loads so that FinalTotal uses the credit just loaded for
                    // the new restaurant.
                    RecalculateTotals();
                }
            }
        }
        
        private OrderTemplate _selectedOrderTemplate;
        public OrderTemplate SelectedOrderTemplate
        {
            get => _selectedOrderTemplate;
            set => SetProperty(ref _selectedOrderTemplate, value);
        }
        
        private string _templateName;
        public string TemplateName
        {
            get => _templateName;
            set => SetProperty(ref _templateName, value);
        }
        
        /// <summary>
        /// The date starts at today. A change reloads the list of orders and the returns credit
        /// shown for the current restaurant.
        /// </summary>
        private DateTime _orderDate = DateTime.Today;
        public DateTime OrderDate
        {
            get { return _orderDate; }
            set 
            {
                // Reload the orders when the date changes
                if (SetProperty(ref _orderDate, value))
                {
                    // The command runs LoadOrdersForDate. RecalculateTotals follows because
                    // LoadReturnedItems looks returns up as of OrderDate.
                    LoadOrdersForDateCommand.Execute(null);
                    RecalculateTotals();
                }
            }
        }
        
        private Order _selectedOrder;
        public Order SelectedOrder
        {
            get => _selectedOrder;
            set => SetProperty(ref _selectedOrder, value);
        }

        public ObservableCollection<Order> SelectedOrders { get; } = new ObservableCollection<Order>();
        
        /// <summary>
        /// Starts true, so the order list first shows only orders that are not yet printed.
        /// </summary>
        private bool _showOnlyUnprinted = true;
        public bool ShowOnlyUnprinted
        {
            get => _showOnlyUnprinted;
            set
            {
                if (SetProperty(ref _showOnlyUnprinted, value))
                {
                    LoadOrdersForDate();
                }
            }
        }
        
        private BanhMiType _selectedBanhMiTypeToAdd;
        public BanhMiType SelectedBanhMiTypeToAdd
        {
            get => _selectedBanhMiTypeToAdd;
            set
            {
                if (SetProperty(ref _selectedBanhMiTypeToAdd, value))
                {
                    AddItemToOrderCommand.NotifyCanExecuteChanged();
                }
            }
        }
        
        private int _quantityToAdd = 1;
        public int QuantityToAdd
        {
            get => _quantityToAdd;
            set
            {
                // A value below 1 is rejected with a warning and the field keeps its old value.
                // For example, typing 0 after 3 leaves QuantityToAdd at 3.
                if (value < 1)
                {
                    MessageBox.Show("Quantity must be at least 1.", "Invalid Quantity", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (SetProperty(ref _quantityToAdd, value))
                {
                    AddItemToOrderCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public IRelayCommand AddItemToOrderCommand { get; }
        public IRelayCommand RemoveItemFromOrderCommand { get; }
        public IRelayCommand SaveOrderCommand { get; }
        public IRelayCommand ClearFormCommand { get; }
        public IRelayCommand LoadOrdersForDateCommand { get; }
        public IRelayCommand<Order> EditOrderCommand { get; }
        public IRelayCommand<Order> DeleteOrderCommand { get; }
        public IRelayCommand PrintAllInvoicesCommand { get; }
        public IRelayCommand SaveAsTemplateCommand { get; }
        public IRelayCommand<OrderTemplate> LoadTemplateCommand { get; }
        public IRelayCommand<OrderTemplate> DeleteTemplateCommand { get; }
        public IRelayCommand AddPreviousItemCommand { get; }
        public IRelayCommand ViewReturnsDetailsCommand { get; }

        /// <summary>
        /// This type, PreviousQuantity and PreviousDeliveryDate form a second input row for items
        /// whose delivery date is not OrderDate.
        /// </summary>
        private BanhMiType _selectedPreviousBanhMiType;
        public BanhMiType SelectedPreviousBanhMiType
        {
            get => _selectedPreviousBanhMiType;
            set
            {
                if (SetProperty(ref _selectedPreviousBanhMiType, value))
                {
                    AddPreviousItemCommand.NotifyCanExecuteChanged();
                }
            }
        }
        
        private int _previousQuantity = 1;
        public int PreviousQuantity
        {
            get => _previousQuantity;
            set
            {
                if (value < 1) 
                {
                    MessageBox.Show("Quantity must be at least 1.", "Invalid Quantity", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (SetProperty(ref _previousQuantity, value))
                {
                    AddPreviousItemCommand.NotifyCanExecuteChanged();
                }
            }
        }
        
        /// <summary>
        /// Starts at yesterday. AddPreviousItem stamps this date on the item it adds.
        /// </summary>
        private DateTime _previousDeliveryDate = DateTime.Today.AddDays(-1);
        public DateTime PreviousDeliveryDate
        {
            get => _previousDeliveryDate;
            set => SetProperty(ref _previousDeliveryDate, value);
        }
        
        /// <summary>
        /// This is the gross sum of the lines' SubTotal, before any returns credit.
        /// </summary>
        private decimal _currentOrderTotal;
        public decimal CurrentOrderTotal
        {
            get => _currentOrderTotal;
            set => SetProperty(ref _currentOrderTotal, value);
        }
        
        /// <summary>
        /// This is the sum of CreditAmount over ReturnedItems, and LoadReturnedItems sets it. Only
        /// returns that fit under CurrentOrderTotal are counted.
        /// </summary>
        private decimal _returnsCredit;
        public decimal ReturnsCredit
        {
            get => _returnsCredit;
            set => SetProperty(ref _returnsCredit, value);
        }
        
        /// <summary>
        /// Computed as CurrentOrderTotal minus ReturnsCredit and floored at zero. SaveOrder stores
        /// this value as the order's TotalAmount.
        /// </summary>
        private decimal _finalTotal;
        public decimal FinalTotal
        {
            get => _finalTotal;
            set => SetProperty(ref _finalTotal, value);
        }
        
        private ObservableCollection<ReturnedItem> _returnedItems = new ObservableCollection<ReturnedItem>();
        public ObservableCollection<ReturnedItem> ReturnedItems
        {
            get => _returnedItems;
            set => SetProperty(ref _returnedItems, value);
        }
        
        private bool _hasReturns;
        public bool HasReturns
        {
            get => _hasReturns;
            set => SetProperty(ref _hasReturns, value);
        }

        private decimal _currentOrderTotalCost;
        public decimal CurrentOrderTotalCost
        {
            get => _currentOrderTotalCost;
            set => SetProperty(ref _currentOrderTotalCost, value);
        }

        /// <summary>
        /// Computed on each read from the gross total before credit, so a total of 50 with a cost
        /// of 30 gives 20 whatever the returns credit is.
        /// </summary>
        public decimal CurrentOrderProfit => CurrentOrderTotal - CurrentOrderTotalCost;

        public CreateOrderViewModel()
        {
            _dbService = App.ServiceProvider.GetService<DatabaseService>();
            _invoiceService = App.ServiceProvider.GetService<InvoiceService>();

            Restaurants = new ObservableCollection<Restaurant>();
            Areas = new ObservableCollection<Area>();
            BanhMiTypes = new ObservableCollection<BanhMiType>();
            CurrentOrderItems = new ObservableCollection<OrderItem>();
            OrdersForDate = new ObservableCollection<Order>();
            OrderTemplates = new ObservableCollection<OrderTemplate>();

            // The predicates are checked by the bound controls. Each Execute method checks them
            // again too, because some can also be called directly.
            AddItemToOrderCommand = new RelayCommand(AddItemToOrder, CanAddItem);
            RemoveItemFromOrderCommand = new RelayCommand<OrderItem>(RemoveItemFromOrder);
            SaveOrderCommand = new RelayCommand(SaveOrder, CanSaveOrder);
            ClearFormCommand = new RelayCommand(ClearForm);
            LoadOrdersForDateCommand = new RelayCommand(LoadOrdersForDate);
            EditOrderCommand = new RelayCommand<Order>(EditOrder);
            DeleteOrderCommand = new RelayCommand<Order>(DeleteOrder);
            PrintAllInvoicesCommand = new RelayCommand(PrintAllInvoices);
            SaveAsTemplateCommand = new RelayCommand(SaveAsTemplate, CanSaveAsTemplate);
            LoadTemplateCommand = new RelayCommand<OrderTemplate>(LoadTemplate);
            DeleteTemplateCommand = new RelayCommand<OrderTemplate>(DeleteTemplate);
            AddPreviousItemCommand = new RelayCommand(AddPreviousItem, CanAddPreviousItem);
            ViewReturnsDetailsCommand = new RelayCommand(ShowReturnsDetails, () => HasReturns);

            // This runs before the CollectionChanged handler is attached. The item list is still
            // empty at that point, so no totals are missed.
            LoadInitialData();

            // Covers Add, Remove and Clear. A change to an existing line's Quantity raises no
            // CollectionChanged, so the add methods call RecalculateTotals themselves.
            CurrentOrderItems.CollectionChanged += (s, e) => 
            {
                RecalculateTotals();
                TotalItems = CurrentOrderItems.Count;
                SaveAsTemplateCommand.NotifyCanExecuteChanged();
            };
        }

        private void LoadInitialData()
        {
            // Load Areas
            Areas.Clear();
            // A synthetic Area with Id 0 is put first. FilterRestaurantsByArea treats Id 0 as "no
            // filter".
            var areas = _dbService.GetAreas();
            
            // Add "All Areas" option at the beginning
            Areas.Add(new Area { Id = 0, Name = "All Areas" });
            
            // Add all areas from database
            foreach (var area in areas)
            {
                Areas.Add(area);
            }
            
            // Select "All Areas" by default
            SelectedArea = Areas.FirstOrDefault();
            
            // Setting SelectedArea has already filled Restaurants through FilterRestaurantsByArea,
            // and this loads the full list again.
            LoadAllRestaurants();

            BanhMiTypes.Clear();
            LoadAllBanhMiTypes();

            LoadOrdersForDate();
        }

        private void LoadAllRestaurants()
        {
            Restaurants.Clear();
            foreach (var restaurant in _dbService.GetRestaurants())
            {
                Restaurants.Add(restaurant);
            }
        }

        /// <summary>
        /// The restaurant is cleared first. Its setter then empties the templates and returns and
        /// restores the full type list before the new restaurants are loaded.
        /// </summary>
        private void FilterRestaurantsByArea()
        {
            SelectedRestaurant = null;
            Restaurants.Clear();
            
            // A null area and the Id 0 entry both show every restaurant.
            if (SelectedArea == null || SelectedArea.Id == 0)
            {
                // Show all restaurants when "All Areas" is selected
                foreach (var restaurant in _dbService.GetRestaurants())
                {
                    Restaurants.Add(restaurant);
                }
            }
            else
            {
                foreach (var restaurant in _dbService.GetRestaurantsByArea(SelectedArea.Id))
                {
                    Restaurants.Add(restaurant);
                }
            }
        }

        private void LoadAllBanhMiTypes()
        {
            BanhMiTypes.Clear();
            foreach (var type in _dbService.GetBanhMiTypes())
            {
                BanhMiTypes.Add(type);
            }
        }

        private void LoadBanhMiTypesForRestaurant(int restaurantId)
        {
            BanhMiTypes.Clear();
            foreach (var type in _dbService.GetBanhMiTypesForRestaurant(restaurantId))
            {
                BanhMiTypes.Add(type);
            }
            // The selection is matched by Id because the list now holds freshly loaded objects. A
            // type the new restaurant does not offer is deselected, which also disables
            // AddItemToOrder.
            if (SelectedBanhMiTypeToAdd != null && !BanhMiTypes.Any(b => b.Id == SelectedBanhMiTypeToAdd.Id))
            {
                SelectedBanhMiTypeToAdd = null;
            }
        }

        /// <summary>
        /// The orders for OrderDate are reloaded from the database each time. When
        /// ShowOnlyUnprinted is false, the condition passes every order. When it is true, only
        /// orders with IsPrinted false get through.
        /// </summary>
        private void LoadOrdersForDate()
        {
            OrdersForDate.Clear();
            foreach (var order in _dbService.GetOrdersForDate(OrderDate))
            {
                // Filter based on the checkbox
                if (!ShowOnlyUnprinted || !order.IsPrinted)
                {
                    OrdersForDate.Add(order);
                }
            }
        }

        private void LoadOrderTemplatesForRestaurant(int restaurantId)
        {
            OrderTemplates.Clear();
            foreach (var template in _dbService.GetOrderTemplatesForRestaurant(restaurantId))
            {
                OrderTemplates.Add(template);
            }
        }

        /// <summary>
        /// QuantityToAdd is kept at 1 or more by its setter, so in practice only the type selection
        /// decides this.
        /// </summary>
        private bool CanAddItem() => SelectedBanhMiTypeToAdd != null && QuantityToAdd > 0;

        private void AddItemToOrder()
        {
            if (!CanAddItem()) return;

            // A line merges with an existing one of the same type when that line has no
            // DeliveryDate, as template lines do, or has exactly OrderDate. For example, adding 3
            // and then 2 of one type gives a single line of 5.
            var existingItem = CurrentOrderItems.FirstOrDefault(i => 
                i.BanhMiTypeId == SelectedBanhMiTypeToAdd.Id && 
                (!i.DeliveryDate.HasValue || i.DeliveryDate == OrderDate));
                
            if (existingItem != null)
            {
                // Growing an existing line does not raise CollectionChanged, which is why the
                // totals are recalculated explicitly below.
                existingItem.Quantity += QuantityToAdd;
            }
            else
            {
                CurrentOrderItems.Add(new OrderItem
                {
                    BanhMiTypeId = SelectedBanhMiTypeToAdd.Id,
                    BanhMiTypeName = SelectedBanhMiTypeToAdd.Name,
                    Quantity = QuantityToAdd,
                    UnitPrice = SelectedBanhMiTypeToAdd.SellingPrice,
                    UnitCostPrice = SelectedBanhMiTypeToAdd.CostPrice,
                    DeliveryDate = OrderDate
                });
            }
            // The input goes back to 1 after every add, so the next add starts from a single unit.
            QuantityToAdd = 1;
            RecalculateTotals();
            SaveOrderCommand.NotifyCanExecuteChanged();
            SaveAsTemplateCommand.NotifyCanExecuteChanged(); // Re-evaluate CanSaveAsTemplate
        }

        private bool CanAddPreviousItem() => SelectedPreviousBanhMiType != null && PreviousQuantity > 0;

        private void AddPreviousItem()
        {
            if (!CanAddPreviousItem()) return;

            // This row merges only with lines that carry a DeliveryDate on the same calendar day,
            // compared by Date. A type can therefore appear twice in the order, once for today and
            // once for an earlier delivery.
            var existingItem = CurrentOrderItems.FirstOrDefault(i => 
                i.BanhMiTypeId == SelectedPreviousBanhMiType.Id && 
                i.DeliveryDate.HasValue && 
                i.DeliveryDate.Value.Date == PreviousDeliveryDate.Date);
                
            if (existingItem != null)
            {
                existingItem.Quantity += PreviousQuantity;
            }
            else
            {
                CurrentOrderItems.Add(new OrderItem
                {
                    BanhMiTypeId = SelectedPreviousBanhMiType.Id,
                    BanhMiTypeName = SelectedPreviousBanhMiType.Name,
                    Quantity = PreviousQuantity,
                    UnitPrice = SelectedPreviousBanhMiType.SellingPrice,
                    UnitCostPrice = SelectedPreviousBanhMiType.CostPrice,
                    DeliveryDate = PreviousDeliveryDate
                });
            }
            
            PreviousQuantity = 1;
            RecalculateTotals();
            SaveOrderCommand.NotifyCanExecuteChanged();
            SaveAsTemplateCommand.NotifyCanExecuteChanged(); // Re-evaluate CanSaveAsTemplate
        }

        /// <summary>
        /// A null item is ignored, and the line is removed only after the user answers Yes.
        /// </summary>
        private void RemoveItemFromOrder(OrderItem item)
        {
            if (item != null)
            {
                var result = MessageBox.Show($"Are you sure you want to remove {item.BanhMiTypeName} from the order?", 
                                          "Confirm Removal", 
                                          MessageBoxButton.YesNo, 
                                          MessageBoxImage.Question);
                
                if (result == MessageBoxResult.Yes)
                {
                    CurrentOrderItems.Remove(item);
                    RecalculateTotals();
                    SaveOrderCommand.NotifyCanExecuteChanged();
                    SaveAsTemplateCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// CurrentOrderTotal must be set before LoadReturnedItems runs, because that method uses it
        /// as the ceiling for how much credit can be taken.
        /// </summary>
        private void RecalculateTotals()
        {
            // Calculate initial order total
            CurrentOrderTotal = CurrentOrderItems.Sum(i => i.SubTotal);
            CurrentOrderTotalCost = CurrentOrderItems.Sum(i => i.SubTotalCost);
            // Load and apply returns credit
            if (SelectedRestaurant != null)
            {
                // The returns are reloaded on every recalculation, so the credit tracks the
                // current total. For example, a total of 40 with returns of 15, 30 and 10 takes
                // 15, skips 30 and takes 10, giving a credit of 25 and a FinalTotal of 15.
                LoadReturnedItems();
            }
            
            // Calculate final total after applying credit
            FinalTotal = CurrentOrderTotal - ReturnsCredit;
            
            // Ensure the final total is not negative
            if (FinalTotal < 0)
                FinalTotal = 0;
        }

        /// <summary>
        /// This resets the returned items and the credit before loading, so stale credit from a
        /// previous restaurant or date never carries over. Returns are looked up for OrderDate, and
        /// only those whose credit still fits in the order total are taken; the rest wait for a
        /// later invoice.
        /// </summary>
        private void LoadReturnedItems()
        {
            ReturnedItems.Clear();
            ReturnsCredit = 0;
            
            if (SelectedRestaurant == null)
            {
                HasReturns = false;
                return;
            }
            
            // Get returned items for this restaurant as of the selected order date
            try
            {
                // Items are taken greedily in the order the service returns them. A large return
                // that does not fit is skipped, while smaller ones after it can still be taken.
                var returnedItems = _dbService.GetReturnedItemsForNextInvoice(SelectedRestaurant.Id, OrderDate);
                decimal creditLeft = CurrentOrderTotal;
                
                foreach (var item in returnedItems)
                {
                    if (item.CreditAmount > creditLeft) continue;
                    creditLeft -= item.CreditAmount;
                    ReturnedItems.Add(item);
                }
                
                // Calculate returns credit
                ReturnsCredit = ReturnedItems.Sum(i => i.CreditAmount);
                // HasReturns enables the details command and tells SaveOrder whether to mark these
                // returns as applied.
                HasReturns = ReturnedItems.Any();
                
                // Enable viewing details command
                ViewReturnsDetailsCommand.NotifyCanExecuteChanged();
            }
            catch (Exception)
            {
                // The list and the credit were reset before the lookup, so a failed lookup leaves
                // the order at its full price with no credit.
                HasReturns = false;
            }
        }

        /// <summary>
        /// Lists each return taken into the credit. Dates use the MM/dd/yyyy format and amounts use
        /// the current culture's currency format.
        /// </summary>
        private void ShowReturnsDetails()
        {
            if (!HasReturns || ReturnedItems.Count == 0)
                return;
                
            StringBuilder details = new StringBuilder();
            details.AppendLine($"Returns Credit Details for {SelectedRestaurant.Name}");
            details.AppendLine($"----------------------------------------");
            
            foreach (var item in ReturnedItems)
            {
                details.AppendLine($"• {item.BanhMiTypeName}");
                details.AppendLine($"  Quantity: {item.Quantity}");
                details.AppendLine($"  Return Date: {item.ReturnDate:MM/dd/yyyy}");
                details.AppendLine($"  Original Delivery: {item.OriginalDeliveryDate:MM/dd/yyyy}");
                details.AppendLine($"  Credit Amount: {item.CreditAmount:C}");
                details.AppendLine();
            }
            
            details.AppendLine($"Total Credit: {ReturnsCredit:C}");
            
            MessageBox.Show(details.ToString(), "Returns Credit Details", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private bool CanSaveOrder() => SelectedRestaurant != null && CurrentOrderItems.Any();

        /// <summary>
        /// Builds a new Order from the form. An order being edited is saved as a new record, and
        /// the old one is then deleted.
        /// </summary>
        private void SaveOrder()
        {
            if (!CanSaveOrder())
            {
                MessageBox.Show("Please select a restaurant and add items to the order.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Items is a new list, so clearing CurrentOrderItems afterwards does not empty the
            // saved order, though it holds the same OrderItem objects. IsPaid is carried over from
            // the edited order and is false for new orders.
            var newOrder = new Order
            {
                RestaurantId = SelectedRestaurant.Id,
                RestaurantName = SelectedRestaurant.Name,
                OrderDate = OrderDate,
                Items = new List<OrderItem>(CurrentOrderItems),
                TotalAmount = FinalTotal, // Use the total after applying credit
                TotalCost = CurrentOrderTotalCost,
                IsPaid = _editingOrder?.IsPaid ?? false
            };
            // A value of 0 means no stored order needs to be taken out if something fails.
            int orderId = 0;
            
            try
            {
                // The order is stored before the returns are marked as applied. If a later step
                // throws, the catch below takes the stored order out again, so a retry neither
                // saves it twice nor applies the credit twice.
                orderId = _dbService.AddOrder(newOrder);
                
                string message = $"Order #{orderId} saved successfully!";
                
                // Mark returns as applied if credit was used
                if (HasReturns && ReturnedItems.Any())
                {
                    // Get the IDs of returned items that were used
                    var returnedItemIds = ReturnedItems.Select(r => r.Id).ToList();
                    
                    // Mark each returned item as applied
                    _dbService.MarkReturnedItemsAsApplied(returnedItemIds, OrderDate);
                }

                // An edited order is replaced by the one just stored.
                if (_editingOrder != null)
                {
                    // The old order is deleted only after the new one is stored and its returns
                    // are marked, so a failure before this keeps the original.
                    _dbService.DeleteOrder(_editingOrder.Id);
                }
                // Every step is stored, so a failure below no longer takes the order out.
                orderId = 0;
                
                if (HasReturns)
                {
                    message += $"\nCredit for {ReturnedItems.Count} returned items applied: {ReturnsCredit:C}";
                }
                
                MessageBox.Show(message, "Order Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                
                // The list is refreshed before ClearForm, and ClearForm also forgets
                // _editingOrder, so the next save creates a fresh order.
                LoadOrdersForDate();
                ClearForm();
            }
            catch (Exception ex)
            {
                // For example, if AddOrder returns 57 and marking the returns throws, order 57 is
                // deleted. The form stays filled so the user can try again.
                if (orderId != 0)
                {
                    _dbService.DeleteOrder(orderId);
                }
                MessageBox.Show($"Error saving order: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool CanSaveAsTemplate() => SelectedRestaurant != null && CurrentOrderItems.Any();

        /// <summary>
        /// Asks for a name in a window built in code, then stores the current lines as a template
        /// for the selected restaurant.
        /// </summary>
        private void SaveAsTemplate()
        {
            if (!CanSaveAsTemplate())
            {
                MessageBox.Show("Please select a restaurant and add items to the template.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var dialog = new Window
            {
                Title = "Save Order Template",
                Width = 300,
                Height = 150,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize
            };

            var panel = new StackPanel { Margin = new Thickness(10) };
            
            var label = new TextBlock
            {
                Text = "Template Name:",
                Margin = new Thickness(0, 0, 0, 5)
            };
            
            var textBox = new TextBox
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            
            // Pre-fill with restaurant name + "Template" if not already set
            if (!string.IsNullOrEmpty(TemplateName))
            {
                textBox.Text = TemplateName;
            }
            else
            {
                textBox.Text = SelectedRestaurant.Name + " Template";
            }
            
            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            
            var okButton = new Button
            {
                Content = "Save",
                Width = 80,
                Margin = new Thickness(0, 0, 10, 0)
            };
            
            var cancelButton = new Button
            {
                Content = "Cancel",
                Width = 80
            };
            
            okButton.Click += (s, e) =>
            {
                // A blank or whitespace name keeps the dialog open, so the dialog closes with true
                // only when the name is filled in.
                if (string.IsNullOrWhiteSpace(textBox.Text))
                {
                    MessageBox.Show("Please enter a template name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                dialog.DialogResult = true;
                dialog.Close();
            };
            
            cancelButton.Click += (s, e) =>
            {
                dialog.DialogResult = false;
                dialog.Close();
            };
            
            buttonPanel.Children.Add(okButton);
            buttonPanel.Children.Add(cancelButton);
            
            panel.Children.Add(label);
            panel.Children.Add(textBox);
            panel.Children.Add(buttonPanel);
            
            dialog.Content = panel;
            
            // ShowDialog blocks until the window closes. Cancel, or closing the window any other
            // way, gives a result other than true, and nothing is saved.
            var result = dialog.ShowDialog();
            
            if (result == true)
            {
                TemplateName = textBox.Text;
                
                // Create a new template from the current order items
                var newTemplate = new OrderTemplate
                {
                    RestaurantId = SelectedRestaurant.Id,
                    RestaurantName = SelectedRestaurant.Name,
                    TemplateName = TemplateName,
                    Items = new List<OrderItem>(CurrentOrderItems) // Copy the item list
                };
                
                try
                {
                    _dbService.SaveOrderTemplate(newTemplate);
                    MessageBox.Show($"Template '{TemplateName}' saved successfully!", "Template Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                    
                    // Refresh the templates list
                    LoadOrderTemplatesForRestaurant(SelectedRestaurant.Id);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error saving template: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        
        /// <summary>
        /// Replaces the current lines with copies of the template's lines, after confirmation if
        /// the order is not empty.
        /// </summary>
        private void LoadTemplate(OrderTemplate template)
        {
            if (template == null) return;
            
            // Ask for confirmation if current order has items
            if (CurrentOrderItems.Any())
            {
                var result = MessageBox.Show("Do you want to replace the current order items with this template?", 
                    "Confirm Load Template", MessageBoxButton.YesNo, MessageBoxImage.Question);
                
                if (result != MessageBoxResult.Yes) return;
            }
            
            // Clear current order and load template items
            CurrentOrderItems.Clear();
            
            foreach (var item in template.Items)
            {
                // The copies carry no DeliveryDate, so later adds of the same type through
                // AddItemToOrder merge into them. Prices come from the template as stored, not
                // from the current types.
                CurrentOrderItems.Add(new OrderItem
                {
                    BanhMiTypeId = item.BanhMiTypeId,
                    BanhMiTypeName = item.BanhMiTypeName,
                    Quantity = item.Quantity,
                    UnitPrice = item.UnitPrice,
                    UnitCostPrice = item.UnitCostPrice
                });
            }
            
            RecalculateTotals();
            SaveOrderCommand.NotifyCanExecuteChanged();
        }
        
        /// <summary>
        /// The template leaves the displayed list only after the database delete succeeds, so a
        /// failure leaves both unchanged.
        /// </summary>
        private void DeleteTemplate(OrderTemplate template)
        {
            if (template == null) return;
            
            var result = MessageBox.Show($"Are you sure you want to delete the template '{template.TemplateName}'?", 
                "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            
            if (result != MessageBoxResult.Yes) return;
            
            try
            {
                _dbService.DeleteOrderTemplate(template.Id);
                OrderTemplates.Remove(template);
                MessageBox.Show("Template deleted successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error deleting template: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads an existing order into the form. SaveOrder later stores it as a new order and
        /// deletes the original.
        /// </summary>
        private void EditOrder(Order order)
        {
            if (order == null) return;

            // Ask for confirmation if current order has items
            if (CurrentOrderItems.Any())
            {
                var result = MessageBox.Show("You have unsaved items in the current order. Do you want to discard them and edit this order?", 
                    "Confirm Edit", MessageBoxButton.YesNo, MessageBoxImage.Question);
                
                if (result != MessageBoxResult.Yes) return;
            }

            // Get complete order with all items
            var orderWithDetails = _dbService.GetOrderWithDetails(order.Id);
            // If the order can no longer be found, the method returns before touching the form,
            // even after the user agreed to discard the current lines.
            if (orderWithDetails == null) return;

            // Load order data into the form
            SelectedRestaurant = Restaurants.FirstOrDefault(r => r.Id == orderWithDetails.RestaurantId);
            CurrentOrderItems.Clear();
            foreach (var item in orderWithDetails.Items)
            {
                CurrentOrderItems.Add(item);
            }

            // Remove the order from the list since we're editing it
            _editingOrder = orderWithDetails;
            // The order is removed only from the displayed list. Its database row stays until
            // SaveOrder deletes it, so reloading the list shows it again.
            OrdersForDate.Remove(order);
        }

        /// <summary>
        /// Deletes after confirmation. The list entry goes only after the database delete succeeds.
        /// </summary>
        private void DeleteOrder(Order order)
        {
            if (order == null) return;

            var result = MessageBox.Show($"Are you sure you want to delete Order #{order.Id}?", 
                "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            
            if (result != MessageBoxResult.Yes) return;

            try
            {
                _dbService.DeleteOrder(order.Id);
                OrdersForDate.Remove(order);
                MessageBox.Show("Order deleted successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error deleting order: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ClearForm()
        {
            _editingOrder = null;
            CurrentOrderItems.Clear();
            SelectedBanhMiTypeToAdd = null;
            QuantityToAdd = 1;
            // The restaurant is cleared only if this actually changes the area. When the area is
            // already "All Areas", SetProperty returns false, so the filter does not run and the
            // current restaurant stays selected.
            SelectedArea = Areas.FirstOrDefault(a => a.Id == 0);
            SelectedPreviousBanhMiType = null;
            PreviousQuantity = 1;
            PreviousDeliveryDate = DateTime.Today.AddDays(-1);
            // This is called last so the totals and the returns credit reflect the emptied list.
            RecalculateTotals();
        }
        
        /// <summary>
        /// Prints invoices for orders in the displayed list that are not yet printed. With
        /// ShowOnlyUnprinted off, printed orders are in the list but are skipped here.
        /// </summary>
        private void PrintAllInvoices()
        {
            // Determine which orders to print: only those that haven't been printed yet
            var ordersToPrint = OrdersForDate.Where(o => !o.IsPrinted).ToList();

            if (!ordersToPrint.Any())
            {
                MessageBox.Show(
                    "There are no new orders to print. All orders have already been printed.",
                    "No Unprinted Orders",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            try
            {
                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
                // If the print dialog is cancelled, nothing is printed and no order is marked.
                if (printDialog.ShowDialog() == true)
                {
                    // Create the combined document with only the new orders
                    FlowDocument allInvoices = _invoiceService.CreateInvoicesDocument(ordersToPrint);
                
                    // Print the document
                    string jobDescription = $"NewInvoices_{OrderDate:yyyy-MM-dd}.pdf";
                    printDialog.PrintDocument(((IDocumentPaginatorSource)allInvoices).DocumentPaginator, jobDescription);
                    
                    // Update the database to mark these orders as printed
                    var orderIds = ordersToPrint.Select(o => o.Id).ToList();
                    // Orders are marked as printed in the database only after PrintDocument
                    // returns without throwing.
                    _dbService.UpdateOrdersPrintedStatus(orderIds, true);
                    
                    // Update the local collection to reflect the change
                    foreach (var order in ordersToPrint)
                    {
                        // The loaded objects are updated too, so when the list is not reloaded
                        // these entries still show as printed.
                        order.IsPrinted = true;
                    }

                    // Refresh the list if we are filtering for un-printed orders
                    if (ShowOnlyUnprinted)
                    {
                        LoadOrdersForDate();
                    }
                    
                    MessageBox.Show($"{ordersToPrint.Count} new invoice(s) have been sent to the printer.", 
                                    "Printing Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error printing invoices: {ex.Message}", "Printing Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
