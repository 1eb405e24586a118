/*
 * Covers two start-up checks: DatabaseService upgrading a database file in an older layout while
 * keeping its data, and link parsing and the key check needing a file id. The first test writes
 * the old tables with raw SQL at DatabasePath before the lazy Db is first touched, then inspects
 * the columns and rows after opening.
 */
using BanhMiShopManagement.Services;
using Dapper;
using Microsoft.Data.Sqlite;
using RenteRix.Services;
using Xunit;

namespace RenteRix.Tests;

public class UpgradeAndKeyTests : DatabaseTestBase
{
    [Fact]
    public void AnOlderFileIsUpgradedAndKeepsItsOrders()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath)!);
        // Pooling is off so the file is fully released when this connection is disposed, before
        // DatabaseService opens it.
        using (var old = new SqliteConnection($"Data Source={DatabasePath};Pooling=False"))
        {
            old.Execute(@"
                CREATE TABLE BanhMiTypes (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL UNIQUE, SellingPrice REAL NOT NULL, CostPrice REAL NOT NULL);
                CREATE TABLE Restaurants (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL UNIQUE, Address TEXT);
                CREATE TABLE Orders (Id INTEGER PRIMARY KEY AUTOINCREMENT, RestaurantId INTEGER NOT NULL, OrderDate TEXT NOT NULL,
                    TotalAmount REAL NOT NULL, TotalCost REAL NOT NULL, IsDelivered INTEGER NOT NULL DEFAULT 0);
                CREATE TABLE OrderItems (Id INTEGER PRIMARY KEY AUTOINCREMENT, OrderId INTEGER NOT NULL, BanhMiTypeId INTEGER NOT NULL,
                    Quantity INTEGER NOT NULL, UnitPrice REAL NOT NULL, UnitCostPrice REAL NOT NULL);
                INSERT INTO BanhMiTypes (Name, SellingPrice, CostPrice) VALUES ('Pork', 5, 3);
                INSERT INTO Restaurants (Name, Address) VALUES ('Old Pho', '9 Old Rd');
                INSERT INTO Orders (RestaurantId, OrderDate, TotalAmount, TotalCost, IsDelivered) VALUES (1, '2024-01-02 00:00:00', 50, 30, 1);
                INSERT INTO OrderItems (OrderId, BanhMiTypeId, Quantity, UnitPrice, UnitCostPrice) VALUES (1, 1, 10, 5, 3);");
        }

        // First use of Db constructs DatabaseService, which finds the existing file and is
        // expected to upgrade it here.
        var db = Db;

        using var check = new SqliteConnection(db.GetConnectionString());
        var orderColumns = check.Query<string>("SELECT name FROM pragma_table_info('Orders')").ToList();
        Assert.Contains("IsPaid", orderColumns);
        Assert.Contains("IsPrinted", orderColumns);
        Assert.DoesNotContain("IsDelivered", orderColumns);
        var restaurantColumns = check.Query<string>("SELECT name FROM pragma_table_info('Restaurants')").ToList();
        Assert.Contains("AreaId", restaurantColumns);
        Assert.Contains("IsLongOrderRestaurant", restaurantColumns);
        Assert.Contains("AllowsReturns", restaurantColumns);
        Assert.Contains("DeliveryDate", check.Query<string>("SELECT name FROM pragma_table_info('OrderItems')"));

        var order = db.GetOrderWithDetails(1);
        // The old order had IsDelivered = 1 and must come back paid, while IsPrinted starts false.
        Assert.Equal(("Old Pho", 50m, true, false), (order.RestaurantName, order.TotalAmount, order.IsPaid, order.IsPrinted));
        Assert.Null(order.Items.Single().DeliveryDate);
        // The old file had no links between restaurants and types, yet the restaurant must offer
        // Pork, so the upgrade links the existing types.
        Assert.Equal("Pork", db.GetBanhMiTypesForRestaurant(1).Single().Name);
        Assert.False(db.GetRestaurant(1).AllowsReturns);

        Assert.True(db.RemoveBanhMiTypeFromRestaurantDirect(1, 1));
        // A second DatabaseService on the same file must still see the link gone, so reopening
        // does not link the type again.
        Assert.Empty(new DatabaseService().GetBanhMiTypesForRestaurant(1));
    }

    [Fact]
    public async Task KeyCheckNeedsAFileIdInTheLink()
    {
        Assert.Equal("abc123XYZ", GoogleDriveService.ExtractFileIdFromUrl("https://drive.google.com/file/d/abc123XYZ/view?usp=sharing"));
        Assert.Null(GoogleDriveService.ExtractFileIdFromUrl("not a link"));
        // A link that ends right after the id also yields null.
        Assert.Null(GoogleDriveService.ExtractFileIdFromUrl("https://drive.google.com/file/d/abc123XYZ"));

        // A link with no file id makes the key check return false.
        Assert.False(await new KeyVerificationService().VerifyKeyFromUrl("https://example.test/no-id-here"));
    }
}
