/*
 * Keeps one process-wide map from texture file paths to generated names, each made of a running
 * number plus the original extension. Later it copies every mapped file into a target folder under
 * its generated name. For example, "a.png" added first becomes "0.png", and "b.jpg" added next
 * becomes "1.jpg".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelroVio
{
    public static class LstMaterial
    {
        /// <summary>
        /// Adding the same path again returns the name it already has. Only a path not yet in the
        /// map gets a new name.
        /// </summary>
        public static string Add(string strFullPath)
        {
            try
            {
                return _materials[strFullPath];
            }
            catch (KeyNotFoundException)
            {
                string value = GenerateTextureName(strFullPath);
                _materials.Add(strFullPath, value);
                return value;
            }
        }
        private static string GenerateTextureName(string strFullPath)
        {
            string extension = Path.GetExtension(strFullPath);
            // The count is taken before the new entry is added, so numbering starts at 0.
            return string.Format("{0}{1}", _materials.Keys.Count(), extension);
        }

        public static void MoveMaterialTexture(string strTargetPath)
        {
            foreach (var material in _materials)
            {
                string destfile = Path.Combine(strTargetPath, material.Value);
                // Any existing file with that name is overwritten. The read-only flag is then
                // cleared so a later copy to the same name can overwrite it again.
                File.Copy(material.Key, destfile, true);
                FileInfo fileInfo = new FileInfo(destfile);
                if (fileInfo.IsReadOnly) { fileInfo.IsReadOnly = false; }
            }
        }

        /// <summary>
        /// Shared by all callers for the life of the process. No member here removes entries, so
        /// the numbering keeps counting across calls.
        /// </summary>
        static Dictionary<string, string> _materials = new Dictionary<string, string>();
    }
}
