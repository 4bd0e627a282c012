/*
 * Loads a list of records for the current unit over a chosen date range, shows it in a collection
 * view, and narrows it as the user types in a search bar. Changing either date checks that start
 * stays before end, then reloads. A reload also runs from the toolbar button and once at
 * construction. Each reload replaces lstSource, and search filters run against that list.
 */
using eClinic.Droid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_BaoCaoSuDungThuoc : ContentPage
    {
        public frm_BaoCaoSuDungThuoc()
        {
            InitializeComponent();

            Title = AppResources.BaoCaoSuDungThuoc; 
          

            var toolbarItem = new ToolbarItem
            {
                Text = "Lấy dữ liệu",
                IconImageSource = "LayDuLieu_48x.png"
            };
            this.ToolbarItems.Add(toolbarItem);
            toolbarItem.Clicked += BtnLayDuLieu_Clicked;

            dtpTuNgay.LabelText = AppResources.TuNgay;
            dtpDenNgay.LabelText = AppResources.DenNgay;
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;
            dtpTuNgay.MinDate = DateTime.Now.AddMonths(-6);
            dtpTuNgay.MaxDate = DateTime.Now.AddMonths(1);
            // Subtracting the day of the month minus one lands on the first of the month, keeping
            // the time of day. On the 17th, this is AddDays(-16).
            dtpTuNgay.Date = DateTime.Now.AddDays(-DateTime.Now.Day + 1);
            dtpTuNgay.DateChanged += DtpTuNgay_DateChanged;
            dtpDenNgay.MinDate = DateTime.Now.AddMonths(-6);
            dtpDenNgay.MaxDate = DateTime.Now.AddMonths(1);
            // This gives about 23:59:59 today. The query writes its own 23:59:59 anyway.
            dtpDenNgay.Date = DateTime.Now.Date.AddHours(23.9999);
            dtpDenNgay.DateChanged += DtpDenNgay_DateChanged;

            LayDuLieu();
            sbrTimKiem.TextChanged += (sender, e) =>
            {
                // Both the search text and the fields are upper-cased, so the match ignores case.
                var var_strTimKiem = (sbrTimKiem.Text??"").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    clView.ItemsSource = lstSource;
                }
                else
                {
                    // Null fields count as empty text, so they never match a non-blank search.
                    clView.ItemsSource = lstSource.Where(x => (x.TenHH ?? "").ToUpper().Contains(var_strTimKiem) ||
                    (x.HoatChat ?? "").ToUpper().Contains(var_strTimKiem) ||
                    (x.MaHH ?? "").ToUpper().Contains(var_strTimKiem));
                }
            };
        }
        /// <summary>
        /// Holds the unfiltered result of the last load. A reload shows it whole, even if search
        /// text is present.
        /// </summary>
        List<DonHang_Model> lstSource;
        private void DtpTuNgay_DateChanged(object sender, EventArgs e)
        {
            // Invalid start dates only raise the error flag. The list keeps its last data.
            if (dtpTuNgay.Date > dtpDenNgay.Date)
            {
                dtpTuNgay.ErrorText = AppResources.LoiTuNgay;
                dtpTuNgay.HasError = true;
                return;
            }
            dtpTuNgay.HasError = false;
            dtpDenNgay.HasError = false;
            LayDuLieu();
        }
        private void DtpDenNgay_DateChanged(object sender, EventArgs e)
        {
            if (dtpDenNgay.Date < dtpTuNgay.Date)
            {
                dtpDenNgay.ErrorText = AppResources.LoiDenNgay;
                dtpDenNgay.HasError = true;
                return;
            }
            dtpTuNgay.HasError = false;
            dtpDenNgay.HasError = false;
            LayDuLieu();
        }
        private void BtnLayDuLieu_Clicked(object sender, EventArgs e)
        {
            LayDuLieu();
        }
        private void LayDuLieu()
        {
            // A cleared date leaves the list as it is.
            if (!dtpTuNgay.Date.HasValue || !dtpDenNgay.Date.HasValue) return;
            // The end date is sent as 23:59:59 of its day, whatever time the picker holds, so rows
            // from the whole last day fall inside the range. The start date is sent as a date
            // only.
            string query = "EXECUTE GetDonHang @DieuKien=7, @MaDV='"+ SqlText(PublicValue.var_MaDonVi) + "',  @NgayBD = '" + dtpTuNgay.Date.Value.ToString("yyyy-MM-dd")
                + "',  @NgayKT='" + dtpDenNgay.Date.Value.ToString("yyyy-MM-dd") + " 23:59:59"
                + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "' ";

            string jsonResults= ExecuteDB.SelectSQLServer(query).ToString();
            lstSource = JsonConvert.DeserializeObject<List<DonHang_Model>>(jsonResults);
            clView.ItemsSource = lstSource;
        }
        private static string SqlText(object value)
        {
            // Doubling single quotes keeps a value inside its quoted SQL literal, so a'b becomes
            // a''b.
            return Convert.ToString(value).Replace("'", "''");
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
    }
}
