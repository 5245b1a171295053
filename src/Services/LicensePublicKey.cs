/*
 * Holds the PEM text of the public key as a compile-time constant.
 */
namespace BrimeNex.Services;

internal static class LicensePublicKey
{
    internal const string Pem = "";
}
