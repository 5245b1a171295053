/*
 * Checks whether the full edition is unlocked using a JSON license tied to this computer and
 * signed with RSA. The machine code comes from hashing the Windows machine GUID, or the computer
 * name when that can't be read. TryValidate checks the license fields and then verifies the
 * signature. TryLoad validates the stored license file, and TryInstall validates a chosen file
 * before saving it. Either one can set IsFullVersion.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;

namespace BrimeNex.Services;

internal static class LicenseService
{
    /// <summary>Distribution builds require a signed activation key.</summary>
    internal static bool IsDistribution => true;
    /// <summary>
    /// Starts false. Only TryLoad, when the license file exists, or a successful TryInstall changes
    /// it.
    /// </summary>
    internal static bool IsFullVersion { get; private set; }
    private static string LicensePath => Path.Combine(DatabaseConfiguration.SettingsDirectory,"license.osqlicense");

    internal static string MachineCode
    {
        get
        {
            string id;
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                id = key?.GetValue("MachineGuid")?.ToString() ?? Environment.MachineName;
            }
            catch { id = Environment.MachineName; }
            // The uppercase hex digest has 64 characters, and the slice keeps the first 32, which
            // is 16 bytes of the hash.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("BrimeNex-License-v1|"+id)))[..32];
        }
    }

    internal static bool TryLoad(out string message)
    {
        try
        {
            if(!File.Exists(LicensePath)){message="Noch keine Vollversion aktiviert.";return false;}
            IsFullVersion=TryValidate(File.ReadAllText(LicensePath),"",MachineCode,out message);
            return IsFullVersion;
        }
        catch(Exception exception){message="Lizenzdatei kann nicht gelesen werden: "+exception.Message;return false;}
    }

    internal static bool TryInstall(string path, out string message)
    {
        try
        {
            var json=File.ReadAllText(path); if(!TryValidate(json,"",MachineCode,out message)){return false;}
            Directory.CreateDirectory(DatabaseConfiguration.SettingsDirectory);
            // Writing to a temporary file and moving it over the target replaces any earlier
            // license in one step.
            var temp=LicensePath+".tmp"; File.WriteAllText(temp,json,Encoding.UTF8); File.Move(temp,LicensePath,true);
            IsFullVersion=true; return true;
        }
        catch(Exception exception){message="Lizenz konnte nicht gespeichert werden: "+exception.Message;return false;}
    }

    /// <summary>
    /// Every failed check throws, and the single catch turns the exception text into the message.
    /// Callers therefore get false plus a readable reason.
    /// </summary>
    internal static bool TryValidate(string json, string publicKey, string machine, out string message)
    {
        try
        {
            if(string.IsNullOrWhiteSpace(publicKey)) throw new InvalidDataException("Lizenzprüfung ist nicht eingerichtet.");
            var license=JsonSerializer.Deserialize<ProductLicense>(json)??throw new InvalidDataException("Leere Lizenzdatei.");
            if(license.Edition!="Full") throw new InvalidDataException("Diese Lizenz gehört nicht zur vollständigen BrimeNex-Ausgabe.");
            if(license.MachineCode!=machine) throw new InvalidDataException("Diese Lizenz gehört zu einem anderen Rechner.");
            if(!Guid.TryParse(license.LicenseId,out _)||!DateTimeOffset.TryParse(license.IssuedUtc,System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.AssumeUniversal,out _)) throw new InvalidDataException("Lizenzangaben sind unvollständig.");
            // The signed payload is rebuilt from the raw field strings. IssuedUtc must match the
            // signed text exactly, not merely the same instant.
            var payload=$"BrimeNex|1|{license.LicenseId}|{license.Edition}|{license.MachineCode}|{license.IssuedUtc}";
            using var rsa=RSA.Create(); rsa.ImportFromPem(publicKey.AsSpan());
            // Expects a Base64 RSA signature with PKCS#1 v1.5 padding and SHA-256. Malformed
            // Base64 also ends in the catch.
            if(!rsa.VerifyData(Encoding.UTF8.GetBytes(payload),Convert.FromBase64String(license.Signature),HashAlgorithmName.SHA256,RSASignaturePadding.Pkcs1)) throw new InvalidDataException("Lizenzsignatur ist ungültig.");
            message="BrimeNex-Vollversion aktiviert."; return true;
        }
        catch(Exception exception){message="Lizenz nicht gültig: "+exception.Message;return false;}
    }
}
