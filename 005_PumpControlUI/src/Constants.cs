/*
 * Holds one shared string constant named SETTINGS for the UI project.
 */
namespace PumpControl_UI
{
    public static class Constants
    {
        public const string SETTINGS = "SETTINGS:";
    }
}
