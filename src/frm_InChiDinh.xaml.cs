/*
 * Builds a printable order slip for one order code and sends it straight to the platform print
 * service. The constructor queries the `GetChiDinh` procedure through `ExecuteDB.SelectSQLServer`
 * and deserializes the JSON rows into `ChiDinh_Model` objects. It then builds one HTML string and
 * loads it into the `WView` web view. Clinic, patient, diagnosis, date and doctor come from the
 * first row; each row adds one line item and a total is summed over all rows. Printing starts
 * inside the constructor, and `OnAppearing` pops the page as soon as it is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using eClinic.Droid;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_InChiDinh : ContentPage
    {
        /// <summary>
        /// `pMaChiDinh` is the order code; a null value is sent to the query as an empty string.
        /// </summary>
        public frm_InChiDinh(string pMaChiDinh)
        {
            InitializeComponent();
            Title = AppResources.InPhieu;

            string htmlSource = "";
            // Doubling each single quote keeps the order code inside its quoted SQL literal, so
            // `A'B` is sent as `'A''B'`. Unit and language come from the shared `PublicValue`
            // settings.
            string SQL = "EXECUTE GetChiDinh @DieuKien=2, @MaDV='" + PublicValue.var_MaDonVi + "',  @MaChiDinh='" + (pMaChiDinh ?? "").Replace("'", "''") + "',  @NgonNgu='" + PublicValue.var_NgonNgu + "' ";
            var json = ExecuteDB.SelectSQLServer(SQL).ToString();
            // Each JSON object becomes one `ChiDinh_Model` row of the order.
            List<eClinic.ChiDinh_Model> lstChiDinh = JsonConvert.DeserializeObject<List<eClinic.ChiDinh_Model>>(json);
            // The total is computed before the HTML is built, over every row. For example, rows of
            // 150000 and 50000 give 200000, which `#,##0` later prints as `200,000` under an
            // invariant-style culture.
            var var_TongTien = lstChiDinh.Sum(x => x.ThanhTien);
            HtmlWebViewSource htmlWeb = new HtmlWebViewSource();
            // The age shown is the current year minus the birth year, ignoring month and day, so
            // someone born in December 2000 shows as 24 in January 2024. The QR code image is
            // requested from an external chart API. The order code is URL-escaped first and then
            // HTML-encoded, because it sits inside an attribute value.
            try
            {
                // Everything that reads lstChiDinh[0] assumes the query returned at least one row;
                // an empty list throws here and the catch shows the "no details" text instead of a
                // page.
                htmlSource = "<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/><style>tbody td {" +
                    "font-size: 16px;}.DichVu{border: 1px solid black;" +
                        "border-collapse: collapse;}</style><body>" +
                        "<p style='text-align: left; width: 14.8cm;'><strong>" + HtmlText(lstChiDinh[0].TenDV) + "</strong></p>" +
                        "<p style='text-align: left; width: 14.8cm;'>" + AppResources.DiaChi + ": " + HtmlText(lstChiDinh[0].DiaChiDV) + "</p>" +
                        "<p style='text-align: left; width: 14.8cm;'>" + AppResources.SoDienThoai + ": " + HtmlText(lstChiDinh[0].SoDienThoaiDV) + "</p>" +
                        "<p style='text-align: center; width: 14.8cm;'><strong><span style='font-size: 24px;'>PHIẾU CHỈ ĐỊNH</span></strong></p>" +
                        "<table style='line-height: 14px; width: 14.8cm;' border='0'>" +
                        "<tbody>" +
                        "<tr>" +
                        "<td style='width: 24%;'>" +
                        "<img src='https://chart.googleapis.com/chart?cht=qr&chl=" + HtmlText(Uri.EscapeDataString(lstChiDinh[0].MaChiDinh?.ToString() ?? "")) + "%20&chs=100x100&chld=L|0' alt=''>" +
                        "</td>" +
                        "<td style='width: 76%;'><strong>" + AppResources.HoVaTen + ": " + HtmlText((lstChiDinh[0].TenKH ?? "").ToUpper()) + "</strong> &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; " +
                        "&nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; <strong>" + AppResources.Tuoi + ": </strong>" + (DateTime.Now.Year - lstChiDinh[0].NgaySinh.Year).ToString() +
                        "<p><strong>" + AppResources.DiaChi + ": </strong>" + HtmlText(lstChiDinh[0].DiaChi) + "</p>" +
                        "<p><strong>" + AppResources.SoDienThoai + ": </strong>" + HtmlText(lstChiDinh[0].SoDienThoai) + "</p>" +
                        "<p><strong>" + AppResources.ChanDoan + ": </strong>" + HtmlText(lstChiDinh[0].ThongTinChanDoan) + "</strong></p>" +
                        "</td>" +
                        "</tr>" +
                        "</tbody>" +
                        "</table>" +
                        "<p><br></p>" +
                        "<table style='line-height: 30px; width: 14.8cm; border-collapse: collapse;' border='1'>" +
                        "<tbody>" +
                        "<tr>" +
                        "<td style='width: 8%;'>" +
                        "<div style='text-align: center;'><strong><span style='font-size: 18px;'>"+ AppResources.STT + "</span></strong></div>" +
                        "</td>" +
                        "<td style='width: 75%;'>" +
                        "<div style='text-align: center;'><strong><span style='font-size: 18px;'>"+ AppResources.NoiDung +"</span></strong></div>" +
                        "</td>"+
                        "<td style='width: 17%;'>" +
                        "<div style='text-align: center;'><strong><span style='font-size: 18px;'>"+ AppResources.DonGia +"</span></strong></div>" +
                        "</td>" +
                        "</tr>";
                // `Stt` comes from the data rather than from `i`, so the numbering follows
                // whatever order and numbers the procedure returns.
                for (int i = 0; i < lstChiDinh.Count; i++)
                {
                    // Amounts use the `#,##0` pattern, which drops decimals and groups thousands
                    // according to the current culture.
                    htmlSource = htmlSource + "<tr><td style='width: 8%;'><div style='text-align: center;'>" + lstChiDinh[i].Stt.ToString() + "</div>" +
                        "</td><td style='width: 75%;'>  " + HtmlText(lstChiDinh[i].TenDichVu) + "</td>" +
                        "<td style='width: 17%;'>" +
                        "<div style='text-align: right;'>" + lstChiDinh[i].ThanhTien.ToString("#,##0") + "</div></td></tr>";
                }
                // The total row reuses `var_TongTien`, so it always matches the sum of the item
                // rows above it.
                htmlSource = htmlSource + "<tr>" +
                    "<td style='width: 8%;'><br></td>" +
                    "<td style='width: 75%;'><strong><span style='font-size: 18px;'>" + AppResources.TongTien + "</span></strong></td>" +
                    "<td style='width: 17%;'><div style='text-align: right;'><strong>"+ var_TongTien.ToString("#,##0")+"</strong></div></td>" +
                    "</tr></tbody></table>";
                // The amount in words and the order date are taken from the first row only. The
                // date's day, month and year are placed between localized words rather than
                // formatted as one date string.
                htmlSource = htmlSource + "<p><strong>" + AppResources.BangChu + ": </strong>" + HtmlText(lstChiDinh[0].ThanhTienBangChu) +
                    "</p><table style='line-height: 14px; width: 14.8cm;' border='0'>" +
                        "<tbody>" +
                        "<tr>" +
                        "<td style='width: 49.9106%;'><br></td>" +
                        "<td style='width: 49.9105%;'>" +
                        "<p style='text-align: center;'>" + AppResources.Ngay + " " + lstChiDinh[0].NgayChiDinh.Day.ToString() + " " + AppResources.Thang + " " + lstChiDinh[0].NgayChiDinh.Month.ToString() + " " + AppResources.Nam + " " + lstChiDinh[0].NgayChiDinh.Year.ToString() + "</p>" +
                        "<div style='text-align: center;'><span style='font-size: 14px;'>"+ AppResources.BacSiChiDinh +"</span></div>" +
                        "<div data-empty='true' style='text-align: center;'><span style='font-size: 14px;'><br></span></div>" +
                        "<div data-empty='true' style='text-align: center;'><span style='font-size: 14px;'><br></span></div>" +
                        "<div data-empty='true' style='text-align: center;'><span style='font-size: 14px;'><br></span></div>" +
                        "<div style='text-align: center;'><strong><span style='font-size: 14px;'>"+ HtmlText(lstChiDinh[0].TenNV) +"</span></strong></div>" +
                        "</td>" +
                        "</tr>" +
                        "<tr><td style='width: 49.9106%;'><br></td>" +
                        "<td style='width: 49.9105%;'>" +
                        "<h3 style='text-align: right;'><br></h3><h3 style='text-align: right;'><span style='font-size: 10px;'>&copy; clinicsoft.example</span></h3><br></td>" +
                        "</tr>" +
                        "</tbody>" +
                        "</table>" +
                        "<h3 style='text-align: right; width: 14.8cm;'><br></h3></body></html>";
                htmlWeb.Html = htmlSource;
            }
            catch
            {
                    // Any exception while building the HTML, not only an empty result, replaces
                    // the whole slip with this plain localized message.
                    htmlWeb.Html = AppResources.ChuaCoThongTinChiTiet;
            }
            // The web view must have its width and its content set before it is handed to the
            // print service below.
            WView.WidthRequest = 260;
            WView.Source = htmlWeb;

            IPrintService printService;
            printService = DependencyService.Get<IPrintService>();
            // `IPrintService` is resolved through `DependencyService`, so the platform project's
            // registered implementation does the printing. The call is made while the page is
            // still being constructed, before it is shown.
            printService.Print(WView);
        }
        /// <summary>
        /// The page removes itself from the navigation stack the moment it appears, so the user
        /// returns to the previous page while printing continues. Because this is an `async void`
        /// override, the pop is awaited before `base.OnAppearing` runs.
        /// </summary>
        protected async override void OnAppearing()
        {
            await Navigation.PopAsync();
            base.OnAppearing();
        }
        void Browser_Navigated(object sender, WebNavigatedEventArgs e) { }
        /// <summary>
        /// Encodes `&lt;`, `&gt;`, `&amp;` and quotes so database text cannot break the markup. A
        /// null value yields null, which string concatenation then treats as empty.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(value?.ToString());
        }
    }
}
