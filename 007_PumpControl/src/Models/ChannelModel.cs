/*
 * One measured value of a unit: value, unit, ranges per unit, decimals, availability and alarm
 * flags. Setting Value raises ValueChanged (alarms listen to it) and PropertyChanged. Create
 * labels an existing channel from its translation and returns that same instance, so the DAS
 * channel list and the alarms read the one object the link writes.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace PumpControl.Models
{
    public class ChannelModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public delegate void ValueChangedEvent(object sender);
        public event ValueChangedEvent ValueChanged;

        private readonly Dictionary<DeviceUnits.Unit, (float Min, float Max)> ranges = new();
        private float _value;
        private string _unit = "";
        private int _decimalPlaces = 1;
        private bool _isAvailable;
        private bool _minAlarmActive;
        private bool _maxAlarmActive;

        public ChannelModel() { }
        public ChannelModel(string name)
        {
            Name = name;
            Id = name;
        }

        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        [JsonIgnore]
        public TranslationsModel Translations { get; set; }
        [JsonIgnore]
        public string DisplayUnit => Unit;

        /// <summary>
        /// A channel becomes available when its first value arrives.
        /// </summary>
        public float Value
        {
            get => _value;
            set
            {
                bool changed = _value != value;
                _value = value;
                IsAvailable = true;
                if (changed)
                {
                    OnPropertyChanged(nameof(Value));
                    ValueChanged?.Invoke(this);
                }
            }
        }

        public string Unit
        {
            get => _unit;
            set { if (_unit != value) { _unit = value; OnPropertyChanged(nameof(Unit)); OnPropertyChanged(nameof(Min)); OnPropertyChanged(nameof(Max)); } }
        }

        public int DecimalPlaces
        {
            get => _decimalPlaces;
            set { if (_decimalPlaces != value) { _decimalPlaces = value; OnPropertyChanged(nameof(DecimalPlaces)); } }
        }

        public bool IsAvailable
        {
            get => _isAvailable;
            set { if (_isAvailable != value) { _isAvailable = value; OnPropertyChanged(nameof(IsAvailable)); } }
        }

        public bool MinAlarmActive
        {
            get => _minAlarmActive;
            set { if (_minAlarmActive != value) { _minAlarmActive = value; OnPropertyChanged(nameof(MinAlarmActive)); } }
        }

        public bool MaxAlarmActive
        {
            get => _maxAlarmActive;
            set { if (_maxAlarmActive != value) { _maxAlarmActive = value; OnPropertyChanged(nameof(MaxAlarmActive)); } }
        }

        /// <summary>
        /// Range of the current unit, as given by SetRange for that unit; 0 to 100 when none.
        /// </summary>
        public float Min => CurrentRange().Min;
        public float Max => CurrentRange().Max;

        public static ChannelModel Create(TranslationsModel translations, ChannelModel source, string language)
        {
            source.Translations = translations;
            source.Id = translations.ID;
            source.Name = translations.GetName(language);
            return source;
        }

        public void SetUnit(string unit, string unitTranslated = null)
        {
            Unit = unit ?? "";
        }

        public void SetRange(DeviceUnits.Unit unit, float min, float max)
        {
            ranges[unit] = (min, max);
        }

        /// <summary>
        /// The channel stores values in the unit it shows, so a shown value goes back unchanged.
        /// </summary>
        public float ConvertBack(float value)
        {
            return value;
        }

        private (float Min, float Max) CurrentRange()
        {
            foreach (var range in ranges)
            {
                if (string.Equals(range.Key.ToString(), Unit, StringComparison.OrdinalIgnoreCase))
                    return range.Value;
            }
            return (0, 100);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
