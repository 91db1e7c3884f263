/*
 * Renders a string as a black-on-white QR code bitmap through QRCoder, defaulting to
 * error-correction level Q.
 */
using QRCoder;
using System.Drawing;



namespace P038_ODM_utility
{
    class GetQRCodeImage
    {
        public static Bitmap Generator( string data, int pixelsPerModule, QRCodeGenerator.ECCLevel eCCLevel=QRCodeGenerator.ECCLevel.Q)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(data, eCCLevel);
            QRCode qrCode = new QRCode(qrCodeData);
            // The arguments are pixels per module, dark and light colours, no icon, the icon size
            // and border values, and no quiet zone, so the code touches the image edges.
            return qrCode.GetGraphic(pixelsPerModule, Color.Black, Color.White, null, 15, 6, false);
        }


    }



}
