/*
 * Static helpers convert objects to protobuf-net byte arrays and back, reporting any failure as
 * null or default instead of throwing; the class also holds two shared static settings.
 */
using Microsoft.Office.Interop.Excel;
using MelleNix.pipeclient;
using ProtoBuf;
using System;
using System.IO;
using System.Linq;

using System.Windows.Threading;

namespace MelleNix
{
    public class NorenXLStores
    {
        public static Dispatcher dispatcher = null;
        public static string NorenLinkVersion = "2.0.0.0";
        /// <summary>
        /// Returns null both for a null record and for any serialization exception, so a null
        /// result does not show which one happened.
        /// </summary>
        public static byte[] ProtoSerialize<T>(T record) where T : class
        {
            if (null == record)
                return null;
            try
            {
                using (var stream = new MemoryStream())
                {

                    ProtoBuf.Serializer.Serialize(stream, record);
                    return stream.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A null array makes the MemoryStream constructor throw, which is caught like any
        /// deserialization error and gives default(T): null for reference types, zeroed values for
        /// structs.
        /// </summary>
        public static T ProtoDeSerializer<T>(byte[] record, bool bLog = true)
        {
            try
            {
                using (var stream = new MemoryStream(record))
                    return ProtoBuf.Serializer.Deserialize<T>(stream);
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }
    }
}
