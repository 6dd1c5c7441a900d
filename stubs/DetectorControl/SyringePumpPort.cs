// Stand-in for the serial port that SerialInterface opens by device name, with the syringe pump (a device) on its
// far end, simulated in-process: one pump per name. It holds the pump's properties and answers a query line
// "<property>?" with "<property>=<value>"; a line "<property>=<value>" sets one. The plunger position B1 runs from
// 1 (empty) to 5800 μL (full), filling at the rate B3 and draining at B2 (μL/min). B1 reads as the position when
// still, 20000 + position while it moves, 30000 + position while it drains in a cycle. Writing B1 = 1..5800 moves
// there, 0 drains and refills (a cycle), 10001 pulls until full (calibration).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;

namespace DetectorControl
{
    public class SyringePumpPort
    {
        private const int Full = 5800;
        private static readonly ConcurrentDictionary<string, SyringePumpPort> Ports = new ConcurrentDictionary<string, SyringePumpPort>();

        public static SyringePumpPort Open(string portName) => Ports.GetOrAdd(portName, _ => new SyringePumpPort());

        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>
        {
            ["B2"] = "4000", ["B3"] = "4000", ["B6"] = "0", ["C1"] = "25.0", ["C2"] = "0"
        };
        private readonly Queue<(int Target, int Code)> _moves = new Queue<(int Target, int Code)>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _position = 1;
        private double _lastMs;

        public string Exchange(string line)
        {
            lock (this)
            {
                Advance();
                if (line.EndsWith('?'))
                {
                    string property = line.TrimEnd('?');
                    if (property == "B1")
                        return "B1=" + (_moves.Count == 0 ? (int)Math.Round(_position) : _moves.Peek().Code + (int)Math.Round(_position));
                    return _properties.TryGetValue(property, out string value) ? property + "=" + value : null;
                }
                string[] parts = line.Split('=', 2);
                if (parts[0] == "B1")
                {
                    int target = int.Parse(parts[1], CultureInfo.InvariantCulture);
                    _moves.Clear();
                    if (target == 0)
                    {
                        _moves.Enqueue((1, 30000));
                        _moves.Enqueue((Full, 20000));
                    }
                    else
                        _moves.Enqueue((target == 10001 ? Full : Math.Clamp(target, 1, Full), 20000));
                }
                else
                    _properties[parts[0]] = parts[1];
                return null;
            }
        }

        // Moves the plunger by the time passed since the last exchange.
        private void Advance()
        {
            double now = _clock.Elapsed.TotalMilliseconds, ms = now - _lastMs;
            _lastMs = now;
            while (_moves.Count > 0 && ms > 0)
            {
                int target = _moves.Peek().Target;
                double perMs = int.Parse(_properties[target < _position ? "B2" : "B3"], CultureInfo.InvariantCulture) / 60000.0;
                double distance = Math.Abs(target - _position);
                if (perMs * ms < distance)
                {
                    _position += Math.Sign(target - _position) * perMs * ms;
                    return;
                }
                ms -= distance / perMs;
                _position = target;
                _moves.Dequeue();
            }
        }
    }
}
