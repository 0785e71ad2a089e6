using Android.Content;
using Android.Provider;

namespace RegistroHorario.Andrid.Services;

/// <summary>
/// Resolves what a picker hands back. Only file URIs carry a readable path; content URIs are read
/// through the content resolver.
/// </summary>
public static class IOUtil
{
    public static string GetPath(Context context, Android.Net.Uri uri) => uri.Scheme == "file" ? uri.Path : null;

    public static bool IsMediaStore(string scheme) => scheme == "content";

    public static string GetFileName(Context context, Android.Net.Uri uri)
    {
        using var cursor = context.ContentResolver.Query(uri, new[] { OpenableColumns.DisplayName }, null, null, null);
        return cursor?.MoveToFirst() == true ? cursor.GetString(cursor.GetColumnIndex(OpenableColumns.DisplayName)) : uri.LastPathSegment;
    }

    /// <summary>
    /// Copies the content into the cache folder under fileName and returns its path, or null when it cannot be read.
    /// </summary>
    public static string SaveUriToTemps(Context context, Android.Net.Uri uri, string fileName)
    {
        try
        {
            var path = System.IO.Path.Combine(context.CacheDir.AbsolutePath, fileName);
            using (var input = context.ContentResolver.OpenInputStream(uri))
            using (var output = System.IO.File.Create(path))
                input.CopyTo(output);
            return path;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
