/*
 * Matches scanned file paths against a catalog of patches and works out which library folder holds
 * an installed patch. The constructor first merges duplicate catalog copies. It then derives alias
 * keys from folder names that belong to a single library, and indexes patches both by full
 * normalized path and by file name. Match tries an exact path lookup first. It then falls back to
 * file-name candidates that show a library identity in the scanned path, and ranks them by how
 * many trailing segments match.
 */
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BrimeNex.Services;
internal sealed class CatalogMatcher
{
    private readonly Dictionary<string,List<CatalogPatch>> _paths=new(StringComparer.OrdinalIgnoreCase), _names=new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<int,HashSet<string>> _libraryAliases=[];
    internal CatalogMatcher(IEnumerable<CatalogPatch> catalog) {
        // Entries under X:\Catalog\ that have a signature and agree on every identity field
        // collapse to one, keeping the lowest LibraryId and then PatchId; other entries are keyed
        // by PatchId alone.
        var snapshot=catalog.GroupBy(CopyIdentity,StringComparer.Ordinal).Select(group=>group.OrderBy(x=>x.LibraryId).ThenBy(x=>x.PatchId).First()).ToArray();
        var libraryKeys=new Dictionary<string,HashSet<int>>(StringComparer.Ordinal);
        foreach(var library in snapshot.GroupBy(x=>x.LibraryId)) {
            // Each library path segment is reduced to lowercase letters and digits, and short or
            // generic folder names are dropped; for example "My Lib/Instruments" yields "mylib"
            // only.
            foreach(var key in library.SelectMany(x=>NormalizePath(x.LibraryPath).Split('\\')).Select(Identity).Where(x=>x.Length>=4&&!new[]{"instruments","snapshots","extract","extracted","resources","resource","data","cache","temp","samples","libraries","kontakt","users","programfiles"}.Contains(x)).Distinct().ToArray()) {
                if(!libraryKeys.TryGetValue(key,out var ids)) libraryKeys[key]=ids=[];
                ids.Add(library.Key);
            }
        }
        // Only keys seen in exactly one library become aliases, so a folder name shared by two
        // libraries never identifies either.
        foreach(var alias in libraryKeys.Where(x=>x.Value.Count==1)) {
            var id=alias.Value.Single();
            if(!_libraryAliases.TryGetValue(id,out var keys)) _libraryAliases[id]=keys=new HashSet<string>();
            keys.Add(alias.Key);
        }
        foreach(var e in snapshot) {
            Add(_paths,NormalizePath(e.PatchPath),e);
            Add(_names,NormalizePath(e.PatchPath).Split('\\').Last(),e);
        }
    }
    private static string CopyIdentity(CatalogPatch patch) {
        var path=NormalizePath(patch.PatchPath);
        // Returning a per-id key keeps entries outside that root, or without a signature, from
        // merging with anything.
        if(!path.StartsWith("X:\\Catalog\\",StringComparison.OrdinalIgnoreCase)||string.IsNullOrEmpty(patch.AnalysisSignature)) return "id:"+patch.PatchId;
        return JsonSerializer.Serialize(new[]{path.ToUpperInvariant(),NormalizePath(patch.LibraryPath).ToUpperInvariant(),patch.LibraryName.Trim().ToUpperInvariant(),NormalizePath(patch.RelativePath).ToUpperInvariant(),patch.AnalysisSignature});
    }
    private static void Add(Dictionary<string,List<CatalogPatch>> map,string key,CatalogPatch value) { if(!map.TryGetValue(key,out var list)) map[key]=list=[]; list.Add(value); }
    internal static string NormalizePath(string path) {
        // Slashes become backslashes, runs of backslashes collapse, and edge backslashes are
        // trimmed while a leading UNC pair is kept; " //srv//a/b/ " becomes "\\srv\a\b".
        var value=path.Trim().Replace('/','\\'); return (value.StartsWith("\\\\",StringComparison.Ordinal)?"\\\\":"")+Regex.Replace(value.TrimStart('\\'),@"\\+",@"\").TrimEnd('\\');
    }
    private static string Identity(string text)=>new(text.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    internal CatalogPatch? Match(string path,out bool ambiguous) {
        ambiguous=false; var normalized=NormalizePath(path);
        // Several patches at one exact path report ambiguity instead of falling back to name
        // matching.
        if(_paths.TryGetValue(normalized,out var exact)) { ambiguous=exact.Count!=1; return ambiguous?null:exact[0]; }
        var parts=normalized.Split('\\'); if(!_names.TryGetValue(parts[^1],out var named)) return null;
        var folders=parts[..^1].Select(Identity).ToHashSet(StringComparer.Ordinal);
        var matches=new List<(CatalogPatch patch,int score)>();
        foreach(var candidate in named) {
            var libraryName=Identity(candidate.LibraryName);
            var libraryFolder=Identity(NormalizePath(candidate.LibraryPath).Split('\\').Last());
            // A candidate qualifies when its normalized library name, or a non-generic library
            // folder name of at least four characters, appears among the scanned path's folders.
            var hasIdentity=(libraryName.Length>=4&&folders.Contains(libraryName))||(libraryFolder.Length>=4&&!new[]{"instruments","snapshots","extract","resources","data","cache"}.Contains(libraryFolder)&&folders.Contains(libraryFolder));
            var hasLibraryAlias=_libraryAliases.TryGetValue(candidate.LibraryId,out var aliases)&&aliases.Overlaps(folders);
            if(!(hasIdentity||hasLibraryAlias)) continue;
            var candidateParts=NormalizePath(candidate.PatchPath).Split('\\'); int score=0;
            while(score<Math.Min(parts.Length,candidateParts.Length)&&parts[^(score+1)].Equals(candidateParts[^(score+1)],StringComparison.OrdinalIgnoreCase)) score++;
            // The score counts trailing segments that match case-insensitively, and the file name
            // always counts as one; requiring two means the parent folder must also match, as in
            // "Pads\Warm.nki" against "Pads\Warm.nki".
            if(score>=2) matches.Add((candidate,score));
        }
        if(matches.Count==0) return null;
        // Ties at the top score are reported as ambiguous and return null.
        var best=matches.Max(x=>x.score); var winners=matches.Where(x=>x.score==best).Select(x=>x.patch).ToArray(); ambiguous=winners.Length!=1; return ambiguous?null:winners[0];
    }
    internal static string[] EffectiveRoots(IEnumerable<string> roots) {
        var normalized=roots.Select(Path.GetFullPath).Select(x=>Path.TrimEndingDirectorySeparator(x)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x=>x.Length).ThenBy(x=>x,StringComparer.OrdinalIgnoreCase).ToArray();
        // Roots nested inside another root are dropped; the appended separator keeps C:\AB from
        // counting as inside C:\A.
        return normalized.Where(x=>!normalized.Any(parent=>parent.Length<x.Length&&x.StartsWith(Path.EndsInDirectorySeparator(parent)?parent:parent+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase))).ToArray();
    }
    internal static InstalledPatch Locate(CatalogPatch catalog,string file) {
        var relative=NormalizePath(catalog.RelativePath).TrimStart('\\'); var full=NormalizePath(file);
        string library,relativeFile;
        // With relative "Pads\Warm.nki" and file "D:\Lib\Pads\Warm.nki", the library root is
        // "D:\Lib"; otherwise the file's own directory is used.
        if(relative.Length>0&&full.EndsWith("\\"+relative,StringComparison.OrdinalIgnoreCase)) {
            library=full[..^(relative.Length+1)]; relativeFile=relative;
        } else {
            library=Path.GetDirectoryName(file)??file; relativeFile=Path.GetFileName(file);
        }
        return new InstalledPatch(catalog,file,library,relativeFile);
    }
}
