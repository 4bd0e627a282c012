/*
 * Lists income and expense records for a date range in a data grid and lets the user view, edit,
 * delete or print the tapped record. The constructor sets up the toolbar and date pickers, then
 * runs LayDuLieu, which calls the GetThuChi procedure and loads the JSON result into lstSource.
 * Tapping a row copies its key fields into static fields, and every action handler reads those
 * fields. Because they are static, other pages can preset the date range or ask for a reload
 * before this page is built or shown.
 */
using DevExpress.XamarinForms.DataGrid;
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
    public partial class frm_QuanLyThuChi : ContentPage
    {
        /// <summary>
        /// Full result of the last load; the search box filters this list in memory without
        /// querying again.
        /// </summary>
        private List<ThuChi_Model> lstSource;
        private List<ThuChi_Model> lstSource_Filter;
        /// <summary>
        /// Row handle of the last tapped row.
        /// </summary>
        private static int var_DongHienTai = 0;
        /// <summary>
        /// Document number of the selected row; an empty string means nothing is selected. Being
        /// static, it survives after the page closes.
        /// </summary>
        public static string var_SoChungTu = "";
        public static string var_MaKH = "";
        public static string var_TenKH = "";
        public static string var_MaLoaiChungTu = "";

        public static DateTime var_NgayChungTu;

        /// <summary>
        /// Optional start and end dates set before the page is built; the constructor uses each one
        /// once and then resets it to null.
        /// </summary>
        public static DateTime? var_TuNgay = null;
        public static DateTime? var_DenNgay = null;

        /// <summary>
        /// When set, the next OnAppearing reloads the grid and clears the flag.
        /// </summary>
        public static bool var_ReLoad = false;

        public frm_QuanLyThuChi()
        {
            InitializeComponent();

            Title = AppResources.ThuChi;

            CreateStyle();
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;

            var item = new ToolbarItem();
            item.Text = "Xem chi tiết";
            item.IconImageSource = "XemChiTiet_48x.png";
            ToolbarItems.Add(item);
            item.Clicked += BtnXem_Clicked;

            item = new ToolbarItem();
            item.Text = "Lấy dữ liệu";
            item.IconImageSource = "LayDuLieu_48x.png";
            ToolbarItems.Add(item);
            item.Clicked += BtnLayDuLieu_Clicked;

            grdView.Tap += GrdView_Tap;

            // The pickers allow dates from three months back to one month ahead of today.
            this.dtpTuNgay.MinDate = DateTime.Now.AddMonths(-3);
            this.dtpTuNgay.MaxDate = DateTime.Now.AddMonths(1);
            if (var_TuNgay != null)
            {
                this.dtpTuNgay.Date = var_TuNgay;
                var_TuNgay = null;
            }
            else
            {
                this.dtpTuNgay.Date = DateTime.Now;
            }
            // The handler is attached after the first Date is set, so that setting it does not run
            // a load before the explicit LayDuLieu call below.
            this.dtpTuNgay.DateChanged += DtpTuNgay_DateChanged;

            this.dtpDenNgay.MinDate = DateTime.Now.AddMonths(-3);
            this.dtpDenNgay.MaxDate = DateTime.Now.AddMonths(1);
            if (var_DenNgay != null)
            {
                this.dtpDenNgay.Date = var_DenNgay;
                var_DenNgay = null;
            }
            else
            {
                // 0.9999 hours is about 59 min 59.6 s, so the default end is just before midnight
                // today.
                this.dtpDenNgay.Date = DateTime.Now.Date.AddHours(23.9999);
            }
            this.dtpDenNgay.DateChanged += DtpDenNgay_DateChanged;

            LayDuLieu();

            this.sbrTimKiem.TextChanged += (sender, e) =>
            {
                // Upper-casing both sides makes the match case-insensitive; a null field counts as
                // empty.
                string var_strTimKiem = (this.sbrTimKiem.Text ?? "").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    grdView.ItemsSource = lstSource;
                }
                else
                {
                    grdView.ItemsSource = lstSource.Where(x => 
                                            (x.MaLoaiChungTu ?? "").ToUpper().Contains(var_strTimKiem) ||
                                            (x.Group ?? "").ToUpper().Contains(var_strTimKiem) ||
                                            (x.TenLoaiThuChi ?? "").ToUpper().Contains(var_strTimKiem) ||
                                            (x.GhiChu ?? "").ToUpper().Contains(var_strTimKiem));
                }
            };
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Hara
        /// becomes O''Hara. A null value gives an empty string.
        /// </summary>
        private static string SqlText(object var_GiaTri)
        {
            return Convert.ToString(var_GiaTri).Replace("'", "''");
        }

        private async void BtnXem_Clicked(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(var_SoChungTu) == "")
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao);
                return;
            }

            // The view page gets the document number through its constructor.
            await Navigation.PushAsync(new frm_XemThuChi(var_SoChungTu));
        }

        private async void btnChinh_Clicked(object sender, EventArgs e)
        {
            try
            {
                if(PublicFunction.CheckNullValue(var_SoChungTu) == "")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao);
                    return;
                }

                // The edit page reads the document number from its own static field, so it is set
                // before the page is pushed.
                frm_ThuChi.var_SoChungTu = var_SoChungTu;
                await Navigation.PushAsync(new frm_ThuChi(1));
            }
            catch (Exception ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.Loi + ": " + ex.ToString(), AppResources.Loi);
            }
        }

        private async void btnXoa_Clicked(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(var_SoChungTu) == "")
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao);
                return;
            }

            // The prompt names the selected customer, taken from the tapped row.
            bool var_Confirm = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(AppResources.BanMuonXoaDuLieuDangChon + ": " + var_TenKH + "?", AppResources.XacNhan, AppResources.DongY, AppResources.Huy);

            if (var_Confirm)
            {
                // @DieuKien=3 with the document number and the login account; the rows are then
                // reloaded below.
                string var_strSQL = @"EXECUTE GetThuChi @DieuKien=3, @MaDonHang='" + SqlText(var_SoChungTu) + "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) + "'";
                string var_Loi = ExecuteDB.ExecuteSQLServer(var_strSQL);

                // An empty return string is read as success; any other text is shown as the error.
                Acr.UserDialogs.UserDialogs.Instance.Alert(var_Loi == "" ? AppResources.XuLyThanhCong : var_Loi, AppResources.ThongBao);
                LayDuLieu();
            }
        }

        private async void btnIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Unlike the other actions, printing shows no message when no row is selected.
                if (var_SoChungTu != "")
                {
                    await Navigation.PushAsync(new frm_InThuChi(var_SoChungTu, var_MaLoaiChungTu));
                }
            }
            catch (Exception ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.Loi + ": " + ex.ToString(), AppResources.Loi);
            }
        }

        void DtpTuNgay_DateChanged(System.Object sender, System.EventArgs e)
        {
            // A start date later than now is flagged and nothing reloads until it is corrected.
            if (this.dtpTuNgay.Date > DateTime.Now)
            {
                this.dtpTuNgay.ErrorText = AppResources.LoiNgayHienTai;
                this.dtpTuNgay.HasError = true;
            }
            else
            {
                this.dtpTuNgay.HasError = false;
                // If the picker was cleared, the last known date is kept.
                var_NgayChungTu = this.dtpTuNgay.Date ?? var_NgayChungTu;
                LayDuLieu();
            }
        }

        void DtpDenNgay_DateChanged(System.Object sender, System.EventArgs e)
        {
            // An end date before the start date is flagged and no reload is done.
            if (this.dtpDenNgay.Date < this.dtpTuNgay.Date)
            {
                this.dtpDenNgay.ErrorText = AppResources.LoiDenNgay;
                this.dtpDenNgay.HasError = true;
            }
            else
            {
                // Both error flags are cleared once the range is in order.
                this.dtpTuNgay.HasError = false;
                this.dtpDenNgay.HasError = false;

                LayDuLieu();
            }
        }

        private void BtnLayDuLieu_Clicked(object sender, EventArgs e)
        {
            LayDuLieu();
        }

        void LayDuLieu()
        {
            // A cleared date leaves the list as it is.
            if (!dtpTuNgay.Date.HasValue || !dtpDenNgay.Date.HasValue) return;
            // The old row may be gone from the new list, so the selection is cleared.
            var_SoChungTu = "";
            // @DieuKien=0 lists records for the user's unit. The end day D is sent as "D 23:59:59"
            // so the whole last day is included.
            string var_strSQL = @"EXECUTE GetThuChi @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', "
                         + " @NgayBD = '" + this.dtpTuNgay.Date.Value.ToString("yyyy-MM-dd") + "', "
                         + " @NgayKT='" + this.dtpDenNgay.Date.Value.ToString("yyyy-MM-dd") + " 23:59:59', "
                         + " @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            // The query result is turned into text and read as a JSON array of ThuChi_Model.
            string JsonResult = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstSource = JsonConvert.DeserializeObject<List<ThuChi_Model>>(JsonResult);
            // Setting ItemsSource shows the full list, and any text already in the search box is
            // not applied again until it changes.
            grdView.ItemsSource = lstSource;
        }

        void GrdView_Tap(object sender, DataGridGestureEventArgs e)
        {
            try
            {
                // Every cell below is read by field name from the tapped row handle; a failed cast
                // lands in the catch block.
                var_DongHienTai = e.RowHandle;
                var_SoChungTu = (string)grdView.GetCellValue(var_DongHienTai, "SoChungTu");
                var_NgayChungTu = (DateTime)grdView.GetCellValue(var_DongHienTai, "NgayChungTu");
                var_MaLoaiChungTu = (string)grdView.GetCellValue(var_DongHienTai, "MaLoaiChungTu");

                var_MaKH = (string)grdView.GetCellValue(var_DongHienTai, "MaKH");
                var_TenKH = (string)grdView.GetCellValue(var_DongHienTai, "TenKH");

                // Editing and deleting are allowed only when KiemTraNgayChungTu accepts the row's
                // document date; otherwise both buttons are disabled.
                if (PublicFunction.KiemTraNgayChungTu(Convert.ToDateTime(grdView.GetCellValue(var_DongHienTai, "NgayChungTu"))))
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
                // A row read only in part is not taken as the selection.
                var_SoChungTu = "";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (var_ReLoad)
            {
                // The grid is emptied before the query so the old rows are not shown while it
                // runs.
                grdView.ItemsSource = null;
                LayDuLieu();
                var_ReLoad = false;
            }

            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        /// <summary>
        /// Builds five Label styles that differ only in their text and adds them to the page
        /// resources under the keys the page uses. Font size is var_FontSizeUnit × 16 rounded to an
        /// integer, e.g. 1.25 gives 20. Resources.Add rejects a key that is already present, so
        /// this runs once, from the constructor.
        /// </summary>
        void CreateStyle()
        {
            Style labelStyle;

            labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16) });
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            labelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = AppResources.KhachHang });
            this.Resources.Add("colThongTinKhachHang", labelStyle);

            labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16) });
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            labelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = AppResources.SoChungTu });
            this.Resources.Add("colSoChungTu", labelStyle);

            labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16) });
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            labelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = AppResources.GhiChu });
            this.Resources.Add("colGhiChu", labelStyle);

            labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16) });
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            labelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = AppResources.LoaiThuChi });
            this.Resources.Add("colTenLoaiThuChi", labelStyle);

            labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16) });
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            labelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = AppResources.ThanhTienVietTat });
            this.Resources.Add("colSoTien", labelStyle);
        }
    }
}
