using System.Runtime.InteropServices;

namespace IxviVelStudio2.AppMedia;

/// <summary>
/// Opens a new e-mail in the default mail program through Simple MAPI, with files attached.
/// </summary>
public class MAPI
{
    private const int MapiLogonUi = 0x00000001;
    private const int MapiDialog = 0x00000008;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private class MapiMessage
    {
        public int Reserved;
        public string? Subject;
        public string? NoteText;
        public string? MessageType;
        public string? DateReceived;
        public string? ConversationID;
        public int Flags;
        public IntPtr Originator;
        public int RecipCount;
        public IntPtr Recips;
        public int FileCount;
        public IntPtr Files;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private struct MapiFileDesc
    {
        public int Reserved;
        public int Flags;
        public int Position;
        public string PathName;
        public string FileName;
        public IntPtr FileType;
    }

    [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
    private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

    private readonly List<string> _attachments = new();

    public void AddAttachment(string path)
    {
        _attachments.Add(path);
    }

    /// <summary>
    /// Shows the mail program's new-message window; returns the MAPI result code (0 is success).
    /// </summary>
    public int SendMailPopup(string subject, string body)
    {
        var message = new MapiMessage { Subject = subject, NoteText = body };
        var size = Marshal.SizeOf<MapiFileDesc>();
        var files = _attachments.Count > 0 ? Marshal.AllocHGlobal(size * _attachments.Count) : IntPtr.Zero;
        try
        {
            for (var i = 0; i < _attachments.Count; i++)
            {
                var desc = new MapiFileDesc { Position = -1, PathName = _attachments[i], FileName = Path.GetFileName(_attachments[i]) };
                Marshal.StructureToPtr(desc, files + i * size, false);
            }
            message.FileCount = _attachments.Count;
            message.Files = files;
            return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MapiDialog | MapiLogonUi, 0);
        }
        finally
        {
            for (var i = 0; i < _attachments.Count; i++)
            {
                Marshal.DestroyStructure<MapiFileDesc>(files + i * size);
            }
            if (files != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(files);
            }
        }
    }
}
