/*
 * Reads and writes the component files on disk; text is UTF-8 (without a byte order mark) unless
 * an encoding is given. Saving creates the missing folders; deleting a missing file does nothing.
 */
using System.Text;
using ConfigurationEditor.Application.Contracts;

namespace ConfigurationEditor.Application.Infrastructure;

internal class FileStorage : IFileStorage
{
    private static readonly Encoding DefaultEncoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    public void Save(string json, string path, Encoding? encoding = null)
    {
        var folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);

        File.WriteAllText(path, json, encoding ?? DefaultEncoding);
    }

    public string Load(string path, Encoding? encoding = null) => File.ReadAllText(path, encoding ?? DefaultEncoding);

    public void Delete(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    public bool Exists(string path) => File.Exists(path);
}
