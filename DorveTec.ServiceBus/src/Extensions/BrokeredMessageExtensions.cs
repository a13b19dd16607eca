/*
 * Compresses or decompresses a BrokeredMessage body in place. Each method reads the message's
 * non-public BodyStream property through reflection, runs it through Deflate and writes a new
 * in-memory stream back to that property.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Microsoft.ServiceBus.Messaging;

namespace DorveTec.ServiceBus.Extensions
{
    public static class BrokeredMessageExtensions
    {
        public static void Compress(this BrokeredMessage msg)
        {
            PropertyInfo bodyInfo = typeof(BrokeredMessage).GetProperty("BodyStream", BindingFlags.Instance | BindingFlags.NonPublic);
            // The old body stream is disposed when this block ends, after the replacement has
            // already been set.
            using (Stream bodyStream = (Stream)bodyInfo.GetValue(msg, null))
            {
                MemoryStream compressed = new MemoryStream();
                using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress))
                {
                    bodyStream.CopyTo(deflate);
                }
                // MemoryStream.ToArray still works after the DeflateStream has closed the buffer,
                // and the new stream starts at position 0.
                compressed = new MemoryStream(compressed.ToArray());

                bodyInfo.SetValue(msg, compressed, null);
            }
        }

        public static void Decompress(this BrokeredMessage msg)
        {
            PropertyInfo bodyInfo = typeof(BrokeredMessage).GetProperty("BodyStream", BindingFlags.Instance | BindingFlags.NonPublic);
            using (Stream bodyStream = (Stream)bodyInfo.GetValue(msg, null))
            {
                MemoryStream decompressed = new MemoryStream();
                // Without leaveOpen, disposing the DeflateStream also closes the original body
                // stream.
                using (DeflateStream deflate = new DeflateStream(bodyStream, CompressionMode.Decompress))
                {
                    deflate.CopyTo(decompressed);
                }
                // Rewinding lets the message body be read from its first byte.
                decompressed.Seek(0, SeekOrigin.Begin);
                bodyInfo.SetValue(msg, decompressed, null);
            }
        }
    }
}
