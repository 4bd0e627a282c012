/*
 * Builds a printable prescription sheet for one order and sends it to the platform print service
 * as soon as the page is constructed. The constructor runs a stored-procedure query, deserializes
 * the JSON result into rows, and concatenates an HTML document. The header, patient, diagnosis,
 * advice, date and staff name come from the first row, and there is one pair of table rows per
 * item. SqlText escapes the values placed in the query and HtmlText encodes the values placed in
 * the markup. When the page appears it pops itself off the navigation stack, so the page itself is
 * only briefly visible.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_InToaThuoc : ContentPage
    {
        /// <summary>
        /// All the work runs inside the constructor, including the database call, so the page is
        /// not ready until the query returns and the HTML has been handed to the print service.
        /// </summary>
        public frm_InToaThuoc(string pMaDonHang)
        {
            InitializeComponent();
            this.Title = Droid.AppResources.InPhieu;
            
            string _strHTML = "";
            // Both caller-supplied values pass through SqlText, because they are spliced directly
            // into single-quoted T-SQL literals rather than sent as parameters.
            string _strQuery = @"EXECUTE GetDonHang @DieuKien=2, @MaDonHang='" + SqlText(pMaDonHang) + "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) + "'";
            var _json = ExecuteDB.SelectSQLServer(_strQuery).ToString();
            // Each row is one prescribed item, and the header fields repeat on every row. That is
            // why the page-level fields below are read from index 0 only.
            List<DonHang_Model> _model = JsonConvert.DeserializeObject<List<DonHang_Model>>(_json);

            // The sums run before the try block, so a null list fails here rather than falling
            // through to the catch fallback.
            double TongTienChuaChietKhau = _model.Sum(x => x.ThanhTien);
            double TongTienGiamGia = _model.Sum(x => x.TienGG);
            double TongThue = _model.Sum(x => x.TienThue);
            double TongTienPhaiTra = _model.Sum(x => x.ThanhTienSauThue);

            HtmlWebViewSource _view = new HtmlWebViewSource();

            try
            {
                // The sheet is laid out at 14.8 cm wide. Every value taken from the database goes
                // through HtmlText, so markup characters in names or addresses print as text.
                _strHTML = @"<meta name=""viewport"" content=""width=device-width,initial-scale=1,maximum-scale=1""/>" +
                            "<style>tbody td {" +
                                "font-size: 16px;" +
                            "}.HangHoa{" +
                                    "border: 1px solid black;" +
                                    "border-collapse: collapse;" +
                                "}" +
                        "</style>" +
                        "<body>" +
                            "<p style=\"text-align: left; width: 14.8cm;\"><strong>" + HtmlText(_model[0].TenDV) + "</strong></p>" +
                            "<p style=\"text-align: left; width: 14.8cm;\">" + Droid.AppResources.DiaChi + ": " + HtmlText(_model[0].DiaChiDV) + "</p>" +
                            "<p style=\"text-align: left; width: 14.8cm;\">" + Droid.AppResources.SoDienThoai + ": " + HtmlText(_model[0].SoDienThoaiDV) + "</p>" +

                            "<p style=\"text-align: center; width: 14.8cm;\"><strong><span style=\"font-size: 24px;\">TOA THUỐC</span></strong></p>" +

                            "<table style=\"line-height: 14px; width: 14.8cm;\" border=\"0\">" +
                            "<tbody>" +
                            "<tr>" +
                            "<td style=\"width: 24%;\"><img src=\"https://chart.googleapis.com/chart?cht=qr&chl=" + HtmlText(_model[0].MaDonHang) + "%20&chs=100x100&chld=L|0\" alt=\"\"></td>" +
                            "<td style=\"width: 76%;\">" +
                            "<strong>" + Droid.AppResources.HoVaTen + ": " + HtmlText((_model[0].TenKH ?? "").ToUpper()) + "</strong>" +
                            " &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; <strong>" + Droid.AppResources.Tuoi + ": " + (DateTime.Now.Year - _model[0].NgaySinh.Year).ToString() + "</strong>" +
                            "<p><strong>" + Droid.AppResources.DiaChi + ": </strong>" + HtmlText(_model[0].DiaChi) + "</p>" +
                            "<p><strong>" + Droid.AppResources.SoDienThoai + ": </strong>" + HtmlText(_model[0].SoDienThoai) + "</p>" +
                            "<p><strong>" + Droid.AppResources.ChanDoan + ": </strong>" + HtmlText(_model[0].ThongTinChanDoan) + "</strong></p>" +
                            "</td>" +
                            "</tr>" +
                            "</tbody>" +
                            "</table>" +
                            "<p><span style=\"font-size: 20px;\"><em>" + Droid.AppResources.ThuocVaCachDung + ": </em></span></p>" +
                           "<table style=\"line-height: 30px; width: 14.8cm;\">" +
                           "<tbody>";
                
                // Iterates every returned row in query order. The printed number comes from Stt,
                // not from the loop index.
                for (int i = 0; i < _model.Count; i++)
                {
                    // Each item produces two table rows. The first holds the number, the item text
                    // and the quantity with its unit. The second puts the usage instruction under
                    // the item column, with the two outer cells left blank.
                    _strHTML = _strHTML +
                        "<tr>" +
                            "<td style=\"width: 8%;\">" +
                                "<div style=\"text-align: center;\">" + _model[i].Stt.ToString() + "</div>" +
                            "</td>" +
                            "<td style=\"width: 80%;\">" +
                                "<span style=\"font-size: 17px;\"><strong>" + HtmlText(_model[i].ThongTinHangHoa) + "</strong></span>" +
                            "</td>" +
                            "<td style=\"width: 12%;\">" +
                                "<div style=\"text-align: right;\"><span style=\"font-size: 18px;\">" + HtmlText(_model[i].SoLuongVaDvt) + "</span></div>" +
                            "</td>" +
                        "</tr>" +
                        "<tr>" +
                            "<td style=\"width: 8%;\"><br></td>" +
                            "<td style=\"width: 80%;\">" + HtmlText(_model[i].TenChiDan) + "</td>" +
                            "<td style=\"width: 12%;\"><br></td>" +
                        "</tr>";
                }

                _strHTML += "</tbody>" +
                        "</table>";

                // The closing block adds the advice line and then a right-hand cell with the order
                // date, spelled out from its day, month and year parts. Three empty divs leave
                // vertical space for a signature above the staff name.
                _strHTML = _strHTML + "<p>" + Droid.AppResources.LoiDan + ": " + HtmlText(_model[0].LoiDan) + "</p>" +

                "<table style=\"line-height: 14px; width: 14.8cm;\" border=\"0\">" +
                "<tbody>" +
                "<tr>" +
                "<td style=\"width: 49.9106%;\"><br></td>" +
                "<td style=\"width: 49.9105%;\">" +
                "<p style=\"text-align: center;\">" + Droid.AppResources.Ngay + " " + _model[0].NgayDonHang.Day.ToString() + " tháng " + _model[0].NgayDonHang.Month.ToString() + " năm " + _model[0].NgayDonHang.Year.ToString() + "</p>" +
                "<div style=\"text-align: center;\">" + Droid.AppResources.BacSiKeToa + "</div>" +
                "<div data-empty=\"true\" style=\"text-align: center;\"><span style=\"font-size: 14px;\"><br></span></div>" +
                "<div data-empty=\"true\" style=\"text-align: center;\"><span style=\"font-size: 14px;\"><br></span></div>" +
                "<div data-empty=\"true\" style=\"text-align: center;\"><span style=\"font-size: 14px;\"><br></span></div>" +
                "<div style=\"text-align: center;\"><strong>" + HtmlText(_model[0].TenNV) + "</strong></div>" +
                "</td>" +
                "</tr>" +
                "<tr>" +
                "<td style=\"width: 49.9106%;\"><br></td>" +
                "<td style=\"width: 49.9105%;\">" +
                "<h3 style=\"text-align: right;\"><br></h3>" +
                "<h3 style=\"text-align: right;\"><span style=\"font-size: 10px;\">&copy; DorreNix.vn</span></h3>" +
                "<br>" +
                "</td>" +
                "</tr>" +
                "</tbody>" +
                "</table>" +
                "<h3 style=\"text-align: right; width: 14.8cm;\"><br></h3>" +
                "</body></html>";

                // The HTML is assigned only after the whole string builds. An empty result list
                // throws at the first _model[0] access and lands in the catch, which shows a fixed
                // resource message instead.
                _view.Html = _strHTML;
            }
            catch 
            { 
                // Any exception while building the markup is swallowed here. The placeholder text
                // is still sent to the printer below.
                _view.Html = Droid.AppResources.ChuaCoThongTinChiTiet; 
            }

            // The width request and the source are set before Print is called, so the view handed
            // to the print service already has its content.
            WView.WidthRequest = 260;
            WView.Source = _view;

            var printService = DependencyService.Get<IPrintService>();
            printService.Print(WView);
        }

        /// <summary>
        /// Doubles every single quote so the value cannot close the surrounding literal, e.g.
        /// O'Neil becomes O''Neil. Null becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        private static string HtmlText(object value)
        {
            // HTML-encodes the text form of a value, e.g. "<b>" becomes "&lt;b&gt;". Null becomes
            // an empty string.
            return value == null ? "" : WebUtility.HtmlEncode(value.ToString());
        }

        /// <summary>
        /// PopAsync is awaited before base.OnAppearing, so the page leaves the navigation stack as
        /// soon as it is shown. Printing has already been started from the constructor.
        /// </summary>
        protected async override void OnAppearing()
        {
            await Navigation.PopAsync();
            base.OnAppearing();
        }

        private void Browser_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }
    }
}
