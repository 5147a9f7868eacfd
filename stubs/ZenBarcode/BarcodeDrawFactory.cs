// Stand-in for Zen.Barcode (barcode drawing), which no package registry serves: the QR code of
// the app-binding window (023) is drawn through the QRCoder package.
namespace Zen.Barcode
{
    /// <summary>
    /// The barcode symbologies the program draws: the QR code.
    /// </summary>
    public static class BarcodeDrawFactory
    {
        public static CodeQrBarcodeDraw CodeQr { get; } = new CodeQrBarcodeDraw();
    }
}
