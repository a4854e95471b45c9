using System;
using System.IO;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    /// <summary>
    /// Class CustomDataContractBinarySerializer.
    /// Implements the <see cref="System.Runtime.Serialization.XmlObjectSerializer" />
    /// </summary>
    /// <seealso cref="System.Runtime.Serialization.XmlObjectSerializer" />
    public class CustomDataContractBinarySerializer : XmlObjectSerializer
    {
        /// <summary>
        /// The data contract serializer
        /// </summary>
        private readonly DataContractSerializer _dataContractSerializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDataContractBinarySerializer" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public CustomDataContractBinarySerializer(Type type)
        {
            // All XML work is delegated to this serializer; this class only swaps the XML text
            // encoding for the binary one.
            _dataContractSerializer = new DataContractSerializer(type);
        }

        /// <summary>
        /// When overridden in a derived class, determines whether the specified
        /// <see cref="T:System.Xml.XmlDictionaryReader" /> is positioned at the beginning of an
        /// object that this serializer can deserialize.
        /// </summary>
        /// <param name="reader">The
        /// <see cref="T:System.Xml.XmlDictionaryReader" /> being tested.</param>
        /// <returns><see langword="true" /> if the reader is
        /// positioned at the beginning of an object this serializer can deserialize;
        /// otherwise, <see langword="false" />.</returns>
        public override bool IsStartObject(System.Xml.XmlDictionaryReader reader)
        {
            // Delegated unchanged, so the same start-element rules apply as for the plain data
            // contract serializer.
            return _dataContractSerializer.IsStartObject(reader);
        }

        /// <summary>
        /// When overridden in a derived class, reads the XML stream
        /// or document that the specified <see cref="T:System.IO.Stream" />
        /// positioned at.
        /// </summary>
        /// <param name="stream">The <see cref="T:System.IO.Stream" />
        /// to read the XML document from.</param>
        /// <returns>The deserialized CLR object.</returns>
        /// <exception cref="ArgumentNullException">stream</exception>
        public override object ReadObject(Stream stream)
        {
            // Checked here because the binary reader creation below needs a real stream.
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Binary XML with maximum quotas, so large graphs are not cut off by default reader
            // limits; the stream must hold binary XML, not text XML.
            return ReadObject(System.Xml.XmlDictionaryReader.CreateBinaryReader(stream, System.Xml.XmlDictionaryReaderQuotas.Max));
        }

        /// <summary>
        /// When overridden in a derived class, reads the XML stream
        /// or document that the specified
        /// <see cref="T:System.Xml.XmlDictionaryReader" /> positioned at. This
        /// method can set whether the name of the type of the object deserialized
        /// must be identical to the name of the object expected by the serializer.
        /// </summary>
        /// <param name="reader">The
        /// <see cref="T:System.Xml.XmlDictionaryReader" /> to read from.</param>
        /// <param name="verifyObjectName">Set to
        /// <see langword="true" /> to require that the type name (as specified by the
        /// <see cref="T:System.Runtime.Serialization.DataContractAttribute" /> or
        /// <see cref="T:System.Runtime.Serialization.CollectionDataContractAttribute" />
        /// attribute) expected by the serializer and the type name of the object being
        /// deserialized must be identical; <see langword="false" /> if the
        /// serializer only holds the type name between objects.</param>
        /// <returns>The deserialized CLR object.</returns>
        public override object ReadObject(System.Xml.XmlDictionaryReader reader, bool verifyObjectName)
        {
            // Goes through the inner serializer, which checks the root name only when
            // verifyObjectName is true.
            return _dataContractSerializer.ReadObject(reader, verifyObjectName);
        }

        /// <summary>
        /// When overridden in a derived class, writes the closing
        /// XML element using the specified <see cref="T:System.Xml.XmlDictionaryWriter" />.
        /// </summary>
        /// <param name="writer">The
        /// <see cref="T:System.Xml.XmlDictionaryWriter" /> the end element
        /// is written to.</param>
        public override void WriteEndObject(System.Xml.XmlDictionaryWriter writer)
        {
            // Start, content and end writes all go to the inner serializer so partial writes stay
            // consistent with full ones.
            _dataContractSerializer.WriteEndObject(writer);
        }

        /// <summary>
        /// When overridden in a derived class, writes the closing
        /// XML element to the stream the client uses to write the XML document.
        /// </summary>
        /// <param name="stream">The
        /// <see cref="T:System.IO.Stream" /> the client uses to write to.</param>
        /// <param name="graph">The class containing the
        /// data to write to the stream.</param>
        /// <exception cref="ArgumentNullException">stream</exception>
        public override void WriteObject(Stream stream, object graph)
        {
            // Checked before a binary writer is created on the stream.
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // No dictionary or session is passed, so element names are written out in full; false
            // leaves the stream open for the caller to dispose.
            var writer = System.Xml.XmlDictionaryWriter.CreateBinaryWriter(stream, null, null, false);
            // Goes through the writer overload so its null check and delegation apply here too.
            WriteObject(writer, graph);
            // Flush is required: without it buffered binary output may never reach the stream,
            // because the writer is not disposed.
            writer.Flush();
        }

        /// <summary>
        /// When overridden in a derived class, writes the closing
        /// XML element to the writer the client uses to write the XML document.
        /// </summary>
        /// <param name="writer">The
        /// <see cref="T:System.Xml.XmlDictionaryWriter" /> to use to write
        /// the object.</param>
        /// <param name="graph">The class containing the data to write.</param>
        /// <exception cref="ArgumentNullException">writer</exception>
        public override void WriteObject(System.Xml.XmlDictionaryWriter writer, object graph)
        {
            // Rejects null before delegating, so the failure names this parameter.
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The inner serializer writes the whole element, start tag to end tag.
            _dataContractSerializer.WriteObject(writer, graph);
        }

        /// <summary>
        /// When overridden in a derived class, writes only the content of an object
        /// using the specified <see cref="T:System.Xml.XmlDictionaryWriter" />.
        /// </summary>
        /// <param name="writer">The
        /// <see cref="T:System.Xml.XmlDictionaryWriter" /> that is used to
        /// write the content.</param>
        /// <param name="graph">The CLR object to write as content.</param>
        public override void WriteObjectContent(System.Xml.XmlDictionaryWriter writer, object graph)
        {
            // Content only; the caller owns the surrounding start and end elements.
            _dataContractSerializer.WriteObjectContent(writer, graph);
        }

        /// <summary>
        /// When overridden in a derived class, writes the opening XML
        /// element using the specified <see cref="T:System.Xml.XmlDictionaryWriter" />.
        /// </summary>
        /// <param name="writer">The
        /// <see cref="T:System.Xml.XmlDictionaryWriter" /> to which to write
        /// the start element.</param>
        /// <param name="graph">The CLR object to serialize.</param>
        public override void WriteStartObject(System.Xml.XmlDictionaryWriter writer, object graph)
        {
            // Pairs with WriteEndObject above for callers that write piece by piece.
            _dataContractSerializer.WriteStartObject(writer, graph);
        }
    }
}
