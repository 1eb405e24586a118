/*
 * Exercises orders, returns credit and templates in DatabaseService around one fixed Day. AddOrder
 * sets cost to half the total and Item fixes price 5 and cost 3, so every expected figure follows
 * from quantities and totals alone. The tests read orders back with their lines, query by date and
 * range, flip printed and paid flags, sum unpaid amounts, credit returned items and check template
 * pricing.
 */
using RenteRix.Models;
using Xunit;

namespace RenteRix.Tests;

public class OrderTests : DatabaseTestBase
{
    private static readonly DateTime Day = new DateTime(2026, 3, 5);

    /// <summary>
    /// DeliveryDate defaults to null, as on template lines, which carry no delivery date.
    /// </summary>
    private static OrderItem Item(int typeId, int quantity, DateTime? deliveryDate = null) =>
        new OrderItem { BanhMiTypeId = typeId, Quantity = quantity, UnitPrice = 5m, UnitCostPrice = 3m, DeliveryDate = deliveryDate };

    [Fact]
    public void OrdersKeepItemsOfTwoDeliveryDatesUntilDeleted()
    {
        int restaurantId = AddRestaurant("Pho 1");
        int pork = AddType("Pork");
        int chicken = AddType("Chicken");
        int orderId = AddOrder(restaurantId, Day, 25m, Item(pork, 3, Day), Item(chicken, 2, Day.AddDays(-1)));

        var order = Db.GetOrderWithDetails(orderId);
        // Profit is TotalAmount minus TotalCost; AddOrder set the cost to half of 25, so 25 - 12.5
        // gives 12.5.
        Assert.Equal(("Pho 1", Day, 25m, 12.5m), (order.RestaurantName, order.OrderDate, order.TotalAmount, order.Profit));
        Assert.False(order.IsPaid);
        var items = order.Items.OrderBy(i => i.BanhMiTypeName).ToList();
        // Chicken line: 2 × unit price 5 gives SubTotal 10, and its delivery date, a day before
        // the order's, is kept apart from the pork line's.
        Assert.Equal(("Chicken", 2, Day.AddDays(-1), 10m), (items[0].BanhMiTypeName, items[0].Quantity, items[0].DeliveryDate, items[0].SubTotal));
        Assert.Equal(("Pork", 3, Day), (items[1].BanhMiTypeName, items[1].Quantity, items[1].DeliveryDate));

        var forDate = Db.GetOrdersForDate(Day).Single();
        Assert.Equal(2, forDate.Items.Count);
        Assert.Empty(Db.GetOrdersForDate(Day.AddDays(1)));

        Db.DeleteOrder(orderId);
        Assert.Null(Db.GetOrderById(orderId));
        Assert.Empty(Db.GetOrdersForDate(Day));
    }

    [Fact]
    public void ReturnsCreditTakesOnlyEarlierUnappliedReturns()
    {
        int restaurantId = AddRestaurant("Pho 1", allowsReturns: true);
        int pork = AddType("Pork");
        var earlier = new ReturnedItem
        {
            RestaurantId = restaurantId, BanhMiTypeId = pork, Quantity = 2, UnitPrice = 4.5m,
            ReturnDate = Day.AddDays(-1), OriginalDeliveryDate = Day.AddDays(-2)
        };
        int earlierId = Db.AddReturnedItem(earlier);
        Db.AddReturnedItem(new ReturnedItem
        {
            RestaurantId = restaurantId, BanhMiTypeId = pork, Quantity = 1, UnitPrice = 4.5m,
            ReturnDate = Day, OriginalDeliveryDate = Day.AddDays(-1)
        });

        // Only the earlier return qualifies; the one dated Day itself is left out, so returns made
        // on the invoice day wait for a later invoice. Its credit is 2 × 4.5 = 9.
        var credit = Db.GetReturnedItemsForNextInvoice(restaurantId, Day).Single();
        Assert.Equal((earlierId, "Pork", 9m), (credit.Id, credit.BanhMiTypeName, credit.CreditAmount));

        // Once marked applied with Day as the credit date, the earlier return is no longer
        // offered, so the same return is not credited on a second invoice.
        Db.MarkReturnedItemsAsApplied(new[] { earlierId }, Day);

        Assert.Empty(Db.GetReturnedItemsForNextInvoice(restaurantId, Day));
        var applied = Db.GetReturnedItems(restaurantId).Single(r => r.Id == earlierId);
        Assert.True(applied.AppliedAsCredit);
        Assert.Equal(Day, applied.CreditAppliedDate);
    }

    [Fact]
    public void TemplatesUseCurrentPricesAndUpdatesReplaceItems()
    {
        int restaurantId = AddRestaurant("Pho 1");
        int pork = AddType("Pork", 5m, 3m);
        int chicken = AddType("Chicken", 4m, 2m);
        var template = new OrderTemplate { RestaurantId = restaurantId, TemplateName = "Monday", Items = { Item(pork, 10), Item(chicken, 4) } };
        int templateId = Db.SaveOrderTemplate(template);

        var porkType = Db.GetBanhMiType(pork);
        porkType.SellingPrice = 6m;
        Db.UpdateBanhMiType(porkType);

        // The template is read after the pork price rose to 6 and its line shows 6, so template
        // lines take prices from the current type rather than from the values given when saved.
        var saved = Db.GetOrderTemplatesForRestaurant(restaurantId).Single();
        Assert.Equal(("Monday", "Pho 1"), (saved.TemplateName, saved.RestaurantName));
        var porkLine = saved.Items.Single(i => i.BanhMiTypeId == pork);
        Assert.Equal((10, 6m, 3m, "Pork"), (porkLine.Quantity, porkLine.UnitPrice, porkLine.UnitCostPrice, porkLine.BanhMiTypeName));

        template.TemplateName = "Tuesday";
        template.Items = new List<OrderItem> { Item(chicken, 7) };
        // Updating replaces the template's lines: both old lines go and only the new chicken line
        // of 7 remains.
        Db.UpdateOrderTemplate(template);
        var updated = Db.GetOrderTemplate(templateId);
        Assert.Equal("Tuesday", updated.TemplateName);
        Assert.Equal((chicken, 7), (updated.Items.Single().BanhMiTypeId, updated.Items.Single().Quantity));

        Db.DeleteOrderTemplate(templateId);
        Assert.Null(Db.GetOrderTemplate(templateId));
        Assert.Empty(Db.GetOrderTemplatesForRestaurant(restaurantId));
    }

    [Fact]
    public void PrintingMarksEveryNamedOrder()
    {
        int restaurantId = AddRestaurant("Pho 1");
        int first = AddOrder(restaurantId, Day, 10m);
        int second = AddOrder(restaurantId, Day, 20m);
        int other = AddOrder(restaurantId, Day, 30m);

        Db.UpdateOrdersPrintedStatus(new[] { first, second }, true);

        var printed = Db.GetOrdersForDate(Day).ToDictionary(o => o.Id, o => o.IsPrinted);
        Assert.True(printed[first]);
        Assert.True(printed[second]);
        Assert.False(printed[other]);
    }

    [Fact]
    public void OrdersInARangeKeepTheEndDayAndPaidStatusFlips()
    {
        int restaurantId = AddRestaurant("Pho 1");
        int before = AddOrder(restaurantId, Day.AddDays(-3), 10m);
        int start = AddOrder(restaurantId, Day.AddDays(-2), 10m);
        int endDay = AddOrder(restaurantId, Day.AddHours(18), 10m);
        AddOrder(restaurantId, Day.AddDays(1), 10m);

        // The range ends one tick before the next day, so the order at 18:00 on Day counts and the
        // one at the following midnight does not; results come newest first.
        var orders = Db.GetOrders(Day.AddDays(-2), Day.AddDays(1).AddTicks(-1)).ToList();
        Assert.Equal(new[] { endDay, start }, orders.Select(o => o.Id));
        Assert.Equal("Pho 1", orders[0].RestaurantName);

        Db.UpdateOrderPaymentStatus(start, true);
        Assert.True(Db.GetOrderById(start).IsPaid);
        Db.UpdateOrderPaymentStatus(start, false);
        Assert.False(Db.GetOrderById(start).IsPaid);
        // Paying and unpaying one order must leave the others, here the earliest, unpaid.
        Assert.False(Db.GetOrderById(before).IsPaid);
    }

    [Fact]
    public void UnpaidListAndTotalAgreeAndDropPaidOrders()
    {
        int restaurantId = AddRestaurant("Pho 1");
        int otherRestaurant = AddRestaurant("Pho 2");
        int first = AddOrder(restaurantId, Day.AddDays(-1), 10m);
        int second = AddOrder(restaurantId, Day, 5.5m);
        AddOrder(restaurantId, Day.AddDays(5), 100m);
        AddOrder(otherRestaurant, Day, 7m);

        // Both end days are included, the order at exactly Day among them; the order five days
        // later and the other restaurant's fall outside. Total: 10 + 5.5 = 15.5.
        var unpaid = Db.GetUnpaidOrdersForRestaurant(restaurantId, Day.AddDays(-1), Day).ToList();
        Assert.Equal(new[] { first, second }, unpaid.Select(o => o.Id));
        Assert.Equal(15.5m, Db.GetTotalUnpaidAmountForRestaurant(restaurantId, Day.AddDays(-1), Day));

        Db.UpdateOrderPaymentStatus(first, true);

        Assert.Equal(new[] { second }, Db.GetUnpaidOrdersForRestaurant(restaurantId, Day.AddDays(-1), Day).Select(o => o.Id));
        // Both the list and the total drop the paid order, leaving 5.5.
        Assert.Equal(5.5m, Db.GetTotalUnpaidAmountForRestaurant(restaurantId, Day.AddDays(-1), Day));
    }
}
