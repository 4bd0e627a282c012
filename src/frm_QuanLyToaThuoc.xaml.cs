/*
 * Shows a list of orders for the current unit between two dates in a DevExpress grid, loaded from
 * SQL Server through a stored procedure as JSON. The list can be filtered in memory by search
 * text. Tapping a row copies its order code, customer, staff and date into static fields, which
 * the view, edit, print and delete actions read. LayDuLieu reloads the list and clears the
 * selected order code, so every action alerts until a row is tapped again. OnAppearing reloads the
 * list when var_ReLoad has been set, and the edit action copies the selection into
 * frm_RaToaThuoc's static fields before opening it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eClinic.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    public partial class frm_QuanLyToaThuoc : ContentPage
    {
        /// <summary>
        /// Row handle of the last tapped row, reused to read each cell of that row in GrdView_Tap.
        /// </summary>
        static int var_DongHienTai = 0;
        /// <summary>
        /// Selected order code; empty means no row is selected, and it is reset to empty on every
        /// LayDuLieu call.
        /// </summary>
        public static string var_MaDonHang = "";
        public static string var_MaKH = "";
        public static string var_TenKH = "";
        public static string var_MaNV = "";
        public static string var_TenNV = "";
        /// <summary>
        /// Public and static, so it can be set from outside this class; the next OnAppearing
        /// reloads the list and then resets it to false.
        /// </summary>
        public static bool var_ReLoad = false;
        /// <summary>
        /// Full result of the last load; the search filter always works over this list, not over
        /// the grid's current items.
        /// </summary>
        List<DonHang_Model> lstSource;
        public static DateTime var_NgayDonHang;

		public frm_QuanLyToaThuoc()
        {
            InitializeComponent();

            Title = AppResources.QuanLyToa;

            //Tạo style cho grid
            CreateStyle();

            //Gán dữ liệu
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;
            dtpTuNgay.LabelText = AppResources.TuNgay;
            dtpDenNgay.LabelText = AppResources.DenNgay;
            btnIn.Text = AppResources.In;
            btnXoa.Text = AppResources.Xoa;
            btnChinh.Text = AppResources.Chinh;

            //Thêm chức năng vào toolbar
            ToolbarItem var_XemChiTiet = new ToolbarItem
            {
                Text = "Xem chi tiết",
                IconImageSource = "XemChiTiet_48x.png",
            };
            this.ToolbarItems.Add(var_XemChiTiet);
            var_XemChiTiet.Clicked += BtnXem_Clicked;

            ToolbarItem var_LayDuLieu = new ToolbarItem
            {
                Text = "Lấy dữ liệu",
                IconImageSource = "LayDuLieu_48x.png",
            };
            this.ToolbarItems.Add(var_LayDuLieu);
            var_LayDuLieu.Clicked += BtnLayDuLieu_Clicked;

            //Bắt sự kiện grid
            grdView.Tap += GrdView_Tap;

            //Định dạng ngày tháng
            dtpTuNgay.MinDate = DateTime.Now.AddMonths(-3);
            dtpTuNgay.MaxDate = DateTime.Now.AddMonths(1);
            dtpTuNgay.Date = DateTime.Now.Date;
            // Handlers are attached only after the initial dates are set, so the single initial
            // load is the explicit call below.
            dtpTuNgay.DateChanged += DtpTuNgay_DateChanged;

            dtpDenNgay.MinDate = DateTime.Now.AddMonths(-3);
            dtpDenNgay.MaxDate = DateTime.Now.AddMonths(1);
            // 23.9999 hours is about 23:59:59.6, so the end picker starts at the end of today.
            dtpDenNgay.Date = DateTime.Now.Date.AddHours(23.9999);
            dtpDenNgay.DateChanged += DtpDenNgay_DateChanged;

            // Runs after both pickers have dates, because LayDuLieu returns early while either
            // date is empty.
            LayDuLieu();

            //Bắt sự kiện searchbar
            sbrTimKiem.TextChanged += (sender, e) =>
            {
                // Null text becomes empty, and the upper-casing here and on each field makes the
                // match case-insensitive.
                string var_strTimKiem = (sbrTimKiem.Text ?? "").ToUpper();

                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    // Blank or whitespace-only text shows the whole loaded list again.
                    grdView.ItemsSource = lstSource;
                }
                else
                {
                    // A row matches when its customer name, diagnosis text or goods text contains
                    // the search text, e.g. "para" matches a row whose goods text contains
                    // "PARACETAMOL".
                    grdView.ItemsSource = lstSource.Where(x => x.TenKH.ToUpper().Contains(var_strTimKiem) ||
                                                                x.ThongTinChanDoan.ToUpper().Contains(var_strTimKiem) ||
                                                                x.ThongTinHangHoa.ToUpper().Contains(var_strTimKiem));
                }
            };
        }

        private async void BtnXem_Clicked(object sender, EventArgs e)
        {
            // Empty here means no row has been tapped since the last load.
            if (PublicFunction.CheckNullValue(var_MaDonHang) == "")
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
            }
            else
            {
                await Navigation.PushAsync(new frm_XemToaThuoc(var_MaDonHang));
            }
        }

        private void BtnLayDuLieu_Clicked(object sender, EventArgs e)
        {
            LayDuLieu();
        }

        private void DtpTuNgay_DateChanged(object sender, EventArgs e)
        {
            // An inverted range only marks the picker in error and skips the load, so the previous
            // list stays on screen.
            if (dtpTuNgay.Date > dtpDenNgay.Date)
            {
                dtpTuNgay.ErrorText = AppResources.LoiTuNgay;
                dtpTuNgay.HasError = true;
            }
            else
            {
                // Both error flags are cleared, because a valid range also settles any error left
                // on the other picker.
                dtpTuNgay.HasError = false;
                dtpDenNgay.HasError = false;
                LayDuLieu();
            }
        }

        private void DtpDenNgay_DateChanged(object sender, EventArgs e)
        {
            if (dtpDenNgay.Date < dtpTuNgay.Date)
            {
                dtpDenNgay.ErrorText = AppResources.LoiDenNgay;
                dtpDenNgay.HasError = true;
            }
            else
            {
                dtpTuNgay.HasError = false;
                dtpDenNgay.HasError = false;
                LayDuLieu();
            }
        }

        private async void btnChinh_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PublicFunction.CheckNullValue(var_MaDonHang) == "")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
                }
                else
                {
                    // frm_RaToaThuoc reads these static fields, so they must be set before the
                    // page is constructed and pushed.
                    frm_RaToaThuoc.var_MaDonHang = var_MaDonHang;
                    frm_RaToaThuoc.var_NgayDonHang = var_NgayDonHang;
                    frm_RaToaThuoc.var_MaKH = var_MaKH;
                    frm_RaToaThuoc.var_TenKH = var_TenKH;
                    frm_RaToaThuoc.var_MaNV = var_MaNV;
                    frm_RaToaThuoc.var_TenNV = var_TenNV;
                    await Navigation.PushAsync(new frm_RaToaThuoc(1));
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening the edit page is shown with the full exception text.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.Loi + ": " + ex.ToString(), AppResources.Loi, "OK");
            }
        }

        private async void btnXoa_Clicked(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(var_MaDonHang) == "")
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
            }
            else
            {
                // The confirm prompt names the selected customer, and nothing is deleted unless
                // the user agrees.
                var result = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(AppResources.BanMuonXoaDuLieuDangChon + ": " + var_TenKH + "?", AppResources.XacNhan, AppResources.DongY, AppResources.Huy);
                if (result)
                {
                    //Nếu đồng ý xoá thì thực hiện lệnh xoá
                        string strSQL = "EXECUTE GetDonHang @DieuKien=3, @MaDonHang='" + SqlText(var_MaDonHang) + "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) + "'";
                    ExecuteDB.ExecuteSQLServer(strSQL);
                    Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.XuLyThanhCong, AppResources.ThongBao, "OK");
                    // Reloading also clears the selected order code, so the deleted row can't be
                    // acted on again.
                    LayDuLieu();
                }
            }
        }

        private async void btnIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PublicFunction.CheckNullValue(var_MaDonHang) == "")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
                }
                else
                {
                    await Navigation.PushAsync(new frm_InToaThuoc(var_MaDonHang));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Loads orders for the picked range into lstSource and the grid, and clears the current
        /// selection.
        /// </summary>
        private void LayDuLieu()
        {
            // A cleared date leaves the list as it is.
            if (!dtpTuNgay.Date.HasValue || !dtpDenNgay.Date.HasValue) return;
            // After a reload the old selection may no longer be in the list, so all actions
            // require a new tap.
            var_MaDonHang = "";

            // Start date is sent as a bare date (midnight) and end date as 23:59:59 of its day, so
            // the query covers from the start of the first day to the end of the last day.
            string strSQL = "EXECUTE GetDonHang @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @NgayBD='" + dtpTuNgay.Date.Value.ToString("yyyy-MM-dd") + "',  @NgayKT='" + dtpDenNgay.Date.Value.ToString("yyyy-MM-dd") + " 23:59:59', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "' ";
            string strJSON = ExecuteDB.SelectSQLServer(strSQL).ToString();
            // The procedure result is JSON text, deserialized straight into the order model list.
            lstSource = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DonHang_Model>>(strJSON);
            grdView.ItemsSource = lstSource;
        }

        /// <summary>
        /// Turns a value into text for a quoted SQL literal: null becomes empty and each single
        /// quote is doubled, so a'b becomes a''b.
        /// </summary>
        private static string SqlText(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }

        private void GrdView_Tap(object sender, DevExpress.XamarinForms.DataGrid.DataGridGestureEventArgs e)
        {
            try
            {
                //Lấy dòng
                var_DongHienTai = e.RowHandle;
                //Lấy thông tin đơn hàng
                var_MaDonHang = (string)grdView.GetCellValue(var_DongHienTai, "MaDonHang");
                var_MaKH = (string)grdView.GetCellValue(var_DongHienTai, "MaKH");
                var_TenKH = (string)grdView.GetCellValue(var_DongHienTai, "TenKH");
                var_MaNV = (string)grdView.GetCellValue(var_DongHienTai, "MaNV");
                var_TenNV = (string)grdView.GetCellValue(var_DongHienTai, "TenNV");
                var_NgayDonHang = Convert.ToDateTime(grdView.GetCellValue(var_DongHienTai, "NgayDonHang"));
                //Kiểm tra ngày chứng từ để được phép chỉnh hoặc xoá
                if (PublicFunction.KiemTraNgayChungTu(Convert.ToDateTime(grdView.GetCellValue(var_DongHienTai, "NgayDonHang"))))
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

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (var_ReLoad)
            {
                // The grid source is cleared before reloading.
                grdView.ItemsSource = null;
                LayDuLieu();
                var_ReLoad = false;
            }
            // An ad is loaded into DongQuangCao each time the page appears, whether or not the
            // list was reloaded.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        /// <summary>
        /// Builds three Label styles for the grid column headers, each with black, vertically
        /// centred text and its own resource title.
        /// </summary>
        private void CreateStyle()
        {
            #region columnTienSuKhamBenh
            Style styleTenKH = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        // Size scales with the app font unit and is rounded to a whole number,
                        // e.g. a unit of 1.5 gives 27.
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)
                    },
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    },
                    new Setter
                    {
                         Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter
                    {
                        Property = Label.TextProperty,
                        Value=AppResources.KhachHang,
                    }
                }
            };

            // Added to the page's Resources under this key; the other two styles follow the same
            // pattern.
            Resources.Add("colThongTinKhachHang", styleTenKH);
            #endregion

            #region columnCD

            // Same settings as the customer style, with the diagnosis title.
            Style styleThongTinChanDoan = new Style(typeof(Label))
            {
                Setters =
            {
                    new Setter
                    {
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)
                    },
                    new Setter
                {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    },
                    new Setter
                    {
                         Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter
                    {
                        Property = Label.TextProperty,
                        Value=AppResources.ChanDoan,
                    }
                }
            };

            Resources.Add("colThongTinChanDoan", styleThongTinChanDoan);
            #endregion

            #region columnDV
            // Same settings again, with the medicines and supplies title.
            Style styleThongTinHangHoa = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)
                    },
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    },
                    new Setter
                    {
                         Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter
                    {
                        Property = Label.TextProperty,
                        Value=AppResources.ThuocVaVatTu,
                    }
                }
            };

            Resources.Add("colThongTinHangHoa", styleThongTinHangHoa);
            #endregion
        }
    }
}
