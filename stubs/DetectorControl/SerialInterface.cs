// Stand-in for DetectorControl.SerialInterface, the outside library that talks to a device over a serial port
// (not served). Called members only: the device name, WriteProperty, QueryProperty and SerialData. Each command
// is one line on the port (SyringePumpPort.cs): "<property>=<value>" writes, "<property>?" queries; each answer
// "<property>=<value>" comes out of SerialData, its Data a number where it reads as one, else the text.
using System.Reactive.Subjects;

namespace DetectorControl
{
    public class SerialData
    {
        public string Property { get; set; }
        public object Data { get; set; }
    }

    public class SerialInterface
    {
        private readonly SyringePumpPort _port;
        private readonly Subject<SerialData> _serialData = new Subject<SerialData>();

        public SerialInterface(string deviceName)
        {
            _port = SyringePumpPort.Open(deviceName);
        }

        public IObservable<SerialData> SerialData => _serialData;

        public void WriteProperty(string property, int value) => Send(property + "=" + value);

        public void QueryProperty(string property) => Send(property + "?");

        private void Send(string line)
        {
            lock (_serialData)
            {
                string answer = _port.Exchange(line);
                if (answer == null) return;
                string[] parts = answer.Split('=', 2);
                _serialData.OnNext(new SerialData { Property = parts[0], Data = int.TryParse(parts[1], out int number) ? number : parts[1] });
            }
        }
    }
}
