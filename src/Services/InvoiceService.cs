/*
 * Builds printable WPF flow documents for orders: a landscape A4 sheet holding three invoices per
 * page, a single portrait invoice, and a report of one restaurant's unpaid orders. Every invoice's
 * content comes from CreateInvoiceTable, a one-column table with stacked rows for the title, order
 * details, item grid and totals. For the three-up sheet, CreateCompleteInvoiceVisual wraps that
 * table (built without its own border or footer) in a fixed-height bordered grid and adds the
 * closing message and line itself. The standalone invoice instead uses the table's own border,
 * spacing and footer rows. Each call builds fresh objects, and the class keeps no state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using RenteRix.Models;

namespace RenteRix.Services
{
    /// <summary>
    /// Stateless builder: each public method returns a new FlowDocument that the caller can show or
    /// print.
    /// </summary>
    public class InvoiceService
    {
        // A4 dimensions in device-independent pixels (96 dpi)
        private const double A4Width = 793.7;
        /// <summary>
        /// Both sizes are used swapped in the three-up layout, so the page width is the A4 height
        /// and the page height is the A4 width.
        /// </summary>
        private const double A4Height = 1122.5;

        // Create landscape A4 pages with 3 invoices side by side on each page
        public FlowDocument CreateInvoicesDocument(List<Order> orders)
        {
            // Create a FlowDocument in landscape
            var document = new FlowDocument
            {
                PageWidth = A4Height,  // Swap to landscape
                PageHeight = A4Width,
                ColumnWidth = A4Height,
                PagePadding = new Thickness(10, 20, 10, 20)  // Slightly reduced vertical padding
            };

            // Calculate horizontal gap between invoices
            double gap = 30; // Width of gap between invoices
            // Worked numbers: 1122.5 minus 10 left and 10 right padding gives 1102.5 usable width,
            // which is split among the three invoices and two gaps.
            double availableWidth = A4Height - document.PagePadding.Left - document.PagePadding.Right;
            // 793.7 minus 20 top and 20 bottom padding gives 753.7, the height given to each
            // invoice box so one row of boxes fills one page.
            double availableHeight = A4Width - document.PagePadding.Top - document.PagePadding.Bottom;
            
            // Calculate invoice box dimensions (3 boxes side by side with 2 gaps)
            double boxWidth = (availableWidth - (2 * gap)) / 3;
            // Example: boxWidth = (1102.5 - 2 * 30) / 3 = 347.5, so every invoice box is 347.5 by
            // 753.7 pixels.
            double boxHeight = availableHeight;  // Use exact available height

            // Process orders in groups of 3
            for (int i = 0; i < orders.Count; i += 3)
            {
                // Add a section that will serve as a page
                var section = new Section();
                // Only sections after the first break before themselves, so the first group starts
                // on page one with no blank page in front of it. Each group of three orders
                // therefore begins a new page.
                if (i > 0)
                {
                    // Force a page break only between groups
                    section.BreakPageBefore = true;
                }

                // The section is attached to the document first and filled afterwards; the order
                // of these steps does not affect the result.
                document.Blocks.Add(section);

                // Create a single table with one row for this page
                var pageTable = new Table
                {
                    CellSpacing = 0
                };
                // The page table has no border or spacing, so only the borders drawn inside each
                // invoice box appear.
                pageTable.BorderThickness = new Thickness(0);
                section.Blocks.Add(pageTable);

                // Add columns with gap columns between invoices - use precise sizes
                pageTable.Columns.Add(new TableColumn { Width = new GridLength(boxWidth, GridUnitType.Pixel) });
                // The five columns alternate box, gap, box, gap, box. With the example sizes they
                // add up to 3 * 347.5 + 2 * 30 = 1102.5, exactly the usable width.
                pageTable.Columns.Add(new TableColumn { Width = new GridLength(gap, GridUnitType.Pixel) });
                pageTable.Columns.Add(new TableColumn { Width = new GridLength(boxWidth, GridUnitType.Pixel) });
                pageTable.Columns.Add(new TableColumn { Width = new GridLength(gap, GridUnitType.Pixel) });
                pageTable.Columns.Add(new TableColumn { Width = new GridLength(boxWidth, GridUnitType.Pixel) });

                // Create a row group
                var rowGroup = new TableRowGroup();
                pageTable.RowGroups.Add(rowGroup);

                // Create main row
                var mainRow = new TableRow();
                // A single row holds all five cells. Cells must be added in column order, because
                // a TableRow places each cell in the next column.
                rowGroup.Rows.Add(mainRow);

                // First invoice
                var cell1 = new TableCell
                {
                    Padding = new Thickness(0),
                    BorderThickness = new Thickness(0)
                };

                // Order at index i always exists here, because the loop condition guarantees i <
                // orders.Count.
                var invoice1 = CreateCompleteInvoiceVisual(orders[i], boxWidth, boxHeight);
                cell1.Blocks.Add(new BlockUIContainer(invoice1));
                mainRow.Cells.Add(cell1);

                // Gap cell
                var gapCell1 = new TableCell();
                // Gap cells stay empty and only reserve the 30-pixel space between boxes.
                mainRow.Cells.Add(gapCell1);

                // Second invoice (if exists)
                if (i + 1 < orders.Count)
                {
                    // With 7 orders the last group starts at i = 6, so the second and third
                    // positions fall to the empty placeholders. This keeps five cells in the row
                    // and leaves the lone invoice in the left column.
                    var cell2 = new TableCell
                    {
                        Padding = new Thickness(0),
                        BorderThickness = new Thickness(0)
                    };

                    // Same fixed size as the first box, so all invoices on a page line up
                    // regardless of how many items they have.
                    var invoice2 = CreateCompleteInvoiceVisual(orders[i + 1], boxWidth, boxHeight);
                    cell2.Blocks.Add(new BlockUIContainer(invoice2));
                    mainRow.Cells.Add(cell2);
                }
                else
                {
                    // Empty cell placeholder
                    mainRow.Cells.Add(new TableCell());
                }

                // Gap cell
                var gapCell2 = new TableCell();
                mainRow.Cells.Add(gapCell2);

                // Third invoice (if exists)
                if (i + 2 < orders.Count)
                {
                    var cell3 = new TableCell
                    {
                        Padding = new Thickness(0),
                        BorderThickness = new Thickness(0)
                    };

                    // The third box is filled only when i + 2 is still inside the list; otherwise
                    // a placeholder takes its place.
                    var invoice3 = CreateCompleteInvoiceVisual(orders[i + 2], boxWidth, boxHeight);
                    cell3.Blocks.Add(new BlockUIContainer(invoice3));
                    mainRow.Cells.Add(cell3);
                }
                else
                {
                    // Empty cell placeholder
                    mainRow.Cells.Add(new TableCell());
                }
            }

            // An empty order list skips the loop entirely and returns a document with page
            // settings but no blocks.
            return document;
        }

        // Create a complete visual representation of an invoice with fixed size
        private UIElement CreateCompleteInvoiceVisual(Order order, double boxWidth, double boxHeight)
        {
            // Create a grid to hold everything
            var mainGrid = new Grid
            {
                Height = boxHeight  // Set exact height
            };

            // Add border around the entire grid
            var border = new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Padding = new Thickness(10)
            };
            // The border is the grid's only child and is set to stretch, so it fills the grid's
            // fixed height. Every box therefore draws a frame of the full page height, however
            // short the invoice is.
            mainGrid.Children.Add(border);

            // Create content grid inside the border
            var contentGrid = new Grid();
            border.Child = contentGrid;

            // Define rows for header, flexible content area with invoice table, footer message, and line
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Header
            // Nothing is placed in this star-sized row, so it takes all height left over after the
            // auto rows. That pushes the message and the closing line to the bottom of the box.
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Middle content
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Footer message
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Footer line

            // Create invoice table - directly without excess document padding
            var invoiceTable = CreateInvoiceTable(order, true);
            
            // Create a document to hold the table with minimal padding
            var invoiceDocument = new FlowDocument();
            // The table is built with forEmbedding set to true, so it has no outer border, top
            // line, spacer or footer. This grid supplies its own frame, message and line instead.
            invoiceDocument.Blocks.Add(invoiceTable);
            
            // Create a scrollviewer to contain it
            var scrollViewer = new FlowDocumentScrollViewer
            {
                Document = invoiceDocument,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Margin = new Thickness(0)
            };
            
            // The viewer hosts the nested FlowDocument so a flow table can sit inside a UIElement.
            // Its scroll bars are disabled so none appear in the printed box.
            Grid.SetRow(scrollViewer, 0);
            contentGrid.Children.Add(scrollViewer);
            
            // Add message in this row
            var messageRow = new TextBlock
            {
                Text = "Thank you for your business!",
                FontStyle = FontStyles.Italic,
                TextAlignment = TextAlignment.Center,
                Padding = new Thickness(15, 10, 15, 5),
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Row 2 is auto-sized and sits under the empty star row, so the message lands just
            // above the closing line.
            Grid.SetRow(messageRow, 2);
            contentGrid.Children.Add(messageRow);

            // Add line at the bottom
            var footerLine = new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0),
                Height = 1
            };
            // A 1-pixel-high border with only a top edge draws a horizontal rule across the box
            // width.
            Grid.SetRow(footerLine, 3);
            contentGrid.Children.Add(footerLine);

            // Only the height is fixed here; the width comes from the table column the visual is
            // placed in.
            return mainGrid;
        }

        // Create a single invoice document
        public FlowDocument CreateSingleInvoiceDocument(Order order)
        {
            // No page size is set here, so the document's default page dimensions apply, with 40
            // pixels of padding on every side.
            var document = new FlowDocument
            {
                PagePadding = new Thickness(40)
            };
            
            // Default forEmbedding false adds the outer border, top line, spacing rows, thank-you
            // message and footer line.
            document.Blocks.Add(CreateInvoiceTable(order));
            return document;
        }

        // Create a report of one restaurant's unpaid orders in a period
        public FlowDocument CreateUnpaidInvoiceReport(Restaurant restaurant, List<Order> orders, DateTime startDate, DateTime endDate, decimal totalUnpaidAmount)
        {
            // The restaurant's name, the date range and the total are shown as passed in. Only the
            // orders list produces table rows.
            var document = new FlowDocument
            {
                PagePadding = new Thickness(40)
            };

            // Heading with the restaurant and the period
            var header = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 5)
            };
            header.Inlines.Add(new Run($"UNPAID INVOICES - {restaurant.Name}") { FontSize = 14, FontWeight = FontWeights.Bold });
            document.Blocks.Add(header);

            var period = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 15)
            };
            period.Inlines.Add(new Run("Period: ") { FontWeight = FontWeights.Bold });
            // In custom date formats "/" is the culture's date separator, so the printed separator
            // can differ by culture.
            period.Inlines.Add(new Run($"{startDate:MM/dd/yyyy} - {endDate:MM/dd/yyyy}"));
            document.Blocks.Add(period);

            // Orders table
            var ordersTable = new Table
            {
                CellSpacing = 0,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            // All three columns have equal star weight, so each gets one third of the table width.
            ordersTable.Columns.Add(new TableColumn { Width = new GridLength(2, GridUnitType.Star) }); // Order #
            ordersTable.Columns.Add(new TableColumn { Width = new GridLength(2, GridUnitType.Star) }); // Date
            ordersTable.Columns.Add(new TableColumn { Width = new GridLength(2, GridUnitType.Star) }); // Amount

            var rowGroup = new TableRowGroup();
            ordersTable.RowGroups.Add(rowGroup);

            var headerRow = new TableRow
            {
                Background = Brushes.LightGray
            };
            foreach (var title in new[] { "Order #", "Date", "Amount" })
            {
                // Each header cell has only a bottom border, which draws a single rule under the
                // gray header row.
                headerRow.Cells.Add(new TableCell(new Paragraph(new Run(title) { FontWeight = FontWeights.Bold }) { Margin = new Thickness(5, 3, 5, 3) })
                {
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    BorderBrush = Brushes.Black
                });
            }
            rowGroup.Rows.Add(headerRow);

            // Rows appear in the list's own order with no sorting or filtering. An empty list
            // leaves only the header row.
            foreach (var order in orders)
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run($"{order.Id}")) { Margin = new Thickness(5, 3, 5, 3) }));
                row.Cells.Add(new TableCell(new Paragraph(new Run($"{order.OrderDate:MM/dd/yyyy}")) { Margin = new Thickness(5, 3, 5, 3) }));
                // Amounts use two decimals in the current culture's format and are right-aligned
                // so the decimal places line up.
                row.Cells.Add(new TableCell(new Paragraph(new Run(order.TotalAmount.ToString("F2"))) { Margin = new Thickness(5, 3, 5, 3), TextAlignment = TextAlignment.Right }));
                rowGroup.Rows.Add(row);
            }
            document.Blocks.Add(ordersTable);

            // Total unpaid
            var totalPara = new Paragraph
            {
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // The total comes from the caller rather than from summing the rows above, so it is
            // printed exactly as given.
            totalPara.Inlines.Add(new Run("Total Unpaid: " + totalUnpaidAmount.ToString("F2")) { FontWeight = FontWeights.Bold });
            document.Blocks.Add(totalPara);

            return document;
        }

        // Helper method to create the invoice table
        private Table CreateInvoiceTable(Order order, bool forEmbedding = false)
        {
            // Zero cell spacing lets adjacent cell borders meet and form continuous lines.
            var table = new Table
            {
                CellSpacing = 0
            };

            // Apply border for standalone tables, but not for embedded ones
            if (!forEmbedding)
            {
                // Only standalone invoices get a frame here; embedded ones rely on the Border in
                // CreateCompleteInvoiceVisual.
                table.BorderBrush = Brushes.Black;
                table.BorderThickness = new Thickness(1);
            }

            // Add single column
            table.Columns.Add(new TableColumn());

            // Create a table row group
            var rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            // Add top line for standalone invoices
            if (!forEmbedding)
            {
                // An empty cell with only a top border draws a rule across the top of the
                // standalone invoice.
                var topLineRow = new TableRow();
                var topLineCell = new TableCell
                {
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(0, 1, 0, 0),
                    Padding = new Thickness(0)
                };
                topLineRow.Cells.Add(topLineCell);
                rowGroup.Rows.Add(topLineRow);
            }

            // Create header row
            var headerRow = new TableRow();
            var headerCell = new TableCell();
            var header = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 0) // Added top margin
            };
            // The heading text is fixed and does not depend on the order.
            header.Inlines.Add(new Run("GOLDEN CRUST BAKERY - INVOICE") { FontSize = 14, FontWeight = FontWeights.Bold });
            headerCell.Blocks.Add(header);
            headerRow.Cells.Add(headerCell);
            rowGroup.Rows.Add(headerRow);

            // Add blank separator row with line
            var separatorRow = new TableRow();
            // An empty cell with a top border and 10 pixels of padding above and below gives a
            // line under the heading plus vertical spacing.
            var separatorCell = new TableCell
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(0, 10, 0, 10)
            };
            separatorRow.Cells.Add(separatorCell);
            rowGroup.Rows.Add(separatorRow);

            // Create order info row
            var infoRow = new TableRow();
            // Horizontal padding of 15 indents the details and the item grid from the invoice
            // edges.
            var infoCell = new TableCell
            {
                Padding = new Thickness(15, 0, 15, 0)
            };

            // Order info
            var orderInfo = new Paragraph
            {
                Margin = new Thickness(0, 0, 0, 5)
            };
            orderInfo.Inlines.Add(new Run("Order #: ") { FontWeight = FontWeights.Bold });
            orderInfo.Inlines.Add(new Run($"{order.Id}"));
            infoCell.Blocks.Add(orderInfo);

            var dateInfo = new Paragraph
            {
                Margin = new Thickness(0, 0, 0, 5)
            };
            dateInfo.Inlines.Add(new Run("Date: ") { FontWeight = FontWeights.Bold });
            dateInfo.Inlines.Add(new Run($"{order.OrderDate:MM/dd/yyyy}"));
            infoCell.Blocks.Add(dateInfo);

            var restaurantInfo = new Paragraph
            {
                Margin = new Thickness(0, 0, 0, 5)
            };
            restaurantInfo.Inlines.Add(new Run("Restaurant: ") { FontWeight = FontWeights.Bold });
            restaurantInfo.Inlines.Add(new Run(order.RestaurantName));
            infoCell.Blocks.Add(restaurantInfo);

            var statusInfo = new Paragraph
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            statusInfo.Inlines.Add(new Run("Status: ") { FontWeight = FontWeights.Bold });
            // The status depends only on IsPaid: true prints "Paid" and false prints "Unpaid".
            statusInfo.Inlines.Add(new Run(order.IsPaid ? "Paid" : "Unpaid"));
            infoCell.Blocks.Add(statusInfo);

            infoRow.Cells.Add(infoCell);
            rowGroup.Rows.Add(infoRow);

            // Create table for items
            var itemsRow = new TableRow();
            var itemsCell = new TableCell
            {
                Padding = new Thickness(15, 0, 15, 0)
            };

            // Create items table
            var itemsTable = new Table
            {
                CellSpacing = 0
            };
            // The items grid is always framed, in both standalone and embedded invoices.
            itemsTable.BorderBrush = Brushes.Black;
            itemsTable.BorderThickness = new Thickness(1);

            // Define columns
            itemsTable.Columns.Add(new TableColumn { Width = new GridLength(3, GridUnitType.Star) }); // Item
            // Star weights 3, 1.5, 1.5 and 2.5 add up to 8.5. That gives roughly 35%, 18%, 18% and
            // 29% of the cell width to Item, Qty, Price and Total.
            itemsTable.Columns.Add(new TableColumn { Width = new GridLength(1.5, GridUnitType.Star) }); // Qty
            itemsTable.Columns.Add(new TableColumn { Width = new GridLength(1.5, GridUnitType.Star) }); // Price
            itemsTable.Columns.Add(new TableColumn { Width = new GridLength(2.5, GridUnitType.Star) }); // Total

            // Create header group
            var headerGroup = new TableRowGroup();
            itemsTable.RowGroups.Add(headerGroup);

            // Table header row with grey background
            var itemHeaderRow = new TableRow
            {
                Background = Brushes.LightGray
            };

            // Header cells with column borders and bold text
            itemHeaderRow.Cells.Add(new TableCell(new Paragraph(new Run("Item") { FontWeight = FontWeights.Bold }) { Margin = new Thickness(5, 3, 0, 3) }) 
            { 
                // Right and bottom borders on each cell draw the inner grid lines; the table's own
                // frame supplies the outer edges.
                BorderThickness = new Thickness(0, 0, 1, 1),
                BorderBrush = Brushes.Black
            });
            itemHeaderRow.Cells.Add(new TableCell(new Paragraph(new Run("Qty") { FontWeight = FontWeights.Bold }) { Margin = new Thickness(0, 3, 0, 3), TextAlignment = TextAlignment.Center }) 
            { 
                BorderThickness = new Thickness(0, 0, 1, 1),
                BorderBrush = Brushes.Black
            });
            itemHeaderRow.Cells.Add(new TableCell(new Paragraph(new Run("Price") { FontWeight = FontWeights.Bold }) { Margin = new Thickness(0, 3, 0, 3), TextAlignment = TextAlignment.Center }) 
            { 
                BorderThickness = new Thickness(0, 0, 1, 1),
                BorderBrush = Brushes.Black
            });
            itemHeaderRow.Cells.Add(new TableCell(new Paragraph(new Run("Total") { FontWeight = FontWeights.Bold }) { Margin = new Thickness(0, 3, 0, 3), TextAlignment = TextAlignment.Center }) 
            { 
                // The last column has no right border because the table's frame already draws that
                // edge.
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = Brushes.Black
            });

            // Add header row
            headerGroup.Rows.Add(itemHeaderRow);

            // Item rows go into the same row group as the header, directly under it. An order with
            // no items shows only the header row.
            foreach (var item in order.Items)
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run(item.BanhMiTypeName)) { Margin = new Thickness(5, 3, 0, 3) }) 
                { 
                    // Data rows use light gray lines, so the black header rule stands out from
                    // them.
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    BorderBrush = Brushes.LightGray
                });
                row.Cells.Add(new TableCell(new Paragraph(new Run(item.Quantity.ToString())) { Margin = new Thickness(0, 3, 0, 3), TextAlignment = TextAlignment.Center }) 
                { 
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    BorderBrush = Brushes.LightGray
                });
                row.Cells.Add(new TableCell(new Paragraph(new Run(item.UnitPrice.ToString("F2"))) { Margin = new Thickness(0, 3, 5, 3), TextAlignment = TextAlignment.Right }) 
                { 
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    BorderBrush = Brushes.LightGray
                });
                // SubTotal is printed as stored on the item and is not recalculated from quantity
                // and price here.
                row.Cells.Add(new TableCell(new Paragraph(new Run(item.SubTotal.ToString("F2"))) { Margin = new Thickness(0, 3, 5, 3), TextAlignment = TextAlignment.Right }) 
                { 
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    BorderBrush = Brushes.LightGray
                });
                headerGroup.Rows.Add(row);
            }

            itemsCell.Blocks.Add(itemsTable);
            itemsRow.Cells.Add(itemsCell);
            rowGroup.Rows.Add(itemsRow);

            // Total row
            var totalRow = new TableRow();
            var totalCell = new TableCell
            {
                Padding = new Thickness(15, 10, 15, 0)
            };

            var totalPara = new Paragraph
            {
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0)
            };
            // Sums item quantities. Example: quantities 2 and 3 show "Total Items: 5", and no
            // items show 0.
            totalPara.Inlines.Add(new Run($"Total Items: {order.Items.Sum(i => i.Quantity)}"));
            totalCell.Blocks.Add(totalPara);

            var amountPara = new Paragraph
            {
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0, 5, 0, 0)
            };
            // TotalAmount is taken from the order as stored, not summed from the item subtotals.
            amountPara.Inlines.Add(new Run("Total Amount: " + order.TotalAmount.ToString("F2")) { FontWeight = FontWeights.Bold });
            totalCell.Blocks.Add(amountPara);

            totalRow.Cells.Add(totalCell);
            rowGroup.Rows.Add(totalRow);

            // Add spacing and footer only for standalone invoices
            if (!forEmbedding)
            {
                // Add spacing rows
                var spacingRow = new TableRow();
                var spacingCell = new TableCell();
                var spacingPara = new Paragraph();
                // Add empty rows to push message toward bottom
                for (int i = 0; i < 10; i++)
                {
                    // Ten line breaks in one paragraph add fixed vertical space before the
                    // message; this space does not adjust to the page height.
                    spacingPara.Inlines.Add(new LineBreak());
                }
                spacingCell.Blocks.Add(spacingPara);
                spacingRow.Cells.Add(spacingCell);
                rowGroup.Rows.Add(spacingRow);

                // Message row - reduced height
                var messageRow = new TableRow();
                // Bottom padding of 10 keeps the message clear of the footer line below it.
                var messageCell = new TableCell
                {
                    Padding = new Thickness(15, 0, 15, 10)
                };
                var messagePara = new Paragraph
                {
                    TextAlignment = TextAlignment.Center
                };
                messagePara.Inlines.Add(new Run("Thank you for your business!") { FontStyle = FontStyles.Italic });
                messageCell.Blocks.Add(messagePara);
                messageRow.Cells.Add(messageCell);
                rowGroup.Rows.Add(messageRow);

                // Add line for page footer - ensure it's within the content area
                var footerRow = new TableRow();
                // The final empty cell draws the closing rule, with 15 pixels of padding below it.
                var footerCell = new TableCell
                {
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(0, 1, 0, 0),
                    Padding = new Thickness(0, 15, 0, 0)
                };
                footerRow.Cells.Add(footerCell);
                rowGroup.Rows.Add(footerRow);
            }

            // The caller decides where the table goes: straight into a document, or inside the
            // nested viewer for embedding.
            return table;
        }
    }
}
