/*
 * Shows a date-bounded report of service orders for the current unit in a DevExpress grid with a
 * search bar. The constructor sets captions, toolbar buttons and date limits, then loads data.
 * Every valid date change and the fetch button rerun LayDuLieu, which calls a stored procedure and
 * deserializes its JSON into lstSource. Tapping a row stores its MaDichVu in a static field, and
 * the detail button checks that field before opening frm_QuanLyChiDinh with the chosen dates.
 * Search filters lstSource in memory without querying again.
 */
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_BaoCaoChiDinh : ContentPage
    {
        /// <summary>
        /// Row handle of the last tapped row; static, so it is shared by every instance of the
        /// page.
        /// </summary>
        private static int var_DongHienTai = 0;
        /// <summary>
        /// Empty until a row is tapped and emptied again on each reload, so the detail button only
        /// opens for a row of the current result.
        /// </summary>
        public static string var_MaDichVu = "";
        public static string var_MaKH = "";
        public static string var_TenKH = "";
        public static string var_MaNV = "";
        public static string var_TenNV = "";
        /// <summary>
        /// The last fetched list; the grid shows either this list or a filtered view of it.
        /// </summary>
        List<ChiDinh_Model> lstSource;
        public static DateTime var_NgayChiDinh, var_TuNgay, var_DenNgay;
        public static bool var_ReLoad = false;
        public frm_BaoCaoChiDinh()
        {
            InitializeComponent();

            Title = Droid.AppResources.BaoCaoChiDinh;
            CreateStyle();
            sbrTimKiem.Placeholder = Droid.AppResources.NhapThongTinCanTim;
            dtpTuNgay.LabelText = Droid.AppResources.TuNgay;
            dtpDenNgay.LabelText = Droid.AppResources.DenNgay;
            ToolbarItem itmLayDuLieu = new ToolbarItem
            {
                Text = "Lấy dữ liệu",
                IconImageSource = "LayDuLieu_48x.png"
            };
            ToolbarItems.Add(itmLayDuLieu);
            itmLayDuLieu.Clicked += BtnLayDuLieu_Clicked;
            ToolbarItem btnXem = new ToolbarItem { Text = "Xem chi tiết", IconImageSource = "XemChiTiet_48x.png" };
            ToolbarItems.Add(btnXem);
            btnXem.Clicked += BtnXem_Clicked;

            // Both pickers are limited to a range from six months back to one month ahead of now.
            dtpTuNgay.MinDate = DateTime.Now.AddMonths(-6);
            dtpTuNgay.MaxDate = DateTime.Now.AddMonths(1);
            // Subtracting Day-1 days gives the first of the current month, e.g. on the 15th it
            // goes back 14 days; the time of day from Now is kept.
            dtpTuNgay.Date = DateTime.Now.AddDays(-DateTime.Now.Day + 1);
            dtpTuNgay.DateChanged += DtpTuNgay_DateChanged;
            dtpDenNgay.MinDate = DateTime.Now.AddMonths(-6);
            dtpDenNgay.MaxDate = DateTime.Now.AddMonths(1);
            // 23.9999 hours is 23:59:59.64, so the end date is the last moment of today.
            dtpDenNgay.Date = DateTime.Now.Date.AddHours(23.9999);
            dtpDenNgay.DateChanged += DtpDenNgay_DateChanged;

            grdView.Tap += GrdView_Tap;
            LayDuLieu();

            sbrTimKiem.TextChanged += (sender, e) =>
            {
                // Uppercasing both the text and the fields makes matching case-insensitive; a null
                // Text becomes empty and shows the full list.
                string var_strTimKiem = (sbrTimKiem.Text ?? "").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    grdView.ItemsSource = lstSource;
                }
                else
                {
                    // A row matches on either its service name or its Group value; the query is
                    // lazy and is evaluated by the grid.
                    grdView.ItemsSource = lstSource.Where(x => x.TenDichVu.ToUpper().Contains(var_strTimKiem) || x.Group.ToUpper().Contains(var_strTimKiem));
                }
            };
        }

        private void DtpTuNgay_DateChanged(object sender, EventArgs e)
        {
            // Only a start later than the end is flagged, and then no reload happens; otherwise
            // both pickers' errors are cleared, since fixing one date also resolves an error shown
            // on the other.
            if (dtpTuNgay.Date.HasValue && dtpDenNgay.Date.HasValue && dtpTuNgay.Date.Value > dtpDenNgay.Date.Value)
            {
                dtpTuNgay.ErrorText = Droid.AppResources.LoiTuNgay;
                dtpTuNgay.HasError = true;
            }
            else
            {
                dtpTuNgay.HasError = false;
                dtpDenNgay.HasError = false;
                LayDuLieu();
            }
        }
        private void DtpDenNgay_DateChanged(object sender, EventArgs e)
        {
            // Mirror of the start-date check: an end before the start is flagged and skips the
            // reload.
            if (dtpDenNgay.Date.HasValue && dtpTuNgay.Date.HasValue && dtpDenNgay.Date.Value < dtpTuNgay.Date.Value)
            {
                dtpDenNgay.ErrorText = Droid.AppResources.LoiDenNgay;
                dtpDenNgay.HasError = true;
            }
            else
            {
                dtpTuNgay.HasError = false;
                dtpDenNgay.HasError = false;
                LayDuLieu();
            }
        }
        private async void BtnXem_Clicked(object sender, EventArgs e)
        {
            // var_MaDichVu is set only by a row tap, so this blocks opening details before a row
            // is chosen.
            if (PublicFunction.CheckNullValue(var_MaDichVu) == "")
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(Droid.AppResources.ChuaChonDongDuLieu, Droid.AppResources.ThongBao, "OK");
                return;
            }
            // The next page reads the dates from its static fields, so they must be set before it
            // is constructed.
            frm_QuanLyChiDinh.var_TuNgay = dtpTuNgay.Date;
            frm_QuanLyChiDinh.var_DenNgay = dtpDenNgay.Date;
            await Navigation.PushAsync(new frm_QuanLyChiDinh());
        }

        private void BtnLayDuLieu_Clicked(object sender, EventArgs e)
        {
            LayDuLieu();
        }

        private void LayDuLieu()
        {
            // A cleared date leaves the list as it is.
            if (!dtpTuNgay.Date.HasValue || !dtpDenNgay.Date.HasValue) return;
            var_MaDichVu = "";
            // Only the date parts are sent, and the end gets 23:59:59 appended so the whole end
            // day is included; single quotes in the unit code and language are doubled.
            string var_SQL = "EXECUTE GetChiDinh @DieuKien=4, @MaDV='" + ("" + PublicValue.var_MaDonVi).Replace("'", "''") + "', @NgayBD='" + dtpTuNgay.Date.Value.ToString("yyyy-MM-dd") + "',  @NgayKT='" + dtpDenNgay.Date.Value.ToString("yyyy-MM-dd") + " 23:59:59', @NgonNgu='" + ("" + PublicValue.var_NgonNgu).Replace("'", "''") + "' ";
            string var_Json = ExecuteDB.SelectSQLServer(var_SQL, null).ToString();
            // The whole list is replaced, so earlier results and any selection are dropped.
            lstSource = JsonConvert.DeserializeObject<List<ChiDinh_Model>>(var_Json);

            // Rebinding to the full list drops any active search filter even though the search
            // text stays.
            grdView.ItemsSource = lstSource;
        }
        private void GrdView_Tap(object sender, DataGridGestureEventArgs e)
        {
            try
            {
                // Any exception while reading the cell is ignored, so var_MaDichVu then keeps its
                // earlier value.
                var_DongHienTai = e.RowHandle;
                var_MaDichVu = (string)grdView.GetCellValue(var_DongHienTai, "MaDichVu");
            }
            catch { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including return from the detail page, refilling
            // DongQuangCao.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        private void CreateStyle()
        {
            // Each style uses the app's font size setting, black vertically centered text and a
            // localized header caption, and is stored in the page resources under a column key.
            Style eLabel = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = Droid.AppResources.DichVu }
                }
            };
            Resources.Add(@"colTenDichVu", eLabel);
            Style sLabelSum = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = Droid.AppResources.SoLuongVietTat }
                }
            };
            Resources.Add(@"colSoLuong", sLabelSum);
            Style sLabelSumDate = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = Droid.AppResources.ThanhTienVietTat }
                }
            };
            Resources.Add(@"colThanhTien", sLabelSumDate);
        }
    }
}
