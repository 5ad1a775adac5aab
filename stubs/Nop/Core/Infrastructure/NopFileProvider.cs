// Stand-in for nopCommerce (written from the plug-in's calls): file provider over the host's folder.
namespace Nop.Core.Infrastructure;

/// <summary>
/// File system access; the root is the host's base directory (AppContext.BaseDirectory).
/// </summary>
public partial class NopFileProvider : INopFileProvider
{
    private static string Root => AppContext.BaseDirectory;

    public string Combine(params string[] paths)
    {
        return Path.Combine(paths);
    }

    public void CreateDirectory(string path)
    {
        Directory.CreateDirectory(path);
    }

    public IEnumerable<string> EnumerateFiles(string directoryPath, string searchPattern, bool topDirectoryOnly = true)
    {
        return Directory.EnumerateFiles(directoryPath, searchPattern,
            topDirectoryOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
    }

    public bool FileExists(string filePath)
    {
        return File.Exists(filePath);
    }

    public string GetDirectoryName(string path)
    {
        return Path.GetDirectoryName(path);
    }

    public string GetFileName(string path)
    {
        return Path.GetFileName(path);
    }

    public string MapPath(string path)
    {
        path = (path ?? string.Empty).TrimStart('~').TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);

        return Path.Combine(Root, path);
    }
}
