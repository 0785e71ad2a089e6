// Stands in for .NET for Android: Java.IO and Java.Lang.
namespace Java.IO
{
    public class File(string pathname)
    {
        public string AbsolutePath => Path.GetFullPath(pathname);
        public bool Exists() => System.IO.File.Exists(pathname) || Directory.Exists(pathname);
    }

    public class FileNotFoundException(string message) : System.IO.IOException(message) { }
}

namespace Java.Lang
{
    public sealed class Class
    {
        public string Name { get; private init; }
        /// <summary>
        /// Name here is the .NET full type name, not the Java class name that .NET for Android
        /// gives.
        /// </summary>
        public static Class FromType(System.Type type) => new() { Name = type.FullName };
    }

    public class IllegalArgumentException(string message) : ArgumentException(message) { }
}
