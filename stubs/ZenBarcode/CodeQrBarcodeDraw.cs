// Stand-in for Zen.Barcode (barcode drawing), which no package registry serves: the QR code of
// the app-binding window (023) is encoded by the QRCoder package and drawn here.
using System;
using System.Drawing;
using QRCoder;

namespace Zen.Barcode
{
    /// <summary>
    /// Draws a text as a QR code, black on white with its quiet zone.
    /// </summary>
    public class CodeQrBarcodeDraw
    {
        /// <summary>
        /// The QR code of Text (error correction level M), with the largest whole number of
        /// pixels a module that keeps it within MaxBarHeight pixels, and at least two, as a QR
        /// reader finds no finder pattern in modules of one pixel: a URL of 25 modules and a
        /// quiet zone of 4 on each side (33 in all) with 60 gives a 66-pixel square, within the
        /// app-binding window's 180-pixel box. An empty text or a height below 1 throws
        /// ArgumentException.
        /// </summary>
        public Image Draw(string Text, int MaxBarHeight)
        {
            if (string.IsNullOrEmpty(Text))
                throw new ArgumentException("Rien à coder", nameof(Text));
            if (MaxBarHeight < 1)
                throw new ArgumentException("Hauteur invalide", nameof(MaxBarHeight));
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(Text, QRCodeGenerator.ECCLevel.M))
            {
                int modules = data.ModuleMatrix.Count;
                int pixels = Math.Max(2, MaxBarHeight / modules);
                // Each module is set pixel by pixel: QRCoder's GetGraphic fills rectangles,
                // which Mono's drawing rounds onto the wrong pixels at small sizes.
                var image = new Bitmap(modules * pixels, modules * pixels);
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        image.SetPixel(x, y, data.ModuleMatrix[y / pixels][x / pixels] ? Color.Black : Color.White);
                return image;
            }
        }
    }
}
