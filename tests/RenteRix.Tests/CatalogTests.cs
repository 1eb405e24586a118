/*
 * Checks the catalogue side of DatabaseService on a fresh database per test: banh mi types, areas,
 * restaurants and the links between restaurants and the types they order. Each test creates rows
 * through the base class helpers, then reads them back through the service's getters to confirm
 * what was stored.
 */
using Microsoft.Data.Sqlite;
using RenteRix.Models;
using Xunit;

namespace RenteRix.Tests;

public class CatalogTests : DatabaseTestBase
{
    [Fact]
    public void BanhMiTypesAreAddedUpdatedAndDeletedWithUniqueNames()
    {
        int id = AddType("Pork", 5.5m, 3.25m);
        var pork = Db.GetBanhMiType(id);
        Assert.Equal(5.5m, pork.SellingPrice);
        Assert.Equal(3.25m, pork.CostPrice);

        pork.Name = "Roast Pork";
        pork.SellingPrice = 6m;
        Db.UpdateBanhMiType(pork);
        Assert.Equal(("Roast Pork", 6m), (Db.GetBanhMiType(id).Name, Db.GetBanhMiType(id).SellingPrice));

        // The first type was renamed to "Roast Pork", so adding another type with that name must
        // break the unique name rule and throw SqliteException.
        Assert.Throws<SqliteException>(() => AddType("Roast Pork"));

        Db.DeleteBanhMiType(id);
        Assert.Null(Db.GetBanhMiType(id));
        // The list is empty only if the failed insert above left no row behind.
        Assert.Empty(Db.GetBanhMiTypes());
    }

    [Fact]
    public void DeletingAnAreaLeavesItsRestaurantsWithoutArea()
    {
        int areaId = Db.AddArea(new Area { Name = "North" });
        Db.UpdateArea(new Area { Id = areaId, Name = "Northside" });
        Assert.Equal("Northside", Db.GetArea(areaId).Name);

        int restaurantId = Db.AddRestaurant(new Restaurant { Name = "Pho 1", AreaId = areaId });
        Assert.Single(Db.GetRestaurantsByArea(areaId));

        // Deleting the area must keep the restaurant, clearing its AreaId and, with no area left
        // to join, its AreaName.
        Db.DeleteArea(areaId);

        Assert.Empty(Db.GetAreas());
        var restaurant = Db.GetRestaurant(restaurantId);
        Assert.Null(restaurant.AreaId);
        Assert.Null(restaurant.AreaName);
    }

    [Fact]
    public void RestaurantsKeepAreaAndFlags()
    {
        int areaId = Db.AddArea(new Area { Name = "South" });
        int id = Db.AddRestaurant(new Restaurant
        {
            Name = "Saigon Deli", Address = "2 Long Rd", AreaId = areaId,
            IsLongOrderRestaurant = true, AllowsReturns = true
        });

        var saved = Db.GetRestaurants().Single();
        Assert.Equal((id, "Saigon Deli", "2 Long Rd", "South"), (saved.Id, saved.Name, saved.Address, saved.AreaName));
        Assert.True(saved.IsLongOrderRestaurant);
        Assert.True(saved.AllowsReturns);

        saved.Name = "Saigon Deli 2";
        // Updating with a null AreaId must store no area, while IsLongOrderRestaurant, left
        // untouched, must survive the update.
        saved.AreaId = null;
        saved.AllowsReturns = false;
        Db.UpdateRestaurant(saved);
        var updated = Db.GetRestaurant(id);
        Assert.Equal("Saigon Deli 2", updated.Name);
        Assert.Null(updated.AreaId);
        Assert.False(updated.AllowsReturns);
        Assert.True(updated.IsLongOrderRestaurant);

        Db.DeleteRestaurant(id);
        Assert.Null(Db.GetRestaurant(id));
    }

    [Fact]
    public void RestaurantTypesAreAssociatedAndRemoved()
    {
        int restaurantId = AddRestaurant("Pho 1");
        int pork = AddType("Pork");
        int chicken = AddType("Chicken");

        Db.AssociateBanhMiTypeWithRestaurant(restaurantId, pork);
        // Associating the same pair twice must leave a single link, as the next assertion finds
        // one type, not two.
        Db.AssociateBanhMiTypeWithRestaurant(restaurantId, pork);

        Assert.Equal(new[] { pork }, Db.GetBanhMiTypesForRestaurant(restaurantId).Select(t => t.Id));
        Assert.Equal(new[] { chicken }, Db.GetBanhMiTypesNotAssociatedWithRestaurant(restaurantId).Select(t => t.Id));

        Assert.True(Db.RemoveBanhMiTypeFromRestaurantDirect(restaurantId, pork));
        // A second removal finds no link and returns false, so the method reports whether a row
        // was actually removed.
        Assert.False(Db.RemoveBanhMiTypeFromRestaurantDirect(restaurantId, pork));
        Assert.Empty(Db.GetBanhMiTypesForRestaurant(restaurantId));
        Assert.Equal(2, Db.GetBanhMiTypesNotAssociatedWithRestaurant(restaurantId).Count());
    }
}
