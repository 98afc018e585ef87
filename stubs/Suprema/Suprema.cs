// Stand-in for the Suprema fingerprint scanner SDK (a device, which these machines do not have).
// Only the members BSControl's Form1 calls. One scanner is attached; a capture makes a new image,
// and extraction derives the template from that image. No scanner events are raised.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;

namespace Suprema
{
    public enum UFS_STATUS
    {
        OK = 0,
        ERROR = -1,
        ERR_NOT_INITIALIZED = -113,
        ERR_NO_IMAGE = -211
    }

    public class UFScannerManagerScannerEventArgs : EventArgs
    {
    }

    public class UFScannerManager
    {
        public UFScannerManager(ISynchronizeInvoke owner)
        {
        }

        public event EventHandler<UFScannerManagerScannerEventArgs> ScannerEvent;

        public IList<UFScanner> Scanners { get; } = new List<UFScanner>();

        public UFS_STATUS Init()
        {
            Scanners.Clear();
            Scanners.Add(new UFScanner());
            return UFS_STATUS.OK;
        }
    }

    public class UFScanner
    {
        private byte[] image;

        public int Timeout { get; set; }

        public int TemplateSize { get; set; }

        public bool DetectCore { get; set; }

        public void ClearCaptureImageBuffer()
        {
            image = null;
        }

        /// <summary>
        /// Returns at once without waiting for a finger and without using Timeout. The SDK waits
        /// for a finger for up to Timeout.
        /// </summary>
        public UFS_STATUS CaptureSingleImage()
        {
            image = new byte[320 * 480];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(image);
            }
            return UFS_STATUS.OK;
        }

        public UFS_STATUS ExtractEx(int bufferSize, byte[] template, out int templateSize, out int enrollQuality)
        {
            templateSize = 0;
            enrollQuality = 0;
            if (image == null)
            {
                return UFS_STATUS.ERR_NO_IMAGE;
            }
            templateSize = Math.Min(bufferSize, TemplateSize);
            using (var sha = SHA256.Create())
            {
                byte[] block = sha.ComputeHash(image);
                for (int i = 0; i < templateSize; i += block.Length)
                {
                    Array.Copy(block, 0, template, i, Math.Min(block.Length, templateSize - i));
                    block = sha.ComputeHash(block);
                }
            }
            // The quality is always 80, whatever the image. The SDK measures it from the capture.
            enrollQuality = 80;
            return UFS_STATUS.OK;
        }

        public static UFS_STATUS GetErrorString(UFS_STATUS status, out string message)
        {
            message = status.ToString();
            return UFS_STATUS.OK;
        }
    }
}
