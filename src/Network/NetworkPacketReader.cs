/*
 * Reads the binary format that NetworkPacketWriter produces, over a UTF-8 BinaryReader. A packet
 * starts with a 7-bit encoded class id that the registrar maps to a type, with zero standing for
 * null. A collection starts with a 7-bit count followed by its items. Reads must follow the same
 * order as the matching Write calls, since nothing in the stream marks where one field ends.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Xna.Framework;


namespace TelnoVel.Lotus.Network
{
    public class NetworkPacketReader : BinaryReader
    {
        public NetworkPacketReader(Stream stream)
            : base(stream, Encoding.UTF8)
        {
        }

        /// <summary>
        /// Undoes the +1 shift of WritePackedInt, so a wire value of 0 yields -1 and 6 yields 5.
        /// </summary>
        public int ReadPackedInt()
        {
            return Read7BitEncodedInt() - 1;
        }

        public NetworkPacket ReadPacket()
        {
            NetworkPacket packet = null;

            // Zero means the writer was given a null packet; any other value is a registered class
            // id.
            int classID = Read7BitEncodedInt();

            if (classID != 0)
            {
                // Factory creation of unknown NetworkPacket type
                Type packetType = NetworkPacketRegistrar.GetType(classID);
                if (packetType == null)
                {
                    throw new InvalidDataException(String.Format("Unknown packet classId {0}.", classID));
                }
                // The registered type needs a public parameterless constructor; Unpack then fills
                // its fields from the bytes after the id.
                packet = (NetworkPacket)Activator.CreateInstance(packetType);
                packet.Unpack(this);
            }

            return packet;
        }

        public ArrayList ReadArrayList()
        {
            int size = Read7BitEncodedInt();
            ArrayList array = new ArrayList();

            for (int i = 0; i < size; i++)
            {
                // Each element carries its own class id, so the list may mix packet types and hold
                // nulls.
                array.Add(ReadPacket());
            }

            return array;
        }

        public List<T> ReadList<T>() where T : NetworkPacket, new()
        {
            int size = Read7BitEncodedInt();
            List<T> list = new List<T>();

            for (int i = 0; i < size; i++)
            {
                // Elements have no class id on the wire, so each is rebuilt as T, matching
                // WriteList, which packs items bare.
                T p = new T();
                p.Unpack(this);
                list.Add(p);
            }

            return list;
        }

        public List<bool> ReadBoolList()
        {
            int size = Read7BitEncodedInt();
            List<bool> list = new List<bool>();

            for (int i = 0; i < size; i++)
            {
                list.Add(ReadBoolean());
            }

            return list;
        }

        public List<float> ReadFloatList()
        {
            int size = Read7BitEncodedInt();
            List<float> list = new List<float>();

            for (int i = 0; i < size; i++)
            {
                list.Add(ReadSingle());
            }

            return list;
        }

        public List<int> ReadIntList()
        {
            int size = Read7BitEncodedInt();
            List<int> list = new List<int>();

            for (int i = 0; i < size; i++)
            {
                list.Add(ReadInt32());
            }

            return list;
        }

        public byte[] ReadByteArray()
        {
            int length = Read7BitEncodedInt();
            // A prefix with its high bits set decodes to a negative value, which is rejected
            // before anything is read.
            if (length < 0)
            {
                throw new InvalidDataException("Negative byte array length.");
            }

            Stream stream = BaseStream;
            if (stream.CanSeek)
            {
                // On a seekable stream the claimed length is cut to the bytes left: a prefix of
                // 1000 with 200 bytes remaining returns 200 bytes.
                long remaining = Math.Max(0L, stream.Length - stream.Position);
                if (length > remaining)
                {
                    length = (int)remaining;
                }
                return ReadBytes(length);
            }

            // Read in chunks so memory grows only with the data actually received
            using (MemoryStream ms = new MemoryStream())
            {
                int left = length;
                while (left > 0)
                {
                    // A length of 10000 reads 4096, 4096 and 1808 bytes. An empty chunk means the
                    // stream ended, and the shorter array gathered so far is returned.
                    byte[] chunk = ReadBytes(Math.Min(left, 4096));
                    if (chunk.Length == 0)
                    {
                        break;
                    }
                    ms.Write(chunk, 0, chunk.Length);
                    left -= chunk.Length;
                }
                return ms.ToArray();
            }
        }

        public Vector3 ReadVector3()
        {
            // The order X, Y, Z matches WriteVector3; C# evaluates arguments left to right, which
            // keeps the reads in that order.
            return new Vector3(ReadSingle(),
                ReadSingle(),
                ReadSingle());
        }
    }
}
