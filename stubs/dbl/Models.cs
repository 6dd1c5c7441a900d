// Stands in for the models of the database-logger library "dbl" (not served): a job of units,
// each with its channels, the job's properties and a logged event, as the program fills them.
namespace dbl.Models
{
    public class JobModel
    {
        public enum JobTypes { Universal, Pump }

        public JobModel(string name, JobTypes type, List<UnitModel> units)
        {
            Name = name;
            Type = type;
            Units = units;
        }

        /// <summary>Row id in the database, set by DB.NewJob.</summary>
        public int Id { get; internal set; }
        public string Name { get; set; }
        public JobTypes Type { get; }
        /// <summary>Names the job outside the database, for example to the cloud export.</summary>
        public string Identifier { get; } = Guid.NewGuid().ToString();
        public List<UnitModel> Units { get; }
        public DateTime StartDateTime { get; internal set; }
        public DateTime LastRecordTime { get; internal set; }
        public DateTime? PreviousRecordTime { get; internal set; }
        public List<JobPropertyModel> JobProperties { get; } = new List<JobPropertyModel>();
        public int ConnectedUnits { get; set; }
    }

    public class UnitModel
    {
        public UnitModel(int nr, string name, string model, string manufacturer, string description, string serialNumber, string uid, List<ChannelModel> channels)
        {
            Nr = nr;
            Name = name;
            Model = model;
            Manufacturer = manufacturer;
            Description = description;
            SerialNumber = serialNumber;
            UID = uid;
            Channels = channels;
        }

        public int Nr { get; }
        public string Name { get; }
        public string Model { get; }
        public string Manufacturer { get; }
        public string Description { get; }
        public string SerialNumber { get; }
        public string UID { get; }
        public List<ChannelModel> Channels { get; }
    }

    public class ChannelModel
    {
        /// <summary>The translations stay with the program; the database keeps id, name and unit.</summary>
        public ChannelModel(string id, string name, string unit, object translations, string description, int jobType)
        {
            Id = id;
            Name = name;
            Unit = unit;
            Description = description;
            JobType = jobType;
        }

        public string Id { get; }
        public string Name { get; }
        public string Unit { get; }
        public string Description { get; }
        public int JobType { get; }
        /// <summary>The value written by the next DB.InsertData.</summary>
        public float Value { get; set; }
    }

    public class JobPropertyModel
    {
        public const string POSITION_LATITUDE = "POSITION_LATITUDE";
        public const string POSITION_LONGITUDE = "POSITION_LONGITUDE";
        public const string POSITION_ACCURACY = "POSITION_ACCURACY";

        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
        public string PropertyKey { get; set; }
        public DateTime ModificationDateTimeUTC { get; set; }
    }

    public class EventModel
    {
        public EventModel(DateTime timestamp, string text)
        {
            Timestamp = timestamp;
            Text = text;
        }

        public DateTime Timestamp { get; }
        public string Text { get; }
    }
}
