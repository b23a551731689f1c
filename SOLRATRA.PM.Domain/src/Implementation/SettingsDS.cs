/*
 * Holds power-setting data in a DataSet of six tables built in code rather than from a schema, so
 * reading and writing XML go through the standard DataSet calls. A generic Table base adds the
 * columns and makes each table create its own row type. Each row class reads its columns through a
 * casting helper, with Is...Null checks for columns that may be empty. A single shared instance,
 * AppDS, is loaded lazily from a file under local application data and saved back through
 * writeXml.
 */
using System;
using System.Data;
using System.IO;

namespace SOLRATRA.PM.Domain.Implementation
{
    /// <summary>
    /// Typed DataSet of the product's power settings (read from settings.xml) and of the plans
    /// kept in the application's own file.
    /// </summary>
    public class SettingsDS : DataSet
    {
        /// <summary>
        /// Points to PowerPlans.xml in a SOLRATRA folder under the current user's local application
        /// data; that folder may not exist yet, and writeXml creates it.
        /// </summary>
        public static readonly string appDS = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SOLRATRA", "PowerPlans.xml");

        /// <summary>
        /// The shared instance behind AppDS, null until the first get.
        /// </summary>
        private static SettingsDS app;

        /// <summary>
        /// The application's DataSet, loaded from appDS on first use.
        /// </summary>
        public static SettingsDS AppDS
        {
            get
            {
                // Created once and then reused, so later changes to the file are not picked up
                // while the process runs. A missing file leaves every table empty rather than
                // failing.
                if (app == null)
                {
                    app = new SettingsDS();
                    if (File.Exists(appDS))
                        app.ReadXml(appDS);
                }
                return app;
            }
        }

        /// <summary>
        /// These initializers create the tables before the constructor body runs, so the
        /// constructor can add them to Tables.
        /// </summary>
        public SubGroupsDataTable SubGroups { get; } = new SubGroupsDataTable();
        public SettingsDataTable Settings { get; } = new SettingsDataTable();
        public RangeSpecDataTable RangeSpec { get; } = new RangeSpecDataTable();
        public DiscreteValuesDataTable DiscreteValues { get; } = new DiscreteValuesDataTable();
        public HardwareRequirementsDataTable HardwareRequirements { get; } = new HardwareRequirementsDataTable();
        public PlansDataTable Plans { get; } = new PlansDataTable();

        public SettingsDS()
        {
            // DataSetName becomes the root element of the XML written.
            DataSetName = "SettingsDS";
            // Registering the tables is what lets ReadXml fill them, matching elements by table
            // name and child elements by column name.
            Tables.AddRange(new DataTable[] { SubGroups, Settings, RangeSpec, DiscreteValues, HardwareRequirements, Plans });
        }

        /// <summary>
        /// Values go in column order: guid, personality, preferred.
        /// </summary>
        public void addPlan(Guid guid, Guid personality, bool preferred)
        {
            Plans.Rows.Add(guid, personality, preferred);
        }

        public void writeXml(string path)
        {
            // Creates any missing folders and does nothing if they already exist. A path with no
            // folder part gives an empty name, which CreateDirectory rejects with an exception.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            WriteXml(path);
        }

        /// <summary>
        /// A table whose rows are of type TRow, with the given columns.
        /// </summary>
        public abstract class Table<TRow> : DataTable where TRow : DataRow
        {
            /// <summary>
            /// The factory each table passes in, so that rows are built as TRow.
            /// </summary>
            private readonly Func<DataRowBuilder, TRow> newRow;

            /// <summary>
            /// columns alternate name and type: ("id", typeof(int), "guid", typeof(Guid)) adds an
            /// int column id and a Guid column guid. An odd count makes the loop read past the end
            /// of the array and throw.
            /// </summary>
            protected Table(string name, Func<DataRowBuilder, TRow> newRow, params object[] columns) : base(name)
            {
                this.newRow = newRow;
                for (int i = 0; i < columns.Length; i += 2)
                    Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }

            /// <summary>
            /// These two overrides make NewRow, Rows.Add and ReadXml create TRow instances, which
            /// casts such as the one in FindBysetting rely on.
            /// </summary>
            protected override Type GetRowType() => typeof(TRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => newRow(builder);
        }

        public abstract class Row : DataRow
        {
            protected Row(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Casts the stored object directly, so a null cell, held as DBNull, throws
            /// InvalidCastException, and T must be exactly the column's type. Callers check the
            /// Is...Null method first for columns that may be empty.
            /// </summary>
            protected T get<T>(string column) => (T)this[column];
        }

        public class SubGroupsDataTable : Table<SubGroupsRow>
        {
            /// <summary>
            /// No primary key or relation is declared on this table, so finding a subgroup by id
            /// means scanning its rows.
            /// </summary>
            public SubGroupsDataTable() : base("SubGroups", b => new SubGroupsRow(b),
                "id", typeof(int), "guid", typeof(Guid), "name", typeof(string), "description", typeof(string)) { }
        }

        public class SubGroupsRow : Row
        {
            internal SubGroupsRow(DataRowBuilder builder) : base(builder) { }
            public int id => get<int>("id");
            public Guid guid => get<Guid>("guid");
            public string name => get<string>("name");
            public string description => get<string>("description");
            public bool IsnameNull() => IsNull("name");
            public bool IsdescriptionNull() => IsNull("description");
        }

        public class SettingsDataTable : Table<SettingsRow>
        {
            /// <summary>
            /// Besides the general defaults, each setting carries an AC and a DC default per plan
            /// type, and any of these may be null.
            /// </summary>
            public SettingsDataTable() : base("Settings", b => new SettingsRow(b),
                "id", typeof(int), "subGroup", typeof(int), "guid", typeof(Guid), "name", typeof(string), "description", typeof(string),
                "visible", typeof(bool), "defaultACIndex", typeof(int), "defaultDCIndex", typeof(int),
                "defaultBalancedACIndex", typeof(int), "defaultBalancedDCIndex", typeof(int),
                "defaultPerformanceACIndex", typeof(int), "defaultPerformanceDCIndex", typeof(int),
                "defaultPowerSaverACIndex", typeof(int), "defaultPowerSaverDCIndex", typeof(int)) { }
        }

        public class SettingsRow : Row
        {
            internal SettingsRow(DataRowBuilder builder) : base(builder) { }
            public int id => get<int>("id");
            public Guid guid => get<Guid>("guid");
            public string name => get<string>("name");
            public string description => get<string>("description");
            public bool visible => get<bool>("visible");
            public int defaultACIndex => get<int>("defaultACIndex");
            public int defaultDCIndex => get<int>("defaultDCIndex");
            public int defaultBalancedACIndex => get<int>("defaultBalancedACIndex");
            public int defaultBalancedDCIndex => get<int>("defaultBalancedDCIndex");
            public int defaultPerformanceACIndex => get<int>("defaultPerformanceACIndex");
            public int defaultPerformanceDCIndex => get<int>("defaultPerformanceDCIndex");
            public int defaultPowerSaverACIndex => get<int>("defaultPowerSaverACIndex");
            public int defaultPowerSaverDCIndex => get<int>("defaultPowerSaverDCIndex");
            public bool IsnameNull() => IsNull("name");
            public bool IsdescriptionNull() => IsNull("description");
            public bool IsvisibleNull() => IsNull("visible");
            public bool IsdefaultACIndexNull() => IsNull("defaultACIndex");
            public bool IsdefaultDCIndexNull() => IsNull("defaultDCIndex");
            public bool IsdefaultBalancedACIndexNull() => IsNull("defaultBalancedACIndex");
            public bool IsdefaultBalancedDCIndexNull() => IsNull("defaultBalancedDCIndex");
            public bool IsdefaultPerformanceACIndexNull() => IsNull("defaultPerformanceACIndex");
            public bool IsdefaultPerformanceDCIndexNull() => IsNull("defaultPerformanceDCIndex");
            public bool IsdefaultPowerSaverACIndexNull() => IsNull("defaultPowerSaverACIndex");
            public bool IsdefaultPowerSaverDCIndexNull() => IsNull("defaultPowerSaverDCIndex");
        }

        public class RangeSpecDataTable : Table<RangeSpecRow>
        {
            public RangeSpecDataTable() : base("RangeSpec", b => new RangeSpecRow(b),
                "setting", typeof(int), "units", typeof(string), "min", typeof(int), "max", typeof(uint), "inc", typeof(int))
            {
                // The key allows one range row per setting: adding a second row for the same
                // setting throws a ConstraintException. Rows.Find needs this key.
                PrimaryKey = new[] { Columns["setting"] };
            }

            /// <summary>
            /// Returns null when no row has that setting.
            /// </summary>
            public RangeSpecRow FindBysetting(int setting) => (RangeSpecRow)Rows.Find(setting);
        }

        public class RangeSpecRow : Row
        {
            internal RangeSpecRow(DataRowBuilder builder) : base(builder) { }
            public string units => get<string>("units");
            public int min => get<int>("min");
            public uint max => get<uint>("max");
            public int inc => get<int>("inc");
            public bool IsunitsNull() => IsNull("units");
            public bool IsminNull() => IsNull("min");
            public bool IsmaxNull() => IsNull("max");
            public bool IsincNull() => IsNull("inc");
        }

        public class DiscreteValuesDataTable : Table<DiscreteValuesRow>
        {
            /// <summary>
            /// There is no key, so one setting may have several value rows.
            /// </summary>
            public DiscreteValuesDataTable() : base("DiscreteValues", b => new DiscreteValuesRow(b),
                "setting", typeof(int), "value", typeof(string)) { }
        }

        public class DiscreteValuesRow : Row
        {
            internal DiscreteValuesRow(DataRowBuilder builder) : base(builder) { }
            public string value => get<string>("value");
        }

        public class HardwareRequirementsDataTable : Table<HardwareRequirementsRow>
        {
            public HardwareRequirementsDataTable() : base("HardwareRequirements", b => new HardwareRequirementsRow(b),
                "guid", typeof(Guid), "wmiQuery", typeof(string)) { }
        }

        public class HardwareRequirementsRow : Row
        {
            internal HardwareRequirementsRow(DataRowBuilder builder) : base(builder) { }
            public Guid guid => get<Guid>("guid");
            public string wmiQuery => get<string>("wmiQuery");
        }

        public class PlansDataTable : Table<PlansRow>
        {
            public PlansDataTable() : base("Plans", b => new PlansRow(b),
                "guid", typeof(Guid), "personality", typeof(Guid), "preferred", typeof(bool)) { }

            /// <summary>
            /// Rows.Remove deletes the row outright instead of marking it deleted, so the row is
            /// absent from the next writeXml.
            /// </summary>
            public void RemovePlansRow(PlansRow row) => Rows.Remove(row);
        }

        public class PlansRow : Row
        {
            internal PlansRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// The setter writes straight into the row, so the change is saved by the DataSet's
            /// next writeXml.
            /// </summary>
            public bool preferred { get => get<bool>("preferred"); set => this["preferred"] = value; }
        }
    }
}
