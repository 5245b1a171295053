/*
 * Tracks a 14-day demo period per Windows user and computer. It stores the first and last run
 * times, encrypted with AES-GCM under a key derived from a machine fingerprint. Each read of
 * Current loads one copy from a settings file and one from the current user's registry. It merges
 * the usable copies, evaluates the period and, while the demo is active, writes the updated state
 * back to both places. RequireActive lets the full edition through and otherwise shows a message
 * when the demo has ended.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using Microsoft.Win32;

namespace BrimeNex.Services;

internal sealed record TrialState(DateTimeOffset FirstRunUtc, DateTimeOffset LastRunUtc, string MachineFingerprint);
internal sealed record TrialStatus(bool IsActive, int DaysRemaining, DateTimeOffset ExpiresUtc, string Reason);

internal static class TrialService
{
    private const int TrialDays=14; private const string RegistryPath=@"Software\IxnoLix\BrimeNex"; private const string RegistryValue="DemoStateV1";
    private static string StatePath=>Path.Combine(DatabaseConfiguration.SettingsDirectory,"demo-license.dat");

    /// <summary>
    /// This is not cached: every read decrypts, evaluates and, when active, rewrites the stored
    /// state.
    /// </summary>
    internal static TrialStatus Current=>EvaluateAndTouch();
    internal static bool RequireActive(Window owner,string action)
    {
        if(!LicenseService.IsDistribution||LicenseService.IsFullVersion) return true;
        var state=Current; if(state.IsActive) return true;
        MessageBox.Show(owner,state.Reason+"\n\nBitte aktiviere die Vollversion, um „"+action+"“ weiter zu nutzen.","BrimeNex DEMO",MessageBoxButton.OK,MessageBoxImage.Information); return false;
    }
    internal static TrialStatus Evaluate(TrialState state, DateTimeOffset now, string machine)
    {
        var expires=state.FirstRunUtc.AddDays(TrialDays);
        // Rejects a foreign fingerprint and a first run later than the last run. Also rejects a
        // clock set more than five minutes before the last recorded run, or before the first run.
        if(state.MachineFingerprint!=machine||state.FirstRunUtc>state.LastRunUtc||now<state.LastRunUtc.AddMinutes(-5)||now<state.FirstRunUtc)
            return new TrialStatus(false,0,expires,"Der gespeicherte DEMO-Zeitraum passt nicht zur aktuellen Rechnerzeit.");
        if(now>=expires) return new TrialStatus(false,0,expires,$"Die 14-tägige BrimeNex-DEMO ist am {expires.ToLocalTime():dd.MM.yyyy HH:mm} abgelaufen.");
        // Days round up and are clamped to 1..14. For example, if now is 10.5 days after the first
        // run, 3.5 days remain, and the ceiling gives 4.
        return new TrialStatus(true,Math.Clamp((int)Math.Ceiling((expires-now).TotalDays),1,TrialDays),expires,"DEMO aktiv.");
    }
    internal static TrialState MergeStates(IEnumerable<TrialState> states)
    {
        // Takes the earliest first run and the latest last run across all copies, so the result
        // follows the oldest copy. The list must be non-empty, or Min throws.
        var values=states.ToList(); return new TrialState(values.Min(x=>x.FirstRunUtc),values.Max(x=>x.LastRunUtc),values[0].MachineFingerprint);
    }
    private static TrialStatus EvaluateAndTouch()
    {
        var now=DateTimeOffset.UtcNow;
        try
        {
            var machine=GetMachineFingerprint(); var protectedValues=new List<string>();
            if(File.Exists(StatePath)) protectedValues.Add(File.ReadAllText(StatePath));
            using(var key=Registry.CurrentUser.OpenSubKey(RegistryPath)) if(key?.GetValue(RegistryValue) is string registry) protectedValues.Add(registry);
            var states=new List<TrialState>();
            // A copy that fails Base64 decoding, decryption or deserialization, or whose
            // fingerprint or time order is wrong, is skipped silently.
            foreach(var value in protectedValues){try{var state=JsonSerializer.Deserialize<TrialState>(Decrypt(value,machine));if(state!=null&&state.MachineFingerprint==machine&&state.FirstRunUtc<=state.LastRunUtc)states.Add(state);}catch{}}
            // If stored data exists but none of it is usable, the demo ends here instead of
            // starting over.
            if(protectedValues.Count>0&&states.Count==0)return new TrialStatus(false,0,now,"Der gespeicherte DEMO-Status konnte nicht geprüft werden. Bitte kontaktiere den Support.");
            // With no stored copies at all, the period starts now.
            var current=states.Count==0?new TrialState(now,now,machine):MergeStates(states); var status=Evaluate(current,now,machine);
            if(status.IsActive)
            {
                // LastRunUtc only moves forward. Each save encrypts with a fresh random nonce.
                current=current with{LastRunUtc=now>current.LastRunUtc?now:current.LastRunUtc}; var encrypted=Encrypt(JsonSerializer.Serialize(current),machine);
                Directory.CreateDirectory(DatabaseConfiguration.SettingsDirectory); File.WriteAllText(StatePath+".tmp",encrypted,Encoding.UTF8); File.Move(StatePath+".tmp",StatePath,true);
                try { using var key=Registry.CurrentUser.CreateSubKey(RegistryPath); key.SetValue(RegistryValue,encrypted,RegistryValueKind.String); }
                catch { /* A single protected copy is sufficient if roaming registry storage is unavailable. */ }
            }
            return status;
        }
        catch(Exception exception){ return new TrialStatus(false,0,now,"Der DEMO-Status konnte nicht gespeichert oder geprüft werden: "+exception.Message); }
    }
    private static string GetMachineFingerprint()
    {
        string id; try{using var key=Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"); id=key?.GetValue("MachineGuid")?.ToString()??Environment.MachineName;}catch{id=Environment.MachineName;}
        // Adds the Windows user name, so each account on the same computer gets its own
        // fingerprint and therefore its own key.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id+"|"+Environment.UserName)));
    }
    /// <summary>
    /// SHA-256 yields 32 bytes, so the cipher runs as AES-256.
    /// </summary>
    private static byte[] Key(string machine)=>SHA256.HashData(Encoding.UTF8.GetBytes(machine+"|BrimeNex.Demo.MainVersion.1"));
    private static string Encrypt(string text,string machine)
    {
        byte[] nonce=RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize), plain=Encoding.UTF8.GetBytes(text), cipher=new byte[plain.Length], tag=new byte[AesGcm.TagByteSizes.MaxSize];
        // Output layout is a 12-byte nonce, then a 16-byte tag, then ciphertext as long as the
        // plaintext, all encoded in Base64.
        using var gcm=new AesGcm(Key(machine),tag.Length); gcm.Encrypt(nonce,plain,cipher,tag); return Convert.ToBase64String(nonce.Concat(tag).Concat(cipher).ToArray());
    }
    private static string Decrypt(string value,string machine)
    {
        var all=Convert.FromBase64String(value); if(all.Length<12+16+1)throw new InvalidDataException("Ungültiger DEMO-Status.");
        // Slices follow the layout written by Encrypt. A wrong key or altered bytes make Decrypt
        // throw when the tag check fails.
        var plain=new byte[all.Length-28]; using var gcm=new AesGcm(Key(machine),16); gcm.Decrypt(all[..12],all[28..],all[12..28],plain); return Encoding.UTF8.GetString(plain);
    }
}
