/*
 * File-system helpers that log through log4net: an existence check that never throws, and
 * directory creation that still succeeds when another thread creates the same directory at the
 * same moment.
 */
using System;
using System.IO;
using log4net;

namespace ObroTra.Utils
{
    /// <summary>
    /// A set of helper functions for files and directories.
    /// </summary>
    public static class DirectoryUtils
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DirectoryUtils));

        /// <summary>
        /// Checks whether a given file exists. Used to shorten many
        /// three-line long if statements.
        /// </summary>
        /// <param name="filename">Absolute path to a file.</param>
        /// <returns>File.Exists(filename)</returns>
        public static bool FileExists(string filename)
        {
            // Any exception from FileInfo, such as one for a malformed path, is logged and
            // reported as false instead of being thrown.
            try
            {
                FileInfo newFileInfo = new FileInfo(filename);
                return newFileInfo.Exists;

            }
            catch(Exception ex)
            {
                logger.Error("Exception while checking file existence " + filename, ex);
            }
            return false;

        }



        /// <summary>
        /// Creates the folder that would hold the given file; logPrefix goes in front of each log
        /// message.
        /// </summary>
        public static void CreateDirectoryForFilename(String bodyFilename, string logPrefix)
        {
            CreateDirectoryForPath(Path.GetDirectoryName(bodyFilename), logPrefix);
        }

        public static void CreateDirectoryForPath(String dir, string logPrefix)
        {
            // Create the directory if needed
            logger.Debug(logPrefix + "Attempting to create directory if needed: " + dir);
            // Nothing is created when the directory already exists, yet the closing "Created
            // directory" message is logged in both cases.
            if (!Directory.Exists(dir))
            {
                logger.Debug(logPrefix + "Creating directory: " + dir);

                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception createException)
                {
                    //race condition with other threads not resolvable rename and other functions take it into account but this one not.
                    if (!Directory.Exists(dir))
                    {
                        // The failure is rethrown only when the directory is still missing,
                        // wrapped with the prefixed message and the original exception as inner
                        // exception.
                        string msg = logPrefix + "Creating directory [" + dir + "] failed with error msg: " + createException.Message;
                        logger.Warn(msg);
                        throw new Exception(msg, createException);
                    }
                    else
                    {
                        // The directory exists despite the error, so it counts as success.
                        logger.Debug(logPrefix + "Directory was concurrently created by another thread [" + dir + "],  catching error msg: " + createException.Message);
                    }
                }
            }

            logger.Debug(logPrefix + "Created directory: " + dir);
        }

    }
}
