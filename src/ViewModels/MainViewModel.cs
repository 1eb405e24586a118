/*
 * Drives top-level navigation by holding the view object currently shown and exposing one command
 * per screen. Each command replaces CurrentView with a newly constructed view, and SetProperty
 * raises the change notification that lets whatever displays CurrentView swap its content. The
 * constructor builds all the commands first and then opens the dashboard, so CurrentView is never
 * null once construction finishes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenteRix.Views;

namespace RenteRix.ViewModels
{
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Typed as object so any view type can be assigned; it holds only the screen currently
        /// shown.
        /// </summary>
        private object _currentView;

        public object CurrentView
        {
            get => _currentView;
            set => SetProperty(ref _currentView, value);
        }

        public IRelayCommand NavigateToDashboardCommand { get; }
        public IRelayCommand NavigateToManageBanhMiCommand { get; }
        public IRelayCommand NavigateToManageAreasCommand { get; }
        public IRelayCommand NavigateToManageRestaurantsCommand { get; }
        public IRelayCommand NavigateToManageRestaurantBanhMiCommand { get; }
        public IRelayCommand NavigateToCreateOrderCommand { get; }
        public IRelayCommand NavigateToViewOrdersCommand { get; }
        public IRelayCommand NavigateToReportsCommand { get; }
        public IRelayCommand NavigateToUnpaidInvoiceReportCommand { get; }
        public IRelayCommand NavigateToManageReturnsCommand { get; }
        public IRelayCommand NavigateToCompanySettingsCommand { get; }

        public MainViewModel()
        {
            // Every navigation constructs a fresh view, so returning to a screen starts from a new
            // instance rather than the one shown before.
            NavigateToDashboardCommand = new RelayCommand(() => CurrentView = new DashboardView());
            NavigateToManageBanhMiCommand = new RelayCommand(() => CurrentView = new ManageBanhMiView());
            NavigateToManageAreasCommand = new RelayCommand(() => CurrentView = new ManageAreasView());
            NavigateToManageRestaurantsCommand = new RelayCommand(() => CurrentView = new ManageRestaurantsView());
            NavigateToManageRestaurantBanhMiCommand = new RelayCommand(() => CurrentView = new ManageRestaurantBanhMiView());
            NavigateToCreateOrderCommand = new RelayCommand(() => CurrentView = new CreateOrderView());
            NavigateToViewOrdersCommand = new RelayCommand(() => CurrentView = new ViewOrdersView());
            NavigateToReportsCommand = new RelayCommand(() => CurrentView = new ReportsView());
            NavigateToUnpaidInvoiceReportCommand = new RelayCommand(() => CurrentView = new UnpaidInvoiceReportView());
            NavigateToManageReturnsCommand = new RelayCommand(() => CurrentView = new ManageReturnsView());
            NavigateToCompanySettingsCommand = new RelayCommand(() => CurrentView = new CompanySettingsView());

            // Set through the property rather than the field so the initial dashboard also raises
            // PropertyChanged.
            CurrentView = new DashboardView();
        }
    }
}
