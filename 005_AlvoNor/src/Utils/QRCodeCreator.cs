using System.Windows.Media;
using AlvoNor.Infrastructure.Extensions;
using QRCoder;

namespace AlvoNor.Utils;

/// <summary>
/// Draws a QR code for the given text with the QRCoder package.
/// </summary>
public static class QRCodeCreator
{
    /// <summary>
    /// pixelsPerModule is the side of one QR module in pixels.
    /// </summary>
    public static ImageSource CreateQRCode(string text, int pixelsPerModule)
    {
        using var generator = new QRCodeGenerator();
        using QRCodeData data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
        byte[] png = new PngByteQRCode(data).GetGraphic(pixelsPerModule);

        using var stream = new MemoryStream(png);
        return stream.ImageSourceFromStream();
    }
}
