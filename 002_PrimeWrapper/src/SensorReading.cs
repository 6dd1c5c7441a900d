/*
 * Carries one sensor's label, value, unit and message time, with helpers that convert the value to
 * a requested type or format it as text.
 */
using System;

namespace PrimeWrapper
{
    public class SensorReading
    {
        public string Label { get; set; } = string.Empty;
        public object Value { get; set; }
        public string Unit { get; set; } = string.Empty;
        public DateTime Timestamp { get; set; }

        public T GetValue<T>()
        {
            if (Value == null)
                return default(T);

            try
            {
                // Nullable targets are unwrapped first, so GetValue<double?>() on a stored int 3
                // returns 3.0 rather than failing.
                var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(Value, targetType);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Failed to convert sensor value '{Value}' to type {typeof(T).Name}: {ex.Message}");
                return default(T);
            }
        }

        public string GetValueAsString()
        {
            if (Value == null)
                return string.Empty;

            // Invariant culture keeps the decimal point fixed, so 21.5 prints as "21.5" under any
            // locale.
            return Value is IFormattable formattable 
                ? formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture)
                : Value.ToString();
        }

        public bool HasValue => Value != null;

        public override string ToString()
        {
            var valueStr = GetValueAsString();
            // Label Temp, value 21.5 and unit C give "Temp: 21.5 C"; an empty unit drops the
            // trailing space.
            return string.IsNullOrEmpty(Unit) ? $"{Label}: {valueStr}" : $"{Label}: {valueStr} {Unit}";
        }
    }
}
