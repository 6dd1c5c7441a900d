// Stands in for the database-logger library "dbl" (not served): keeps the logged jobs in
// PostgreSQL. A job has units, each unit its channels; InsertData stores one row of the channel
// values per unit with the database's clock, and the job properties are kept beside the job.
// Init makes the tables when missing; with monitor, it checks the database size once a minute
// against SizeLimitMb and, when enabled, deletes the oldest finished job past the threshold
// (archiving before deleting is not rebuilt: the flag is taken and not used).
using dbl.Models;
using Npgsql;

namespace dbl
{
    public class DB
    {
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS dbl_jobs (id serial PRIMARY KEY, identifier text NOT NULL UNIQUE, name text NOT NULL,
    job_type int NOT NULL, connected_units int NOT NULL, start_time timestamp, stop_time timestamp, last_record_time timestamp);
CREATE TABLE IF NOT EXISTS dbl_units (id serial PRIMARY KEY, job_id int NOT NULL REFERENCES dbl_jobs ON DELETE CASCADE, nr int NOT NULL,
    name text, model text, manufacturer text, description text, serial_number text, uid text);
CREATE TABLE IF NOT EXISTS dbl_channels (unit_id int NOT NULL REFERENCES dbl_units ON DELETE CASCADE, idx int NOT NULL,
    channel_id text, name text, unit text, description text, job_type int, PRIMARY KEY (unit_id, idx));
CREATE TABLE IF NOT EXISTS dbl_records (unit_id int NOT NULL REFERENCES dbl_units ON DELETE CASCADE, record_time timestamp NOT NULL,
    channel_values real[] NOT NULL);
CREATE INDEX IF NOT EXISTS dbl_records_unit_time ON dbl_records (unit_id, record_time);
CREATE TABLE IF NOT EXISTS dbl_job_properties (job_id int NOT NULL REFERENCES dbl_jobs ON DELETE CASCADE, property_key text NOT NULL,
    property_name text, property_value text, modified_utc timestamptz, PRIMARY KEY (job_id, property_key));";

        public const double WARNING_LEVEL = 90;
        public const double ERROR_LEVEL = 98;
        /// <summary>The size the database may grow to; the free-space levels are parts of it.</summary>
        private const double SizeLimitMb = 10240;

        private readonly string connectionString;
        private readonly Dictionary<UnitModel, int> unitIds = new();
        private System.Threading.Timer monitorTimer;
        private DateTime propertiesWrittenUtc;

        public DB(string connectionString, bool deleteOldestJobsEnabled, double deleteOldestJobThreshold, bool archiveBeforeDeleting) : this(connectionString)
        {
            Data.DeleteOldestJobsEnabled = deleteOldestJobsEnabled;
            Data.DeleteOldestJobThreshold = deleteOldestJobThreshold;
        }

        public DB(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DbData Data { get; } = new DbData();
        /// <summary>The job being recorded; null when none is.</summary>
        public JobModel Job { get; private set; }

        public void Init(bool monitor)
        {
            try
            {
                using var connection = Open();
                using var transaction = connection.BeginTransaction();
                // Serialises the table creation of several programs or tests starting together.
                Execute(connection, "SELECT pg_advisory_xact_lock(7007)");
                Execute(connection, Schema);
                transaction.Commit();
                Data.IsInstalled = true;
                if (monitor)
                    monitorTimer ??= new System.Threading.Timer(_ => CheckSize(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            }
            catch (Exception)
            {
                Data.IsInstalled = false;
            }
        }

        /// <summary>Gives jobs of these types that were left open (program ended while recording) their stop time.</summary>
        public void UpdateStopTimes(int[] jobTypes)
        {
            Run(connection => Execute(connection, "UPDATE dbl_jobs SET stop_time = coalesce(last_record_time, start_time, localtimestamp) WHERE stop_time IS NULL AND job_type = ANY(@types)",
                ("types", jobTypes)));
        }

        /// <summary>Stores the job with its units and channels, and makes it the current job.</summary>
        public bool NewJob(JobModel job)
        {
            return Run(connection =>
            {
                using var transaction = connection.BeginTransaction();
                job.Id = Scalar<int>(connection, "INSERT INTO dbl_jobs (identifier, name, job_type, connected_units) VALUES (@identifier, @name, @type, @units) RETURNING id",
                    ("identifier", job.Identifier), ("name", job.Name), ("type", (int)job.Type), ("units", job.ConnectedUnits));
                var ids = new Dictionary<UnitModel, int>();
                foreach (var unit in job.Units)
                {
                    int unitId = Scalar<int>(connection, "INSERT INTO dbl_units (job_id, nr, name, model, manufacturer, description, serial_number, uid) " +
                        "VALUES (@job, @nr, @name, @model, @manufacturer, @description, @serial, @uid) RETURNING id",
                        ("job", job.Id), ("nr", unit.Nr), ("name", unit.Name), ("model", unit.Model), ("manufacturer", unit.Manufacturer),
                        ("description", unit.Description), ("serial", unit.SerialNumber), ("uid", unit.UID));
                    ids[unit] = unitId;
                    for (int i = 0; i < unit.Channels.Count; i++)
                    {
                        var channel = unit.Channels[i];
                        Execute(connection, "INSERT INTO dbl_channels (unit_id, idx, channel_id, name, unit, description, job_type) VALUES (@unit, @idx, @id, @name, @u, @description, @type)",
                            ("unit", unitId), ("idx", i), ("id", channel.Id), ("name", channel.Name), ("u", channel.Unit), ("description", channel.Description), ("type", channel.JobType));
                    }
                }
                transaction.Commit();
                lock (unitIds)
                {
                    unitIds.Clear();
                    foreach (var pair in ids)
                        unitIds[pair.Key] = pair.Value;
                }
                propertiesWrittenUtc = DateTime.MinValue;
                Job = job;
            });
        }

        /// <summary>Starts the current job at the database's time.</summary>
        public bool StartJob()
        {
            var job = Job;
            return job != null && Run(connection =>
                job.StartDateTime = Scalar<DateTime>(connection, "UPDATE dbl_jobs SET start_time = localtimestamp WHERE id = @id RETURNING start_time", ("id", job.Id)));
        }

        /// <summary>Ends the current job at the database's time; afterwards there is no current job.</summary>
        public void StopJob()
        {
            var job = Job;
            if (job == null)
                return;
            Job = null;
            Run(connection => Execute(connection, "UPDATE dbl_jobs SET stop_time = localtimestamp WHERE id = @id", ("id", job.Id)));
        }

        /// <summary>Stores one row of the current channel values of every unit of the current job.</summary>
        public bool InsertData()
        {
            var job = Job;
            return job != null && Run(connection =>
            {
                using var transaction = connection.BeginTransaction();
                DateTime time = Scalar<DateTime>(connection, "SELECT localtimestamp");
                foreach (var unit in job.Units)
                {
                    int unitId;
                    lock (unitIds)
                        unitId = unitIds[unit];
                    Execute(connection, "INSERT INTO dbl_records (unit_id, record_time, channel_values) VALUES (@unit, @time, @values)",
                        ("unit", unitId), ("time", time), ("values", unit.Channels.Select(c => c.Value).ToArray()));
                }
                Execute(connection, "UPDATE dbl_jobs SET last_record_time = @time WHERE id = @id", ("time", time), ("id", job.Id));
                transaction.Commit();
                job.PreviousRecordTime = job.LastRecordTime == default ? null : job.LastRecordTime;
                job.LastRecordTime = time;
            });
        }

        /// <summary>Stores the current job's name.</summary>
        public void UpdateJob()
        {
            var job = Job;
            if (job != null)
                Run(connection => Execute(connection, "UPDATE dbl_jobs SET name = @name WHERE id = @id", ("name", job.Name), ("id", job.Id)));
        }

        /// <summary>Stores the properties of the current job changed since the last call.</summary>
        public void UpdateJobProperties()
        {
            var job = Job;
            if (job == null)
                return;
            var changed = job.JobProperties.ToList().Where(p => p.ModificationDateTimeUTC > propertiesWrittenUtc).ToList();
            if (changed.Count == 0)
                return;
            DateTime newest = changed.Max(p => p.ModificationDateTimeUTC);
            if (Run(connection =>
            {
                foreach (var property in changed)
                    Execute(connection, "INSERT INTO dbl_job_properties (job_id, property_key, property_name, property_value, modified_utc) VALUES (@job, @key, @name, @value, @modified) " +
                        "ON CONFLICT (job_id, property_key) DO UPDATE SET property_name = excluded.property_name, property_value = excluded.property_value, modified_utc = excluded.modified_utc",
                        ("job", job.Id), ("key", property.PropertyKey), ("name", property.PropertyName), ("value", property.PropertyValue),
                        ("modified", DateTime.SpecifyKind(property.ModificationDateTimeUTC, DateTimeKind.Utc)));
            }))
                propertiesWrittenUtc = newest;
        }

        /// <summary>The database's clock; the local clock when it can't be read.</summary>
        public DateTime DateTimeNow()
        {
            DateTime now = DateTime.Now;
            Run(connection => now = Scalar<DateTime>(connection, "SELECT localtimestamp"));
            return now;
        }

        private void CheckSize()
        {
            Run(connection =>
            {
                double usedPercent = Scalar<long>(connection, "SELECT pg_database_size(current_database())") / 1048576.0 / SizeLimitMb * 100;
                Data.FreeSpaceWarning = usedPercent > WARNING_LEVEL;
                Data.FreeSpaceError = usedPercent > ERROR_LEVEL;
                if (Data.DeleteOldestJobsEnabled && usedPercent > Data.DeleteOldestJobThreshold)
                    Execute(connection, "DELETE FROM dbl_jobs WHERE id = (SELECT min(id) FROM dbl_jobs WHERE stop_time IS NOT NULL)");
            });
        }

        private NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Runs the action on an open connection; false when the database failed.</summary>
        private bool Run(Action<NpgsqlConnection> action)
        {
            try
            {
                using var connection = Open();
                action(connection);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, (string Name, object Value)[] parameters)
        {
            var command = new NpgsqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        private static void Execute(NpgsqlConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using var command = Command(connection, sql, parameters);
            command.ExecuteNonQuery();
        }

        private static T Scalar<T>(NpgsqlConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using var command = Command(connection, sql, parameters);
            return (T)command.ExecuteScalar();
        }
    }

    /// <summary>State of the database as DB last saw it; the free-space flags raise their event on a change.</summary>
    public class DbData
    {
        private bool freeSpaceWarning;
        private bool freeSpaceError;

        public event Action FreeSpaceWarningStateChanged;
        public event Action FreeSpaceErrorStateChanged;

        public bool IsInstalled { get; set; }
        public bool DeleteOldestJobsEnabled { get; set; }
        public double DeleteOldestJobThreshold { get; set; }

        public bool FreeSpaceWarning
        {
            get => freeSpaceWarning;
            set { if (freeSpaceWarning != value) { freeSpaceWarning = value; FreeSpaceWarningStateChanged?.Invoke(); } }
        }

        public bool FreeSpaceError
        {
            get => freeSpaceError;
            set { if (freeSpaceError != value) { freeSpaceError = value; FreeSpaceErrorStateChanged?.Invoke(); } }
        }
    }
}
