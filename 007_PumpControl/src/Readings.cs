// The program's hidden string table (Readings.CommonMessageTable, Readings.DataBaseFIelds), used by
// DbLoggerAndCloud only. It lies in the namespace dbl, which that file imports, because in PumpControl
// it would hide PumpControl.Models.ApiService.Readings. Nothing is decoded: each entry returns its own key.
namespace dbl
{
    public static class Readings
    {
        public static readonly MessageTable CommonMessageTable = new MessageTable();
        public static readonly string EmptyString = string.Empty;

        public class MessageTable
        {
            public string this[int key] => $"{nameof(CommonMessageTable)}[{key:000}]";
        }

        public static class DataBaseFIelds
        {
            public static readonly string UnitManufacturer = nameof(UnitManufacturer);
        }
    }
}
