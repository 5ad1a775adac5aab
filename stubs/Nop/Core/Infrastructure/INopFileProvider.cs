// Stand-in for nopCommerce (written from the plug-in's calls): file provider.
namespace Nop.Core.Infrastructure;

/// <summary>
/// File system access under the host's root.
/// </summary>
public partial interface INopFileProvider
{
    string Combine(params string[] paths);

    void CreateDirectory(string path);

    IEnumerable<string> EnumerateFiles(string directoryPath, string searchPattern, bool topDirectoryOnly = true);

    bool FileExists(string filePath);

    string GetDirectoryName(string path);

    string GetFileName(string path);

    /// <summary>
    /// Maps a virtual path ("~/x/y", "/x", "x") to a physical path under the root.
    /// </summary>
    string MapPath(string path);
}
