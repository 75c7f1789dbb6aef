namespace LantaVia.Utils;

public class DriveHelper
{
    /// <summary>
    /// Returns the free bytes of the drive that actually holds the study material folder; the
    /// folder is created first so its path resolves.
    /// </summary>
    public  static long  getDriveFreeSpace()
    {
        string studyMaterialFolder = Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix", "StudyMaterial");
        if (!Directory.Exists(studyMaterialFolder))
        {
            Directory.CreateDirectory(studyMaterialFolder);
        }

        return DriveSpaceChecker.GetSymlinkDriveSpace(studyMaterialFolder).freeSpace;
    }
}
