using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Math = System.Math;
using Xamarin.Forms;

namespace eClinic
{
    /// <summary>
    /// http://developer.xamarin.com/recipes/android/media/camera/resize_a_photo/
    /// </summary>
    public static class ImageResizer
    {
        static ImageResizer()
        {
        }

        /// <summary>
        /// Reads the whole file into memory. The length is cast to int, so files must stay under 2
        /// GB.
        /// </summary>
        public static byte[] ReadFile(string sPath)
        {
            //Use FileInfo object to get file size.
            FileInfo fInfo = new FileInfo(sPath);
            long numBytes = fInfo.Length;


            //Open FileStream to read file
            using FileStream fStream = new FileStream(sPath, FileMode.Open, FileAccess.Read);

            //Use BinaryReader to read file stream into byte array.
            using BinaryReader br = new BinaryReader(fStream);

            //When you use BinaryReader, you need to supply number of bytes to read from file.
            //In this case we want to read entire file. So supplying total number of bytes.
            return br.ReadBytes((int)numBytes);
        }

        /// <summary>
        /// Scales so the longer side becomes maxSize and the aspect ratio is kept. For example,
        /// 4000x3000 with maxSize 1024 gives a scale of 0.256 and a size of 1024x768. Images
        /// already smaller than maxSize are enlarged.
        /// </summary>
        public static byte[] ResizeImage(string path, double maxSize = 1024)
        {
            byte[] array = ReadFile(path);
            var width = GetImageSize(path).Width;
            var height = GetImageSize(path).Height;
            var scale = maxSize / Math.Max(width, height);

            var szWidth = width * scale;
            var szHeight = height * scale;

            return ResizeImageAndroid(array, (float)szWidth, (float)szHeight);
        }

        /// <summary>
        /// Fits the bitmap to one requested side only and derives the other side from the original
        /// ratio. For example, 3000x4000 with a height of 1024 gives a ratio of 3.90625 and a width
        /// of 768. Output is JPEG at quality 100.
        /// </summary>
        public static byte[] ResizeImageAndroid(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            float newHeight = 0;
            float newWidth = 0;

            var originalHeight = originalImage.Height;
            var originalWidth = originalImage.Width;

            // Square images take the else branch and are sized by width.
            if (originalHeight > originalWidth)
            {
                newHeight = height;
                float ratio = originalHeight / height;
                newWidth = originalWidth / ratio;
            }
            else
            {
                newWidth = width;
                float ratio = originalWidth / width;
                newHeight = originalHeight / ratio;
            }
            // Passing false turns off filtering while scaling.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, false);

            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                // The native pixels are freed at once rather than left to the collector.
                originalImage.Recycle();
                // Both bitmaps are recycled only after Compress has written the bytes, and neither
                // can be used afterwards.
                resizedImage.Recycle();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// With InJustDecodeBounds set, only the header is read and no pixels are allocated. The
        /// size comes from the options, not from the return value.
        /// </summary>
        public static Size GetImageSize(string fileName)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };

            using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BitmapFactory.DecodeStream(stream, null, options);
            return new Size(options.OutWidth, options.OutHeight);
        }

        /// <summary>
        /// Writes to the root of the public DCIM folder, replacing any file of the same name, then
        /// asks the media scanner to index it. Errors are shown in an alert that is not awaited,
        /// and nothing is thrown.
        /// </summary>
        public static void SavePictureToDisk(string filename, byte[] imageData)
        {
            // Get the DCIM folder that is publicly available to all applications
            var dcim = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDcim);

            var dir = dcim.AbsolutePath;

            // Combine anything we want, including use of the internal Path.Combine function
            var fullPath = System.IO.Path.Combine(dir, filename);

            try
            {
                // Really brute force
                System.IO.File.WriteAllBytes(fullPath, imageData);
                // Make sure we get rid of the imageData
                imageData = null;

                // Make sure the user sees that a new image has been taken and saved to the Public disk
                Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                mediaScanIntent.SetData(global::Android.Net.Uri.FromFile(new Java.IO.File(fullPath)));
                Forms.Context.SendBroadcast(mediaScanIntent);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(ex.Message, eClinic.Droid.AppResources.Loi, "OK");
            }
        }
    }


}
