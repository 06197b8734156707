/*
 * Rewrites a settings file in place when it still contains either of two old text markers (PAXget,
 * PAXtool), replacing each with NEW_GTP_TOOL. The original is first copied to a backup beside it.
 * Each marker is then replaced in its own pass from one temp file to the next, and the last temp
 * file is copied over the original. The file is read again afterwards to log whether an old marker
 * remains. Every failure is swallowed, so the caller always receives a path and goes on to load
 * it.
 */
using log4net;
using System;
using System.IO;

namespace ObroTra.Utils
{
    public static class SettingMigrationUtil
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(SettingMigrationUtil));

        private static readonly string PAXget = "JalreraGet";
        private static readonly string PAXtool = "JalreraTool";
        private static readonly string NEW_GTP_TOOL = "LansaRexProductivity";

        /// <summary>
        /// Returns origFileName after a full migration or a failed one, or fileName unchanged when
        /// the file is missing or holds neither marker.
        /// </summary>
        public static string LoadMigratedSettings(string fileName)
        {
            if (DirectoryUtils.FileExists(fileName))
            {
                string origFileName = fileName;
                try
                {
                    string fileContents = File.ReadAllText(fileName);
                    if (fileContents.Contains(PAXget) || fileContents.Contains(PAXtool))
                    {
                        logger.Info("Performing settings xml migration on the settings file of " + fileName);
                        // create a backup of the orig file first since these conversions are not idempotent
                        string backupFilename = fileName + ".MigrateSettingsERRORBackup";
                        // The backup is made before any change because the replacements cannot be
                        // undone by running the migration again. A stale backup is removed first,
                        // and errors from that removal are ignored.
                        try
                        {
                            if (DirectoryUtils.FileExists(backupFilename))
                            {
                                File.Delete(backupFilename);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        File.Copy(fileName, backupFilename, true);

                        string tempFileName = Path.GetTempFileName();
                        // In the first pass the original file is the source and a fresh temp file
                        // the target. fileName is then pointed at that temp file so that the
                        // second pass reads from it.
                        BinarySerializer.ReplaceBytesInFile(fileName, PAXget, NEW_GTP_TOOL, tempFileName);
                        logger.Info("Migrated JalreraGet to LansaRexProductivity to temp file " + tempFileName);
                        fileName = tempFileName;

                        tempFileName = Path.GetTempFileName();
                        BinarySerializer.ReplaceBytesInFile(fileName, PAXtool, NEW_GTP_TOOL, tempFileName);
                        try
                        {
                            // The intermediate temp file is no longer needed once the second pass
                            // has read it.
                            File.Delete(fileName);
                        }
                        catch (Exception)
                        {
                        }
                        logger.Info("Migrated PAXtool to LansaRexProductivity to another temp file " + tempFileName);
                        logger.Info("Applying new file to overwrite old settings file from temp file " + fileName);

                        fileName = tempFileName;
                        File.Copy(fileName, origFileName, true);
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch (Exception)
                        {
                        }

                        logger.Info("Finished settings migration by copying back from " + origFileName);
                        logger.Info("Finished settings migration from temp file " + fileName);
                        fileName = origFileName;

                        string postContents = File.ReadAllText(fileName);
                        if (postContents.Contains(PAXget) || postContents.Contains(PAXtool))
                        {
                            logger.Warn("Settings file reported still containing PAXget/PAXtool migration text: " + fileName);
                        }
                    }
                }
                catch (Exception)
                {
                    // A failed pass or copy leaves a temp file in fileName; the settings file is
                    // loaded instead.
                    fileName = origFileName;
                }
            }
            return fileName;
        }
    }
}
