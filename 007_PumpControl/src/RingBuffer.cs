// First-in first-out store of text lines for the data logger: rows wait here until they reach
// the file. Past its capacity the oldest line is dropped and IsOverloaded is set (until Clear).
namespace PumpControl
{
    public class RingBuffer
    {
        private readonly Queue<string> lines = new Queue<string>();
        private readonly long capacity;
        private readonly bool overwrite;

        /// <param name="overwrite">true: a line past the capacity drops the oldest; false: the new line is dropped.</param>
        public RingBuffer(long capacity, bool overwrite)
        {
            this.capacity = capacity;
            this.overwrite = overwrite;
        }

        public int Count { get { lock (lines) return lines.Count; } }
        public bool IsOverloaded { get; private set; }

        public void Write(string line)
        {
            lock (lines)
            {
                if (lines.Count >= capacity)
                {
                    IsOverloaded = true;
                    if (!overwrite) return;
                    lines.Dequeue();
                }
                lines.Enqueue(line);
            }
        }

        /// <summary>The oldest line, left in the buffer; empty when there is none.</summary>
        public string ShowLine() { lock (lines) return lines.Count > 0 ? lines.Peek() : string.Empty; }

        public void DeleteLine() { lock (lines) if (lines.Count > 0) lines.Dequeue(); }

        /// <summary>All lines, oldest first, joined as they were written.</summary>
        public string ShowAllLines() { lock (lines) return string.Concat(lines); }

        public void Clear()
        {
            lock (lines)
            {
                lines.Clear();
                IsOverloaded = false;
            }
        }
    }
}
