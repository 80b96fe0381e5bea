// Stand-in for the NativeGallery plug-in (the device's photo gallery): the picked image is a file
// path the host or a test gives it (NextPick); LoadImageAtPath reads that PNG file.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void MediaPickCallback(string path);

    /// <summary>The path the "gallery" returns on the next pick; null means the player cancelled.</summary>
    public static string NextPick;

    public static bool IsMediaPickerBusy() { return false; }

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1)
    {
        string path = NextPick;
        NextPick = null;
        callback(path);
        return Permission.Granted;
    }

    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return null;
        Texture2D t = new Texture2D(2, 2);
        return t.LoadImage(File.ReadAllBytes(imagePath)) ? t : null;
    }
}
