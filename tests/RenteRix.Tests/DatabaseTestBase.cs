/*
 * Shared base for database tests: it points XDG_CONFIG_HOME at a temporary folder before any
 * DatabaseService is made, creates that service lazily, offers insert helpers, and on dispose
 * restores the variable and deletes the folder. The Database collection runs these tests one at a
 * time, since they share a process-wide environment variable.
 */
using Microsoft.Data.Sqlite;
using RenteRix.Models;
using RenteRix.Services;
using Xunit;

namespace RenteRix.Tests;

[CollectionDefinition("Database", DisableParallelization = true)]
public class DatabaseCollection { }

/// <summary>
/// Gives each test a fresh temporary folder as XDG_CONFIG_HOME, so DatabaseService puts its file
/// there and never under the user's own profile.
/// </summary>
[Collection("Database")]
public abstract class DatabaseTestBase : IDisposable
{
    private readonly string? _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    protected readonly string ConfigHome = Directory.CreateTempSubdirectory("rentrix-tests-").FullName;
    private DatabaseService? _db;

    protected DatabaseTestBase()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
    }

    protected string DatabasePath => Path.Combine(ConfigHome, "RenteRix", "eldaza.db");

    /// <summary>
    /// Lazy, so a test can write its own database file at DatabasePath before the service first
    /// opens it.
    /// </summary>
    protected DatabaseService Db => _db ??= new DatabaseService();

    protected int AddType(string name, decimal price = 5m, decimal cost = 3m) =>
        Db.AddBanhMiType(new BanhMiType { Name = name, SellingPrice = price, CostPrice = cost });

    protected int AddRestaurant(string name, bool allowsReturns = false) =>
        Db.AddRestaurant(new Restaurant { Name = name, Address = "1 Main St", AllowsReturns = allowsReturns });

    protected int AddOrder(int restaurantId, DateTime date, decimal total, params OrderItem[] items) =>
        Db.AddOrder(new Order
        {
            RestaurantId = restaurantId,
            OrderDate = date,
            TotalAmount = total,
            TotalCost = total / 2,
            Items = items.ToList()
        });

    public void Dispose()
    {
        // Pooled connections are cleared first so no open handle keeps the database file locked
        // when the folder is deleted.
        SqliteConnection.ClearAllPools();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
        Directory.Delete(ConfigHome, true);
    }
}
