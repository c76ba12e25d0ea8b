// Stand-in for ThoughtWorks.QRCode (not served): the QRCodeEncoder members the program calls,
// handing on to QRCoder.
using System.Drawing;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ERROR_CORRECTION { L, M, Q, H }

        public QRCodeEncoder()
        {
            QRCodeErrorCorrect = ERROR_CORRECTION.M;
            QRCodeScale = 4;
        }

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        /// <summary>版本 1-40，0 为按内容自动选择</summary>
        public int QRCodeVersion { get; set; }

        /// <summary>每个模块的像素数</summary>
        public int QRCodeScale { get; set; }

        public Bitmap Encode(string content)
        {
            return Encode(content, Encoding.UTF8);
        }

        public Bitmap Encode(string content, Encoding encoding)
        {
            QRCodeGenerator.ECCLevel level = QRCodeErrorCorrect == ERROR_CORRECTION.L ? QRCodeGenerator.ECCLevel.L
                : QRCodeErrorCorrect == ERROR_CORRECTION.Q ? QRCodeGenerator.ECCLevel.Q
                : QRCodeErrorCorrect == ERROR_CORRECTION.H ? QRCodeGenerator.ECCLevel.H : QRCodeGenerator.ECCLevel.M;
            bool utf8 = encoding.WebName == "utf-8";
            int version = QRCodeVersion > 0 ? QRCodeVersion : -1;
            using (QRCodeGenerator gen = new QRCodeGenerator())
            using (QRCodeData data = gen.CreateQrCode(content, level, utf8, false, QRCodeGenerator.EciMode.Default, version))
            using (QRCoder.QRCode code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(QRCodeScale);
            }
        }
    }
}
