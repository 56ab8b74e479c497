/*
 * Immutable pairing of a product's local and remote manifests with its folder relative to the scan
 * root.
 */
namespace Updates;

public readonly struct OutdatedProduct(
    string productName,
    Manifest localManifest,
    Manifest remoteManifest,
    string localPath)
{
    public string ProductName { get; } = productName;

    public Manifest LocalManifest { get; } = localManifest;

    public Manifest RemoteManifest { get; } = remoteManifest;

    public string LocalPath { get; } = localPath;
}
