// Stand-in for the NativeShare plug-in (the device's share sheet): Share records what would be shared.
using System.Collections.Generic;

public class NativeShare
{
    /// <summary>Every share made, as "subject|text|files".</summary>
    public static readonly List<string> Shared = new List<string>();

    readonly List<string> files = new List<string>();
    string subject = string.Empty, text = string.Empty;

    public NativeShare AddFile(string filePath, string mime = null) { files.Add(filePath); return this; }
    public NativeShare SetSubject(string subject) { this.subject = subject; return this; }
    public NativeShare SetText(string text) { this.text = text; return this; }
    public void Share() { Shared.Add(subject + "|" + text + "|" + string.Join(",", files)); }
}
