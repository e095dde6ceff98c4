// Stand-in for Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile (Microsoft.VisualBasic.dll, absent from Mono here).
// The recycle bin is the user's freedesktop trash: $XDG_DATA_HOME/Trash (default ~/.local/share/Trash).
using System;
using System.IO;
using System.Linq;

namespace Microsoft.VisualBasic.FileIO
{
    /// <summary>
    /// Outlook's library also defines AllDialogs; only OnlyErrorDialogs exists here.
    /// </summary>
    public enum UIOption { OnlyErrorDialogs }

    public enum RecycleOption { DeletePermanently, SendToRecycleBin }

    public static class FileSystem
    {
        /// <summary>
        /// showUI is ignored: no dialog appears, whereas the library shows error dialogs for
        /// OnlyErrorDialogs; failures only throw.
        /// </summary>
        public static void DeleteFile(string file, UIOption showUI, RecycleOption recycle)
        {
            string path = Path.GetFullPath(file);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            }
            if (recycle == RecycleOption.DeletePermanently)
            {
                File.Delete(path);
                return;
            }
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
            {
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }
            string files = Directory.CreateDirectory(Path.Combine(dataHome, "Trash", "files")).FullName;
            string info = Directory.CreateDirectory(Path.Combine(dataHome, "Trash", "info")).FullName;
            string name = Path.GetFileName(path);
            string trashName = name;
            for (int n = 2; ; n++)
            {
                // The .trashinfo is created exclusively first: it reserves the name in files/.
                try
                {
                    if (!File.Exists(Path.Combine(files, trashName)))
                    {
                        using (StreamWriter w = new StreamWriter(new FileStream(Path.Combine(info, trashName + ".trashinfo"), FileMode.CreateNew)))
                        {
                            w.Write("[Trash Info]\nPath=" + string.Join("/", path.Split('/').Select(Uri.EscapeDataString)) +
                                "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\n");
                        }
                        break;
                    }
                }
                catch (IOException) when (File.Exists(Path.Combine(info, trashName + ".trashinfo")))
                {
                }
                trashName = Path.GetFileNameWithoutExtension(name) + "." + n + Path.GetExtension(name);
            }
            try
            {
                File.Move(path, Path.Combine(files, trashName));
            }
            catch
            {
                File.Delete(Path.Combine(info, trashName + ".trashinfo"));
                throw;
            }
        }
    }
}
