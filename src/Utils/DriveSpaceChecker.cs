namespace LantaVia.Utils;

public class DriveSpaceChecker
{

    /// <summary>
    /// The free space is in bytes but the total is in whole GiB, truncated; for example, a total of
    /// 500107862016 bytes gives 465.
    /// </summary>
    public static (string driveLetter, long freeSpace, long totalSize) GetSymlinkDriveSpace(string path)
    {
        var physicalPath = GetPhysicalPath(path);
        // A rootless path falls back to drive C.
        var driveRoot = Path.GetPathRoot(physicalPath) ?? @"C:\";
        
        var drive = new DriveInfo(driveRoot);
        var availableInBytes = drive.AvailableFreeSpace;
        var totalSizeInGb = drive.TotalSize / (1024L * 1024L * 1024L);
        
        return (driveRoot, availableInBytes, totalSizeInGb);
    }
    private static string GetPhysicalPath(string path)
    {
        try
        {
            // Handle empty or null paths
            if (string.IsNullOrWhiteSpace(path))
                return Environment.CurrentDirectory;

            // Get full path to handle relative paths
            var fullPath = Path.GetFullPath(path);
            if (fullPath == null)
                return Environment.CurrentDirectory;

            // If the path is a file, get its directory
            var directoryPath = fullPath;
            if (File.Exists(fullPath))
                directoryPath = Path.GetDirectoryName(fullPath);

            // Resolve any symlinks in the path
            while (!string.IsNullOrEmpty(directoryPath) && directoryPath.Length > 3) // More than drive root
            {
                if (Directory.Exists(directoryPath))
                {
                    var info = new DirectoryInfo(directoryPath);
                    var targetInfo = info.ResolveLinkTarget(true);

                    if (targetInfo != null && fullPath != null)
                    {
                        // Combine the resolved path with any remaining path components
                        var relativePath = Path.GetRelativePath(info.FullName, fullPath);
                        // Re-attaches the part below the link; for example, link D:\a points to
                        // E:\x, and D:\a\b becomes E:\x\b.
                        return Path.GetFullPath(Path.Combine(targetInfo.FullName, relativePath));
                    }
                }
                directoryPath = Path.GetDirectoryName(directoryPath);
            }

            return fullPath ?? Environment.CurrentDirectory;
        }
        catch
        {
            // On any failure the input path is used as it is, so the drive root then comes from
            // the unresolved path.
            return path;
        }
    }
    
   
}
