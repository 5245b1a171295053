using System.Data.Odbc;
using System.Runtime.CompilerServices;

namespace BrimeNex.Tests;

/// <summary>
/// The program keeps its data under LocalApplicationData, which on Linux follows XDG_DATA_HOME.
/// That points at a fresh temporary folder before any test runs, so no test reaches the real one.
/// </summary>
internal static class TestEnvironment
{
    internal static readonly string Root = Path.Combine(Path.GetTempPath(), "BrimeNex Tests ü " + Guid.NewGuid().ToString("N")[..8]);

    [ModuleInitializer]
    internal static void UseTemporaryDataHome()
    {
        // GetFolderPath reports the folder only when it exists.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "data")).FullName);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
    }

    /// <summary>A copy of the empty catalogue that stubs/setup.sh makes beside the program from src/Data/ReferenceCatalog.sql.</summary>
    internal static string NewCatalog(string path)
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "ReferenceCatalog.accdb"), path);
        return path;
    }

    internal static void Execute(string database, string sql, params object[] values)
    {
        using var connection = new OdbcConnection(DatabaseConfiguration.CreateConnectionString(database));
        connection.Open();
        using var command = new OdbcCommand(sql, connection);
        foreach (var value in values) command.Parameters.AddWithValue("?", value);
        command.ExecuteNonQuery();
    }

    /// <summary>Each row as its values joined with '|' (NULL as empty text).</summary>
    internal static List<string> Rows(string database, string sql)
    {
        using var connection = new OdbcConnection(DatabaseConfiguration.CreateConnectionString(database));
        connection.Open();
        using var command = new OdbcCommand(sql, connection);
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read()) rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
        return rows;
    }
}
