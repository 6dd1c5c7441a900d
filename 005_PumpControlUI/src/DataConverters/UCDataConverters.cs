/*
 * Converters used by WPF bindings to turn raw device values into symbol states, UCSymbol colours
 * or translated option lists. Each Convert unboxes or pattern-matches its input and maps it
 * through a switch or a reflection lookup, with no state shared between calls. The state and
 * colour converters map numbers and DB or cloud states onto symbol values. The two CommTypes
 * converters build label and value pairs whose labels come from Description attributes passed
 * through Helper.TryFindTranslation. ConvertBack in every class returns a fixed value and never
 * reads its input.
 */
using PumpControl.Models;
using static PumpControl.Models.MultiMissileValveControlSettings;
using PumpControl_UI.UserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using static PumpControl.Models.DbLoggerAndCloudData;
using static PumpControl.Models.DeviceSettings;

namespace PumpControl_UI.DataConverters
{
    /// <summary>
    /// Maps a lock-up code to a symbol state; pairs such as 4 and 5, or 14 and 15, share one state.
    /// </summary>
    public class LockupToStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
        {
            // Unboxing requires a boxed Int16, and a boxed int or any other type throws
            // InvalidCastException. Unlisted codes fall to state 5, so 7 gives 5.
            var state = (System.Int16)value;
            switch (state)
            {
                case 1: return 4;
                case 2: return 3;
                case 4: return 6;
                case 5: return 6;
                case 11: return 8;
                case 12: return 9;
                case 14: return 10;
                case 15: return 10;
                default: return 5;
            }    
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }

    public class ITRModeToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
       System.Globalization.CultureInfo culture)
        {
            var data = (int)value;

            // Patterns are tried in order: 5 gives Green, 30 gives Yellow, and any value not
            // listed, such as 17 or -2, gives Red.
            var color = (data) switch {
                -1 => UserControls.UCSymbol.Colors.NotInstalled,
                0 => UserControls.UCSymbol.Colors.Inactive,
                1 => UserControls.UCSymbol.Colors.White,
                >= 2 and <= 16 => UserControls.UCSymbol.Colors.Green,
                30 => UserControls.UCSymbol.Colors.Yellow,
                _ => UserControls.UCSymbol.Colors.Red,
            };
            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
    public class TranslateEnumDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Typical description converter
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                      System.Globalization.CultureInfo culture)
        {
            // Ignores the bound value and always lists every CommTypes member with its translated
            // description, in Enum.GetValues order.
            List<KeyValuePair<string, CommTypes>> pairs = new List<KeyValuePair<string, CommTypes>>();
            foreach (CommTypes en in Enum.GetValues(typeof(CommTypes)))
            {
                // The translated label becomes the pair's Key and the enum member its Value.
                pairs.Add(new KeyValuePair<string, CommTypes>(Helper.TryFindTranslation(GetDescription(en)), en));
            }
            return pairs;
        }
        public static string GetDescription(CommTypes enumItem)
        {
            // Takes the first member matching the name and needs a DescriptionAttribute on it; a
            // member without one throws when Description is read.
            return enumItem.GetType().GetMember(enumItem.ToString())[0].GetCustomAttribute<DescriptionAttribute>().Description;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
     public class TranslateEnumDescriptionConverter2 : IValueConverter
    {
        /// <summary>
        /// CommTypes Converter (from dll-def enums to description)
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                      System.Globalization.CultureInfo culture)
        {
            List<KeyValuePair<string, CommTypes>> pairs = new List<KeyValuePair<string, CommTypes>>();
            // Unlike the converter above, lists only the members in the bound array and keeps its
            // order; the value must be a CommTypes[] or the cast throws.
            foreach (var enumValue in (CommTypes[])value)
            {
                pairs.Add(new KeyValuePair<string, CommTypes>(Helper.TryFindTranslation(GetDescription(enumValue)), enumValue));
            }
            return pairs;
        }
        public static string GetDescription(CommTypes enumItem)
        {
            return enumItem.GetType().GetMember(enumItem.ToString())[0].GetCustomAttribute<DescriptionAttribute>().Description;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    public class DBorCloudStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // DBStates is tested before CloudStates. An unlisted member of either enum gives 6,
            // while any other type, including null, gives 0.
            if(value is DBStates state)
            {
                return state switch
                {
                    DBStates.NotInstalled => UserControls.UCSymbol.Colors.NotInstalled,
                    DBStates.Idle => UserControls.UCSymbol.Colors.Gray,
                    DBStates.WritingToDB => UserControls.UCSymbol.Colors.Green,
                    DBStates.Warning => UserControls.UCSymbol.Colors.Yellow,
                    DBStates.Error => UserControls.UCSymbol.Colors.Red,
                    _ => 6
                };
            }
            else if(value is CloudStates cs)
            {
                return cs switch
                {
                    CloudStates.ServiceNotInstalled => UserControls.UCSymbol.Colors.NotInstalled,
                    CloudStates.Idle => UserControls.UCSymbol.Colors.Gray,
                    CloudStates.Exporting => UserControls.UCSymbol.Colors.Green,
                    CloudStates.Warning => UserControls.UCSymbol.Colors.Yellow,
                    CloudStates.Error => UserControls.UCSymbol.Colors.Red,
                    _ => 6
                };
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
    public class ValveStateToStateConverter : IValueConverter
    {
        /// <summary>
        /// Converter from valve state to general State for symbol
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // For example, -1 gives 0, 0 gives 2, 90 gives 4, and any other value such as 45 gives
            // 3.
            var state = (int)value;
            return state switch
            {
                -1 => 0,
                90 => 4,
                0 => 2,
                _ => 3
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
