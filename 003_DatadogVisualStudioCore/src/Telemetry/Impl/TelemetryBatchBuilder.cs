/*
 * Accumulates serialized telemetry items and joins them with a UTF-8 delimiter into one byte
 * payload, bounded by item count and byte size. Callers add items until AddItem returns false,
 * call Build for the payload, then Reset before reusing the builder. itemsSize counts item bytes
 * only, and delimiter bytes are derived from the item count.
 */
using System.Collections.Generic;
using System.Text;

namespace Datadog.VisualStudio.Core.Telemetry.Impl
{
    public class TelemetryBatchBuilder : ITelemetryBatchBuilder
    {
        private readonly List<byte[]> items;
        private readonly int maxBatchSize;
        private readonly int maxItemsPerBatch;
        private int itemsSize;
        private readonly byte[] delimiterBytes;

        public TelemetryBatchBuilder(string delimiter, int maxItemsPerBatch, int maxBatchSize)
        {
            items = new List<byte[]>();
            this.maxBatchSize = maxBatchSize;
            this.maxItemsPerBatch = maxItemsPerBatch;
            delimiterBytes = Encoding.UTF8.GetBytes(delimiter);
        }

        public bool IsEmpty()
        {
            return items == null || items.Count == 0;
        }

        public void Reset()
        {
            items.Clear();
            itemsSize = 0;
        }

        public bool AddItem(byte[] item)
        {
            if (items.Count >= maxItemsPerBatch)
            {
                return false;
            }

            // The check charges one delimiter even for the first item. Example: items of 10 and 20
            // bytes, a 1-byte delimiter and a limit of 40 give a current size of 31, and an 8-byte
            // item gives 31+8+1=40, which is accepted.
            if (CurrentSize() + item.Length + delimiterBytes.Length > maxBatchSize)
            {
                return false;
            }

            items.Add(item);
            itemsSize += item.Length;
            return true;
        }

        public byte[] Build()
        {
            var bytes = new byte[CurrentSize()];
            var currentOffset = 0;
            var first = true;

            foreach (var item in items)
            {
                if (!first)
                {
                    delimiterBytes.CopyTo(bytes, currentOffset);
                    currentOffset += delimiterBytes.Length;
                }
                item.CopyTo(bytes, currentOffset);
                currentOffset += item.Length;
                first = false;
            }

            return bytes;
        }

        private int CurrentSize()
        {
            // n items need n-1 delimiters, and an empty builder counts as 0 bytes, so Build then
            // returns an empty array.
            var delimitersSize = items.Count > 0 ? (delimiterBytes.Length * (items.Count - 1)) : 0;

            return itemsSize + delimitersSize;
        }
    }
}
