using System.Drawing;

namespace RepCommon
{
    public static partial class StringSQL
    {
        /// <summary>
        /// Image of a base64 string reduced, keeping its proportions, to fit in OutSize, which is
        /// set to the size it takes; null for an empty string.
        /// </summary>
        public static Image ImgFromBase64(string Base64, ref SizeF OutSize)
        {
            Image image = ImgFromBase64(Base64);
            if (image == null)
                return null;
            float scale = System.Math.Min(1f, System.Math.Min(OutSize.Width / image.Width, OutSize.Height / image.Height));
            OutSize = new SizeF(image.Width * scale, image.Height * scale);
            if (scale >= 1f)
                return image;
            Bitmap reduced = new Bitmap(image, (int)System.Math.Max(1, OutSize.Width), (int)System.Math.Max(1, OutSize.Height));
            image.Dispose();
            return reduced;
        }
    }
}
