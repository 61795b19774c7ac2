// Stand-in of the Java bridge of Xamarin.Android (Java.Lang, Java.IO, Java.Security, Javax.Crypto,
// Android.Runtime.JNIEnv) for running the app off-device: only the members the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        static readonly List<object> handles = new List<object> { null };

        // JNI handles are indexes into one table, so that JNIEnv can find the object again.
        internal static IntPtr HandleOf(object o)
        {
            lock (handles)
            {
                int i = handles.IndexOf(o);
                if (i < 0) { handles.Add(o); i = handles.Count - 1; }
                return new IntPtr(i);
            }
        }

        internal static object FromHandle(IntPtr handle)
        {
            lock (handles) { return handles[(int)handle]; }
        }

        internal static void Release(IntPtr handle)
        {
            lock (handles) { if ((int)handle > 0) handles[(int)handle] = null; }
        }

        public IntPtr Handle => HandleOf(this);
        public Class Class => new Class(GetType());
        /// <summary>
        /// Dispose does nothing here, unlike Xamarin.Android, where it releases the object's JNI
        /// reference to its Java peer.
        /// </summary>
        public void Dispose() { }
    }

    public class Class : Object
    {
        public Class(Type type) { Type = type; }
        public Type Type { get; }
        public string Name => Type.FullName;
        public new IntPtr Handle => HandleOf(Type);
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class
        {
            // This stub does a plain CLR cast that throws on a mismatch, unlike Xamarin.Android,
            // which checks and converts against the Java type.
            return (T)(object)instance;
        }
    }
}

namespace Java.IO
{
    public class FileNotFoundException : System.IO.IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) { Language = language; }
        public string Language { get; }
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey
    {
        byte[] GetEncoded();
    }
}

namespace Javax.Crypto.Spec
{
    public class SecretKeySpec : Java.Lang.Object, Javax.Crypto.ISecretKey
    {
        readonly byte[] key;

        public SecretKeySpec(byte[] key, int offset, int len, string algorithm)
        {
            this.key = key.Skip(offset).Take(len).ToArray();
            Algorithm = algorithm;
        }

        public string Algorithm { get; }
        public byte[] GetEncoded() => (byte[])key.Clone();
    }
}

namespace Java.Security
{
    // A key store of secret keys, written to and read from a stream as "alias algorithm base64" lines.
    public class KeyStore : Java.Lang.Object
    {
        public interface IEntry { }

        public class SecretKeyEntry : Java.Lang.Object, IEntry
        {
            public SecretKeyEntry(Javax.Crypto.ISecretKey secretKey) { SecretKey = secretKey; }
            public Javax.Crypto.ISecretKey SecretKey { get; }
        }

        public class PasswordProtection : Java.Lang.Object
        {
            /// <summary>
            /// The password is ignored in this stub, so entries are not protected by it.
            /// </summary>
            public PasswordProtection(char[] password) { }
        }

        public static string DefaultType => "BKS";

        Dictionary<string, Javax.Crypto.Spec.SecretKeySpec> entries;

        /// <summary>
        /// The type argument is ignored in this stub, unlike Java, which throws KeyStoreException
        /// for an unknown type.
        /// </summary>
        public static KeyStore GetInstance(string type) => new KeyStore();

        public void Load(Stream stream, char[] password)
        {
            entries = new Dictionary<string, Javax.Crypto.Spec.SecretKeySpec>();
            if (stream == null) { return; }
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split(' ');
                var bytes = Convert.FromBase64String(parts[2]);
                entries[parts[0]] = new Javax.Crypto.Spec.SecretKeySpec(bytes, 0, bytes.Length, parts[1]);
            }
        }

        void CheckLoaded()
        {
            // This stub throws InvalidOperationException where Java throws KeyStoreException.
            if (entries == null) { throw new InvalidOperationException("KeyStoreException: Uninitialized keystore"); }
        }

        public void Store(Stream stream, char[] password)
        {
            CheckLoaded();
            var text = new StringBuilder();
            foreach (var entry in entries)
            {
                text.Append(entry.Key + " " + entry.Value.Algorithm + " " + Convert.ToBase64String(entry.Value.GetEncoded()) + "\n");
            }
            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void SetEntry(string alias, IEntry entry, PasswordProtection protection)
        {
            CheckLoaded();
            var key = ((SecretKeyEntry)entry).SecretKey;
            // The protection argument is ignored, and the key is always recorded as "AES" whatever
            // algorithm it had.
            entries[alias] = new Javax.Crypto.Spec.SecretKeySpec(key.GetEncoded(), 0, key.GetEncoded().Length, "AES");
        }

        public IEntry GetEntry(string alias, PasswordProtection protection)
        {
            CheckLoaded();
            return entries.TryGetValue(alias, out var key) ? new SecretKeyEntry(key) : null;
        }

        public void DeleteEntry(string alias)
        {
            CheckLoaded();
            entries.Remove(alias);
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public struct JValue
    {
        public JValue(IntPtr value) { Value = value; }
        public IntPtr Value { get; }
    }

    // JNI calls dispatched to the .NET object's method of the same name.
    public static class JNIEnv
    {
        static readonly Dictionary<IntPtr, (Type type, string name)> methods = new Dictionary<IntPtr, (Type, string)>();

        public static IntPtr GetMethodID(IntPtr klass, string name, string signature)
        {
            var type = (Type)Java.Lang.Object.FromHandle(klass);
            lock (methods)
            {
                var id = new IntPtr(methods.Count + 1);
                methods[id] = (type, name);
                return id;
            }
        }

        public static IntPtr NewArray(char[] array) => Java.Lang.Object.HandleOf(array.Clone());

        public static void CopyArray(IntPtr src, char[] dest) => Array.Copy((char[])Java.Lang.Object.FromHandle(src), dest, dest.Length);

        public static void DeleteLocalRef(IntPtr handle) => Java.Lang.Object.Release(handle);

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] args)
        {
            var target = Java.Lang.Object.FromHandle(jobject);
            var (type, name) = methods[jmethod];
            var method = type.GetMethods().First(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length);
            method.Invoke(target, args.Select(a => a.Value == IntPtr.Zero ? null : Java.Lang.Object.FromHandle(a.Value)).ToArray());
        }
    }
}
