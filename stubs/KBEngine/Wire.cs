// Stand-in for the KBEngine client plugin's network format: message framing and a value codec that
// keeps .NET types across the wire. No engine dependency, so the server stand-in compiles it too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;

namespace KBEngine
{
    /// <summary>
    /// A message is a list of values, framed as a 4-byte little-endian length and the encoded list.
    /// A value is a type tag and its bytes, so a ushort sent arrives as a ushort. Enums travel as
    /// their underlying number.
    /// </summary>
    public static class Wire
    {
        enum Tag : byte { Null, Byte, Short, UShort, Int, UInt, Long, ULong, Float, Bool, String, List, Dict }

        public static void Send(Stream stream, params object[] message)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write(0);
            Write(w, message);
            w.Seek(0, SeekOrigin.Begin);
            w.Write((int)ms.Length - 4);
            lock (stream)
            {
                stream.Write(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        /// <summary>
        /// Blocks until a whole message has come; throws when the stream ends.
        /// </summary>
        public static object[] Receive(Stream stream)
        {
            byte[] head = new byte[4];
            stream.ReadExactly(head);
            byte[] body = new byte[BitConverter.ToInt32(head, 0)];
            stream.ReadExactly(body);
            return ((List<object>)Read(new BinaryReader(new MemoryStream(body), Encoding.UTF8))).ToArray();
        }

        static void Write(BinaryWriter w, object v)
        {
            if (v is Enum)
            {
                v = System.Convert.ChangeType(v, ((Enum)v).GetTypeCode());
            }
            switch (v)
            {
                case null: w.Write((byte)Tag.Null); break;
                case byte x: w.Write((byte)Tag.Byte); w.Write(x); break;
                case short x: w.Write((byte)Tag.Short); w.Write(x); break;
                case ushort x: w.Write((byte)Tag.UShort); w.Write(x); break;
                case int x: w.Write((byte)Tag.Int); w.Write(x); break;
                case uint x: w.Write((byte)Tag.UInt); w.Write(x); break;
                case long x: w.Write((byte)Tag.Long); w.Write(x); break;
                case ulong x: w.Write((byte)Tag.ULong); w.Write(x); break;
                case float x: w.Write((byte)Tag.Float); w.Write(x); break;
                case bool x: w.Write((byte)Tag.Bool); w.Write(x); break;
                case string x: w.Write((byte)Tag.String); w.Write(x); break;
                case IDictionary x:
                    w.Write((byte)Tag.Dict);
                    w.Write(x.Count);
                    foreach (DictionaryEntry e in x)
                    {
                        w.Write((string)e.Key);
                        Write(w, e.Value);
                    }
                    break;
                case IList x:
                    w.Write((byte)Tag.List);
                    w.Write(x.Count);
                    foreach (object o in x)
                    {
                        Write(w, o);
                    }
                    break;
                default: throw new ArgumentException("no wire format for " + v.GetType());
            }
        }

        static object Read(BinaryReader r)
        {
            switch ((Tag)r.ReadByte())
            {
                case Tag.Null: return null;
                case Tag.Byte: return r.ReadByte();
                case Tag.Short: return r.ReadInt16();
                case Tag.UShort: return r.ReadUInt16();
                case Tag.Int: return r.ReadInt32();
                case Tag.UInt: return r.ReadUInt32();
                case Tag.Long: return r.ReadInt64();
                case Tag.ULong: return r.ReadUInt64();
                case Tag.Float: return r.ReadSingle();
                case Tag.Bool: return r.ReadBoolean();
                case Tag.String: return r.ReadString();
                case Tag.List:
                    var list = new List<object>();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        list.Add(Read(r));
                    }
                    return list;
                case Tag.Dict:
                    var dict = new Dictionary<string, object>();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        string key = r.ReadString();
                        dict[key] = Read(r);
                    }
                    return dict;
            }
            throw new InvalidDataException("bad wire tag");
        }

        /// <summary>
        /// Calls target's method of that name and argument count, converting a number or enum
        /// argument to its parameter's type (an int 1 for a byte, an enum for a byte).
        /// False when there is no such method.
        /// </summary>
        public static bool Invoke(object target, string name, object[] args)
        {
            MethodInfo method = target.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                return false;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                values[i] = Convert(args[i], parameters[i].ParameterType);
            }
            try
            {
                method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is Enum)
            {
                value = System.Convert.ChangeType(value, ((Enum)value).GetTypeCode());
            }
            return type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type);
        }
    }
}
