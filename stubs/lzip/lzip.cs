// Stand-in for the lzip native zip plug-in: hands on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

public static class lzip
{
    /// <summary>
    /// Extracts the entry named entryName of the zip at zipPath into buffer. Returns 1 on
    /// success; a missing entry leaves buffer empty and returns -1.
    /// </summary>
    public static int entry2Buffer(string zipPath, string entryName, ref byte[] buffer, object a = null, object b = null)
    {
        using (var zip = ZipFile.OpenRead(zipPath))
        {
            var entry = zip.GetEntry(entryName);
            if (entry == null)
            {
                buffer = new byte[0];
                return -1;
            }
            using (var stream = entry.Open())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                buffer = memory.ToArray();
            }
            return 1;
        }
    }
}
