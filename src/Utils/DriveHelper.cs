namespace LantaVia.Utils;

public class DriveHelper
{
    /// <summary>
    /// Returns the free bytes, not the total, of the drive that actually holds the study material
    /// folder; the folder is created first so its path resolves.
    /// </summary>
    public  static long  getDriveSize()
    {
        string result = Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix", "StudyMaterial");
        if (!Directory.Exists(result))
        {
            Directory.CreateDirectory(result);
        }

        var (symlinkDrive, symlinkFreeSpace, symlinkTotalSize) = DriveSpaceChecker.GetSymlinkDriveSpace(result);
        return symlinkFreeSpace;
    }
}
