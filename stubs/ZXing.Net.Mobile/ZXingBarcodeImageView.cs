// Stand-in for ZXing.Net.Mobile.Forms (not served here): the view encodes its value with the real ZXing.Net and
// keeps the resulting matrix; nothing is drawn.
using ZXing;
using ZXing.Common;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class BarcodeWriter : BarcodeWriterGeneric { }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        string barcodeValue;
        public BarcodeFormat BarcodeFormat { get; set; }
        public EncodingOptions BarcodeOptions { get; set; } = new EncodingOptions();
        public BitMatrix Matrix { get; private set; }

        public string BarcodeValue
        {
            get => barcodeValue;
            set
            {
                barcodeValue = value;
                Matrix = new ZXing.Mobile.BarcodeWriter { Format = BarcodeFormat, Options = BarcodeOptions }.Encode(value);
            }
        }
    }
}
