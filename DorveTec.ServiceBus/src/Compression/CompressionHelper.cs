/*
 * Provides stream-level Deflate compression and decompression, plus a check of a message's
 * "Compressed" property. Both stream methods buffer the whole result in memory and return a stream
 * positioned at its start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Compression
{
    public class CompressionHelper
    {
        public static Stream Compress(Stream inputStream)
        {
            MemoryStream compressed = new MemoryStream();
            // leaveOpen is true, so disposing the DeflateStream flushes the final block without
            // closing the buffer it wrote into.
            using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress, true))
            {
                inputStream.CopyTo(deflate);
            }
            // ToArray copies the bytes into a fresh stream whose position is already 0.
            compressed = new MemoryStream(compressed.ToArray());
            return compressed;
        }
        public static Stream Decompress(Stream inputStream)
        {
            MemoryStream decompressed = new MemoryStream();
            // The input stream stays open after decompression, so closing it remains the caller's
            // job.
            using (DeflateStream deflate = new DeflateStream(inputStream, CompressionMode.Decompress, true))
            {
                deflate.CopyTo(decompressed);
            }
            decompressed.Position = 0;
            return decompressed;
        }

        public static bool IsMessageBodyCompressed(BrokeredMessage message)
        {
            if (message.Properties == null)
            {
                return false;
            }

            if (!message.Properties.ContainsKey("Compressed"))
            {
                return false;
            }

            // A stored value that is not a bool makes this cast throw.
            bool result = (bool)message.Properties["Compressed"];
            return result;
        }
    }
}
