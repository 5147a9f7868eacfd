// Stand-in for Zen.Barcode (barcode drawing), which no package registry serves: the QR code of
// the app-binding window (023) is drawn through the QRCoder package.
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
        /// pixels a module that keeps it within MaxBarHeight pixels, and at least one: a short
        /// URL (21 modules and a quiet zone of 4 on each side, 29 in all) with 60 gives a
        /// 58-pixel square. An empty text or a height below 1 throws ArgumentException.
        /// </summary>
        public Image Draw(string Text, int MaxBarHeight)
        {
            if (string.IsNullOrEmpty(Text))
                throw new ArgumentException("Rien à coder", nameof(Text));
            if (MaxBarHeight < 1)
                throw new ArgumentException("Hauteur invalide", nameof(MaxBarHeight));
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(Text, QRCodeGenerator.ECCLevel.M))
            using (var code = new QRCode(data))
            {
                int modules = data.ModuleMatrix.Count;
                int pixels = Math.Max(1, MaxBarHeight / modules);
                return code.GetGraphic(pixels, Color.Black, Color.White, true);
            }
        }
    }
}
