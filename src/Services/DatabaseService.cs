using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using RenteRix.Models;
using Microsoft.Data.Sqlite;

namespace RenteRix.Services
{
    /// <summary>
    /// Data-access class whose methods keep no state between calls apart from the database file
    /// path. Callers can call methods in any order once the constructor has returned, because the
    /// constructor is what creates the tables and runs the column migrations. Methods that never
    /// call Open rely on Dapper opening and closing the connection around each call.
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Full path of the SQLite file, fixed in the constructor before InitializeDatabase runs.
        /// Every connection string in the class is built from it, so all methods share the same
        /// file.
        /// </summary>
        private readonly string _databasePath;
        
        /// <summary>
        /// A failure to create the folder, open the file or create a table surfaces as an exception
        /// from the constructor itself, so no half-built instance reaches callers.
        /// </summary>
        public DatabaseService()
        {
            // Get the application data folder
            string appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RenteRix");
            
            // Create the folder if it doesn't exist
            if (!Directory.Exists(appDataFolder))
            {
                // SQLite creates a missing database file but not missing parent folders, so on a
                // first run opening the file would fail without this step.
                Directory.CreateDirectory(appDataFolder);
            }
            
            // This must be assigned before InitializeDatabase is called, because both the builder
            // there and the ConnectionString property read this field.
            _databasePath = Path.Combine(appDataFolder, "eldaza.db");
            InitializeDatabase();
        }
        
        /// <summary>
        /// The string carries only the data source, so connections made from it get the provider's
        /// default pooling and cache settings, not the options set on the builder inside
        /// InitializeDatabase.
        /// </summary>
        private string ConnectionString => $"Data Source={_databasePath}";

        /// <summary>
        /// Returns the same plain data-source string the class uses internally, for callers that
        /// open their own connection to this file.
        /// </summary>
        public string GetConnectionString()
        {
            return ConnectionString;
        }

        /// <summary>
        /// Brings the file up to the current schema in place. It runs CREATE TABLE IF NOT EXISTS
        /// for every table, then probes for columns added over time and adds or renames them. Each
        /// later migration block sits in its own try, so a failing probe or ALTER there does not
        /// stop the blocks after it. Running it again on an up-to-date file leaves tables and rows
        /// unchanged.
        /// </summary>
        private void InitializeDatabase()
        {
            // ReadWriteCreate lets Open create the file on a first run. These builder options
            // apply only to this setup connection.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = _databasePath,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Cache = SqliteCacheMode.Shared,
                Pooling = false // Disable connection pooling for immediate writes
            };

            using var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();
            
            // Configure SQLite for optimal concurrent access
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "PRAGMA journal_mode = DELETE;"; // Ensures immediate writes without buffering
                cmd.ExecuteNonQuery();
            }
            
            // SQLite keeps the synchronous level per connection, so this setting covers the
            // statements run on this setup connection.
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "PRAGMA synchronous = FULL;"; // Ensure full synchronization to disk
                cmd.ExecuteNonQuery();
            }

            // Create necessary tables if they don't exist
            const string createBanhMiTypesTable = @"
                CREATE TABLE IF NOT EXISTS BanhMiTypes (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL UNIQUE,
                    SellingPrice REAL NOT NULL,
                    CostPrice REAL NOT NULL
                );";
            // The tables are created before any migration probe below, because the probes query
            // these tables and would fail on a brand-new file.
            connection.Execute(createBanhMiTypesTable);

            const string createAreasTable = @"
                CREATE TABLE IF NOT EXISTS Areas (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL UNIQUE
                );";
            connection.Execute(createAreasTable);

            const string createRestaurantsTable = @"
                CREATE TABLE IF NOT EXISTS Restaurants (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL UNIQUE,
                    Address TEXT,
                    AreaId INTEGER,
                    IsLongOrderRestaurant INTEGER DEFAULT 0,
                    AllowsReturns INTEGER DEFAULT 0,
                    FOREIGN KEY (AreaId) REFERENCES Areas(Id)
                );";
            connection.Execute(createRestaurantsTable);

            const string createOrdersTable = @"
                CREATE TABLE IF NOT EXISTS Orders (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    RestaurantId INTEGER NOT NULL,
                    OrderDate TEXT NOT NULL,
                    TotalAmount REAL NOT NULL,
                    TotalCost REAL NOT NULL,
                    IsPaid INTEGER NOT NULL DEFAULT 0,
                    FOREIGN KEY (RestaurantId) REFERENCES Restaurants(Id)
                );";
            // The CREATE statement has no IsPrinted column, so both a brand-new database and an
            // older one reach the probe below and get the column from the ALTER that follows it.
            connection.Execute(createOrdersTable);
                
            // Migration code for IsPrinted column
            bool isPrintedColumnExists = false;
            // A missing column makes SQLite reject the SELECT, which lands in the catch. An empty
            // Orders table just yields no row and still counts as having the column. Any other
            // error is also treated as a missing column.
            try
            {
                // Check if the IsPrinted column exists
                connection.ExecuteScalar<int>("SELECT IsPrinted FROM Orders LIMIT 1");
                isPrintedColumnExists = true;
            }
            catch
            {
                // Column doesn't exist, we'll add it
                isPrintedColumnExists = false;
            }
            
            if (!isPrintedColumnExists)
            {
                string addIsPrintedColumn = @"
                    ALTER TABLE Orders 
                    ADD COLUMN IsPrinted INTEGER NOT NULL DEFAULT 0;";
                // The DEFAULT 0 lets SQLite add a NOT NULL column to a table that already has
                // rows, giving each existing order an unprinted flag of 0.
                connection.Execute(addIsPrintedColumn);
            }

            const string createOrderItemsTable = @"
                CREATE TABLE IF NOT EXISTS OrderItems (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    OrderId INTEGER NOT NULL,
                    BanhMiTypeId INTEGER NOT NULL,
                    Quantity INTEGER NOT NULL,
                    UnitPrice REAL NOT NULL,
                    UnitCostPrice REAL NOT NULL,
                    DeliveryDate TEXT,
                    FOREIGN KEY (OrderId) REFERENCES Orders(Id),
                    FOREIGN KEY (BanhMiTypeId) REFERENCES BanhMiTypes(Id)
                );";
            // DeliveryDate is nullable. It is also added further down for older files whose
            // OrderItems table was created without it.
            connection.Execute(createOrderItemsTable);

            const string createOrderTemplatesTable = @"
                CREATE TABLE IF NOT EXISTS OrderTemplates (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    RestaurantId INTEGER NOT NULL,
                    TemplateName TEXT NOT NULL,
                    FOREIGN KEY (RestaurantId) REFERENCES Restaurants(Id)
                );";
            connection.Execute(createOrderTemplatesTable);

            const string createOrderTemplateItemsTable = @"
                CREATE TABLE IF NOT EXISTS OrderTemplateItems (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    TemplateId INTEGER NOT NULL,
                    BanhMiTypeId INTEGER NOT NULL,
                    Quantity INTEGER NOT NULL,
                    UnitPrice REAL NOT NULL DEFAULT 0,
                    UnitCostPrice REAL NOT NULL DEFAULT 0,
                    FOREIGN KEY (TemplateId) REFERENCES OrderTemplates(Id) ON DELETE CASCADE,
                    FOREIGN KEY (BanhMiTypeId) REFERENCES BanhMiTypes(Id)
                );";
            // Template rows written by this class fill only TemplateId, BanhMiTypeId and Quantity,
            // so both price columns take their default of 0. The template readers take prices from
            // BanhMiTypes instead.
            connection.Execute(createOrderTemplateItemsTable);

            const string createRestaurantBanhMiTypesTable = @"
                CREATE TABLE IF NOT EXISTS RestaurantBanhMiTypes (
                    RestaurantId INTEGER NOT NULL,
                    BanhMiTypeId INTEGER NOT NULL,
                    PRIMARY KEY (RestaurantId, BanhMiTypeId),
                    FOREIGN KEY (RestaurantId) REFERENCES Restaurants(Id) ON DELETE CASCADE,
                    FOREIGN KEY (BanhMiTypeId) REFERENCES BanhMiTypes(Id) ON DELETE CASCADE
                );";
                
            const string createRestaurantBanhMiTypesIndex = @"
                CREATE INDEX IF NOT EXISTS idx_restaurant_banhmi ON RestaurantBanhMiTypes (RestaurantId);";

            const string createReturnedItemsTable = @"
                CREATE TABLE IF NOT EXISTS ReturnedItems (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    RestaurantId INTEGER NOT NULL,
                    BanhMiTypeId INTEGER NOT NULL,
                    Quantity INTEGER NOT NULL,
                    ReturnDate TEXT NOT NULL,
                    OriginalDeliveryDate TEXT NOT NULL,
                    UnitPrice REAL NOT NULL,
                    AppliedAsCredit INTEGER DEFAULT 0,
                    CreditAppliedDate TEXT,
                    FOREIGN KEY (RestaurantId) REFERENCES Restaurants(Id) ON DELETE CASCADE,
                    FOREIGN KEY (BanhMiTypeId) REFERENCES BanhMiTypes(Id)
                );";

            const string createReturnedItemsIndex = @"
                CREATE INDEX IF NOT EXISTS idx_returned_items_restaurant ON ReturnedItems (RestaurantId);
                CREATE INDEX IF NOT EXISTS idx_returned_items_date ON ReturnedItems (ReturnDate);
                CREATE INDEX IF NOT EXISTS idx_returned_items_credit ON ReturnedItems (AppliedAsCredit);";
                
            // This is read before the CREATE below, because afterwards the table would exist in
            // every case; the count is what tells a first creation apart from a later start.
            // Example: an older file with orders but no junction table gives 0, so the backfill
            // runs once, and on the next start the count is 1 and the backfill is skipped.
            bool junctionTableIsNew = connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'RestaurantBanhMiTypes'") == 0;
            // Create junction table
            connection.Execute(createRestaurantBanhMiTypesTable);
            // The junction table must exist before the backfill below fills it.
            connection.Execute(createRestaurantBanhMiTypesIndex);
            connection.Execute(createReturnedItemsTable);
            // The index string holds three statements, which the provider runs one after another
            // in this single Execute call.
            connection.Execute(createReturnedItemsIndex);

            // Populate junction table from existing orders if it was just created (one-time migration)
            try
            {
                // The backfill runs only for a table created on this start, so removing every
                // association later does not refill it from order history.
                // Each restaurant gets every product it has ever ordered. INSERT OR IGNORE
                // together with DISTINCT keeps the composite key from failing on pairs that
                // repeat.
                if (junctionTableIsNew)
                {
                    // Populate from existing orders
                    string migrateExistingData = @"
                        INSERT OR IGNORE INTO RestaurantBanhMiTypes (RestaurantId, BanhMiTypeId)
                        SELECT DISTINCT o.RestaurantId, oi.BanhMiTypeId
                        FROM Orders o
                        JOIN OrderItems oi ON o.Id = oi.OrderId;";
                    // A failure here is swallowed by the catch below, so startup continues with
                    // the junction table left as it was.
                    connection.Execute(migrateExistingData);
                }
            }
            catch (Exception)
            {
                // Continue if migration fails
            }

            // Add AppSettings table if it doesn't exist
            string createAppSettingsTable = @"
                CREATE TABLE IF NOT EXISTS AppSettings (
                    Key TEXT PRIMARY KEY,
                    Value TEXT
                );";
                
            // AppSettings holds one row per key. Because Key is the primary key, a second INSERT
            // for the same key fails, which is why SavePasswordHash and SaveSetting count before
            // writing.
            connection.Execute(createAppSettingsTable);

            // Rename column in Orders if it exists
            try
            {
                var ordersResult = connection.Query("PRAGMA table_info(Orders)");
                bool isDeliveredColumnExists = false;
                
                foreach (var row in ordersResult)
                {
                    if (row.name == "IsDelivered")
                    {
                        isDeliveredColumnExists = true;
                        break;
                    }
                }
                
                if (isDeliveredColumnExists)
                {
                    // Only files still carrying IsDelivered reach this rename. The Orders CREATE
                    // above did nothing on such a file, so Orders has no IsPaid column until this
                    // runs, and existing rows keep their values under the new name.
                    connection.Execute("ALTER TABLE Orders RENAME COLUMN IsDelivered TO IsPaid");
                }
            }
            catch (Exception)
            {
                // Ignore errors, the column might not exist
            }
            
            // Check for AreaId column in Restaurants
            try
            {
                // One pass over the column list sets three independent flags, so each missing
                // column is added on its own. A file lacking only AllowsReturns gets just that
                // ALTER.
                var restaurantsResult = connection.Query("PRAGMA table_info(Restaurants)");
                bool areaIdColumnExists = false;
                bool isLongOrderColumnExists = false;
                bool allowsReturnsColumnExists = false;
                
                foreach (var row in restaurantsResult)
                {
                    if (row.name == "AreaId")
                    {
                        areaIdColumnExists = true;
                    }
                    if (row.name == "IsLongOrderRestaurant")
                    {
                        isLongOrderColumnExists = true;
                    }
                    if (row.name == "AllowsReturns")
                    {
                        allowsReturnsColumnExists = true;
                    }
                }
                
                if (!areaIdColumnExists)
                {
                    string addAreaIdColumn = @"
                        ALTER TABLE Restaurants 
                        ADD COLUMN AreaId INTEGER NULL 
                        REFERENCES Areas(Id);";
                    // Existing restaurants start with a NULL AreaId, that is, with no area.
                    connection.Execute(addAreaIdColumn);
                }
                
                if (!isLongOrderColumnExists)
                {
                    string addIsLongOrderColumn = @"
                        ALTER TABLE Restaurants
                        ADD COLUMN IsLongOrderRestaurant INTEGER DEFAULT 0;";
                    // Existing restaurants take the default flag value 0 here, and the same
                    // happens for AllowsReturns below.
                    connection.Execute(addIsLongOrderColumn);
                }
                
                if (!allowsReturnsColumnExists)
                {
                    string addAllowsReturnsColumn = @"
                        ALTER TABLE Restaurants
                        ADD COLUMN AllowsReturns INTEGER DEFAULT 0;";
                    connection.Execute(addAllowsReturnsColumn);
                }
            }
            catch (Exception)
            {
                // Ignore errors, the column might not exist
            }
            
            // Check for DeliveryDate in OrderItems
            try
            {
                var orderItemsResult = connection.Query("PRAGMA table_info(OrderItems)");
                bool deliveryDateColumnExists = false;
                
                foreach (var row in orderItemsResult)
                {
                    if (row.name == "DeliveryDate")
                    {
                        deliveryDateColumnExists = true;
                        break;
                    }
                }
                
                if (!deliveryDateColumnExists)
                {
                    string addDeliveryDateColumn = @"
                        ALTER TABLE OrderItems 
                        ADD COLUMN DeliveryDate TEXT;";
                    // Older OrderItems tables get a nullable DeliveryDate, and existing items hold
                    // NULL there.
                    connection.Execute(addDeliveryDateColumn);
                }
            }
            catch (Exception)
            {
                // Ignore errors, the column might not exist
            }
        }

        #region BanhMiType Operations
        
        /// <summary>
        /// Returns every product type sorted by Name. Dapper buffers rows by default, so the result
        /// stays usable after the using disposes the connection.
        /// </summary>
        public IEnumerable<BanhMiType> GetBanhMiTypes()
        {
            using var connection = new SqliteConnection(ConnectionString);
            return connection.Query<BanhMiType>("SELECT * FROM BanhMiTypes ORDER BY Name");
        }

        /// <summary>
        /// The inner join on the junction table returns only the types linked to this restaurant.
        /// An unknown restaurant Id gives an empty list, not an error.
        /// </summary>
        public IEnumerable<BanhMiType> GetBanhMiTypesForRestaurant(int restaurantId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            const string sql = @"
                SELECT bt.* 
                FROM BanhMiTypes bt
                JOIN RestaurantBanhMiTypes rbt ON bt.Id = rbt.BanhMiTypeId
                WHERE rbt.RestaurantId = @RestaurantId
                ORDER BY bt.Name";
            return connection.Query<BanhMiType>(sql, new { RestaurantId = restaurantId }).ToList();
        }
        
        /// <summary>
        /// INSERT OR IGNORE against the composite primary key turns a repeat call into a no-op
        /// instead of a constraint error, so callers need not check for an existing link first.
        /// </summary>
        public void AssociateBanhMiTypeWithRestaurant(int restaurantId, int banhMiTypeId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                const string sql = "INSERT OR IGNORE INTO RestaurantBanhMiTypes (RestaurantId, BanhMiTypeId) VALUES (@RestaurantId, @BanhMiTypeId)";
                connection.Execute(sql, new { RestaurantId = restaurantId, BanhMiTypeId = banhMiTypeId }, transaction);
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
        
        /// <summary>
        /// Delegates to the direct version and discards its bool, so callers of this method cannot
        /// tell a removed link from one that did not exist. Exceptions pass through unchanged.
        /// </summary>
        public void RemoveBanhMiTypeFromRestaurant(int restaurantId, int banhMiTypeId)
        {
            try
            {
                // Always use our direct implementation to ensure reliable database modification
                // This avoids threading and connection pooling issues
                RemoveBanhMiTypeFromRestaurantDirect(restaurantId, banhMiTypeId);
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Returns true only when a link existed, the delete removed it and a re-count after commit
        /// finds none. Returns false when no link existed or when the delete matched no row.
        /// Everything runs as raw commands on one explicitly opened connection, and the first count
        /// and the final verify reuse the same checkSql text.
        /// </summary>
        public bool RemoveBanhMiTypeFromRestaurantDirect(int restaurantId, int banhMiTypeId)
        {
            // Direct database access implementation to bypass threading and connection pooling issues
            using var connection = new SqliteConnection(ConnectionString);
            
            try
            {
                // Manually open the connection to ensure it's ready
                connection.Open();
                
                // Disable write-ahead logging for this connection to ensure immediate writes
                using (var pragmaCommand = connection.CreateCommand())
                {
                    pragmaCommand.CommandText = "PRAGMA journal_mode = DELETE;";
                    pragmaCommand.ExecuteNonQuery();
                }
                
                // Ensure the database is in fully synchronous mode
                using (var pragmaCommand = connection.CreateCommand())
                {
                    pragmaCommand.CommandText = "PRAGMA synchronous = FULL;";
                    pragmaCommand.ExecuteNonQuery();
                }
                
                // First, verify the association exists
                string checkSql = @"
                        SELECT COUNT(*) FROM RestaurantBanhMiTypes 
                        WHERE RestaurantId = @RestaurantId AND BanhMiTypeId = @BanhMiTypeId";
                
                int associationExists;
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = checkSql;
                    command.Parameters.AddWithValue("@RestaurantId", restaurantId);
                    command.Parameters.AddWithValue("@BanhMiTypeId", banhMiTypeId);
                    
                    var scalarResult = command.ExecuteScalar();
                    // COUNT(*) comes back as a boxed integer that Convert.ToInt32 unwraps. A null
                    // scalar counts as 0.
                    associationExists = scalarResult != null ? Convert.ToInt32(scalarResult) : 0;
                }
                
                // Returning here skips the transaction entirely, and the finally block still
                // closes the connection.
                if (associationExists == 0)
                {
                    return false;
                }
                
                // Use a transaction to ensure atomicity
                using var transaction = connection.BeginTransaction();
                
                try
                {
                    // Execute delete using raw ADO.NET
                    using (var deleteCommand = connection.CreateCommand())
                    {
                        // Microsoft.Data.Sqlite requires a command on a connection with an active
                        // transaction to name that transaction, so the command is bound to it
                        // explicitly.
                        deleteCommand.Transaction = transaction;
                        deleteCommand.CommandText = @"
                                    DELETE FROM RestaurantBanhMiTypes 
                                    WHERE RestaurantId = @RestaurantId AND BanhMiTypeId = @BanhMiTypeId";
                        deleteCommand.Parameters.AddWithValue("@RestaurantId", restaurantId);
                        deleteCommand.Parameters.AddWithValue("@BanhMiTypeId", banhMiTypeId);
                        
                        int rowsAffected = deleteCommand.ExecuteNonQuery();
                        
                        // The composite key allows at most one matching row, so a successful
                        // delete reports 1. A result of 0 means the row disappeared between the
                        // count and the delete, and the empty transaction is rolled back.
                        if (rowsAffected > 0)
                        {
                            transaction.Commit();
                            
                            // Force a database checkpoint to flush write-ahead logs
                            using (var checkpointCommand = connection.CreateCommand())
                            {
                                checkpointCommand.CommandText = "PRAGMA wal_checkpoint(FULL);";
                                checkpointCommand.ExecuteNonQuery();
                            }
                            
                            // Verify the deletion worked
                            int stillExists;
                            // This runs after Commit, outside the transaction, so it sees the
                            // committed state and needs no Transaction property.
                            using (var verifyCommand = connection.CreateCommand())
                            {
                                verifyCommand.CommandText = checkSql;
                                verifyCommand.Parameters.AddWithValue("@RestaurantId", restaurantId);
                                verifyCommand.Parameters.AddWithValue("@BanhMiTypeId", banhMiTypeId);
                                
                                var scalarResult = verifyCommand.ExecuteScalar();
                                stillExists = scalarResult != null ? Convert.ToInt32(scalarResult) : 0;
                            }
                            
                            // Check if deletion was successful
                            return stillExists == 0;
                        }
                        else
                        {
                            transaction.Rollback();
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
            finally
            {
                // Make sure to close the connection
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        
        /// <summary>
        /// Returns the complement of GetBanhMiTypesForRestaurant. BanhMiTypeId is NOT NULL, so the
        /// subquery never yields NULL, which would otherwise make NOT IN exclude every row.
        /// Example: with types 1, 2 and 3, and the restaurant linked to 2, this returns 1 and 3.
        /// </summary>
        public IEnumerable<BanhMiType> GetBanhMiTypesNotAssociatedWithRestaurant(int restaurantId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            const string sql = @"
                SELECT bt.* 
                FROM BanhMiTypes bt
                WHERE bt.Id NOT IN (
                    SELECT BanhMiTypeId 
                    FROM RestaurantBanhMiTypes 
                    WHERE RestaurantId = @RestaurantId
                )
                ORDER BY bt.Name";
            return connection.Query<BanhMiType>(sql, new { RestaurantId = restaurantId });
        }

        /// <summary>
        /// Id is the primary key, so at most one row matches, and QuerySingleOrDefault returns null
        /// when none does.
        /// </summary>
        public BanhMiType GetBanhMiType(int id)
        {
            using var connection = new SqliteConnection(ConnectionString);
            return connection.QuerySingleOrDefault<BanhMiType>(
                "SELECT * FROM BanhMiTypes WHERE Id = @Id", new { Id = id });
        }

        public int AddBanhMiType(BanhMiType banhMiType)
        {
            using var connection = new SqliteConnection(ConnectionString);
            // Both statements run in one command on one connection, and last_insert_rowid() is per
            // connection, so the scalar is the new row's Id. The INSERT yields no rows, so the
            // scalar comes from the SELECT. A Name already in use breaks the UNIQUE constraint and
            // throws a SqliteException.
            const string sql = "INSERT INTO BanhMiTypes (Name, SellingPrice, CostPrice) VALUES (@Name, @SellingPrice, @CostPrice); SELECT last_insert_rowid();";
            
            return connection.ExecuteScalar<int>(sql, banhMiType);
        }

        /// <summary>
        /// Matches on Id. An Id with no row updates nothing and raises no error, while renaming to
        /// a Name that already exists throws on the UNIQUE constraint.
        /// </summary>
        public void UpdateBanhMiType(BanhMiType banhMiType)
        {
            using var connection = new SqliteConnection(ConnectionString);
            const string sql = "UPDATE BanhMiTypes SET Name = @Name, SellingPrice = @SellingPrice, CostPrice = @CostPrice WHERE Id = @Id";
            
            connection.Execute(sql, banhMiType);
        }

        /// <summary>
        /// Deletes only the BanhMiTypes row. This method issues no statement against the orders,
        /// templates or junction rows that refer to it.
        /// </summary>
        public void DeleteBanhMiType(int id)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Execute("DELETE FROM BanhMiTypes WHERE Id = @Id", new { Id = id });
        }
        
        #endregion

        #region Restaurant Operations
        
        /// <summary>
        /// The join adds AreaName from Areas. LEFT JOIN keeps restaurants whose AreaId is NULL or
        /// points at no area, with AreaName null. If the joined query throws a SqliteException, the
        /// catch repeats the query without the join, so AreaName stays unset.
        /// </summary>
        public IEnumerable<Restaurant> GetRestaurants()
        {
            using var connection = new SqliteConnection(ConnectionString);
            try
            {
                return connection.Query<Restaurant>(@"
                    SELECT r.*, a.Name as AreaName 
                    FROM Restaurants r
                    LEFT JOIN Areas a ON r.AreaId = a.Id
                    ORDER BY r.Name");
            }
            catch (SqliteException)
            {
                // Fall back to basic query if the AreaId and IsLongOrderRestaurant columns don't exist
                return connection.Query<Restaurant>("SELECT * FROM Restaurants ORDER BY Name");
            }
        }

        /// <summary>
        /// Uses the same join and fallback as GetRestaurants for a single Id, and returns null when
        /// no restaurant has that Id.
        /// </summary>
        public Restaurant GetRestaurant(int id)
        {
            using var connection = new SqliteConnection(ConnectionString);
            try
            {
                return connection.QuerySingleOrDefault<Restaurant>(@"
                    SELECT r.*, a.Name as AreaName 
                    FROM Restaurants r
                    LEFT JOIN Areas a ON r.AreaId = a.Id
                    WHERE r.Id = @Id", new { Id = id });
            }
            catch (SqliteException)
            {
                // Fall back to basic query if the AreaId and IsLongOrderRestaurant columns don't exist
                return connection.QuerySingleOrDefault<Restaurant>(
                    "SELECT * FROM Restaurants WHERE Id = @Id", new { Id = id });
            }
        }

        /// <summary>
        /// Tries three INSERTs, each one run only after a SqliteException from the one before:
        /// first all five columns, then without AreaId, then Name and Address only. The new Id
        /// comes from whichever succeeds. A duplicate Name fails all three tiers, so the caller
        /// gets the exception from the last one.
        /// </summary>
        public int AddRestaurant(Restaurant restaurant)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            try
            {
                const string sql = "INSERT INTO Restaurants (Name, Address, AreaId, IsLongOrderRestaurant, AllowsReturns) VALUES (@Name, @Address, @AreaId, @IsLongOrderRestaurant, @AllowsReturns); SELECT last_insert_rowid();";
                
                return connection.ExecuteScalar<int>(sql, restaurant);
            }
            catch (SqliteException)
            {
                try
                {
                    // Try without AreaId
                    const string sql = "INSERT INTO Restaurants (Name, Address, IsLongOrderRestaurant, AllowsReturns) VALUES (@Name, @Address, @IsLongOrderRestaurant, @AllowsReturns); SELECT last_insert_rowid();";
                    
                    return connection.ExecuteScalar<int>(sql, restaurant);
                }
                catch (SqliteException)
                {
                    // Fall back to basic insert if both columns don't exist
                    const string sql = "INSERT INTO Restaurants (Name, Address) VALUES (@Name, @Address); SELECT last_insert_rowid();";
                    
                    return connection.ExecuteScalar<int>(sql, restaurant);
                }
            }
        }

        /// <summary>
        /// Uses the same three-tier fallback as AddRestaurant, keyed on Id. A missing Id updates
        /// nothing, and a Name clash fails each tier in turn before the last exception reaches the
        /// caller.
        /// </summary>
        public void UpdateRestaurant(Restaurant restaurant)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            try
            {
                const string sql = "UPDATE Restaurants SET Name = @Name, Address = @Address, AreaId = @AreaId, IsLongOrderRestaurant = @IsLongOrderRestaurant, AllowsReturns = @AllowsReturns WHERE Id = @Id";
                
                connection.Execute(sql, restaurant);
            }
            catch (SqliteException)
            {
                try
                {
                    // Try without AreaId
                    const string sql = "UPDATE Restaurants SET Name = @Name, Address = @Address, IsLongOrderRestaurant = @IsLongOrderRestaurant, AllowsReturns = @AllowsReturns WHERE Id = @Id";
                    
                    connection.Execute(sql, restaurant);
                }
                catch (SqliteException)
                {
                    // Fall back to basic update if both columns don't exist
                    const string sql = "UPDATE Restaurants SET Name = @Name, Address = @Address WHERE Id = @Id";
                    
                    connection.Execute(sql, restaurant);
                }
            }
        }

        /// <summary>
        /// Removes only the Restaurants row. The statement itself touches no orders, templates,
        /// links or returns that refer to it.
        /// </summary>
        public void DeleteRestaurant(int id)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Execute("DELETE FROM Restaurants WHERE Id = @Id", new { Id = id });
        }
        
        #endregion

        #region Order Operations
        
        /// <summary>
        /// Writes the order and all its items in one transaction, so either every row lands or none
        /// does, and returns the new order Id.
        /// </summary>
        public int AddOrder(Order order)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                // Insert the order
                const string orderSql = @"
                    INSERT INTO Orders (RestaurantId, OrderDate, TotalAmount, TotalCost, IsPaid, IsPrinted) 
                    VALUES (@RestaurantId, @OrderDate, @TotalAmount, @TotalCost, @IsPaid, @IsPrinted);
                    SELECT last_insert_rowid();";
                
                // last_insert_rowid() in the same command gives the new order's Id. Both the
                // IsPaid and IsPrinted values are taken from the Order object.
                int orderId = connection.ExecuteScalar<int>(orderSql, order, transaction);
                // The caller's Order receives its Id here, before the commit. If a later item
                // insert throws and the transaction rolls back, this Id and the items' OrderIds
                // stay on the objects even though no rows exist.
                order.Id = orderId;
                
                // Insert the order items
                foreach (var item in order.Items)
                {
                    // Each item is pointed at the new order before its insert, because the item
                    // SQL reads OrderId from the item itself.
                    item.OrderId = orderId;
                    
                    const string itemSql = @"
                        INSERT INTO OrderItems (OrderId, BanhMiTypeId, Quantity, UnitPrice, UnitCostPrice, DeliveryDate) 
                        VALUES (@OrderId, @BanhMiTypeId, @Quantity, @UnitPrice, @UnitCostPrice, @DeliveryDate);";
                    
                    connection.Execute(itemSql, item, transaction);
                }
                
                // Commits only after all items are written. With an empty Items list, the order
                // row is committed on its own.
                transaction.Commit();
                return orderId;
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Returns null if no order has that Id, or if its restaurant row is missing, because the
        /// join to Restaurants is inner. Items whose BanhMiTypes row is missing are left out for
        /// the same reason.
        /// </summary>
        public Order GetOrderWithDetails(int orderId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            // Get order info
            const string orderSql = @"
                SELECT o.*, r.Name as RestaurantName 
                FROM Orders o
                JOIN Restaurants r ON o.RestaurantId = r.Id
                WHERE o.Id = @OrderId";
            
            var order = connection.QuerySingleOrDefault<Order>(orderSql, new { OrderId = orderId });
            
            if (order != null)
            {
                // Get order items
                const string itemsSql = @"
                    SELECT oi.*, bmt.Name as BanhMiTypeName,
                    oi.DeliveryDate as DeliveryDate
                    FROM OrderItems oi
                    JOIN BanhMiTypes bmt ON oi.BanhMiTypeId = bmt.Id
                    WHERE oi.OrderId = @OrderId";
                
                // Items are loaded only when the order row was found, so a null result costs no
                // second query.
                order.Items = connection.Query<OrderItem>(itemsSql, new { OrderId = orderId }).ToList();
            }
            
            return order;
        }

        public IEnumerable<Order> GetOrders(DateTime? startDate = null, DateTime? endDate = null)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            // Base query
            var sql = @"
                SELECT o.*, r.Name as RestaurantName
                FROM Orders o
                JOIN Restaurants r ON o.RestaurantId = r.Id";
            
            // Add filters if needed
            var filters = new List<string>();
            var parameters = new DynamicParameters();
            
            if (startDate.HasValue)
            {
                filters.Add("date(o.OrderDate) >= date(@StartDate)");
                // Bounds are passed as year-month-day text and both sides go through date(), so
                // any time part in OrderDate is dropped before the comparison. An order late on
                // the end day is therefore still included.
                parameters.Add("StartDate", startDate.Value.ToString("yyyy-MM-dd"));
            }
            
            if (endDate.HasValue)
            {
                filters.Add("date(o.OrderDate) <= date(@EndDate)");
                parameters.Add("EndDate", endDate.Value.ToString("yyyy-MM-dd"));
            }
            
            if (filters.Any())
            {
                sql += " WHERE " + string.Join(" AND ", filters);
            }
            
            // Orders come newest first, and orders with the same OrderDate value come out with the
            // higher Id first.
            sql += " ORDER BY o.OrderDate DESC, o.Id DESC";
            
            return connection.Query<Order>(sql, parameters);
        }
        
        /// <summary>
        /// Converts the bool to the 1 or 0 that the IsPaid column holds. A missing Id updates
        /// nothing.
        /// </summary>
        public void UpdateOrderPaymentStatus(int orderId, bool isPaid)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            const string sql = @"UPDATE Orders SET IsPaid = @IsPaid WHERE Id = @OrderId";
            
            connection.Execute(sql, new { OrderId = orderId, IsPaid = isPaid ? 1 : 0 });
        }
        
        /// <summary>
        /// Does the same as UpdateOrderPaymentStatus but for IsPrinted. UpdateOrdersPrintedStatus
        /// does this for many orders at once.
        /// </summary>
        public void UpdateOrderPrintedStatus(int orderId, bool isPrinted)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            const string sql = @"UPDATE Orders SET IsPrinted = @IsPrinted WHERE Id = @OrderId";
            
            connection.Execute(sql, new { OrderId = orderId, IsPrinted = isPrinted ? 1 : 0 });
        }
        
        /// <summary>
        /// All updates share one connection and one transaction, so either every listed order gets
        /// the flag or, on any error, none does. An empty list commits an empty transaction, and a
        /// duplicate Id just sets the same flag twice.
        /// </summary>
        public void UpdateOrdersPrintedStatus(IEnumerable<int> orderIds, bool isPrinted)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                const string sql = @"UPDATE Orders SET IsPrinted = @IsPrinted WHERE Id = @OrderId";
                
                foreach (int orderId in orderIds)
                {
                    connection.Execute(sql, new { OrderId = orderId, IsPrinted = isPrinted ? 1 : 0 }, transaction);
                }
                
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
        
        /// <summary>
        /// Uses the same inclusive, day-based bounds as GetOrders, limited to one restaurant's
        /// orders with IsPaid = 0. The base SQL already has a WHERE, so each bound is appended with
        /// AND. Results are sorted oldest first.
        /// </summary>
        public IEnumerable<Order> GetUnpaidOrdersForRestaurant(int restaurantId, DateTime? startDate = null, DateTime? endDate = null)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            var sql = @"
                SELECT o.*, r.Name as RestaurantName
                FROM Orders o
                JOIN Restaurants r ON o.RestaurantId = r.Id
                WHERE o.RestaurantId = @RestaurantId AND o.IsPaid = 0";
                
            var parameters = new DynamicParameters();
            parameters.Add("RestaurantId", restaurantId);
            
            if (startDate.HasValue)
            {
                sql += " AND date(o.OrderDate) >= date(@StartDate)";
                parameters.Add("StartDate", startDate.Value.ToString("yyyy-MM-dd"));
            }
            
            if (endDate.HasValue)
            {
                sql += " AND date(o.OrderDate) <= date(@EndDate)";
                parameters.Add("EndDate", endDate.Value.ToString("yyyy-MM-dd"));
            }
            
            sql += " ORDER BY o.OrderDate";
            
            return connection.Query<Order>(sql, parameters);
        }
        
        /// <summary>
        /// Sums TotalAmount over the same rows that GetUnpaidOrdersForRestaurant returns. Example:
        /// unpaid orders of 12.50 and 7.50 give 20.00. With no matching rows SUM yields NULL, which
        /// ExecuteScalar&lt;decimal&gt; turns into 0.
        /// </summary>
        public decimal GetTotalUnpaidAmountForRestaurant(int restaurantId, DateTime? startDate = null, DateTime? endDate = null)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            var sql = @"
                SELECT SUM(TotalAmount) 
                FROM Orders 
                WHERE RestaurantId = @RestaurantId AND IsPaid = 0";
                
            var parameters = new DynamicParameters();
            parameters.Add("RestaurantId", restaurantId);
            
            if (startDate.HasValue)
            {
                sql += " AND date(OrderDate) >= date(@StartDate)";
                parameters.Add("StartDate", startDate.Value.ToString("yyyy-MM-dd"));
            }
            
            if (endDate.HasValue)
            {
                sql += " AND date(OrderDate) <= date(@EndDate)";
                parameters.Add("EndDate", endDate.Value.ToString("yyyy-MM-dd"));
            }
            
            return connection.ExecuteScalar<decimal>(sql, parameters);
        }

        /// <summary>
        /// Filters by day through date() and sorts by Id, newest first. It then runs one extra
        /// items query per order on the same connection, so ten orders mean eleven queries.
        /// </summary>
        public IEnumerable<Order> GetOrdersForDate(DateTime date)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            var sql = @"
                SELECT o.*, r.Name as RestaurantName
                FROM Orders o
                JOIN Restaurants r ON o.RestaurantId = r.Id
                WHERE date(o.OrderDate) = date(@Date)
                ORDER BY o.Id DESC";
                
            // ToList materializes the orders, so the loop below assigns Items to the same objects
            // that are returned.
            var orders = connection.Query<Order>(sql, new { Date = date.ToString("yyyy-MM-dd") }).ToList();
            
            // Load the items for each order
            foreach (var order in orders)
            {
                const string itemsSql = @"
                    SELECT oi.*, bmt.Name as BanhMiTypeName,
                    oi.DeliveryDate as DeliveryDate
                    FROM OrderItems oi
                    JOIN BanhMiTypes bmt ON oi.BanhMiTypeId = bmt.Id
                    WHERE oi.OrderId = @OrderId";
                
                order.Items = connection.Query<OrderItem>(itemsSql, new { OrderId = order.Id }).ToList();
            }
            
            return orders;
        }
        
        /// <summary>
        /// Items go first so no OrderItems row is left pointing at a deleted order. The shared
        /// transaction means a failure removes neither the items nor the order.
        /// </summary>
        public void DeleteOrder(int orderId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                // First delete the order items
                const string deleteItemsSql = @"DELETE FROM OrderItems WHERE OrderId = @OrderId";
                connection.Execute(deleteItemsSql, new { OrderId = orderId }, transaction);
                
                // Then delete the order
                const string deleteOrderSql = @"DELETE FROM Orders WHERE Id = @OrderId";
                connection.Execute(deleteOrderSql, new { OrderId = orderId }, transaction);
                
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
        
        /// <summary>
        /// Unlike GetOrderWithDetails, this uses no joins. The order is returned even if its
        /// restaurant row is gone, and these queries do not fill RestaurantName or BanhMiTypeName.
        /// </summary>
        public Order GetOrderById(int orderId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            const string sql = "SELECT * FROM Orders WHERE Id = @Id";
            var order = connection.QuerySingleOrDefault<Order>(sql, new { Id = orderId });
            
            if (order != null)
            {
                // Load order items
                const string itemsSql = "SELECT * FROM OrderItems WHERE OrderId = @Id";
                order.Items = connection.Query<OrderItem>(itemsSql, new { Id = orderId }).ToList();
            }
            
            return order;
        }
        
        #endregion
        
        #region Order Template Operations
        
        /// <summary>
        /// Each template's items come from OrderTemplateItems joined to BanhMiTypes and are shaped
        /// as OrderItem rows: TemplateId maps to OrderId, and prices come from the type's current
        /// SellingPrice and CostPrice, not from the template row. A price change on a type
        /// therefore shows in every template that uses it.
        /// </summary>
        public IEnumerable<OrderTemplate> GetOrderTemplatesForRestaurant(int restaurantId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            const string templateSql = @"
                SELECT t.*, r.Name as RestaurantName 
                FROM OrderTemplates t
                JOIN Restaurants r ON t.RestaurantId = r.Id
                WHERE t.RestaurantId = @RestaurantId
                ORDER BY t.TemplateName";
            
            var templates = connection.Query<OrderTemplate>(templateSql, new { RestaurantId = restaurantId });
            
            // Get items for each template
            foreach (var template in templates)
            {
                const string itemsSql = @"
                    SELECT ti.Id, ti.TemplateId as OrderId, ti.BanhMiTypeId, ti.Quantity,
                           bmt.Name as BanhMiTypeName, bmt.SellingPrice as UnitPrice, bmt.CostPrice as UnitCostPrice
                    FROM OrderTemplateItems ti
                    JOIN BanhMiTypes bmt ON ti.BanhMiTypeId = bmt.Id
                    WHERE ti.TemplateId = @TemplateId";
                
                // Assigning Items works because Dapper's default buffered result is a materialized
                // list, so the loop changes the same objects that are returned below.
                template.Items = connection.Query<OrderItem>(itemsSql, new { TemplateId = template.Id }).ToList();
            }
            
            return templates;
        }
        
        /// <summary>
        /// Reads a single template the same way as the reader above. It returns null when the Id is
        /// unknown or the template's restaurant row is missing, since the join is inner.
        /// </summary>
        public OrderTemplate GetOrderTemplate(int templateId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            const string templateSql = @"
                SELECT t.*, r.Name as RestaurantName 
                FROM OrderTemplates t
                JOIN Restaurants r ON t.RestaurantId = r.Id
                WHERE t.Id = @TemplateId";
            
            var template = connection.QuerySingleOrDefault<OrderTemplate>(templateSql, new { TemplateId = templateId });
            
            if (template != null)
            {
                const string itemsSql = @"
                    SELECT ti.Id, ti.TemplateId as OrderId, ti.BanhMiTypeId, ti.Quantity,
                           bmt.Name as BanhMiTypeName, bmt.SellingPrice as UnitPrice, bmt.CostPrice as UnitCostPrice
                    FROM OrderTemplateItems ti
                    JOIN BanhMiTypes bmt ON ti.BanhMiTypeId = bmt.Id
                    WHERE ti.TemplateId = @TemplateId";
                
                template.Items = connection.Query<OrderItem>(itemsSql, new { TemplateId = templateId }).ToList();
            }
            
            return template;
        }
        
        /// <summary>
        /// Inserts the template and its items in one transaction and writes the new Id back to the
        /// template object. Only BanhMiTypeId and Quantity are stored for each item; any price on
        /// the item is dropped and is read back from BanhMiTypes.
        /// </summary>
        public int SaveOrderTemplate(OrderTemplate template)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                // Insert the template
                const string templateSql = @"
                    INSERT INTO OrderTemplates (RestaurantId, TemplateName) 
                    VALUES (@RestaurantId, @TemplateName);
                    SELECT last_insert_rowid();";
                
                int templateId = connection.ExecuteScalar<int>(templateSql, template, transaction);
                template.Id = templateId;
                
                // Insert the template items
                foreach (var item in template.Items)
                {
                    const string itemSql = @"
                        INSERT INTO OrderTemplateItems (TemplateId, BanhMiTypeId, Quantity) 
                        VALUES (@TemplateId, @BanhMiTypeId, @Quantity);";
                    
                    connection.Execute(itemSql, new { 
                        TemplateId = templateId, 
                        BanhMiTypeId = item.BanhMiTypeId,
                        Quantity = item.Quantity
                    }, transaction);
                }
                
                transaction.Commit();
                return templateId;
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
        
        /// <summary>
        /// Renames the template and replaces its items wholesale: every existing row for the
        /// template is deleted and the current Items are inserted again, so item Ids change on
        /// every update. RestaurantId is not updated.
        /// </summary>
        public void UpdateOrderTemplate(OrderTemplate template)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                // Update the template
                const string templateSql = @"
                    UPDATE OrderTemplates 
                    SET TemplateName = @TemplateName
                    WHERE Id = @Id";
                
                connection.Execute(templateSql, template, transaction);
                
                // Delete existing template items
                const string deleteItemsSql = @"DELETE FROM OrderTemplateItems WHERE TemplateId = @TemplateId";
                // The delete and the inserts share one transaction, so a failure part-way restores
                // the old items on rollback.
                connection.Execute(deleteItemsSql, new { TemplateId = template.Id }, transaction);
                
                // Insert the new template items
                foreach (var item in template.Items)
                {
                    const string itemSql = @"
                        INSERT INTO OrderTemplateItems (TemplateId, BanhMiTypeId, Quantity) 
                        VALUES (@TemplateId, @BanhMiTypeId, @Quantity);";
                    
                    connection.Execute(itemSql, new { 
                        TemplateId = template.Id, 
                        BanhMiTypeId = item.BanhMiTypeId,
                        Quantity = item.Quantity
                    }, transaction);
                }
                
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
        
        /// <summary>
        /// The items are deleted explicitly before the template, so the result does not depend on
        /// the ON DELETE CASCADE rule declared on OrderTemplateItems.
        /// </summary>
        public void DeleteOrderTemplate(int templateId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                // Delete the template items first
                const string deleteItemsSql = @"DELETE FROM OrderTemplateItems WHERE TemplateId = @TemplateId";
                connection.Execute(deleteItemsSql, new { TemplateId = templateId }, transaction);
                
                // Then delete the template
                const string deleteTemplateSql = @"DELETE FROM OrderTemplates WHERE Id = @Id";
                connection.Execute(deleteTemplateSql, new { Id = templateId }, transaction);
                
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
        
        #endregion
        
        #region Area Operations
        
        public IEnumerable<Area> GetAreas()
        {
            using var connection = new SqliteConnection(ConnectionString);
            return connection.Query<Area>("SELECT * FROM Areas ORDER BY Name");
        }
        
        /// <summary>
        /// Returns null for an unknown Id, since Id is the primary key and at most one row can
        /// match.
        /// </summary>
        public Area GetArea(int id)
        {
            using var connection = new SqliteConnection(ConnectionString);
            return connection.QuerySingleOrDefault<Area>(
                "SELECT * FROM Areas WHERE Id = @Id", new { Id = id });
        }
        
        /// <summary>
        /// Name is UNIQUE, so a repeated name throws a SqliteException. Otherwise the new Id comes
        /// from last_insert_rowid() in the same command.
        /// </summary>
        public int AddArea(Area area)
        {
            using var connection = new SqliteConnection(ConnectionString);
            const string sql = @"INSERT INTO Areas (Name) VALUES (@Name); SELECT last_insert_rowid();";
            return connection.ExecuteScalar<int>(sql, area);
        }
        
        /// <summary>
        /// Renaming onto an existing area name breaks the UNIQUE constraint and throws. An unknown
        /// Id updates nothing.
        /// </summary>
        public void UpdateArea(Area area)
        {
            using var connection = new SqliteConnection(ConnectionString);
            const string sql = @"UPDATE Areas SET Name = @Name WHERE Id = @Id";
            connection.Execute(sql, area);
        }
        
        /// <summary>
        /// Clears AreaId on every restaurant in this area before removing the area, so no
        /// restaurant is left pointing at a missing row. The two statements run as separate calls
        /// with no shared transaction.
        /// </summary>
        public void DeleteArea(int id)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            // First, remove this area reference from any restaurants
            connection.Execute("UPDATE Restaurants SET AreaId = NULL WHERE AreaId = @Id", new { Id = id });
            
            // Then delete the area
            connection.Execute("DELETE FROM Areas WHERE Id = @Id", new { Id = id });
        }
        
        /// <summary>
        /// The join is LEFT, but the WHERE on r.AreaId drops restaurants with a NULL AreaId, so
        /// only restaurants in this area come back. Unlike GetRestaurants, this has no fallback
        /// query.
        /// </summary>
        public IEnumerable<Restaurant> GetRestaurantsByArea(int areaId)
        {
            using var connection = new SqliteConnection(ConnectionString);
            return connection.Query<Restaurant>(@"
                SELECT r.*, a.Name as AreaName 
                FROM Restaurants r
                LEFT JOIN Areas a ON r.AreaId = a.Id
                WHERE r.AreaId = @AreaId
                ORDER BY r.Name", new { AreaId = areaId });
        }
        
        #endregion

        #region Password Protection
        
        /// <summary>
        /// Returns null when no PasswordHash row exists or when its Value is NULL.
        /// </summary>
        public string? GetPasswordHash()
        {
            using var connection = new SqliteConnection(ConnectionString);
            const string sql = "SELECT Value FROM AppSettings WHERE Key = 'PasswordHash'";
            return connection.QueryFirstOrDefault<string>(sql);
        }
        
        /// <summary>
        /// Performs a check-then-write upsert: a count above 0 updates the existing row, otherwise
        /// a new row is inserted. The key is fixed in the SQL text, and only the value is passed as
        /// a parameter.
        /// </summary>
        public void SavePasswordHash(string passwordHash)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            // Check if the key exists
            const string checkSql = "SELECT COUNT(*) FROM AppSettings WHERE Key = 'PasswordHash'";
            int count = connection.ExecuteScalar<int>(checkSql);
            
            string sql;
            if (count > 0)
            {
                // Update existing record
                sql = "UPDATE AppSettings SET Value = @Value WHERE Key = 'PasswordHash'";
            }
            else
            {
                // Insert new record
                sql = "INSERT INTO AppSettings (Key, Value) VALUES ('PasswordHash', @Value)";
            }
            
            connection.Execute(sql, new { Value = passwordHash });
        }
        
        #endregion

        #region Company Settings
        
        /// <summary>
        /// Writes each company field as its own AppSettings row under a Company_ key, using one
        /// connection object that Dapper opens per statement. There is no transaction, so an error
        /// part-way leaves the earlier fields saved. LoadCompanySettings reads the same keys back.
        /// </summary>
        public void SaveCompanySettings(Company company)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            // Save each company property to AppSettings
            SaveSetting(connection, "Company_Name", company.Name);
            SaveSetting(connection, "Company_Address", company.Address);
            SaveSetting(connection, "Company_ABN", company.ABN);
            SaveSetting(connection, "Company_PhoneNumber", company.PhoneNumber);
            SaveSetting(connection, "Company_Email", company.Email);
            SaveSetting(connection, "Company_Website", company.Website);
            SaveSetting(connection, "Company_BankDetails", company.BankDetails);
            SaveSetting(connection, "Company_ThankYouMessage", company.ThankYouMessage);
            // The font size is stored as text from ToString() in the current culture, and
            // LoadCompanySettings parses it back with double.TryParse, which also depends on the
            // current culture.
            SaveSetting(connection, "Company_ShopNameFontSize", company.ShopNameFontSize.ToString());
        }
        #endregion

        #region Returned Items Operations
        
        /// <summary>
        /// Inserts one return in a transaction and returns its new Id. Dates are stored as
        /// year-month-day text and the flag as 1 or 0; a null CreditAppliedDate stays NULL through
        /// the ?. operator.
        /// </summary>
        public int AddReturnedItem(ReturnedItem item)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                const string sql = @"
                    INSERT INTO ReturnedItems (
                        RestaurantId, BanhMiTypeId, Quantity, ReturnDate, 
                        OriginalDeliveryDate, UnitPrice, AppliedAsCredit, CreditAppliedDate
                    ) VALUES (
                        @RestaurantId, @BanhMiTypeId, @Quantity, @ReturnDate, 
                        @OriginalDeliveryDate, @UnitPrice, @AppliedAsCredit, @CreditAppliedDate
                    );
                    SELECT last_insert_rowid();";
                
                // The fixed yyyy-MM-dd text is what the string comparisons in GetReturnedItems and
                // GetReturnedItemsForNextInvoice rely on, because zero-padded year, month, day
                // text sorts the same as the dates it holds. Any time part of ReturnDate is
                // dropped here.
                int id = connection.ExecuteScalar<int>(sql, new
                {
                    item.RestaurantId,
                    item.BanhMiTypeId,
                    item.Quantity,
                    ReturnDate = item.ReturnDate.ToString("yyyy-MM-dd"),
                    OriginalDeliveryDate = item.OriginalDeliveryDate.ToString("yyyy-MM-dd"),
                    item.UnitPrice,
                    AppliedAsCredit = item.AppliedAsCredit ? 1 : 0,
                    CreditAppliedDate = item.CreditAppliedDate?.ToString("yyyy-MM-dd")
                }, transaction);
                
                transaction.Commit();
                return id;
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Overwrites every column of the row with the given Id, using the same conversions as
        /// AddReturnedItem. An unknown Id updates nothing.
        /// </summary>
        public void UpdateReturnedItem(ReturnedItem item)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                const string sql = @"
                    UPDATE ReturnedItems SET
                        RestaurantId = @RestaurantId,
                        BanhMiTypeId = @BanhMiTypeId,
                        Quantity = @Quantity,
                        ReturnDate = @ReturnDate,
                        OriginalDeliveryDate = @OriginalDeliveryDate,
                        UnitPrice = @UnitPrice,
                        AppliedAsCredit = @AppliedAsCredit,
                        CreditAppliedDate = @CreditAppliedDate
                    WHERE Id = @Id";
                
                connection.Execute(sql, new
                {
                    item.Id,
                    item.RestaurantId,
                    item.BanhMiTypeId,
                    item.Quantity,
                    ReturnDate = item.ReturnDate.ToString("yyyy-MM-dd"),
                    OriginalDeliveryDate = item.OriginalDeliveryDate.ToString("yyyy-MM-dd"),
                    item.UnitPrice,
                    AppliedAsCredit = item.AppliedAsCredit ? 1 : 0,
                    CreditAppliedDate = item.CreditAppliedDate?.ToString("yyyy-MM-dd")
                }, transaction);
                
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Removes one return row by Id. An unknown Id deletes nothing.
        /// </summary>
        public void DeleteReturnedItem(int id)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Execute("DELETE FROM ReturnedItems WHERE Id = @Id", new { Id = id });
        }

        /// <summary>
        /// Returns a restaurant's returns, optionally bounded by ReturnDate at both ends inclusive,
        /// and optionally limited to those not yet applied as credit. The inner joins drop returns
        /// whose restaurant or type row is missing.
        /// </summary>
        public IEnumerable<ReturnedItem> GetReturnedItems(int restaurantId, DateTime? startDate = null, DateTime? endDate = null, bool onlyUnapplied = false)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            var parameters = new DynamicParameters();
            parameters.Add("@RestaurantId", restaurantId);
            
            var sql = @"
                SELECT r.*, res.Name as RestaurantName, b.Name as BanhMiTypeName
                FROM ReturnedItems r
                JOIN Restaurants res ON r.RestaurantId = res.Id
                JOIN BanhMiTypes b ON r.BanhMiTypeId = b.Id
                WHERE r.RestaurantId = @RestaurantId";
            
            if (startDate.HasValue)
            {
                // This is a plain text comparison, not date(). It orders correctly because
                // AddReturnedItem and UpdateReturnedItem store ReturnDate as zero-padded
                // year-month-day text, which sorts in date order.
                sql += " AND r.ReturnDate >= @StartDate";
                parameters.Add("@StartDate", startDate.Value.ToString("yyyy-MM-dd"));
            }
            
            if (endDate.HasValue)
            {
                sql += " AND r.ReturnDate <= @EndDate";
                parameters.Add("@EndDate", endDate.Value.ToString("yyyy-MM-dd"));
            }
            
            if (onlyUnapplied)
            {
                sql += " AND r.AppliedAsCredit = 0";
            }
            
            // Returns come newest first, and returns on the same day fall back to the higher Id
            // first.
            sql += " ORDER BY r.ReturnDate DESC, r.Id DESC";
            
            return connection.Query<ReturnedItem>(sql, parameters);
        }

        /// <summary>
        /// Picks a restaurant's returns not yet applied as credit whose ReturnDate is strictly
        /// before the invoice date, oldest first, so a return dated on the invoice day itself waits
        /// for a later invoice. It pairs with MarkReturnedItemsAsApplied, which sets
        /// AppliedAsCredit to 1 so the same returns are not selected again.
        /// </summary>
        public IEnumerable<ReturnedItem> GetReturnedItemsForNextInvoice(int restaurantId, DateTime invoiceDate)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            const string sql = @"
                SELECT r.*, res.Name as RestaurantName, b.Name as BanhMiTypeName
                FROM ReturnedItems r
                JOIN Restaurants res ON r.RestaurantId = res.Id
                JOIN BanhMiTypes b ON r.BanhMiTypeId = b.Id
                WHERE r.RestaurantId = @RestaurantId
                AND r.AppliedAsCredit = 0
                AND r.ReturnDate < @InvoiceDate
                ORDER BY r.ReturnDate";
            
            return connection.Query<ReturnedItem>(sql, new 
            { 
                RestaurantId = restaurantId, 
                InvoiceDate = invoiceDate.ToString("yyyy-MM-dd") 
            });
        }

        public void MarkReturnedItemsAsApplied(IEnumerable<int> itemIds, DateTime appliedDate)
        {
            // A null or empty list returns before any connection is opened, so no UPDATE runs with
            // an empty IN list.
            if (itemIds == null || !itemIds.Any())
                return;
                
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                const string sql = @"
                    UPDATE ReturnedItems SET
                        AppliedAsCredit = 1,
                        CreditAppliedDate = @AppliedDate
                    WHERE Id IN @ItemIds";
                
                connection.Execute(sql, new 
                { 
                    ItemIds = itemIds, 
                    AppliedDate = appliedDate.ToString("yyyy-MM-dd") 
                }, transaction);
                
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
        
        #endregion

        /// <summary>
        /// Performs an upsert for one key on the caller's connection: count the key, then UPDATE or
        /// INSERT. The check is needed because Key is the primary key and a second INSERT for the
        /// same key would throw. A null value is stored as NULL.
        /// </summary>
        private void SaveSetting(SqliteConnection connection, string key, string value)
        {
            const string checkSql = "SELECT COUNT(*) FROM AppSettings WHERE Key = @Key";
            int count = connection.ExecuteScalar<int>(checkSql, new { Key = key });
            
            string sql;
            if (count > 0)
            {
                sql = "UPDATE AppSettings SET Value = @Value WHERE Key = @Key";
            }
            else
            {
                sql = "INSERT INTO AppSettings (Key, Value) VALUES (@Key, @Value)";
            }
            
            connection.Execute(sql, new { Key = key, Value = value });
        }
        
        /// <summary>
        /// Overwrites each company field with its stored value, keeping the field's current value
        /// as the default when the key is missing or NULL. Example: if Company_Website was never
        /// saved, company.Website is left as it was.
        /// </summary>
        public void LoadCompanySettings(Company company)
        {
            using var connection = new SqliteConnection(ConnectionString);
            
            company.Name = GetSetting(connection, "Company_Name", company.Name);
            company.Address = GetSetting(connection, "Company_Address", company.Address);
            company.ABN = GetSetting(connection, "Company_ABN", company.ABN);
            company.PhoneNumber = GetSetting(connection, "Company_PhoneNumber", company.PhoneNumber);
            company.Email = GetSetting(connection, "Company_Email", company.Email);
            company.Website = GetSetting(connection, "Company_Website", company.Website);
            company.BankDetails = GetSetting(connection, "Company_BankDetails", company.BankDetails);
            company.ThankYouMessage = GetSetting(connection, "Company_ThankYouMessage", company.ThankYouMessage);
            
            // If the stored text does not parse as a double, ShopNameFontSize keeps its current
            // value. When no row exists, the fallback text is the current value's own ToString()
            // output.
            if (double.TryParse(GetSetting(connection, "Company_ShopNameFontSize", company.ShopNameFontSize.ToString()), out double fontSize))
            {
                company.ShopNameFontSize = fontSize;
            }
        }
        
        /// <summary>
        /// QueryFirstOrDefault returns null when the key has no row, and a stored NULL also comes
        /// back as null, so both cases fall back to defaultValue.
        /// </summary>
        private string GetSetting(SqliteConnection connection, string key, string defaultValue)
        {
            const string sql = "SELECT Value FROM AppSettings WHERE Key = @Key";
            string result = connection.QueryFirstOrDefault<string>(sql, new { Key = key });
            
            return result ?? defaultValue;
        }
    }
} 
