/*
 * Implements FileIO with System.IO on the desktop. Paths are mapped through LocalPath, so
 * user-storage paths land under the local application data folder unless the program runs
 * standalone.
 */
using System;
using System.IO;

internal class FileIOPC : FileIO
{
    public static void Init() { sInstance = new FileIOPC(); }

    public override string[] GetDirectoryFiles(string path, string pattern)
    {
        return (pattern == null) ? Directory.GetFiles(path) : Directory.GetFiles(path, pattern);
    }

    protected override bool FileExists(string path, bool userStorage = false) { return File.Exists(LocalPath(path, userStorage)); }
    protected override bool DirectoryExists(string path, bool userStorage = false) { return Directory.Exists(LocalPath(path, userStorage)); }

    private string LocalPath(string path, bool userStorage)
    {
        // For user storage outside standalone mode, the path is prefixed with a fixed subfolder of
        // local application data. Forward slashes become backslashes and doubled backslashes are
        // collapsed, e.g. "saves/a.dat" becomes "<LocalAppData>\<subfolder>\saves\a.dat". All
        // backslashes are then turned into the platform separator.
        if (userStorage && !IsStandalone)
        {
            path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\UniverseQuest\" + path;
            path = path.Replace('/', '\\').Replace(@"\\", @"\");
        }
        return path.Replace('\\', Path.DirectorySeparatorChar);
    }

    protected override void CreateDirectoryIfNeeded(string path, bool userStorage)
    {
        path = LocalPath(path, userStorage);

        // Only the parent folder of the file path is created; a path with no folder part creates
        // nothing.
        string dir = Path.GetDirectoryName(path);
        if (dir != null && !string.Empty.Equals(dir) && !DirectoryExists(dir))
            Directory.CreateDirectory(dir);
    }

    protected override System.IO.Stream GetStream(string path, bool write, bool userStorage)
    {
        path = LocalPath(path, userStorage);

        // Writing creates or truncates the file; reading throws if the file is missing.
        return File.Open(path, write ? FileMode.Create : FileMode.Open, write ? FileAccess.Write : FileAccess.Read);
    }

    protected override bool DeleteFileInternal(string path, bool userStorage)
    {
        try
        {
            path = LocalPath(path, userStorage);
            File.Delete(path);
            return true;
        }
        catch (Exception)
        {
            // Any exception becomes false. A missing file does not throw in File.Delete, so it
            // returns true.
            return false;
        }
    }

    protected override bool DeleteDirectoryInternal(string path, bool userStorage)
    {
        try
        {
            path = LocalPath(path, userStorage);
            Directory.Delete(path, true);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
