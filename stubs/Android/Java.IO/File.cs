// Stand-in for Java.IO.File: a path on the device's file system.
namespace Java.IO;

public class File
{
    public File(string path)
    {
        Path = path;
    }

    public string Path { get; }

    public string AbsolutePath => System.IO.Path.GetFullPath(Path);

    public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

    public override string ToString() => Path;
}
