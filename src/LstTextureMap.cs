/*
 * Maps source image paths to short output file names and copies the images into an export folder.
 * Add returns the name already assigned to a path, or creates one from the current entry count and
 * the source extension. MoveMaterialTexture later copies each registered file under its assigned
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace BelroVio {
    public class LstTextureMap : IDisposable {
        private Dictionary<string, string> _texturemap = new Dictionary<string, string>();

        public string Add(string strFullPath) {
            try {
                return _texturemap[strFullPath];
            }
            catch (KeyNotFoundException) {
                // Names are numbered by the entry count before insertion, so the first path, a
                // .png, gets 0.png and a second .jpg path gets 1.jpg. A repeated path keeps its
                // first name.
                string strRetVal = GenerateTextureName(strFullPath);
                _texturemap.Add(strFullPath, strRetVal);
                return strRetVal;
            }
        }
        private string GenerateTextureName(string strFullPath) {
            string extension = Path.GetExtension(strFullPath);
            return string.Format("{0}{1}", _texturemap.Keys.Count(), extension);
        }

        public void MoveMaterialTexture(string strTargetPath) {
            foreach (KeyValuePair<string, string> ithImage in _texturemap) {
                string destinationFile = Path.Combine(strTargetPath, ithImage.Value);
                FileInfo fi = null;
                try {
                    // Existing targets are overwritten. A copy that fails is skipped and the loop
                    // continues with the next image.
                    File.Copy(ithImage.Key, destinationFile, true);
                }
                catch (Exception) {
                    continue;
                }
                fi = new FileInfo(destinationFile);
                // The read-only flag is cleared on the copy, since a read-only destination would
                // make the next overwriting copy fail.
                if (fi.IsReadOnly) fi.IsReadOnly = false;
            }

        }

        #region IDisposable Support
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                _texturemap.Clear();
            }
        }
        ~LstTextureMap() {
            Dispose(false);
        }
        #endregion
    }
}
