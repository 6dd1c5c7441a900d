// Texts of the HTTP API answers: the error of an invalid request and the names of units that are
// not pumps.
namespace PumpControl.Api.Helpers
{
    public static class ApiResponse
    {
        public static class Message
        {
            public static class Request
            {
                public const string Invalid = "Invalid request";
            }

            public static class Unit
            {
                public static class Name
                {
                    public const string Combined = "Combined";
                    public const string Opta = "Opta";
                    public const string MissileValve = "MissileValve";
                    public const string AcidPump = "AcidPump";
                }

                public static class UId
                {
                    public const string Unknown = "Unknown";
                }
            }
        }
    }
}
