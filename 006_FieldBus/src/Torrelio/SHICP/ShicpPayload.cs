namespace FieldBus.Torrelio.SHICP
{
    using System.Collections.Generic;

    /// <summary>
    ///     Contains the data and methods available to an object containing an SHICP payload.
    /// </summary>
    internal class ShicpPayload
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ShicpPayload" /> class.
        /// </summary>
        public ShicpPayload()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ShicpPayload" /> class.
        /// </summary>
        /// <param name="payloadBytes">The payload bytes.</param>
        public ShicpPayload(IReadOnlyList<byte> payloadBytes)
        {
            // Decode the payload bytes so we can manipulate the data.
            var index = 0;
            // Each item needs at least its id and length bytes. A lone trailing byte ends parsing.
            while (index + 1 < payloadBytes.Count)
            {
                var length = payloadBytes[index + 1];
                // An item whose declared length runs past the buffer stops decoding, and items
                // parsed before it are kept.
                if (index + 2 + length > payloadBytes.Count)
                {
                    break;
                }

                var dataBytes = new List<byte>();
                for (var i = index + 2; i < index + 2 + length; i++)
                {
                    dataBytes.Add(payloadBytes[i]);
                }

                Items.Add(
                    new ShicpPayloadItem
                    {
                        Id = payloadBytes[index],
                        Length = length,
                        Data = dataBytes.ToArray()
                    });

                // Advances past the id byte, the length byte and the data to the next item.
                index = index + 2 + length;
            }
        }

        /// <summary>
        /// Gets or sets items.
        /// </summary>
        public List<ShicpPayloadItem> Items { get; set; } = new();

        /// <summary>
        ///     Takes the list of payload items and encodes the data into an acceptable format.
        /// </summary>
        public byte[] GetBytes()
        {
            // Items are written as id, length, data in list order. Length is written as stored,
            // not taken from Data.
            var bytes = new List<byte>();
            foreach (var item in Items)
            {
                bytes.Add(item.Id);
                bytes.Add(item.Length);
                bytes.AddRange(item.Data);
            }

            return bytes.ToArray();
        }
    }
}
