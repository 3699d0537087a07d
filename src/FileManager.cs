using System;
using System.IO;

namespace MinnanoMeishi
{
    /// <summary>
    /// File helpers that report failure by their result instead of throwing.
    /// </summary>
    public static class FileManager
    {
        /// <summary>
        /// Copies sourcePath to destPath, overwriting it; false when the copy fails.
        /// </summary>
        public static bool FileCopy(string sourcePath, string destPath)
        {
            try
            {
                File.Copy(sourcePath, destPath, true);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteMsg(ex);
                return false;
            }
        }

        public static void FileDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteMsg(ex);
            }
        }

        /// <summary>
        /// Deletes every file in the folder; a missing folder has none.
        /// </summary>
        public static void DeleteFiles(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                FileDelete(file);
            }
        }

        /// <summary>
        /// The file's bytes, or null when it cannot be read.
        /// </summary>
        public static byte[] ReadBytes(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception ex)
            {
                LogManager.WriteMsg(ex);
                return null;
            }
        }

        public static bool SaveFile(string path, byte[] data)
        {
            try
            {
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.WriteMsg(ex);
                return false;
            }
        }
    }
}
