/*
 * Puts the check that a detached signature matches JSON text under a PEM public key behind an
 * interface. A mismatch returns false, and tests can mock the check.
 */
namespace Updates;

public interface IVerifySignatureService
{
	/// <summary>
	/// Verify the json signature with the given public key.
	/// </summary>
	/// <param name="json">The json that is checked for validity.</param>
	/// <param name="signature">The signature of the json file.</param>
	/// <param name="publicKeyPem">Public RSA key that is used to verify the signature.</param>
	/// <returns>True is the json file and signature match.</returns>
	public bool Verify(
		string json,
		byte[] signature,
		string publicKeyPem);
}
