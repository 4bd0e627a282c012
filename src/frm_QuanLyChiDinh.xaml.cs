/*
 * Lists orders for a date range and lets the user search, view, edit, print or delete the one they
 * tap. The constructor sets up the toolbar, the date pickers and the search box, then loads the
 * list through LayDuLieu. LayDuLieu runs a stored procedure and turns its JSON result into
 * lstSource, which the grid and the search filter both read. A tap on a row copies that row's
 * fields into public static fields, and the view, edit, print and delete handlers read the
 * selection from there. The static fields also let other pages pass in a date range or ask for a
 * reload.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.Editors;
using FFImageLoading.Forms;
using Plugin.Geolocator;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_QuanLyChiDinh : ContentPage
    {
        /// <summary>
        /// Full result of the last load; the search filter narrows this list without reloading it.
        /// </summary>
        private List<ChiDinh_Model> lstSource;
        public static DateTime var_NgayChiDinh;
        /// <summary>
        /// Optional start and end dates read by the next constructor and then cleared, so a preset
        /// range applies to one page instance only.
        /// </summary>
        public static DateTime? var_TuNgay;
        public static DateTime? var_DenNgay;

        private static int var_DongHienTai = 0;
        public static string var_MaChiDinh = "";
        public static string var_MaKH = "";
        public static string var_TenKH = "";
        public static string var_MaNV = "";
        public static string var_TenNV = "";
        /// <summary>
        /// Public so other code can request a reload; OnAppearing acts on it once and then clears
        /// it.
        /// </summary>
        public static bool var_ReLoad = false;

        public frm_QuanLyChiDinh()
        {
            InitializeComponent();
            this.Title = eClinic.Droid.AppResources.QuanLyChiDinh;

            CreateStyle();

            // Các thuộc tính sử dụng đa ngôn ngữ
            sbrTimKiem.Placeholder = eClinic.Droid.AppResources.NhapThongTinCanTim;
            dtpTuNgay.LabelText = eClinic.Droid.AppResources.TuNgay;
            dtpDenNgay.LabelText = eClinic.Droid.AppResources.DenNgay;
            btnIn.Text = eClinic.Droid.AppResources.In;
            btnXoa.Text = eClinic.Droid.AppResources.Xoa;
            btnChinh.Text = eClinic.Droid.AppResources.Chinh;

            //Các sự kiện của Form
            ToolbarItem itemView = new ToolbarItem
            {
                Text = "Xem chi tiết",
                IconImageSource = "XemChiTiet_48x.png"
            };
            this.ToolbarItems.Add(itemView);
            itemView.Clicked += BtnXem_Clicked;

            ToolbarItem btnGetData = new ToolbarItem
            {
                Text = "Lấy dữ liệu",
                IconImageSource = "LayDuLieu_48x.png"
            };
            this.ToolbarItems.Add(btnGetData);
            btnGetData.Clicked += BtnLayDuLieu_Clicked;
            grdView.Tap += GrdView_Tap;

            // Both pickers allow dates from three months before now to one month after now.
            dtpTuNgay.MinDate = DateTime.Now.AddMonths(-3);
            dtpTuNgay.MaxDate = DateTime.Now.AddMonths(1);
            dtpTuNgay.Date = var_TuNgay ?? DateTime.Now.Date;
            dtpTuNgay.DateChanged += DtpTuNgay_DateChanged;

            dtpDenNgay.MinDate = DateTime.Now.AddMonths(-3);
            dtpDenNgay.MaxDate = DateTime.Now.AddMonths(1);
            // 23.9999 hours is about 23:59:59.6, so the default end covers nearly all of today.
            dtpDenNgay.Date = var_DenNgay ?? DateTime.Now.Date.AddHours(23.9999);
            // Clearing both presets here keeps a later instance from reusing an old range.
            var_TuNgay = var_DenNgay = null;
            dtpDenNgay.DateChanged += DtpDenNgay_DateChanged;

            LayDuLieu();
            // Matching is case-insensitive because both sides are upper-cased; for example, typing
            // "an" searches for "AN" in the customer, diagnosis and service text. Blank or
            // whitespace-only text shows the full list again.
            sbrTimKiem.TextChanged += (sender, e) =>
            {
                string var_strTimKiem = (sbrTimKiem.Text ?? "").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                    grdView.ItemsSource = lstSource;
                else
                    grdView.ItemsSource = lstSource.Where(x => x.ThongTinKhachHang.ToUpper().Contains(var_strTimKiem)
                    || x.ThongTinChanDoan.ToUpper().Contains(var_strTimKiem) || x.ThongTinDichVu.ToUpper().Contains(var_strTimKiem));
            };
        }

        /// <summary>
        /// Opens the detail page for the selected order, or warns when no row has been picked since
        /// the last load.
        /// </summary>
        private async void BtnXem_Clicked(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(var_MaChiDinh) == "")
            {
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonDongDuLieu, eClinic.Droid.AppResources.ThongBao, "OK");
                return;
            }
            await Navigation.PushAsync(new frm_XemChiDinh(var_MaChiDinh));
        }

        private void DtpTuNgay_DateChanged(object sender, EventArgs e)
        {
            // These locals shadow the static fields of the same name, so the static presets are
            // not changed here.
            DateTime? var_TuNgay = dtpTuNgay.Date;
            DateTime? var_DenNgay = dtpDenNgay.Date;
            // A start date later than the end date marks only the start picker as in error and
            // skips the reload. A valid range clears errors on both pickers.
            if (var_TuNgay != null && var_DenNgay != null && var_TuNgay > var_DenNgay)
            {
                dtpTuNgay.ErrorText = eClinic.Droid.AppResources.LoiTuNgay;
                dtpTuNgay.HasError = true;
                return;
            }
            dtpTuNgay.HasError = false;
            dtpDenNgay.HasError = false;
            LayDuLieu();
        }

        private void DtpDenNgay_DateChanged(object sender, EventArgs e)
        {
            // The local names are reversed here: var_TuNgay holds the end date and var_DenNgay
            // holds the start date. The check is therefore "end earlier than start".
            DateTime? var_TuNgay = dtpDenNgay.Date;
            DateTime? var_DenNgay = dtpTuNgay.Date;
            if (var_TuNgay != null && var_DenNgay != null && var_TuNgay < var_DenNgay)
            {
                dtpDenNgay.ErrorText = eClinic.Droid.AppResources.LoiDenNgay;
                dtpDenNgay.HasError = true;
                return;
            }
            dtpTuNgay.HasError = false;
            dtpDenNgay.HasError = false;
            LayDuLieu();
        }

        /// <summary>
        /// Passes the selected row to the editing page through its static fields. They must be
        /// assigned before the page is constructed with argument 1.
        /// </summary>
        private async void btnChinh_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PublicFunction.CheckNullValue(var_MaChiDinh) == "")
                {
                    UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonDongDuLieu, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }

                frm_ChiDinhCanLamSang.var_MaChiDinh = var_MaChiDinh;
                frm_ChiDinhCanLamSang.var_MaKH = var_MaKH;
                frm_ChiDinhCanLamSang.var_TenKH = var_TenKH;
                frm_ChiDinhCanLamSang.var_MaNV = var_MaNV;
                frm_ChiDinhCanLamSang.var_TenNV = var_TenNV;
                frm_ChiDinhCanLamSang.var_NgayChiDinh = var_NgayChiDinh;
                await Navigation.PushAsync(new frm_ChiDinhCanLamSang(1));
            }
            catch (Exception ex)
            {
                // Any failure, including one during navigation, is shown to the user as the full
                // exception text.
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }

        private async void btnXoa_Clicked(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(var_MaChiDinh) == "")
            {
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonDongDuLieu, eClinic.Droid.AppResources.ThongBao, "OK");
                return;
            }
            bool answer = await UserDialogs.Instance.ConfirmAsync(eClinic.Droid.AppResources.BanMuonXoaDuLieuDangChon + ": " + var_TenKH + "?", eClinic.Droid.AppResources.XacNhan, eClinic.Droid.AppResources.DongY, eClinic.Droid.AppResources.Huy);
            if (answer == true)
            {
                var strSQL = "EXECUTE GetChiDinh @DieuKien=3, @MaChiDinh='" + SqlText(var_MaChiDinh) + "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) + "'";
                ExecuteDB.ExecuteSQLServer(strSQL);
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.XuLyThanhCong, eClinic.Droid.AppResources.ThongBao, "OK");
                LayDuLieu();
            }
        }

        /// <summary>
        /// Opens the print page for the selected order. If nothing is selected it does nothing, and
        /// any exception is ignored without a message.
        /// </summary>
        private async void btnIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (var_MaChiDinh != "")
                {
                    await Navigation.PushAsync(new frm_InChiDinh(var_MaChiDinh));
                }
            }
            catch (Exception) { }
        }

        private void BtnLayDuLieu_Clicked(object sender, EventArgs e)
        {
            LayDuLieu();
        }

        private void LayDuLieu()
        {
            // A cleared date leaves the list as it is.
            if (!dtpTuNgay.Date.HasValue || !dtpDenNgay.Date.HasValue) return;
            // Each load clears the selection, so view, edit and delete ask for a new tap until a
            // row is chosen again.
            var_MaChiDinh = "";
            // The start date is sent as a date only, so it counts from midnight. The end date
            // is sent as 23:59:59 of its day, so orders placed later that same day are included.
            // Both dates use an invariant yyyy-MM-dd layout rather than the display format.
            var strSQL = "EXECUTE GetChiDinh @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @NgayBD='" + (dtpTuNgay.Date.Value.ToString("yyyy-MM-dd")) + "',  @NgayKT='" + (dtpDenNgay.Date.Value.ToString("yyyy-MM-dd") + " 23:59:59") + "', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "' ";
            string strValue = ExecuteDB.SelectSQLServer(strSQL).ToString();
            lstSource = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ChiDinh_Model>>(strValue);
            grdView.ItemsSource = lstSource;
        }

        /// <summary>
        /// Turns any value into text for a quoted SQL literal by doubling each single quote; for
        /// example, a'b becomes a''b. A null value gives an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Copies the tapped row's code, customer, staff and order date into the static fields that
        /// the other handlers and the editing page read. The grid row handle is kept in
        /// var_DongHienTai.
        /// </summary>
        private void GrdView_Tap(object sender, DevExpress.XamarinForms.DataGrid.DataGridGestureEventArgs e)
        {
            try
            {
                var_DongHienTai = e.RowHandle;
                var_MaChiDinh = (string)grdView.GetCellValue(var_DongHienTai, "MaChiDinh");
                var_MaKH = (string)grdView.GetCellValue(var_DongHienTai, "MaKH");
                var_TenKH = (string)grdView.GetCellValue(var_DongHienTai, "TenKH");
                var_MaNV = (string)grdView.GetCellValue(var_DongHienTai, "MaNV");
                var_TenNV = (string)grdView.GetCellValue(var_DongHienTai, "TenNV");
                var_NgayChiDinh = Convert.ToDateTime(grdView.GetCellValue(var_DongHienTai, "NgayChiDinh"));
                // Edit and delete are enabled only when PublicFunction.KiemTraNgayChungTu accepts
                // the row's order date; printing and viewing are not gated.
                if (PublicFunction.KiemTraNgayChungTu(Convert.ToDateTime(grdView.GetCellValue(var_DongHienTai, "NgayChiDinh"))) == true)
                {
                    btnChinh.IsEnabled = true;
                    btnXoa.IsEnabled = true;
                }
                else
                {
                    btnChinh.IsEnabled = false;
                    btnXoa.IsEnabled = false;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reloads when var_ReLoad was set while the page was hidden. The grid is emptied first,
        /// then var_ReLoad is cleared so the reload runs once. The ad banner is refreshed on every
        /// appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (var_ReLoad)
            {
                grdView.ItemsSource = null;
                LayDuLieu();
                var_ReLoad = false;
            }
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        /// <summary>
        /// Builds three label styles that differ only in the text they set. Their font size is
        /// var_FontSizeUnit times 16, rounded by Convert.ToInt32; for example, a unit of 1.1 gives
        /// 17.6, which becomes 18.
        /// </summary>
        private void CreateStyle()
        {
            // Thông tin khách hàng
            Style styleColumnKhachHang = new Style(typeof(Label))
            {
                Setters = {
                        new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16d)},
                        new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                        new Setter { Property = Label.VerticalTextAlignmentProperty,Value=TextAlignment.Center},
                        new Setter{ Property = Label.TextProperty, Value=eClinic.Droid.AppResources.KhachHang}
                    }
            };
            // ResourceDictionary.Add throws on a key that already exists, so these styles are
            // added once, from the constructor.
            this.Resources.Add("colThongTinKhachHang", styleColumnKhachHang);

            // Thông tin Chẩn đoán
            Style styleColumnChanDoan = new Style(typeof(Label))
            {
                Setters = {
                        new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16d)},
                        new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                        new Setter { Property = Label.VerticalTextAlignmentProperty,Value=TextAlignment.Center},
                        new Setter{ Property = Label.TextProperty, Value=eClinic.Droid.AppResources.ChanDoan}
                    }
            };
            this.Resources.Add("colThongTinChanDoan", styleColumnChanDoan);

            // Thông tin Dịch Vụ
            Style styleColumDichVu = new Style(typeof(Label))
            {
                Setters = {
                        new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16d)},
                        new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                        new Setter { Property = Label.VerticalTextAlignmentProperty,Value=TextAlignment.Center},
                        new Setter{ Property = Label.TextProperty, Value=eClinic.Droid.AppResources.DichVu}
                    }
            };
            this.Resources.Add("colThongTinDichVu", styleColumDichVu);
        }
    }
}
