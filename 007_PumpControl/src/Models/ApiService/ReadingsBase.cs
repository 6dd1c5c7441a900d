/*
 * Abstract base giving every reading the acquisition unit's name, identifier, type and number,
 * plus the time it was taken.
 */
using PumpControl.Models.ApiService.DTO;
using PumpControl.Models.ApiService.Enums;
using System;

namespace PumpControl.Models.ApiService
{
    public abstract class ReadingsBase
        {
        /// <summary>
        /// The empty default means a new instance never holds a null string unless one is assigned.
        /// </summary>
        public string UnitName { get; set; } = string.Empty;

        public string UnitUId { get; set; } = string.Empty;
        public DASUnit Unit { get; set; }
        public int UnitNr { get; set; }
        public DateTime Time { get; set; }
        }
}
