/*
 * Checks how DatabaseService lists and deletes returned items and how it saves and loads company
 * settings. Returns are listed newest first and can be filtered by applied state and by a date
 * range; settings are saved twice and must load back with every property equal.
 */
using RenteRix.Models;
using Xunit;

namespace RenteRix.Tests;

public class SettingsAndReturnsTests : DatabaseTestBase
{
    [Fact]
    public void ReturnsAreListedByDatesAndCreditAndDeleted()
    {
        int restaurantId = AddRestaurant("Pho 1", allowsReturns: true);
        int pork = AddType("Pork");
        var day = new DateTime(2026, 4, 10);
        int march = Db.AddReturnedItem(new ReturnedItem { RestaurantId = restaurantId, BanhMiTypeId = pork, Quantity = 1, UnitPrice = 5m, ReturnDate = day.AddDays(-20), OriginalDeliveryDate = day.AddDays(-21) });
        int april = Db.AddReturnedItem(new ReturnedItem { RestaurantId = restaurantId, BanhMiTypeId = pork, Quantity = 3, UnitPrice = 5m, ReturnDate = day, OriginalDeliveryDate = day.AddDays(-1) });
        int applied = Db.AddReturnedItem(new ReturnedItem { RestaurantId = restaurantId, BanhMiTypeId = pork, Quantity = 2, UnitPrice = 5m, ReturnDate = day, OriginalDeliveryDate = day.AddDays(-1), AppliedAsCredit = true, CreditAppliedDate = day });

        // Newest return dates come first; of the two returns dated the same day, the later-added
        // one comes out first.
        Assert.Equal(new[] { applied, april, march }, Db.GetReturnedItems(restaurantId).Select(r => r.Id));
        Assert.Equal(new[] { april, march }, Db.GetReturnedItems(restaurantId, onlyUnapplied: true).Select(r => r.Id));
        // Start and end are the same day and the last argument asks for unapplied rows only, so
        // just the april return matches; its CreditAmount is 3 × 5 = 15.
        var inRange = Db.GetReturnedItems(restaurantId, day, day, true).Single();
        Assert.Equal((april, "Pork", 3, day, day.AddDays(-1), 15m),
            (inRange.Id, inRange.BanhMiTypeName, inRange.Quantity, inRange.ReturnDate, inRange.OriginalDeliveryDate, inRange.CreditAmount));

        Db.DeleteReturnedItem(april);
        Assert.Equal(new[] { march }, Db.GetReturnedItems(restaurantId, onlyUnapplied: true).Select(r => r.Id));
    }

    [Fact]
    public void CompanySettingsRoundTrip()
    {
        var company = new Company
        {
            Name = "Bread Co", Address = "3 Oven St", ABN = "12 345 678 901", PhoneNumber = "0400 000 000",
            Email = "shop@example.test", Website = "bread.example.test", BankDetails = "BSB 000-000",
            ThankYouMessage = "Thanks!", ShopNameFontSize = 18
        };
        Db.SaveCompanySettings(company);
        company.Name = "Changed";
        // Saving a second time must overwrite the stored settings rather than fail or keep the
        // first name.
        Db.SaveCompanySettings(company);

        var loaded = new Company();
        Db.LoadCompanySettings(loaded);

        // Assert.Equivalent compares every public property, so any setting not stored or loaded
        // fails here.
        Assert.Equivalent(company, loaded);
    }
}
