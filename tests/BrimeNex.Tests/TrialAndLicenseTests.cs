/*
 * Tests TrialService and LicenseService on fixed times and machine codes. Evaluate turns a stored
 * state plus the current time and machine into a status, and MergeStates combines several stored
 * states into one. TryValidate must refuse license JSON for each of several reasons.
 */
using BrimeNex.Services;

namespace BrimeNex.Tests;

public sealed class TrialAndLicenseTests
{
    static readonly DateTimeOffset Start = new(2026, 3, 2, 10, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Evaluate_counts_the_days_left_of_an_active_demo()
    {
        // The first run is at Start and now is three days and two hours later. Fourteen days minus
        // that leaves 10 days 22 hours, which counts as 11, and the demo ends at Start plus 14
        // days.
        var status = TrialService.Evaluate(new TrialState(Start, Start.AddDays(1), "M1"), Start.AddDays(3).AddHours(2), "M1");
        Assert.Equal((true, 11, Start.AddDays(14)), (status.IsActive, status.DaysRemaining, status.ExpiresUtc));
    }

    /// <summary>
    /// At exactly day 14 the demo is already over. A clock behind the last run and a state from
    /// another machine give the same reason.
    /// </summary>
    [Theory]
    [InlineData(14.0, 3.0, "M1", "abgelaufen")]                                  // 14 days after the first run
    [InlineData(3.0, 4.0, "M1", "passt nicht zur aktuellen Rechnerzeit")]        // clock set back behind the last run
    [InlineData(3.0, 1.0, "M2", "passt nicht zur aktuellen Rechnerzeit")]        // state of another machine
    public void Evaluate_ends_the_demo(double nowDay, double lastRunDay, string machine, string reason)
    {
        var status = TrialService.Evaluate(new TrialState(Start, Start.AddDays(lastRunDay), "M1"), Start.AddDays(nowDay), machine);
        Assert.Equal((false, 0), (status.IsActive, status.DaysRemaining));
        Assert.Contains(reason, status.Reason);
    }

    [Fact]
    public void MergeStates_keeps_the_earliest_first_run_and_the_latest_last_run()
    {
        // The input order is mixed, so the result must come from the minimum first run and the
        // maximum last run, not from position.
        var merged = TrialService.MergeStates([new(Start.AddDays(2), Start.AddDays(3), "M1"), new(Start, Start.AddDays(1), "M1"), new(Start.AddDays(1), Start.AddDays(5), "M1")]);
        Assert.Equal(new TrialState(Start, Start.AddDays(5), "M1"), merged);
    }

    const string Id = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";

    /// <summary>No key is made: the shipped public key is empty, and the other cases are refused before a key would be used.</summary>
    [Theory]
    [InlineData(LicensePublicKey.Pem, "Full", "M1", Id, "Lizenzprüfung ist nicht eingerichtet.")]
    [InlineData("kein Schlüssel", "Trial", "M1", Id, "nicht zur vollständigen BrimeNex-Ausgabe")]
    [InlineData("kein Schlüssel", "Full", "M2", Id, "anderen Rechner")]
    [InlineData("kein Schlüssel", "Full", "M1", "Lizenz-1", "unvollständig")]
    [InlineData("kein Schlüssel", "Full", "M1", Id, "Lizenz nicht gültig: ")]    // not a public key
    public void TryValidate_refuses(string publicKey, string edition, string machine, string licenseId, string reason)
    {
        // With $$, single braces stay literal JSON and double braces interpolate; each case
        // changes one field or the key.
        string json = $$"""{"LicenseId":"{{licenseId}}","Edition":"{{edition}}","MachineCode":"{{machine}}","IssuedUtc":"2026-03-02T10:00:00Z","Signature":"AAAA"}""";
        Assert.False(LicenseService.TryValidate(json, publicKey, "M1", out string message));
        Assert.Contains(reason, message);
    }
}
