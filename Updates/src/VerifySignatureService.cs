/*
 * Checks an RSA PKCS#1 v1.5 SHA-256 signature over JSON text against a PEM-encoded public key.
 */
using System.Security.Cryptography;
using System.Text;

namespace Updates;

internal sealed class VerifySignatureService : IVerifySignatureService
{
	/// <inheritdoc />
	public bool Verify(
		string json,
		byte[] signature,
		string publicKeyPem)
	{
		using RSA rsa = RSA.Create();
		rsa.ImportFromPem(publicKeyPem);
		// The signature must cover exactly these UTF-8 bytes, so any change to the text makes
		// verification fail.
		byte[] jsonBuffer = Encoding.UTF8.GetBytes(json);

		return rsa.VerifyData(
			jsonBuffer,
			signature,
			HashAlgorithmName.SHA256,
			RSASignaturePadding.Pkcs1);
	}
}
