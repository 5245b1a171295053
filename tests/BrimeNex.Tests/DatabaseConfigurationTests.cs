/*
 * Checks that the zero-test switch is refused in this build and that other arguments leave the
 * data directory at the settings directory.
 */
namespace BrimeNex.Tests;

public sealed class DatabaseConfigurationTests
{
    [Fact]
    public void Configure_refuses_the_zero_test_in_the_distribution_build()
    {
        var error = Assert.Throws<InvalidOperationException>(() => DatabaseConfiguration.Configure(["--zero-test", "Lauf-1"]));
        Assert.Equal("Der Zero-Test wird ausschließlich aus dem Entwicklungsprojekt gestartet.", error.Message);
        AssertDataDirectoryUnchanged();
    }

    [Fact]
    public void Configure_changes_nothing_for_other_arguments()
    {
        // Only the exact lower-case "--zero-test" is refused; the other spellings pass without
        // effect.
        DatabaseConfiguration.Configure(["--preview-language-welcome", "--ZERO-TEST", "zero-test"]);
        AssertDataDirectoryUnchanged();
    }

    static void AssertDataDirectoryUnchanged() =>
        Assert.Equal((false, DatabaseConfiguration.SettingsDirectory), (DatabaseConfiguration.IsZeroTest, DatabaseConfiguration.DataDirectory));
}
