// Stand-in for Mono.Android: the Java.Lang and Java.IO types the app uses (the base of every Android
// object, Java's Exception, Class.FromType, File, FileDescriptor and FileOutputStream over a local file).
using System;

namespace Java.Lang
{
    /// <summary>Base of every Android object; disposing does nothing more than run Dispose(bool).</summary>
    public class Object : IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence { }

    /// <summary>An exception thrown on the Java side of a call.</summary>
    public class Exception : System.Exception { }

    /// <summary>A Java class object for a managed type.</summary>
    public sealed class Class : Object
    {
        internal Type Type { get; }

        Class(Type type) { Type = type; }

        public static Class FromType(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return new Class(type);
        }
    }

    /// <summary>A plain string as a char sequence.</summary>
    internal sealed class StringSequence : Object, ICharSequence
    {
        readonly string text;
        public StringSequence(string text) { this.text = text ?? ""; }
        public override string ToString() => text;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public string Path { get; }
    }

    /// <summary>An open file, as handed out by ParcelFileDescriptor.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal System.IO.Stream Stream { get; }

        internal FileDescriptor(System.IO.Stream stream) { Stream = stream; }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly System.IO.Stream stream;

        public FileOutputStream(FileDescriptor fd) { stream = fd.Stream; }

        public void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);

        public void Close() => stream.Dispose();
    }
}
