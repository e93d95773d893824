/*
 * Open fills an OpenFileName record with a title and a filter and hands it to comdlg32's
 * GetOpenFileName, which writes the chosen path into the record's file buffer. Open then trims the
 * trailing nulls from that path. The three public openers differ only in title and filter.
 * CheckUploadSize compares a file's length with MAX_UPLOAD_SIZE on its own.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// The system's file-open dialogs. A cancelled dialog gives null.
/// </summary>
public static class LocalDialog
{
    /// <summary>
    /// Uploads are limited to 150 MB.
    /// </summary>
    public const long MAX_UPLOAD_SIZE = 150L * 1024 * 1024;

    /// <summary>
    /// The fields must stay in this order and keep these types to match the native OPENFILENAMEW
    /// record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class OpenFileName
    {
        /// <summary>
        /// The native call reads the record's size from this first field.
        /// </summary>
        public int structSize = Marshal.SizeOf(typeof(OpenFileName));
        public IntPtr dlgOwner = IntPtr.Zero;
        public IntPtr instance = IntPtr.Zero;
        public string filter;
        public string customFilter;
        public int maxCustFilter;
        public int filterIndex;
        /// <summary>
        /// The chosen path is written into this buffer, which holds maxFile characters.
        /// </summary>
        public string file = new string('\0', 260);
        public int maxFile = 260;
        public string fileTitle;
        public int maxFileTitle;
        public string initialDir;
        public string title;
        public int flags = 0x00080000 | 0x00001000 | 0x00000800;
        public short fileOffset;
        public short fileExtension;
        public string defExt;
        public IntPtr custData = IntPtr.Zero;
        public IntPtr hook = IntPtr.Zero;
        public string templateName;
        public IntPtr reservedPtr = IntPtr.Zero;
        public int reservedInt;
        public int flagsEx;
    }

    [DllImport("Comdlg32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

    public static string OpenVoiceFile()
    {
        // A filter is a list of label and pattern pairs, each ended by \0, with several patterns
        // joined by semicolons.
        return Open("选择音频", "音频\0*.mp3;*.wav\0");
    }

    public static string OpenVideoFile()
    {
        return Open("选择视频", "视频\0*.mp4;*.webm\0");
    }

    public static string OpenImageFile()
    {
        return Open("选择图片", "图片\0*.png;*.jpg;*.jpeg\0");
    }

    public static bool CheckUploadSize(string path)
    {
        // A file of exactly 150 MB passes and one byte more fails. FileInfo.Length throws for a
        // missing file.
        return new FileInfo(path).Length <= MAX_UPLOAD_SIZE;
    }

    private static string Open(string title, string filter)
    {
        OpenFileName ofn = new OpenFileName { title = title, filter = filter };
        // A false result from the call, as on cancel, gives null.
        return GetOpenFileName(ofn) ? ofn.file.TrimEnd('\0') : null;
    }
}
