/*
 * Converts objects to and from XML with XmlSerializer, with optional GZip compression of the
 * bytes. The public deserialise overloads wrap their input in a reader and pass it to the private
 * object overload. That overload builds an XmlReader with DTD processing prohibited and wraps any
 * failure in InvalidOperationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace BelsaBex.FileUtilities
{
    public class XmlDataProcessor
    {
        public T DeserialiseXmlData<T>(string xmlString) where T : class
        {
            using (var strReader = new StringReader(xmlString))
            {
                // A StringReader matches neither the string nor the byte-array overload, so this
                // call resolves to the private object overload; the MemoryStream calls below
                // resolve the same way.
                return DeserialiseXmlData<T>(strReader);
            }
        }

        public T DeserialiseXmlData<T>(byte[] bytes) where T : class
        {
            using (var msReader = new MemoryStream(bytes))
            {
                return DeserialiseXmlData<T>(msReader);
            }
        }

        private T DeserialiseXmlData<T>(object data) where T : class
        {
            try
            {
                using (var reader = CreateReader(data))
                {
                    var serialiser = new XmlSerializer(typeof(T));
                    var newData = (T)serialiser.Deserialize(reader);

                    return newData;
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("File is not properly formatted", ex);
            }
        }

        /// <summary>
        /// Accepts only a Stream or a StringReader; anything else throws ArgumentException, which
        /// the caller then wraps in its InvalidOperationException.
        /// </summary>
        private XmlReader CreateReader(object obj)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit
            };
            switch (obj)
            {
                case Stream stream:
                    return XmlReader.Create(stream, settings);
                case StringReader reader:
                    return XmlReader.Create(reader, settings);
                default:
                    throw new ArgumentException("Invalid object type. Expected Stream or StringReader.");
            }
        }
        public byte[] SerializeXmlData<T>(T xmlData, bool indent = false) where T : class
        {
            using (var strWriter = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(strWriter, new XmlWriterSettings { Indent = indent}))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(writer, xmlData);
                    // The stream is rewound and its full length copied into a new array; a short
                    // read throws rather than returning partial XML.
                    strWriter.Seek(0, SeekOrigin.Begin);
                    byte[] byteArr = new byte[strWriter.Length];
                    if(strWriter.Read(byteArr, 0, byteArr.Length) != byteArr.Length)
                    {
                        throw new InvalidOperationException("Failed to read the entire XML data from the memory stream.");
                    }

                    return byteArr;
                }
            }
        }

        public T DeserialiseCompressedXmlData<T>(byte[] compressedByteArr) where T : class
        {
            using (var ms = new MemoryStream())
            {

                // Decompress returns an empty array on bad input, so a corrupt payload surfaces
                // here as the "File is not properly formatted" InvalidOperationException raised on
                // the empty stream.
                var bytes = CompressionUtilities.Decompress(compressedByteArr);
                ms.Write(bytes, 0, bytes.Length);
                ms.Position = 0;
                return DeserialiseXmlData<T>(ms);

            }
        }

        public byte[] SerialiseCompressedXmlData<T>(T xmlData) where T : class
        {

            // Compress returns an empty array on failure rather than throwing; successful output
            // always includes a GZip header, so an empty result means compression failed.
            return CompressionUtilities.Compress(SerializeXmlData(xmlData));
        }


    }
}
