/*
 * Helpers that expose enum members to the UI as raw values, names or key and description items,
 * with descriptions translated through Helper.TryFindTranslation.
 */
using PumpControl.Autorate;
using static PumpControl.Models.MultiMissileValveControlSettings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PumpControl_UI.DataConverters
{
    public static class EnumConverters
    {
        /// <summary>
        /// Each read of these properties calls GetEnumValues again and returns a fresh sequence.
        /// </summary>
        public static IEnumerable<WorkModes> MissileValveControlWorkModes => GetEnumValues<WorkModes>();
        public static IEnumerable<ControlOrder.OrderModes> ControlOrderModes => GetEnumValues<ControlOrder.OrderModes>();

        public static IEnumerable<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }     
        
        /// <summary>
        /// Returns member names in the same order that GetEnumValues returns their values.
        /// </summary>
        public static IEnumerable<string> GetEnumAsStringValues<T>()
        {
            return Enum.GetNames(typeof(T)).Cast<string>();
        }

        public static IEnumerable<EnumItem<T>> GetEnumValuesWithDescription<T>() where T : Enum
        {
            // The label is the member's Description attribute or, without one, its name, and is
            // then translated. ToList builds the items once, so later enumeration does no further
            // reflection.
            return Enum.GetValues(typeof(T))
                                    .Cast<T>().Select(e => new EnumItem<T>()
                                    {
                                        Key = e,
                                        Description = Helper.TryFindTranslation(typeof(T).GetField(e.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? e.ToString())
                                    })
                                    .ToList();
        }

        public class EnumItem<T>
        {
            public T Key { get; set; }
            public string Description { get; set; }
        }
    }
}
