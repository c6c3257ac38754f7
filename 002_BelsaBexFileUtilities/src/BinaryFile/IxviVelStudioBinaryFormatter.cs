/*
 * Writes and reads a file laid out as a .NET binary serialization stream holding one object with
 * two byte arrays: a signature and its data. Encode writes a fixed sequence of records: header,
 * library, class description, two member references, the two arrays and an end marker. Decode
 * reads the same sequence back and checks each record's type byte and the values it relies on. On
 * a mismatch it throws DecodeException or SerializationException. The helpers each handle one
 * record and share one reader or writer positioned at the next record, so they must run in this
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelsaBex.FileUtilities.Exceptions;

namespace BelsaBex.FileUtilities.BinaryFile
{
    internal static class IxviVelStudioBinaryFormatter
    {
        /// <summary>
        /// These constants are bytes, so BinaryWriter.Write emits one byte for each; making them
        /// int would write four bytes and break the layout Decode expects.
        /// </summary>
        private const byte BytePrimitiveType = 2;
        private const byte PrimitiveArrayBinaryType = 7;
        private const string SignatureMember = "signature";
        private const string DataMember = "ddfData";
        private const string ClassName = "SignedDataTransfer";
        private const string TypeName = "TalleVex.Downloads.SignedDataTransfer";
        /// <summary>
        /// Decode only checks that the library name contains this prefix, so a file naming any
        /// version of the library is accepted.
        /// </summary>
        private const string TalleVexLibrary = "TalleVex, Version=";
        private const string LibraryNameAndVersion =
            "TalleVex, Version=1.0.7269.26693, Culture=neutral, PublicKeyToken=null";
        private const byte MessageEnd = 11;

        /// <summary>
        /// A hand-written encoder, using C#'s serialisation format, to allow back-ward compatibility.
        /// </summary>
        public static void Encode(string filePath, SignedDataTransfer dataTransfer)
        {

            // FileMode.Create replaces any existing file at the path; both arrays on dataTransfer
            // must be non-null, because their lengths are written.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                using (var writer = new BinaryWriter(fs))
                {
                    WriteHeader(writer);
                    WriteBinaryLibraryId(writer);
                    WriteClassWithMembersAndTypes(writer);
                    // The references point at object ids 3 and 4, which the two array records
                    // below define; the class object and the library already use ids 1 and 2.
                    WriteMemberReference(writer, 3);
                    WriteMemberReference(writer, 4);
                    // Signature goes first, matching the member order in the class description;
                    // Decode relies on that order when it pairs arrays with members.
                    WriteByteArrayData(writer, 3, dataTransfer.Signature);
                    WriteByteArrayData(writer, 4, dataTransfer.DdfData);
                    WriteMessageEnd(writer);
                }
            }
        }

        /// <summary>
        /// Writes the header record: type byte 0, then four little-endian Int32 values, which are
        /// root object id 1, header id -1, and format version 1.0 (major 1, minor 0).
        /// </summary>
        private static void WriteHeader(BinaryWriter writer)
        {
            writer.Write((byte)0);
            writer.Write(1);
            writer.Write(-1);
            writer.Write(1);
            writer.Write(0);
        }

        /// <summary>
        /// Declares library id 2 and its name; the class record below refers back to this id in its
        /// last field.
        /// </summary>
        private static void WriteBinaryLibraryId(BinaryWriter writer)
        {
            writer.Write((byte)12);
            writer.Write(2);
            // BinaryWriter writes a string as a 7-bit encoded length prefix followed by UTF-8
            // bytes, which is the form BinaryReader.ReadString reads back in Decode.
            writer.Write(LibraryNameAndVersion);
        }

        /// <summary>
        /// Describes object 1 in this order: its type name, member count 2, the two member names,
        /// each member's binary type (primitive array) and element type (byte), then library id 2.
        /// </summary>
        private static void WriteClassWithMembersAndTypes(BinaryWriter writer)
        {
            writer.Write((byte)5);
            writer.Write(1);
            writer.Write(TypeName);
            writer.Write(2);
            writer.Write(SignatureMember);
            writer.Write(DataMember);
            writer.Write(PrimitiveArrayBinaryType);
            writer.Write(PrimitiveArrayBinaryType);
            writer.Write(BytePrimitiveType);
            writer.Write(BytePrimitiveType);
            writer.Write(2);
        }

        /// <summary>
        /// A member reference record is type byte 9 followed by the Int32 id of the object holding
        /// the value.
        /// </summary>
        private static void WriteMemberReference(BinaryWriter writer, int id)
        {
            writer.Write((byte)9);
            writer.Write(id);
        }

        /// <summary>
        /// Writes one array record: type byte 15, object id, element count, element type byte 2,
        /// then the raw bytes; the count equals the byte length because each element is one byte.
        /// </summary>
        private static void WriteByteArrayData(BinaryWriter writer, int id, byte[] data)
        {
            writer.Write((byte)15);
            writer.Write(id);
            writer.Write(data.Length);
            writer.Write(BytePrimitiveType);
            writer.Write(data);
        }

        private static void WriteMessageEnd(BinaryWriter writer)
        {
            writer.Write(MessageEnd);
        }
        
        /// <summary>
        /// The reads mirror Encode's writes step for step; a truncated file makes BinaryReader
        /// throw EndOfStreamException at the first read past the end.
        /// </summary>
        public static SignedDataTransfer Decode(string filePath)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(fs))
                {
                    // Read and validate header
                    ValidateHeader(reader);
                    
                  

                    // Read and validate serialized library ID
                    ValidateBinaryLibraryId(reader);
                    
                   

                    // Read and validate class with members and types
                    Dictionary<string, int> memberMap = ValidateClassWithMembersAndTypes(reader);
                    
                   

                    // Read and validate member references
                    int sigRef =  GetMemberReference(reader);
                    // The referenced ids are read only to advance the reader; arrays are matched
                    // to members by their position in the file, not by these ids.
                    int dataRef = GetMemberReference(reader);

                    // Read and validate byte array data
                 

                    byte[][] memberData = { GetMemberData(reader), GetMemberData(reader) };


                    // A label missing from the class record makes this lookup throw
                    // KeyNotFoundException; for a file written by Encode, signature maps to 0 and
                    // ddfData to 1, so the first array becomes the signature.
                    int signatureIndex = memberMap[SignatureMember];
                    int dataIndex = memberMap[DataMember];

                    // Retrieve byte array values based on member indices
                    SignedDataTransfer signedData = new SignedDataTransfer()
                    {
                        Signature = memberData[signatureIndex],
                        DdfData = memberData[dataIndex]
                    };

                    // Read and validate message end
                    ValidateMessageEnd(reader);

                    return signedData;
                }
            }
        }

        private static void ValidateMessageEnd(BinaryReader reader)
        {
            const int MessageEnd = 11;
            if (reader.ReadByte() != MessageEnd)
            {
                throw new DecodeException("Message end not found");
            }
        }

        /// <summary>
        /// Reads one array record and returns its bytes; the length is checked against the bytes
        /// left in the stream, so a declared length of 500 with 300 bytes remaining throws
        /// DecodeException instead of returning a short array.
        /// </summary>
        private static byte[] GetMemberData(BinaryReader reader)
        {
            const byte ArraySinglePrimitive = 15;
            const int BytePrimative = 2;

            // Array Single Primitive
            if (reader.ReadByte() != ArraySinglePrimitive)
            {
                throw new DecodeException("Class members and types not found");
            }
            // The object id is read only to move past it and is not checked.
            int memberId = reader.ReadInt32();
            Int32 length = reader.ReadInt32();
            // Byte Primitive
            if (reader.ReadByte() != BytePrimative)
            {
                throw new System.Runtime.Serialization.SerializationException();
            }
            if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position)
            {
                throw new DecodeException("Member data length is invalid");
            }
            return reader.ReadBytes(length);
        }

        private static int GetMemberReference(BinaryReader reader)
        {
            const byte MemberReference = 9;
            
            // Member Reference
            var memberReferenceEntry = reader.ReadByte();
            if (memberReferenceEntry != MemberReference)
            {
                throw new DecodeException("Class members and types not found");
            }
            return reader.ReadInt32();
        }

        /// <summary>
        /// Reads the class description and returns a map from each member label to its position,
        /// which Decode uses to index the arrays read later.
        /// </summary>
        private static Dictionary<string, int> ValidateClassWithMembersAndTypes(BinaryReader reader)
        {
            byte ClassWithMembersAndTypes = 5;
            const int BytePrimitiveType = 2;
            const int PrimitiveArrayBinaryType = 7;

            // Reading Class With Members And Types
            if (reader.ReadByte() != ClassWithMembersAndTypes)
            {
                throw new DecodeException("Class members and types not found");
            }

            var classId = reader.ReadInt32();

            // This is a substring match, so the full namespace-qualified type name written by
            // Encode passes.
            if (!reader.ReadString().Contains(ClassName))
            {
                throw new DecodeException("Invalid class name");
            }

            int memberCount = reader.ReadInt32();

            Dictionary<string, int> memberMap = new Dictionary<string, int>(StringComparer.Ordinal);

            for (int i = 0; i < memberCount; i++)
            {
                string memberLabel = reader.ReadString();
               
                // When a label repeats, its first position is kept.
                if (!memberMap.ContainsKey(memberLabel))
                {
                    memberMap.Add(memberLabel, i);
                }

            }

            var memberList = new List<Tuple<byte, byte?>>();
            // Every member's binary type must be 7, and in the next loop every element type must
            // be 2; otherwise SerializationException is thrown.
            for (int i = 0; i < memberCount; i++)
            {
                var memberEntry = reader.ReadByte();
                if (memberEntry != PrimitiveArrayBinaryType)
                {
                    throw new System.Runtime.Serialization.SerializationException();
                }

                memberList.Add(new Tuple<byte, byte?>(memberEntry, null));
            }

            for (int i = 0; i < memberList.Count; i++)
            {
                var memberType = memberList[i].Item1;

                var info =  reader.ReadByte() ;
                if (info != BytePrimitiveType)
                {
                    throw new System.Runtime.Serialization.SerializationException();
                }
                memberList[i] = new Tuple<byte, byte?>(memberType, info);
            }

            // The trailing library id is read only to keep the reader aligned; its value is not
            // compared with the id in the library record.
            var assemblyID = reader.ReadInt32();

            return memberMap;
        }

        /// <summary>
        /// Reads the library record; its id is skipped and only the name prefix is checked.
        /// </summary>
        private static void ValidateBinaryLibraryId(BinaryReader reader)
        {
            const byte BinaryLibraryIdentifier = 12;
            // Reading Serialized Library ID
            if (reader.ReadByte() != BinaryLibraryIdentifier)
            {
                throw new DecodeException("Library ID not found");
            }
            var serializedLibraryId = reader.ReadInt32();
            if (!reader.ReadString().Contains(TalleVexLibrary))
            {
                throw new DecodeException("Invalid library");
            }
        }

        /// <summary>
        /// Reads the header; the root and header ids are skipped, and the major and minor version
        /// must be 1 and 0.
        /// </summary>
        private static void ValidateHeader(BinaryReader reader)
        {
            const byte Header = 0;
            // Reading Header
            if (reader.ReadByte() != Header)
            {
                throw new DecodeException("Header not found");
            }
            var headerTopId = reader.ReadInt32();
            var headerRootId = reader.ReadInt32();
            if (reader.ReadInt32() != 1)
            {
                throw new DecodeException("Version is not 1.0");
            }
            if (reader.ReadInt32() != 0)
            {
                throw new DecodeException("Version is not 1.0");
            }
        }
    }
}
