// Stand-in for uLink: what crosses the wire. Values are written by the type they have and read back by
// the type the receiving side expects; a registered codec is used for its type wherever it is met.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace uLink {
    public class BitStream {
        internal BinaryWriter writer;
        internal BinaryReader reader;

        internal BitStream(BinaryWriter writer) { this.writer = writer; }
        internal BitStream(BinaryReader reader) { this.reader = reader; }

        /// <summary>
        /// The codecOptions are dropped here, so a registered codec always gets no extra arguments,
        /// while uLink hands them on to the codec.
        /// </summary>
        public void Write<T>(T value, params object[] codecOptions) { WriteObject(typeof(T), value); }
        public T Read<T>(params object[] codecOptions) { return (T)ReadObject(typeof(T)); }

        static IEnumerable<FieldInfo> Fields(Type type) {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .OrderBy(f => f.MetadataToken));
        }

        internal void WriteObject(Type type, object value) {
            BitStreamCodec codec;
            if (BitStreamCodec.codecs.TryGetValue(type, out codec)) {
                codec.serializer(this, value);
            } else if (type == typeof(int) || type.IsEnum) {
                writer.Write(Convert.ToInt32(value));
            } else if (type == typeof(float)) {
                writer.Write((float)value);
            } else if (type == typeof(bool)) {
                writer.Write((bool)value);
            } else if (type == typeof(Vector2)) {
                var v = (Vector2)value;
                writer.Write(v.x); writer.Write(v.y);
            } else if (type == typeof(Vector3)) {
                var v = (Vector3)value;
                writer.Write(v.x); writer.Write(v.y); writer.Write(v.z);
            } else if (type == typeof(Quaternion)) {
                var q = (Quaternion)value;
                writer.Write(q.x); writer.Write(q.y); writer.Write(q.z); writer.Write(q.w);
            } else {
                // reference types carry a null flag first
                if (!type.IsValueType) {
                    writer.Write(value != null);
                    if (value == null) return;
                }
                if (type == typeof(string)) {
                    writer.Write((string)value);
                } else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                    var list = (IList)value;
                    writer.Write(list.Count);
                    foreach (object item in list) WriteObject(type.GetGenericArguments()[0], item);
                } else {
                    foreach (FieldInfo f in Fields(type)) WriteObject(f.FieldType, f.GetValue(value));
                }
            }
        }

        internal object ReadObject(Type type) {
            BitStreamCodec codec;
            object value;
            if (BitStreamCodec.codecs.TryGetValue(type, out codec)) {
                value = codec.deserializer(this, type);
                // an enum codec may hand back the number
                return type.IsEnum && value is int ? Enum.ToObject(type, value) : value;
            }
            if (type.IsEnum) return Enum.ToObject(type, reader.ReadInt32());
            if (type == typeof(int)) return reader.ReadInt32();
            if (type == typeof(float)) return reader.ReadSingle();
            if (type == typeof(bool)) return reader.ReadBoolean();
            if (type == typeof(Vector2)) return new Vector2(reader.ReadSingle(), reader.ReadSingle());
            if (type == typeof(Vector3)) return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            if (type == typeof(Quaternion)) return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            if (!type.IsValueType && !reader.ReadBoolean()) return null;
            if (type == typeof(string)) return reader.ReadString();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)Activator.CreateInstance(type);
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++) list.Add(ReadObject(type.GetGenericArguments()[0]));
                return list;
            }
            value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            foreach (FieldInfo f in Fields(type)) f.SetValue(value, ReadObject(f.FieldType));
            return value;
        }
    }

    public class BitStreamCodec {
        public delegate object Deserializer(BitStream stream, Type type, params object[] args);
        public delegate void Serializer(BitStream stream, object value, params object[] args);

        internal static Dictionary<Type, BitStreamCodec> codecs = new Dictionary<Type, BitStreamCodec>();
        internal Deserializer deserializer;
        internal Serializer serializer;

        public static void Add<T>(Deserializer deserializer, Serializer serializer) {
            codecs[typeof(T)] = new BitStreamCodec { deserializer = deserializer, serializer = serializer };
        }
    }
}
