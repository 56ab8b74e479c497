/*
 * One generated output: a relative path using '/' separators and the raw bytes that
 * MakeAndSaveSources writes under it.
 */
namespace SourceGenerator.PublicComponents
{
    public sealed class SourceFile
    {
        public string Name { get; }

        public byte[] Source { get; }

        public SourceFile(string _name, byte[] _source)
        {
            Name = _name;
            Source = _source;
        }
    }
}
