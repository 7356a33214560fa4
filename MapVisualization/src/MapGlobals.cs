/*
 * Provides one lazily created, process-wide object and a set of static helpers that choose, create
 * and connect to the local database holding map locations, routes and waypoints. The engine is
 * picked by probing the registry: SQL Server LocalDB when a supported version is registered and
 * Office 12 is not, otherwise an Access file through the ACE OLE DB provider, otherwise a SQLite
 * file. Each connection helper builds the database and its Locations, Routes and WayPoints tables
 * when they are missing, then hands back a connection that is not open, or null when the Access
 * setup fails. All database files sit in the directory returned by GetDBDir. The engine probes
 * cache their results in static fields, so the choice is fixed for the rest of the process after
 * the first call.
 */
using ADODB;
using ADOX;
using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using GMap.NET.WindowsPresentation;
using GMap.NET.CacheProviders;
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;

namespace Synoro.Products.TourPlanner.MapVisualization
{
    /// <summary>
    /// The constructor is private, so the Instance property gives the only object; the static
    /// members work without it.
    /// </summary>
    internal class MapGlobals
    {
        private const string DatabaseDir = ""; //We use a empty database directory and user MapGlobals.GetDBDir() to determine the database directory

        public enum ConnectionType
        {
            MSLocalDB,
            JET,
            SqlCe
        }

        /// <summary>
        /// Lazy&lt;T&gt; with its default mode is thread-safe, so the constructor, with its
        /// database check, runs once even when the first uses of Instance come from several
        /// threads.
        /// </summary>
        private static readonly Lazy<MapGlobals> _instance = new Lazy<MapGlobals>(() => new MapGlobals());

        public static MapGlobals Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// CheckDB runs first, so the database exists or has been tried before the route provider
        /// and the map settings are set up; any failure inside it is absorbed and does not stop
        /// construction.
        /// </summary>
        private MapGlobals()
        {
            CheckDB();
            IsLocalRouteProviderEnabled = false;
            LocalRouteProvider = new LocalRouteProvider();
            InitializeGmapNET();
        }

        /// <summary>
        /// These flags sit on the GMaps singleton, so they hold for every map control in the
        /// process; the method is public and can be called again to put them back after other code
        /// changes them.
        /// </summary>
        public void InitializeGmapNET()
        {
            GMap.NET.Singleton<GMap.NET.GMaps>.Instance.UseDirectionsCache = false;
            GMap.NET.Singleton<GMap.NET.GMaps>.Instance.UseGeocoderCache = false;
            GMap.NET.Singleton<GMap.NET.GMaps>.Instance.UsePlacemarkCache = false;
            GMap.NET.Singleton<GMap.NET.GMaps>.Instance.UseRouteCache = false;
            GMap.NET.Singleton<GMap.NET.GMaps>.Instance.UseUrlCache = false;
        }

        public bool IsLocalRouteProviderEnabled { get; set; }
        internal LocalRouteProvider LocalRouteProvider { get; private set; }

        /// <summary>
        /// Joins the two helpers below: the directory comes from GetDBDir and is passed to the
        /// permission check.
        /// </summary>
        private bool IsDBWritePossible()
        {
            string dbDir = GetDBDir();
            return HasDirectoryWriteAccess(dbDir);
        }

        public static string GetDBDir()
        {
            // DatabaseDir is an empty constant, so the whitespace test always succeeds and the
            // assembly's directory is used.
            string fDBDir = DatabaseDir;
            if (String.IsNullOrWhiteSpace(fDBDir))
            {
                fDBDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            }
            return fDBDir;
        }

        /// <summary>
        /// Builds a permission set with write access to the directory and tests whether the current
        /// AppDomain was granted it. The answer comes from code-access permissions, not from the
        /// file system, and the directory need not exist.
        /// </summary>
        public bool HasDirectoryWriteAccess(string dir)
        {
            PermissionSet writePermissions = new PermissionSet(PermissionState.None);
            FileIOPermission f = new FileIOPermission(FileIOPermissionAccess.Write, dir);
            writePermissions.AddPermission(f);
            return writePermissions.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
        }

        private static System.Data.Common.DbConnection GetLocalDbConnection()
        {
            string fDBDir = GetDBDir();
            string fileName = String.Format(@"{0}\MapDB.mdf", fDBDir);

            // For the path ending in \MapDB.mdf this keeps the text after the last backslash,
            // "MapDB.mdf", and the next line cuts it at the last dot to give "MapDB".
            string databaseName = fileName.Substring(fileName.LastIndexOf(@"\") + 1);
            databaseName = databaseName.Substring(0, databaseName.LastIndexOf("."));

            // This first connection names no catalog, so it lands in the server's default
            // database, where sys.databases lists every database attached to the instance.
            SqlConnection connection = new SqlConnection(String.Format(@"Data Source = (LocalDB)\{0}", GetLocalDBName()));
            connection.Open();

            SqlCommand command = connection.CreateCommand();
            command.CommandText = "Select COUNT(*) from sys.databases Where name = @name";
            command.Parameters.AddWithValue("@name", databaseName);

            // COUNT(*) comes back as an int. When the name is already registered, nothing else
            // runs and the existing tables are not checked.
            if ((int)command.ExecuteScalar() == 0)
            {
                SqlCommand newDBCommand = connection.CreateCommand();
                // Both the data and log files go into the database directory. Single quotes in the
                // path are doubled so they stay inside the SQL string literal, while the name is
                // put in brackets.
                newDBCommand.CommandText = string.Format("CREATE DATABASE [{0}] ON PRIMARY " +
                    "( NAME={0}, FILENAME = '{1}\\{0}.mdf') " +
                    "LOG ON (NAME={0}_log, FILENAME = '{1}\\{0}.ldf')", databaseName, fDBDir.Replace("'", "''"));
                newDBCommand.ExecuteNonQuery();

                SqlCommand useDBCommand = connection.CreateCommand();
                // Without switching to the new database, the tables below would be created in the
                // database the connection started in.
                useDBCommand.CommandText = string.Format("USE [{0}]", databaseName);
                useDBCommand.ExecuteNonQuery();

                // Locations is created before Routes, and Routes before WayPoints, because each
                // ALTER TABLE below points at a table that must already exist.
                SqlCommand createLocationCommand = connection.CreateCommand();
                createLocationCommand.CommandText = @"CREATE TABLE Locations (id INTEGER IDENTITY(1,1) PRIMARY KEY, Latitude INTEGER, Longitude INTEGER, Address NVARCHAR(255))";
                createLocationCommand.ExecuteNonQuery();

                SqlCommand createRoutesCommand = connection.CreateCommand();
                createRoutesCommand.CommandText = @"CREATE TABLE Routes (id INTEGER IDENTITY(1,1) PRIMARY KEY, StartId INTEGER, EndId INTEGER, Distance INTEGER, InsertionDate NVARCHAR(25))";
                createRoutesCommand.ExecuteNonQuery();

                SqlCommand addForeignKeyLocationStartIdCommand = connection.CreateCommand();
                addForeignKeyLocationStartIdCommand.CommandText = @"ALTER TABLE Routes ADD CONSTRAINT ForeignKey_L_StartId FOREIGN KEY(StartId) REFERENCES Locations(id)";
                addForeignKeyLocationStartIdCommand.ExecuteNonQuery();

                SqlCommand addForeignKeyLocationEndIdCommand = connection.CreateCommand();
                addForeignKeyLocationEndIdCommand.CommandText = @"ALTER TABLE Routes ADD CONSTRAINT ForeignKey_L_EndId FOREIGN KEY(EndId) REFERENCES Locations(id)";
                addForeignKeyLocationEndIdCommand.ExecuteNonQuery();

                SqlCommand createWayPointsCommand = connection.CreateCommand();
                createWayPointsCommand.CommandText = @"CREATE TABLE WayPoints (id INTEGER IDENTITY(1,1) PRIMARY KEY, RoutePos INTEGER, Latitude INTEGER, Longitude INTEGER, RouteId INTEGER)";
                createWayPointsCommand.ExecuteNonQuery();

                SqlCommand addForeignKeyRouteIdCommand = connection.CreateCommand();
                addForeignKeyRouteIdCommand.CommandText = @"ALTER TABLE WayPoints ADD CONSTRAINT ForeignKey_R_RouteId FOREIGN KEY(RouteId) REFERENCES Routes(id)";
                addForeignKeyRouteIdCommand.ExecuteNonQuery();
            }
            // Only the setup connection is closed here; the caller gets a separate connection
            // built from the string below.
            connection.Close();

            // Returns a connection that is not yet open and attaches the file by path under the
            // name it was created with; opening and disposing it is left to the caller.
            return new SqlConnection(string.Format("Data Source=(LocalDB)\\{1};Integrated Security=True;MultipleActiveResultSets=True;AttachDbFileName={0};Initial Catalog={2}", fileName, GetLocalDBName(), databaseName));
        }

        private static string GetSQLiteConnectionString()
        {
            // The file name goes to the native library, so it is built with the system's
            // separator.
            return string.Format("Data Source={0};Version=3", Path.Combine(GetDBDir(), "MapDB.sqlite"));
        }

        private static System.Data.Common.DbConnection GetSQLLiteConnection()
        {
            string fileName = Path.Combine(GetDBDir(), "MapDB.sqlite");
            // Whether the file exists is read before the connection is made, because opening a
            // SQLite connection creates a missing file, and the schema step depends on this flag.
            bool isNew = !File.Exists(fileName);
            SqliteConnection connection = new SqliteConnection(GetSQLiteConnectionString());

            // As with SqlCe, the schema is built only when the file is missing.
            if (isNew)
            {
                connection.Open();
                var command = connection.CreateCommand();
                // All three tables are created in one command, with the references written inline
                // on the columns. SQLite enforces such references only when foreign key checking
                // is switched on for the connection.
                command.CommandText = @"CREATE TABLE Locations (id INTEGER PRIMARY KEY AUTOINCREMENT, Latitude INTEGER, Longitude INTEGER, Address NVARCHAR(255));
                    CREATE TABLE Routes (id INTEGER PRIMARY KEY AUTOINCREMENT, StartId INTEGER REFERENCES Locations(id), EndId INTEGER REFERENCES Locations(id), Distance INTEGER, InsertionDate NVARCHAR(25));
                    CREATE TABLE WayPoints (id INTEGER PRIMARY KEY AUTOINCREMENT, RoutePos INTEGER, Latitude INTEGER, Longitude INTEGER, RouteId INTEGER REFERENCES Routes(id))";
                command.ExecuteNonQuery();
                connection.Close();
            }
            // The same connection object is returned, closed again when the schema was just built,
            // so the caller must open it.
            return connection;
        }

        private static System.Data.Common.DbConnection GetSqlCeConnection()
        {
            string fDBDir = GetDBDir();
            SqlCeConnection connection = null;

            // The file sits next to the other database files under the name MapDB.sdf.
            string fileName = String.Format(@"{0}\MapDB.sdf", fDBDir);

            // The database is encrypted with this password, so the same string must be used both
            // when the file is created and on every later open.
            string connectionStr = string.Format("Data Source={0};Encrypt Database = True; Password=YOUR_DB_PASSWORD;FPersist Security Info=False;", fileName);

            if (!File.Exists(fileName))
            {
                // create database
                SqlCeEngine eng = new SqlCeEngine(connectionStr);
                // CreateDatabase makes an empty .sdf file; the File.Exists test above keeps it
                // from running against a file that is already there.
                eng.CreateDatabase();

                connection = new SqlCeConnection(connectionStr);
                connection.Open();

                //Create the Locations Table
                var command = (System.Data.Common.DbCommand)connection.CreateCommand();
                command.CommandText = @"CREATE TABLE Locations (id INTEGER IDENTITY NOT NULL PRIMARY KEY, Latitude INTEGER, Longitude INTEGER, Address NVARCHAR(255))";
                command.ExecuteNonQuery();

                //Create the Routes Table
                var commandRoutes = (System.Data.Common.DbCommand)connection.CreateCommand();
                commandRoutes.CommandText = @"CREATE TABLE Routes (id INTEGER IDENTITY NOT NULL PRIMARY KEY, StartId INTEGER, EndId INTEGER, Distance INTEGER, InsertionDate NVARCHAR(25))";
                commandRoutes.ExecuteNonQuery();

                var addForeignKeyLocationStartIdCommand = (System.Data.Common.DbCommand)connection.CreateCommand();
                // With ON UPDATE CASCADE, a change to a Locations id is carried into the matching
                // StartId and EndId values of Routes; the EndId and RouteId keys below do the
                // same.
                addForeignKeyLocationStartIdCommand.CommandText = @"ALTER TABLE Routes ADD CONSTRAINT ForeignKey_L_StartId FOREIGN KEY(StartId) REFERENCES Locations(id) ON UPDATE CASCADE";
                addForeignKeyLocationStartIdCommand.ExecuteNonQuery();

                var addForeignKeyLocationEndIdCommand = (System.Data.Common.DbCommand)connection.CreateCommand();
                addForeignKeyLocationEndIdCommand.CommandText = @"ALTER TABLE Routes ADD CONSTRAINT ForeignKey_L_EndId FOREIGN KEY(EndId) REFERENCES Locations(id) ON UPDATE CASCADE";
                addForeignKeyLocationEndIdCommand.ExecuteNonQuery();

                //Create the WayPoints Table
                var commandWayPoints = (System.Data.Common.DbCommand)connection.CreateCommand();
                commandWayPoints.CommandText = @"CREATE TABLE WayPoints (id INTEGER IDENTITY NOT NULL PRIMARY KEY, RoutePos INTEGER, Latitude INTEGER, Longitude INTEGER, RouteId INTEGER)";
                commandWayPoints.ExecuteNonQuery();

                var addForeignKeyRouteIdCommand = (System.Data.Common.DbCommand)connection.CreateCommand();
                addForeignKeyRouteIdCommand.CommandText = @"ALTER TABLE WayPoints ADD CONSTRAINT ForeignKey_R_RouteId FOREIGN KEY(RouteId) REFERENCES Routes(id) ON UPDATE CASCADE";
                addForeignKeyRouteIdCommand.ExecuteNonQuery();
                connection.Close();
            }
            else
            {
                // An existing file is taken to have its tables already, and no schema check is
                // made.
                connection = new SqlCeConnection(connectionStr);
            }
            return connection;
        }

        private static System.Data.Common.DbConnection GetJETDbConnection()
        {
            string fDBDir = GetDBDir();
            OleDbConnection connection = null;
            Catalog cat = null;

            try
            {
                // Tables are created only when the .accdb file does not exist yet. Any exception
                // here is swallowed and the method returns null.
                if (!File.Exists(string.Format(@"{0}\MapDB.accdb", fDBDir)))
                {
                    // The ADOX catalog creates the empty .accdb file through the ACE provider; the
                    // tables are then defined on it and appended one by one.
                    cat = new Catalog();
                    cat.Create(string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}\\MapDB.accdb;User Id=admin;Password=; Jet OLEDB:Engine Type=5", fDBDir));

                    Table TableLocations = new Table();
                    TableLocations.Name = "Locations";
                    var column = new Column() { Name = "id", Type = DataTypeEnum.adInteger };
                    TableLocations.Columns.Append(column, DataTypeEnum.adVarWChar, 0);
                    // The parent catalog is set after the column is appended, and before
                    // Properties is read, so that the provider's AutoIncrement property can be set
                    // on it.
                    column.ParentCatalog = cat;
                    column.Properties["AutoIncrement"].Value = true;
                    TableLocations.Keys.Append("PrimaryKey", KeyTypeEnum.adKeyPrimary, "id", "", "");
                    TableLocations.Columns.Append("Latitude", DataTypeEnum.adInteger, 0);
                    TableLocations.Columns.Append("Longitude", DataTypeEnum.adInteger, 0);
                    TableLocations.Columns.Append("Address", DataTypeEnum.adVarWChar, 255);
                    cat.Tables.Append(TableLocations);

                    // Routes is appended after Locations because its two foreign keys name
                    // Locations, and WayPoints after Routes for the same reason.
                    Table TableRoutes = new Table();
                    TableRoutes.Name = "Routes";
                    var column2 = new Column() { Name = "id", Type = DataTypeEnum.adInteger };
                    TableRoutes.Columns.Append(column2, DataTypeEnum.adVarWChar, 0);
                    column2.ParentCatalog = cat;
                    column2.Properties["AutoIncrement"].Value = true;
                    TableRoutes.Keys.Append("PrimaryKey", KeyTypeEnum.adKeyPrimary, "id", "", "");
                    TableRoutes.Columns.Append("StartId", DataTypeEnum.adInteger, 0);
                    TableRoutes.Keys.Append("ForeignKey_L_StartId", KeyTypeEnum.adKeyForeign, "StartId", "Locations", "id");
                    TableRoutes.Columns.Append("EndId", DataTypeEnum.adInteger, 0);
                    TableRoutes.Keys.Append("ForeignKey_L_EndId", KeyTypeEnum.adKeyForeign, "EndId", "Locations", "id");
                    TableRoutes.Columns.Append("Distance", DataTypeEnum.adInteger, 0);
                    TableRoutes.Columns.Append("InsertionDate", DataTypeEnum.adVarWChar, 25);
                    cat.Tables.Append(TableRoutes);

                    Table TableWayPoints = new Table();
                    TableWayPoints.Name = "WayPoints";
                    var column3 =  new Column() { Name = "id", Type = DataTypeEnum.adInteger };
                    TableWayPoints.Columns.Append(column3, DataTypeEnum.adVarWChar, 0);
                    column3.ParentCatalog = cat;
                    column3.Properties["AutoIncrement"].Value = true;
                    TableWayPoints.Keys.Append("PrimaryKey", KeyTypeEnum.adKeyPrimary, "id", "", "");
                    TableWayPoints.Columns.Append("RoutePos", DataTypeEnum.adInteger, 0);
                    TableWayPoints.Columns.Append("Latitude", DataTypeEnum.adInteger, 0);
                    TableWayPoints.Columns.Append("Longitude", DataTypeEnum.adInteger, 0);
                    TableWayPoints.Columns.Append("RouteId", DataTypeEnum.adInteger, 0);
                    TableWayPoints.Keys.Append("ForeignKey_R_RouteId", KeyTypeEnum.adKeyForeign, "RouteId", "Routes", "id");
                    cat.Tables.Append(TableWayPoints);

                    // The catalog keeps an ADO connection to the new file; it is closed so that it
                    // does not hold the file open beside the OleDbConnection returned below.
                    Connection activeConnection = cat.ActiveConnection as Connection;
                    if (activeConnection != null)
                        activeConnection.Close();
                }
                // This is the same connection string used when creating the file and in
                // GetConnectionString, so all three point at the same MapDB.accdb.
                connection = new OleDbConnection(string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}\\MapDB.accdb;User Id=admin;Password=; Jet OLEDB:Engine Type=5", fDBDir));
            }
            catch (Exception)
            {
                // A file whose schema failed partway would never get its tables later, so it is
                // closed and removed for the next call to build again.
                if (cat != null)
                {
                    (cat.ActiveConnection as Connection)?.Close();
                    File.Delete(string.Format(@"{0}\MapDB.accdb", fDBDir));
                }
            }
            return connection;
        }

        public static System.Data.Common.DbConnection GetConnection()
        {
            // LocalDB takes precedence, then the Access file, and SQLite where neither engine is
            // installed. The SqlCe path is not chosen here.
            if (IsLocalDBInstalled())
                return GetLocalDbConnection();
            // IsSQLiteDB is true only when neither LocalDB nor ACE is registered, and LocalDB has
            // already been ruled out here, so reaching the Access branch means the ACE provider
            // was found.
            if (IsSQLiteDB())
                return GetSQLLiteConnection();

            return GetJETDbConnection();
        }

        /// <summary>
        /// Makes the same engine choice as GetConnection but only builds the string, so it neither
        /// creates the database nor its tables.
        /// </summary>
        public static string GetConnectionString()
        {
            string fileName = String.Format(@"{0}\MapDB.mdf", GetDBDir());
            if (IsLocalDBInstalled())
            {
                // The catalog is named MapDB, the same name GetLocalDbConnection derives from
                // MapDB.mdf, so both connect to the same attached database.
                return string.Format("Data Source=(LocalDB)\\{1};Integrated Security=True;MultipleActiveResultSets=True;AttachDbFileName={0};Initial Catalog=MapDB", fileName, GetLocalDBName());
            }
            if (IsSQLiteDB())
            {
                return GetSQLiteConnectionString();
            }

            return string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}\\MapDB.accdb;User Id=admin;Password=; Jet OLEDB:Engine Type=5", GetDBDir());
        }


        /// <summary>
        /// These three fields cache the LocalDB probe; they are static and are filled on the first
        /// call to IsLocalDBInstalled or GetLocalDBName.
        /// </summary>
        private static bool mLocalDbChecked = false;
        private static bool mLocalDbAvailable = false;
        private static string mLocalDbName = "";

        public static bool IsLocalDBInstalled()
        {
            if (!mLocalDbChecked)
            {
                // The flag is set before the registry is read, so if reading throws, later calls
                // return false instead of probing again.
                mLocalDbChecked = true;
                mLocalDbAvailable = false;
                // When Office 12 with Excel is detected, LocalDB is treated as absent even if it
                // is installed.
                if (!IsOffice2007Installed())
                {
                    using (var sqlLocal = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions", false))
                    {
                        if (sqlLocal != null)
                        {
                            // Versions are tried from 15 down to 11 and the first registered one
                            // wins. For example, with "11.0" and "13.0" present, 13 is found first
                            // and the instance name MSSQLLocalDB is used; only version 11 alone
                            // gives v11.0.
                            for (int i = 15; i >= 11; i--)
                            {
                                if (sqlLocal.OpenSubKey(String.Format("{0}.0", i)) != null)
                                {
                                    mLocalDbAvailable = true;
                                    mLocalDbName = (i == 11) ? "v11.0" : "MSSQLLocalDB";
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            return mLocalDbAvailable;
        }
        /// <summary>
        /// Runs the probe when it has not run yet, and returns an empty string when no LocalDB
        /// version was found.
        /// </summary>
        public static string GetLocalDBName()
        {
            if (!mLocalDbChecked)
                IsLocalDBInstalled();
            return mLocalDbName;
        }
        public static bool IsOffice2007Installed()
        {
            // Both keys must exist; the version key alone, without Excel's InstallRoot, does not
            // count.
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\12.0", false) != null && Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\12.0\Excel\InstallRoot", false) != null;
        }

        /// <summary>
        /// Returns the GMap.NET folder under the database directory when the permission check
        /// passes, and throws a plain Exception otherwise; the folder is not created here.
        /// </summary>
        public string GetGMapNETPath()
        {
            string path = Path.Combine(GetDBDir(), "GMap.NET");
            if (HasDirectoryWriteAccess(path))
            {
                return path;
            }

            throw new Exception("File path is not writable");
        }

        private void CheckDB()
        {
            try
            {
                // Opening and closing once makes GetConnection build the database and its tables
                // when they are missing. The Access path can return null, and the resulting
                // exception on Open ends up in the catch below.
                System.Data.Common.DbConnection _conn = GetConnection();
                _conn.Open();
                _conn.Close();
            }
            catch 
            {
                // When opening the connection fails, the data context is touched by counting its
                // routes instead.
                // Should that fail as well, the failure stays with this check, and each later
                // GetConnection tries the database again.
                try
                {
                    MapDB db = new MapDB();
                    db.Routes.Count();
                }
                catch
                {
                }
                return;
            }
        }

        /// <summary>
        /// Null until the first call to IsAceInstalled; after that it holds the cached answer.
        /// </summary>
        private static bool? mAceAvailable;

        /// <summary>
        /// Whether the ACE OLE DB provider that the Access file needs is registered. The result is
        /// cached like the LocalDB probe.
        /// </summary>
        public static bool IsAceInstalled()
        {
            if (!mAceAvailable.HasValue)
            {
                try
                {
                    // The provider is detected by its ProgID key under HKEY_CLASSES_ROOT.
                    using (var ace = Registry.ClassesRoot.OpenSubKey("Microsoft.ACE.OLEDB.12.0", false))
                    {
                        mAceAvailable = ace != null;
                    }
                }
                catch
                {
                    // A registry error counts as not installed, and that answer is cached too.
                    mAceAvailable = false;
                }
            }
            return mAceAvailable.Value;
        }

        /// <summary>
        /// SQLite serves where neither LocalDB nor the ACE provider is installed.
        /// </summary>
        public static bool IsSQLiteDB()
        {
            // For example, with no LocalDB version registered and no ACE key, both tests pass and
            // SQLite is used; if either engine is found, it returns false.
            return !IsLocalDBInstalled() && !IsAceInstalled();
        }
    }
}
