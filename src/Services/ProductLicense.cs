/*
 * License record holding identifier, edition, machine code, issue time and signature.
 */
namespace BrimeNex.Services;

internal sealed record ProductLicense(string LicenseId, string Edition, string MachineCode, string IssuedUtc, string Signature);
