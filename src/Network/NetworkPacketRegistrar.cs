using System;
using System.IO;
using System.Collections;


namespace TelnoVel.Lotus.Network
{
    public class NetworkPacketRegistrar
    {
        private static Hashtable _hashClassID;
        private static Hashtable _hashType;


        static NetworkPacketRegistrar()
        {
            _hashClassID = new Hashtable();
            _hashType = new Hashtable();
        }


        /// <summary>
        /// Registers a network packet with a unique class id.
        /// </summary>
        /// <param name="classID"></param>
        /// <param name="type"></param>
        public static void Register(int classID, Type type)
        {
            // id must be positive to use 7bit encoding packed int format
            if (classID <= 0)
            {
                throw new ArgumentException();
            }

            // check if this class id already registered
            if (_hashClassID.ContainsKey(classID) && type != (Type)_hashClassID[classID])
            {
                throw new Exception(String.Format("Registered packet types {0} and {1} have duplicate classId {2}.",
                    ((Type)_hashClassID[classID]).ToString(), type.ToString(), classID));
            }

            // Register packet type, class id
            _hashClassID[classID] = type;
            _hashType[type] = classID;
        }

        /// <summary>
        /// Returns the class of the packet registered with a given id.
        /// </summary>
        /// <param name="classID"></param>
        /// <returns></returns>
        public static Type GetType(int classID)
        {
            return (Type)_hashClassID[classID];
        }

        /// <summary>
        /// Returns the id of a packet class registered with the registrar.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int GetClassID(Type type)
        {
            return (int)_hashType[type];
        }

        /// <summary>
        /// Converts a byte[] to a NetworkPacket.
        /// </summary>
        /// <param name="packetBytes">Array of bytes encoding a serialized NetworkPacket.</param>
        /// <returns></returns>
        public static NetworkPacket Deserialize(byte[] packetBytes)
        {
            return Deserialize(new MemoryStream(packetBytes));
        }

        /// <summary>
        /// Returns a NetworkPacket from a serialized stream.
        /// </summary>
        /// <param name="stream">Stream pointing to a serialized NetworkPacket.</param>
        /// <returns></returns>
        public static NetworkPacket Deserialize(Stream stream)
        {
            NetworkPacketReader reader = new NetworkPacketReader(stream);
            return reader.ReadPacket();
        }

        /// <summary>
        /// Converts a NetworkPacket to a byte[].
        /// </summary>
        /// <param name="packet">NetworkPacket to serialize into a byte[].</param>
        /// <returns></returns>
        public static byte[] SerializeToByteArray(NetworkPacket packet)
        {
            MemoryStream ms = new MemoryStream();
            SerializeToStream(ms, packet);
            return ms.ToArray();
        }

        /// <summary>
        /// Writes a serialized Networkpacket to stream.
        /// </summary>
        /// <param name="stream">Stream to serialize network packet to.</param>
        /// <param name="packet">The NetworkPacket to serialize.</param>
        public static void SerializeToStream(Stream stream, NetworkPacket packet)
        {
            NetworkPacketWriter writer = new NetworkPacketWriter(stream);
            writer.WritePacket(packet);
        }
    }
}
