/*
 * Writes the binary format that NetworkPacketReader reads, over a UTF-8 BinaryWriter. A packet is
 * written as a 7-bit encoded registrar class id followed by whatever its Pack writes. A list is
 * written as a 7-bit count followed by its items.
 */
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Xna.Framework;


namespace TelnoVel.Lotus.Network
{
    public class NetworkPacketWriter : BinaryWriter
    {
        public NetworkPacketWriter(Stream stream)
            : base(stream, Encoding.UTF8)
        {
        }

        public void WritePacket(NetworkPacket packet)
        {
            // A type that was never registered has no entry, so unboxing the lookup result inside
            // GetClassID throws. Zero is kept for null, which is why Register rejects ids of 0 or
            // below.
            if (packet != null)
            {
                // write classId of packet which identify type to be unpacked
                Write7BitEncodedInt(NetworkPacketRegistrar.GetClassID(packet.GetType()));
                // pack the packet
                packet.Pack(this);
            }
            else
            {
                // packet object is null 
                Write7BitEncodedInt(0);
            }
        }

        public void WritePackedInt(int i)
        {
            // Shifting by one maps -1 to 0 and, for example, 5 to 6. Values below -1 are refused
            // so the encoded value is never negative.
            if (i < -1)
            {
                throw new System.ArgumentException();
            }
            Write7BitEncodedInt(i + 1);
        }

        public void WriteArrayList(ArrayList array)
        {
            Write7BitEncodedInt(array.Count);

            // Each element is cast to NetworkPacket as the loop reads it, and a null element is
            // written as class id 0.
            foreach (NetworkPacket p in array)
            {
                WritePacket(p);
            }
        }

        public void WriteList<T>(List<T> list) where T : NetworkPacket
        {
            Write7BitEncodedInt(list.Count);

            foreach (T p in list)
            {
                // Items are packed without a class id, so the reader must call ReadList with the
                // same T.
                p.Pack(this);
            }
        }

        public void WriteBoolList(List<bool> list)
        {
            Write7BitEncodedInt(list.Count);

            foreach (bool i in list)
            {
                Write(i);
            }
        }

        public void WriteFloatList(List<float> list)
        {
            Write7BitEncodedInt(list.Count);

            foreach (float f in list)
            {
                Write(f);
            }
        }

        public void WriteIntList(List<int> list)
        {
            Write7BitEncodedInt(list.Count);

            foreach (int i in list)
            {
                Write(i);
            }

        }

        public void WriteByteArray(byte[] bytes)
        {
            // The length prefix tells ReadByteArray how many raw bytes follow; bytes must not be
            // null.
            Write7BitEncodedInt(bytes.Length);
            Write(bytes);
        }

        public void WriteVector3(Vector3 v)
        {
            Write(v.X);
            Write(v.Y);
            Write(v.Z);
        }
    }
}
