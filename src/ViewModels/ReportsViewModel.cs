/*
 * Gets the orders in a chosen date range from DatabaseService, publishes their totals through
 * bindable properties, and exports a five-sheet Excel workbook. GenerateReportCommand runs
 * GenerateReport, which reads the orders once, sets the four totals (raising change
 * notifications), and only then asks for a save path. If the user cancels, the totals stay updated
 * but nothing is written. The order-items sheet makes one extra GetOrderWithDetails call per
 * order. Any exception while building or saving the workbook is reported in a message box instead
 * of being rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenteRix.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using OfficeOpenXml;
using System.Drawing;
using System.IO;
using System.Windows;

namespace RenteRix.ViewModels;

/// <summary>
/// View model behind the reports screen: StartDate and EndDate are inputs bound from the view, and
/// the Total* properties are outputs filled by GenerateReport.
/// </summary>
public class ReportsViewModel : ObservableObject
{
    /// <summary>
    /// Resolved once in the constructor from the application-wide service provider and used for
    /// both the range query and the per-order detail lookups.
    /// </summary>
    private readonly DatabaseService _dbService;
    /// <summary>
    /// Defaults to a range from one month before today through today. Both bounds are midnight
    /// values, and GenerateReport widens the end bound to cover the whole last day.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddMonths(-1);
    private DateTime _endDate = DateTime.Today;
    /// <summary>
    /// These four backing fields hold the results of the last GenerateReport run until the next run
    /// overwrites them.
    /// </summary>
    private decimal _totalRevenue;
    private decimal _totalCostOfGoods;
    private decimal _totalProfit;
    private int _totalOrders;

    /// <summary>
    /// SetProperty raises PropertyChanged only when the new value differs from the stored one.
    /// Nothing here checks that StartDate is on or before EndDate.
    /// </summary>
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

    public decimal TotalRevenue
    {
        get => _totalRevenue;
        set => SetProperty(ref _totalRevenue, value);
    }

    public decimal TotalCostOfGoods
    {
        get => _totalCostOfGoods;
        set => SetProperty(ref _totalCostOfGoods, value);
    }

    /// <summary>
    /// Set from TotalRevenue minus TotalCostOfGoods, not summed from each order's Profit, which the
    /// daily, restaurant and detailed sheets use instead.
    /// </summary>
    public decimal TotalProfit
    {
        get => _totalProfit;
        set => SetProperty(ref _totalProfit, value);
    }

    public int TotalOrders
    {
        get => _totalOrders;
        set => SetProperty(ref _totalOrders, value);
    }

    /// <summary>
    /// Built without a CanExecute predicate, so the bound button is always enabled.
    /// </summary>
    public IRelayCommand GenerateReportCommand { get; }

    /// <summary>
    /// Takes no parameters and pulls its dependency from App.ServiceProvider. GetService returns
    /// null for an unregistered type, and the ! only silences the nullable warning.
    /// </summary>
    public ReportsViewModel()
    {
        _dbService = App.ServiceProvider.GetService<DatabaseService>()!;
        
        // Generation runs synchronously on the calling thread, so the UI waits for the query, the
        // dialog and the whole workbook build.
        GenerateReportCommand = new RelayCommand(GenerateReport);

        // Set up EPPlus license context
        ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
    }

    /// <summary>
    /// Queries from StartDate to one tick before midnight after EndDate. For an EndDate at
    /// midnight, AddDays(1).AddTicks(-1) gives 23:59:59.9999999 of that same day, so orders placed
    /// at any time on the last day are included.
    /// </summary>
    private void GenerateReport()
    {
        // Get orders for the date range
        var orders = _dbService.GetOrders(StartDate, EndDate.AddDays(1).AddTicks(-1));

        // Calculate summary values
        TotalRevenue = orders.Sum(o => o.TotalAmount);
        // orders is enumerated again here and by every count, grouping and sort below, so each
        // pass works on the same query result.
        TotalCostOfGoods = orders.Sum(o => o.TotalCost);
        // Uses the just-assigned properties, so revenue 1,250.00 and cost 800.00 give a profit of
        // 450.00.
        TotalProfit = TotalRevenue - TotalCostOfGoods;
        // With no orders in range, all three sums and this count are zero, and the export still
        // produces sheets that hold only header rows.
        TotalOrders = orders.Count();

        // Create Excel file
        var saveFileDialog = new SaveFileDialog
        {
            Filter = "Excel Files|*.xlsx",
            Title = "Save Report",
            FileName = $"Detailed_Report_{StartDate:yyyyMMdd}_to_{EndDate:yyyyMMdd}.xlsx"
        };

        // ShowDialog returns a nullable bool that is true only when the user confirms a path.
        // Cancel or close skips the export entirely.
        if (saveFileDialog.ShowDialog() == true)
        {
            // The try covers workbook construction, the per-order detail lookups and the save, but
            // not the range query above.
            try
            {
                // The package lives only inside this using block, so it is disposed right after
                // SaveAs and before the success message appears.
                using (var package = new ExcelPackage())
                {
                    // Create summary worksheet
                    var summarySheet = package.Workbook.Worksheets.Add("Summary");
                    // Row 1 is the period line, row 2 is left empty as a spacer, and rows 3 to 6
                    // hold the totals.
                    summarySheet.Cells[1, 1].Value = "Report Period";
                    // Shows the date-only bounds the user picked, not the end-of-day value passed
                    // to the query.
                    summarySheet.Cells[1, 2].Value = $"{StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}";

                    summarySheet.Cells[3, 1].Value = "Total Orders";
                    summarySheet.Cells[3, 2].Value = TotalOrders;

                    summarySheet.Cells[4, 1].Value = "Total Revenue";
                    summarySheet.Cells[4, 2].Value = TotalRevenue;
                    // Currency format with thousands separators and two decimals, so 1234.5
                    // displays as $1,234.50.
                    summarySheet.Cells[4, 2].Style.Numberformat.Format = "$#,##0.00";

                    summarySheet.Cells[5, 1].Value = "Total Cost of Goods";
                    summarySheet.Cells[5, 2].Value = TotalCostOfGoods;
                    summarySheet.Cells[5, 2].Style.Numberformat.Format = "$#,##0.00";

                    summarySheet.Cells[6, 1].Value = "Total Profit";
                    summarySheet.Cells[6, 2].Value = TotalProfit;
                    summarySheet.Cells[6, 2].Style.Numberformat.Format = "$#,##0.00";

                    // Style the summary sheet
                    {
                        // Covers A1:B6, including the empty spacer row, and applies a thin border
                        // to every side of every cell in it.
                        var range = summarySheet.Cells[1, 1, 6, 2];
                        range.Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                    }

                    // Row 1 is the header band on every sheet. On this sheet it is the report
                    // period line, so that row gets the blue fill and bold white text.
                    summarySheet.Cells[1, 1, 1, 2].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    // The same RGB blue is reused for the header row of each sheet.
                    summarySheet.Cells[1, 1, 1, 2].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(68, 114, 196));
                    summarySheet.Cells[1, 1, 1, 2].Style.Font.Color.SetColor(Color.White);
                    summarySheet.Cells[1, 1, 1, 2].Style.Font.Bold = true;

                    // Create Daily Summary worksheet
                    var dailySheet = package.Workbook.Worksheets.Add("Daily Summary");
                    dailySheet.Cells[1, 1].Value = "Date";
                    dailySheet.Cells[1, 2].Value = "Orders";
                    dailySheet.Cells[1, 3].Value = "Revenue";
                    dailySheet.Cells[1, 4].Value = "Cost";
                    dailySheet.Cells[1, 5].Value = "Profit";

                    // Groups by the calendar date of OrderDate in ascending order. Days without
                    // orders get no row, so the dates can have gaps.
                    var dailySummaries = orders
                        .GroupBy(o => o.OrderDate.Date)
                        .OrderBy(g => g.Key);

                    // After the loop, dailyRow is one past the last written row, so dailyRow - 1
                    // is the last data row. With no orders it is 1, and the border and filter
                    // ranges cover only the header.
                    int dailyRow = 2;
                    foreach (var day in dailySummaries)
                    {
                        // Stored as a DateTime and shown through the date number format, so Excel
                        // can still sort and filter the column by date.
                        dailySheet.Cells[dailyRow, 1].Value = day.Key;
                        dailySheet.Cells[dailyRow, 1].Style.Numberformat.Format = "yyyy-mm-dd";
                        dailySheet.Cells[dailyRow, 2].Value = day.Count();
                        dailySheet.Cells[dailyRow, 3].Value = day.Sum(o => o.TotalAmount);
                        dailySheet.Cells[dailyRow, 3].Style.Numberformat.Format = "$#,##0.00";
                        dailySheet.Cells[dailyRow, 4].Value = day.Sum(o => o.TotalCost);
                        dailySheet.Cells[dailyRow, 4].Style.Numberformat.Format = "$#,##0.00";
                        // Uses each order's own Profit, so this column need not equal the Revenue
                        // minus Cost columns beside it.
                        dailySheet.Cells[dailyRow, 5].Value = day.Sum(o => o.Profit);
                        dailySheet.Cells[dailyRow, 5].Style.Numberformat.Format = "$#,##0.00";
                        dailyRow++;
                    }

                    // Style the daily summary
                    {
                        // Sized from the row counter, so the border grid ends at the last day
                        // actually written.
                        var range = dailySheet.Cells[1, 1, dailyRow - 1, 5];
                        range.Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                    }

                    dailySheet.Cells[1, 1, 1, 5].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    dailySheet.Cells[1, 1, 1, 5].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(68, 114, 196));
                    dailySheet.Cells[1, 1, 1, 5].Style.Font.Color.SetColor(Color.White);
                    dailySheet.Cells[1, 1, 1, 5].Style.Font.Bold = true;

                    // Add filters to the daily summary
                    dailySheet.Cells[1, 1, dailyRow - 1, 5].AutoFilter = true;

                    // Create Restaurant Summary worksheet
                    var restaurantSheet = package.Workbook.Worksheets.Add("Restaurant Summary");
                    restaurantSheet.Cells[1, 1].Value = "Restaurant";
                    restaurantSheet.Cells[1, 2].Value = "Orders";
                    restaurantSheet.Cells[1, 3].Value = "Revenue";
                    restaurantSheet.Cells[1, 4].Value = "Cost";
                    restaurantSheet.Cells[1, 5].Value = "Profit";

                    // Groups by exact RestaurantName, so names that differ in case or spacing get
                    // separate rows. Rows are sorted by revenue, highest first. OrderByDescending
                    // is stable, so restaurants with equal revenue keep the order in which they
                    // first appear.
                    var restaurantSummaries = orders
                        .GroupBy(o => o.RestaurantName)
                        .OrderByDescending(g => g.Sum(o => o.TotalAmount));

                    // Plays the same one-past-last role as dailyRow, and the border and filter
                    // ranges below depend on it.
                    int row = 2;
                    foreach (var restaurant in restaurantSummaries)
                    {
                        restaurantSheet.Cells[row, 1].Value = restaurant.Key;
                        restaurantSheet.Cells[row, 2].Value = restaurant.Count();
                        restaurantSheet.Cells[row, 3].Value = restaurant.Sum(o => o.TotalAmount);
                        restaurantSheet.Cells[row, 3].Style.Numberformat.Format = "$#,##0.00";
                        restaurantSheet.Cells[row, 4].Value = restaurant.Sum(o => o.TotalCost);
                        restaurantSheet.Cells[row, 4].Style.Numberformat.Format = "$#,##0.00";
                        restaurantSheet.Cells[row, 5].Value = restaurant.Sum(o => o.Profit);
                        restaurantSheet.Cells[row, 5].Style.Numberformat.Format = "$#,##0.00";
                        row++;
                    }

                    // Style the restaurant summary
                    {
                        var range = restaurantSheet.Cells[1, 1, row - 1, 5];
                        range.Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                    }

                    restaurantSheet.Cells[1, 1, 1, 5].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    restaurantSheet.Cells[1, 1, 1, 5].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(68, 114, 196));
                    restaurantSheet.Cells[1, 1, 1, 5].Style.Font.Color.SetColor(Color.White);
                    restaurantSheet.Cells[1, 1, 1, 5].Style.Font.Bold = true;

                    // Add filters to the restaurant summary
                    restaurantSheet.Cells[1, 1, row - 1, 5].AutoFilter = true;

                    // Create Detailed Orders worksheet
                    var detailedSheet = package.Workbook.Worksheets.Add("Detailed Orders");
                    // One row per order, with columns A to G matching the header cells set here.
                    detailedSheet.Cells[1, 1].Value = "Order ID";
                    detailedSheet.Cells[1, 2].Value = "Restaurant";
                    detailedSheet.Cells[1, 3].Value = "Order Date";
                    detailedSheet.Cells[1, 4].Value = "Total Amount";
                    detailedSheet.Cells[1, 5].Value = "Cost";
                    detailedSheet.Cells[1, 6].Value = "Profit";
                    detailedSheet.Cells[1, 7].Value = "Paid";

                    int detailedRow = 2;
                    // Sorted by full OrderDate timestamp, oldest first. Orders with identical
                    // timestamps keep their query order because OrderBy is stable.
                    foreach (var order in orders.OrderBy(o => o.OrderDate))
                    {
                        detailedSheet.Cells[detailedRow, 1].Value = order.Id;
                        detailedSheet.Cells[detailedRow, 2].Value = order.RestaurantName;
                        detailedSheet.Cells[detailedRow, 3].Value = order.OrderDate;
                        // Only the date part is displayed, but the cell still holds the full
                        // timestamp.
                        detailedSheet.Cells[detailedRow, 3].Style.Numberformat.Format = "yyyy-mm-dd";
                        detailedSheet.Cells[detailedRow, 4].Value = order.TotalAmount;
                        detailedSheet.Cells[detailedRow, 4].Style.Numberformat.Format = "$#,##0.00";
                        detailedSheet.Cells[detailedRow, 5].Value = order.TotalCost;
                        detailedSheet.Cells[detailedRow, 5].Style.Numberformat.Format = "$#,##0.00";
                        detailedSheet.Cells[detailedRow, 6].Value = order.Profit;
                        detailedSheet.Cells[detailedRow, 6].Style.Numberformat.Format = "$#,##0.00";
                        // Written as Yes/No text rather than a boolean, so the filter offers those
                        // two strings.
                        detailedSheet.Cells[detailedRow, 7].Value = order.IsPaid ? "Yes" : "No";
                        detailedRow++;
                    }

                    // Style the detailed orders
                    {
                        var range = detailedSheet.Cells[1, 1, detailedRow - 1, 7];
                        range.Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                    }

                    detailedSheet.Cells[1, 1, 1, 7].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    detailedSheet.Cells[1, 1, 1, 7].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(68, 114, 196));
                    detailedSheet.Cells[1, 1, 1, 7].Style.Font.Color.SetColor(Color.White);
                    detailedSheet.Cells[1, 1, 1, 7].Style.Font.Bold = true;

                    // Add filters to the detailed orders
                    detailedSheet.Cells[1, 1, detailedRow - 1, 7].AutoFilter = true;

                    // Create Order Items worksheet
                    var itemsSheet = package.Workbook.Worksheets.Add("Order Items");
                    // One row per line item across all orders, with ten columns in the order of
                    // these headers.
                    itemsSheet.Cells[1, 1].Value = "Order ID";
                    itemsSheet.Cells[1, 2].Value = "Restaurant";
                    itemsSheet.Cells[1, 3].Value = "Order Date";
                    itemsSheet.Cells[1, 4].Value = "Item";
                    itemsSheet.Cells[1, 5].Value = "Quantity";
                    itemsSheet.Cells[1, 6].Value = "Unit Price";
                    itemsSheet.Cells[1, 7].Value = "Unit Cost";
                    itemsSheet.Cells[1, 8].Value = "Subtotal";
                    itemsSheet.Cells[1, 9].Value = "Subtotal Cost";
                    itemsSheet.Cells[1, 10].Value = "Item Profit";

                    int itemRow = 2;
                    // Second pass over the sorted orders, making one GetOrderWithDetails call per
                    // order. A null result or an order with no items adds no rows.
                    foreach (var order in orders.OrderBy(o => o.OrderDate))
                    {
                        var detailedOrder = _dbService.GetOrderWithDetails(order.Id);
                        if (detailedOrder != null)
                        {
                            foreach (var item in detailedOrder.Items)
                            {
                                // Order ID, restaurant and date come from the range query's order,
                                // not from detailedOrder. Only the item fields come from the
                                // detail lookup.
                                itemsSheet.Cells[itemRow, 1].Value = order.Id;
                                itemsSheet.Cells[itemRow, 2].Value = order.RestaurantName;
                                itemsSheet.Cells[itemRow, 3].Value = order.OrderDate;
                                itemsSheet.Cells[itemRow, 3].Style.Numberformat.Format = "yyyy-mm-dd";
                                itemsSheet.Cells[itemRow, 4].Value = item.BanhMiTypeName;
                                itemsSheet.Cells[itemRow, 5].Value = item.Quantity;
                                itemsSheet.Cells[itemRow, 6].Value = item.UnitPrice;
                                itemsSheet.Cells[itemRow, 6].Style.Numberformat.Format = "$#,##0.00";
                                itemsSheet.Cells[itemRow, 7].Value = item.UnitCostPrice;
                                itemsSheet.Cells[itemRow, 7].Style.Numberformat.Format = "$#,##0.00";
                                itemsSheet.Cells[itemRow, 8].Value = item.SubTotal;
                                itemsSheet.Cells[itemRow, 8].Style.Numberformat.Format = "$#,##0.00";
                                itemsSheet.Cells[itemRow, 9].Value = item.SubTotalCost;
                                itemsSheet.Cells[itemRow, 9].Style.Numberformat.Format = "$#,##0.00";
                                // Worked out here per line, so subtotal 30.00 and subtotal cost
                                // 18.50 give an item profit of 11.50.
                                itemsSheet.Cells[itemRow, 10].Value = item.SubTotal - item.SubTotalCost;
                                itemsSheet.Cells[itemRow, 10].Style.Numberformat.Format = "$#,##0.00";
                                itemRow++;
                            }
                        }
                    }

                    // Style the order items
                    {
                        // itemRow - 1 is the last item row, or 1 when no items were written.
                        var range = itemsSheet.Cells[1, 1, itemRow - 1, 10];
                        range.Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                        range.Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
                    }

                    itemsSheet.Cells[1, 1, 1, 10].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    itemsSheet.Cells[1, 1, 1, 10].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(68, 114, 196));
                    itemsSheet.Cells[1, 1, 1, 10].Style.Font.Color.SetColor(Color.White);
                    itemsSheet.Cells[1, 1, 1, 10].Style.Font.Bold = true;

                    // Add filters to the order items
                    itemsSheet.Cells[1, 1, itemRow - 1, 10].AutoFilter = true;

                    // Auto-fit columns for all worksheets
                    summarySheet.Cells[summarySheet.Dimension.Address].AutoFitColumns();
                    // Dimension is non-null for each sheet here because every sheet has at least
                    // its header row written.
                    dailySheet.Cells[dailySheet.Dimension.Address].AutoFitColumns();
                    restaurantSheet.Cells[restaurantSheet.Dimension.Address].AutoFitColumns();
                    detailedSheet.Cells[detailedSheet.Dimension.Address].AutoFitColumns();
                    itemsSheet.Cells[itemsSheet.Dimension.Address].AutoFitColumns();

                    // Save the file
                    package.SaveAs(new FileInfo(saveFileDialog.FileName));
                }
                // Reached only after a successful save and after the package has been disposed.
                MessageBox.Show("Detailed report has been exported successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the user stays on the reports screen
                // with the totals from this run.
                MessageBox.Show($"Error exporting report: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
