// Stand-in for Java.Util.Zip.ZipEntry: the name of one file in a zip being written.
namespace Java.Util.Zip;

public class ZipEntry
{
    public ZipEntry(string name)
    {
        // Android's ZipEntry throws Java's NullPointerException here and also rejects names over
        // 0xFFFF bytes, which this stub lets through.
        ArgumentNullException.ThrowIfNull(name);

        Name = name;
    }

    public string Name { get; }
}
