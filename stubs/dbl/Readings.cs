// The program's hidden string table (Readings.CommonMessageTable, Readings.DataBaseFIelds),
// referred to by DbLoggerAndCloud through the dbl namespace. Nothing is decoded: each entry
// returns its own key.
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
