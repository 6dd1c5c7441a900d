/*
 * Plain holder for a window's top and left position, height and width, all stored as doubles.
 */
using NLog;
using System.Text.Json;

namespace PumpControl.Models
{
    public class WindowSettingsModel
    {
        public double WindowTop { get; set; }
        public double WindowLeft { get; set; }
        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }

        public WindowSettingsModel()
        {
        }
    }
}
