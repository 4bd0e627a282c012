/*
 * Builds and prints a receipt or payment voucher as HTML for one document number. The constructor
 * does everything in order: it picks the heading by voucher type, runs the GetThuChi stored
 * procedure, deserializes the JSON rows into ThuChi_Model items, and concatenates a header, one
 * table row per item, a total and signature blocks. The markup is loaded into the WView web view,
 * which is then handed to the platform print service. SqlText and HtmlText escape values for the
 * SQL text and the markup, and OnAppearing closes the page once it is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace eClinic
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class frm_InThuChi : ContentPage
	{
		/// <summary>
		/// pSoChungTu selects the document to print, and pLoai chooses the heading: "THU" in any
		/// letter case gives the receipt heading, and every other value gives the payment heading.
		/// </summary>
		public frm_InThuChi (string pSoChungTu, string pLoai)
		{

			// The XAML must be loaded first, because WView used at the end of the constructor is
			// created by InitializeComponent.
			InitializeComponent ();

            string var_LoaiChungTu = "";
            if (pLoai.ToUpper() == "THU")
            {
                var_LoaiChungTu = eClinic.Droid.AppResources.PhieuThu;
            }
            else
            {
                var_LoaiChungTu = eClinic.Droid.AppResources.PhieuChi;
            }

            this.Title = eClinic.Droid.AppResources.InPhieu;

            
            string sHTML = "";

            string var_strSQL;

            // Every string argument passes through SqlText so that an embedded single quote cannot
            // close its quoted literal early. The document number, the current unit code and the
            // login account come from PublicValue and must be set before this page is built.
            var_strSQL = "EXECUTE GetThuChi @DieuKien=2, @SoChungTu='" + SqlText(pSoChungTu) + "',  @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) + "'";

            // The query result is turned into a string and parsed as a JSON array, so each
            // returned row becomes one ThuChi_Model.
            string sJson =  ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            var lstThuChi = JsonConvert.DeserializeObject<List<ThuChi_Model>>(sJson);
            // An empty result set leaves lstThuChi with no rows; the markup below then fails inside the
            // try block and the no-details message is printed. The total is the sum over all line
            // items, e.g. rows of 50,000 and 120,000 give 170,000.
            double SoTien = lstThuChi.Sum(x => x.SoTien);
            string SoTienBangChu = lstThuChi.Count > 0 ? lstThuChi[0].SoTienBangChu : "";
            HtmlWebViewSource htmlSource = new HtmlWebViewSource();

            IPrintService printService;
            try
            {
                // Header fields come from the first row only, since the unit, customer and dates
                // repeat on every row. Every block uses the same 14.8cm width so the sections line
                // up on the printed page.
                sHTML = @"<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/>" +
                "<style>" +
                        "tbody td {" +
                        "font-size: 16px;}" +
                        ".HangHoa" +
                        "{border: 1px solid black;" +
                        "border-collapse: collapse;}" +
                    "</style>" +
                    "<body><p style='text-align: left; width: 14.8cm;'><strong>" + HtmlText(lstThuChi[0].TenDV) + "</strong></p>" +
                    "<p style='text-align: left; width: 14.8cm;'>" + eClinic.Droid.AppResources.DiaChi + ": " + HtmlText(lstThuChi[0].DiaChiDV) + "</p>" +
                    "<p style='text-align: left; width: 14.8cm;'>" + eClinic.Droid.AppResources.SoDienThoai + ": " + HtmlText(lstThuChi[0].SoDienThoaiDV) + "</p>" +

                    "<p style='text-align: center; width: 14.8cm;'><strong><span style='font-size: 24px;'>" + var_LoaiChungTu.ToUpper() + "</span></strong></p>" +
                    "<table style='line-height: 14px; width: 14.8cm;' border='0'><tbody>" +
                    "<tr>" +
                    "<td style='width: 24%;'><img src='https://chart.googleapis.com/chart?cht=qr&chl="+ HtmlText(Uri.EscapeDataString(lstThuChi[0].SoChungTu ?? "")) + "%20&chs=100x100&chld=L|0' alt=''></td>" +
                    "<td style='width: 76%;'><strong>" + eClinic.Droid.AppResources.HoVaTen + ": " + HtmlText((lstThuChi[0].TenKH ?? "").ToUpper()) + "</strong>" +
                    " &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; &nbsp; " +
                    "<strong>" + eClinic.Droid.AppResources.Tuoi + ": " + (DateTime.Now.Year - lstThuChi[0].NgaySinh.Year).ToString() + "</strong>" +
                    "<p><strong>"+ eClinic.Droid.AppResources.DiaChi + ": </strong>" + HtmlText(lstThuChi[0].DiaChi) + "</p>" +
                    "<p><strong>";

                // The age below is a plain year difference that ignores month and day. A birth
                // year 40 below the current year prints 40 even if the birthday has not come yet.
                sHTML = sHTML + eClinic.Droid.AppResources.SoDienThoai + ": </strong>" + HtmlText(lstThuChi[0].SoDienThoai) + "</p>" +
                "</td>" +
                "</tr>" +
                "</tbody></table>" +
                "<br>" +
                "<table style='line-height: 30px; width: 14.8cm; border-collapse: collapse;' border='1'><tbody>" +
                    "<tr>" +
                        "<td style='width: 8%;'><div style='text-align: center;'>Stt</div></td>" +
                        "<td style='width: 75%;'><div style='text-align: center;'>Nội dung</div></td>" +
                        "<td style='width: 17%;'><div style='text-align: center;'>Số tiền</div></td>" +
                    "</tr>";

                // Each item prints its Stt, name and amount. "#,##0" rounds to whole units and
                // groups thousands using the current culture, so 1234567.5 prints as 1,234,568
                // with a comma separator.
                for (int i = 0; i < lstThuChi.Count; i++)
                {
                    sHTML = sHTML + "<tr>" +
                        "<td style='width: 8%;'><div style='text-align: center;'>" + lstThuChi[i].Stt.ToString() + "</div></td>" +
                        "<td style='width: 75%;'>  " + HtmlText(lstThuChi[i].TenLoaiThuChi) + "</td>" +
                        "<td style='width: 17%;'><div style='text-align: right;'>" + lstThuChi[i].SoTien.ToString("#,##0") + "</div></td>" +
                        "</tr>";
                }

                // The total row shows SoTien, which was summed over all rows before this try
                // block.
                sHTML = sHTML + "<tr>" +
                    "<td style='width: 8%;'><br></td>" +
                    "<td style='width: 75%;'><strong><span style='font-size: 18px;'>" + eClinic.Droid.AppResources.TongTien + "</span></strong></td>" +
                    "<td style='width: 17%;'><div style='text-align: right;'><strong>" + SoTien.ToString("#,##0") + "</strong></div></td>" +
                    "</tr></tbody></table>";

                // The footer puts the customer signature on the left and the staff signature on
                // the right. The right side is dated from NgayChungTu: day 5 and month 3 read "… 5
                // tháng 3 năm" followed by the year.
                sHTML = sHTML +
                    "<p><strong>"+ eClinic.Droid.AppResources.BangChu + ": </strong>" + HtmlText(lstThuChi[0].SoTienBangChu) + "</p>" +
                    "<table style='line-height: 5px; width: 14.8cm;' border='0'>" +
                    "<tbody>" +
                    "<tr><td style='width: 49.9105%; vertical-align: top;'><p style='text-align: center;'><span style='font-size: 16px;'>&nbsp;</span></p>" +
                    "<p style='text-align: center;'>"+eClinic.Droid.AppResources.KhachHang+"</p>" +
                    "<p style='text-align: center;'><br></p>" +
                    "<p style='text-align: center;'><br></p>" +
                    "<p style='text-align: center;'><br></p>" +
                    "<p style='text-align: center;'>" + HtmlText(lstThuChi[0].TenKH) + "</p>" +
                    "</td>" +
                    "<td style='width: 49.9105%;'><p style='text-align: center;'>"+ eClinic.Droid.AppResources.Ngay + " " + lstThuChi[0].NgayChungTu.Day.ToString() + " tháng " + lstThuChi[0].NgayChungTu.Month.ToString() + " năm " + lstThuChi[0].NgayChungTu.Year.ToString() + "</p>" +
                    "<p style='text-align: center;'>" + eClinic.Droid.AppResources.NhanVienThuTien + "</p>" +
                    "<p style='text-align: center;'><br></p>" +
                    "<p style='text-align: center;'><br></p>" +
                    "<p style='text-align: center;'><br></p>" +
                    "<p style='text-align: center;'><span style='font-size: 16px;'>" + HtmlText(lstThuChi[0].TenNV) + "</span></p>" +
                    "</td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td style='width: 49.9106%;'><br></td>" +
                    "<td style='width: 49.9105%;'>" +
                    "<h3 style='text-align: right;'><br></h3>" +
                    "<h3 style='text-align: right;'><strong><span style='font-size: 10px;'>&copy; vendor.example</span></strong></h3>" +
                    "<br>" +
                    "</td>" +
                    "</tr></tbody></table><h3 style='text-align: right; width: 14.8cm;'><br></h3></body></html>";
                htmlSource.Html = sHTML;
            }
            catch
            {
                // The fallback message replaces the whole receipt, but it is still loaded and
                // printed below, because the web view setup sits outside the try block.
                htmlSource.Html = eClinic.Droid.AppResources.ChuaCoThongTinChiTiet;
            }

            WView.WidthRequest = 260;
            WView.Source = htmlSource;
            // The print service is resolved through DependencyService, so the platform project
            // supplies the actual printing for the web view.
            printService = DependencyService.Get<IPrintService>();
            printService.Print(WView);
        }

        private static string SqlText(string value)
        {
            // Doubling each quote keeps the value inside its SQL literal: O'Hara becomes O''Hara.
            // A null input stays null, and string concatenation then turns it into an empty
            // literal.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string HtmlText(string value)
        {
            // Encodes characters such as <, & and quotes, so database text shows as literal text
            // and cannot break the surrounding markup or attributes.
            return WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Printing already started in the constructor, so the page pops itself as soon as it
        /// appears and returns the user to the previous page.
        /// </summary>
        protected async override void OnAppearing()
        {
            await Navigation.PopAsync();
            base.OnAppearing();
        }

        private void Browser_Navigated(System.Object sender, WebNavigatedEventArgs e)
        {
        }
    }
}
