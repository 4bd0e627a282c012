/*
 * Screen for creating or editing a clinical test order, made of services and diagnoses for one
 * customer and one staff member. The constructor picks the mode from pDieuKien (1 edits, any other
 * value creates), resets or keeps the shared static fields, then calls LayDuLieu to load the
 * diagnoses (edit mode only) and the services through stored procedures that return JSON. Picker
 * pages fill the static customer, staff and diagnosis fields, and OnAppearing copies them into the
 * editors each time the page shows. Saving checks the input, serializes the chosen services and
 * diagnoses to JSON, runs GetChiDinh and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using DevExpress.XamarinForms.DataGrid;
using Newtonsoft.Json;

using Acr.UserDialogs;
namespace eClinic
{
    public partial class frm_ChiDinhCanLamSang : ContentPage
    {
        #region Khai bao bien
        private static int var_DongHienTaiChanDoan = 0;
        /// <summary>
        /// Row handle of the last tapped service row; GrdView_Tap writes it and
        /// GrdViewDichVu_TapConfirmed toggles the Chon cell on that row.
        /// </summary>
        private static int var_DongHienTaiDichVu = 0;
        /// <summary>
        /// Mode flag: 1 means editing an existing order and anything else means a new one;
        /// LayDuLieu and btnLuu_Clicked both branch on it.
        /// </summary>
        private static int var_DieuKien = 0;
        /// <summary>
        /// In edit mode the constructor does not reset var_MaChiDinh, so the caller must set it
        /// before constructing the page.
        /// </summary>
        public static string var_MaChiDinh = ""; public static string var_strSQL = ""; public static string strJSON = "";
        /// <summary>
        /// These fields are static so picker pages can write to them, and they outlive a page
        /// instance, which is why new mode clears them.
        /// </summary>
        public static List<ChanDoan_Model> lstChanDoan;
        public static List<DichVu_Model> lstDichVu;
        public static string var_MaKH = "", var_TenKH = "", var_MaNV = "", var_TenNV = "";
        public static DateTime var_NgayChiDinh;
        #endregion

        public frm_ChiDinhCanLamSang(int pDieuKien = 0)
        {
            InitializeComponent();

            this.Title = eClinic.Droid.AppResources.ChiDinhCLS;
            sbrTimKiemDichVu.Placeholder = eClinic.Droid.AppResources.NhapThongTinCanTim;

            CreateStyle();
            ToolbarItem toolbarItemNgay = new ToolbarItem();
            this.ToolbarItems.Add(toolbarItemNgay);
            // The search is case-insensitive because both sides are upper-cased, and it matches
            // the service name or the group code; blank or whitespace text shows the full list
            // again.
            sbrTimKiemDichVu.TextChanged += (sender, e) =>
            {
                string var_strTimKiem = (sbrTimKiemDichVu.Text??"").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                    grdViewDichVu.ItemsSource = lstDichVu;
                else
                {
                    // The filtered view holds the same DichVu_Model objects as lstDichVu, so ticks
                    // made while a filter is on are still seen when saving.
                    grdViewDichVu.ItemsSource = lstDichVu.Where(x => x.TenDichVu.ToUpper().Contains(var_strTimKiem)
                        || x.MaNhomDichVu.ToUpper().Contains(var_strTimKiem));
                }
            };
            // The toggle handler reads the row that Tap stored, so Tap must record the row before
            // TapConfirmed acts.
            grdViewDichVu.Tap += GrdView_Tap;
            grdViewDichVu.TapConfirmed += GrdViewDichVu_TapConfirmed;

            btnLuu.Text = eClinic.Droid.AppResources.Luu;
            var_DieuKien = pDieuKien;
            if (var_DieuKien == 1) // chỉnh sửa
            {
                this.Title = eClinic.Droid.AppResources.ChinhSua;
                edtTenKH.IsEnabled = false;
                edtTenNV.IsEnabled = false;
            }    
            else // thêm mới
            {
                this.Title = eClinic.Droid.AppResources.ThemMoi;
                var_MaKH = ""; var_TenKH = ""; var_MaNV = ""; var_TenNV="";
                lstChanDoan = null;
                lstDichVu = null;
                // ToOADate gives a double day count, for example 45000.5; in a culture that uses a
                // comma decimal separator "45000,5" becomes "45000.5", so the id reads like
                // "<unit>_CLS_45000.5".
                var_MaChiDinh = PublicValue.var_MaDonVi + "_CLS_" + DateTime.Now.ToOADate().ToString().Replace(',', '.');
                var_NgayChiDinh = DateTime.Now;

                // Only job codes "0" and "2" get the logged-in user as the default staff member;
                // other users must choose one on the staff picker.
                if ( PublicValue.var_MaChucVu=="0" || PublicValue.var_MaChucVu == "2") // bác sĩ được quyền chỉ định
                {
                    var_MaNV = PublicValue.var_MaDangNhap;
                    var_TenNV = PublicValue.var_TenDangNhap;
                }    
            }    
            // In edit mode var_NgayChiDinh keeps whatever static value it already held, because
            // only new mode sets it here.
            toolbarItemNgay.Text = eClinic.Droid.AppResources.Ngay + ": " + var_NgayChiDinh.ToString("dd/MM/yyyy HH:mm:ss");

            // LayDuLieu comes last because its queries read var_DieuKien and var_MaChiDinh, which
            // are set above.
            LayDuLieu();
        }

        private void GrdViewChanDoan_Tap(object sender, DataGridGestureEventArgs e)
        {
            var_DongHienTaiChanDoan = e.RowHandle;
        }

        private void GrdView_Tap(object sender, DataGridGestureEventArgs e)
        {
            var_DongHienTaiDichVu = e.RowHandle;
        }

        private void GrdViewDichVu_TapConfirmed(object sender, DataGridGestureEventArgs e)
        {
            try
            {
                // Only taps in the Chon column toggle the checkbox; if the cell is not a bool the
                // cast throws and the empty catch ignores the tap.
                if (e.FieldName == "Chon")
                {
                    if (!(bool)grdViewDichVu.GetCellValue(var_DongHienTaiDichVu, "Chon"))
                    {
                        grdViewDichVu.SetCellValue(var_DongHienTaiDichVu, "Chon", true);
                    }
                    else
                    {
                        grdViewDichVu.SetCellValue(var_DongHienTaiDichVu, "Chon", false);
                    }
                }
            }
            catch { }    
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a T-SQL string literal, so O'Brien
        /// becomes O''Brien; null becomes an empty string.
        /// </summary>
        private static string SqlText(string pGiaTri)
        {
            return (pGiaTri ?? "").Replace("'", "''");
        }

        private void LayDuLieu()
        {
            // In edit mode only diagnoses with Chon set are kept, so lstChanDoan holds just the
            // ones attached to this order.
            if(var_DieuKien == 1)
            {
                var_strSQL = "EXECUTE GetChanDoan @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu)
                    + "', @MaChiDinh='" + SqlText(var_MaChiDinh) + "'";
                strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                lstChanDoan =  JsonConvert.DeserializeObject<List<ChanDoan_Model>>(strJSON);
                lstChanDoan = lstChanDoan.Where(x => x.Chon == true).ToList();
            }
            // Services load in both modes for the current order id, and the Chon flags that come
            // back become the grid's checkboxes.
            var_strSQL = "EXECUTE GetDichVu @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu)
                + "', @MaChiDinh='" + SqlText(var_MaChiDinh) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstDichVu = JsonConvert.DeserializeObject<List<DichVu_Model>>(strJSON);
            grdViewDichVu.ItemsSource = lstDichVu;
        }

        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The checks run in order: staff, then customer, then at least one ticked service;
                // the first one that fails shows an alert and returns without saving.
                if (PublicFunction.CheckNullValue(edtTenNV.Text) == "")
                {
                    UserDialogs.Instance.Alert (eClinic.Droid.AppResources.ChuaChonBacSi,
                        eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }    
                if (PublicFunction.CheckNullValue(edtTenKH.Text) == "")
                {
                    UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonKhachHang,
                        eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }
                List<DichVu_Model> var_lstDichVu  = lstDichVu.Where(x => x.Chon == true).ToList();
                if (var_lstDichVu.Count == 0)
                {
                    UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonDichVu,
                        eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }
                string var_JSONDichVu = JsonConvert.SerializeObject(var_lstDichVu);
                // When no diagnosis was chosen lstChanDoan is null, and Json.NET writes it as
                // "null".
                string var_JSONChanDoan= JsonConvert.SerializeObject(lstChanDoan);
                // The date uses yyyy-MM-dd HH:mm:ss so the server does not depend on the device
                // culture, and the N prefix keeps the JSON as Unicode text.
                var_strSQL = "EXECUTE GetChiDinh @DieuKien=1, @MaChiDinh='" + SqlText(var_MaChiDinh) + "',  @NgayChiDinh='" + var_NgayChiDinh.ToString("yyyy-MM-dd HH:mm:ss")
                        + "',  @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) + "', @MaDV='" + SqlText(PublicValue.var_MaDonVi)
                        + "',  @JSONChanDoan=N'" + SqlText(var_JSONChanDoan) + "', @JSONDichVu=N'" + SqlText(var_JSONDichVu)
                        + "',  @MaKH='" + SqlText(var_MaKH) + "', @MaNV='" + SqlText(var_MaNV) + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQL);
                // After an edit, the list and detail pages get reload flags and one page is
                // popped; a new order pops back to the root page. The navigation is not awaited,
                // so the success alert shows while it runs.
                if (var_DieuKien == 1)
                {
                    frm_QuanLyChiDinh.var_ReLoad = true;
                    frm_XemChiDinh.var_ReLoad = true;
                    Navigation.PopAsync();
                }
                else Navigation.PopToRootAsync();
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.XuLyThanhCong,
                        eClinic.Droid.AppResources.ThongBao, "OK");

            }
            catch (Exception ex)
            {
                // Any failure, including a database error, shows the full exception text.
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(),
                        eClinic.Droid.AppResources.Loi, "OK");
            }
        }

        #region Phan Chung
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The static fields are read on every appearance, so values chosen on picker pages
            // show up when the user comes back.
            edtTenKH.Text = var_TenKH;
            edtTenNV.Text = var_TenNV;
            // The diagnosis text is rebuilt from empty each time; the names A and B give "A; B; ".
            edtChanDoan.Text = "";
            if (lstChanDoan != null)
            {
                for (int i = 0; i < lstChanDoan.Count; i++)
                    edtChanDoan.Text += lstChanDoan[i].TenChanDoan + "; ";
            }
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        private async void CachedImage_Clicked(object sender, EventArgs e)
        {
            // The tapped image's ClassId chooses which picker opens, after a 100 ms grow to 1.5
            // and shrink back.
            var img = (FFImageLoading.Forms.CachedImage)sender;
            var ChucNang = img.ClassId;

            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1, 100, Easing.CubicOut);

            switch (ChucNang.ToUpper())
            {
                case "NHANVIEN":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_NhanVien(1));
                    break;
                case "KHACHHANG":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_KhachHang(1));
                    break;
                case "CHANDOAN":
                    // The diagnosis picker receives the order id before it is pushed.
                    frm_ChonChanDoan.var_MaChiDinh = var_MaChiDinh;
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChonChanDoan(1));
                    break;
            }
        }

        /// <summary>
        /// Builds three Label styles keyed colTenDichVu, colGhiChu and colChiPhi for the grid
        /// column headers; the font size is 18 times var_FontSizeUnit, so a unit of 1.2 gives 21.6,
        /// which Convert.ToInt32 rounds to 22. Resources.Add throws on a duplicate key, so this
        /// must run only once per page, as the constructor does.
        /// </summary>
        private void CreateStyle()
        {
            var style_TenDichVu = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32( PublicValue.var_FontSizeUnit*18)},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value =TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.TenDichVu }
                }
            };

            Resources.Add("colTenDichVu", style_TenDichVu);
            var style_GhiChu = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32( PublicValue.var_FontSizeUnit*18)},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value =TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.GhiChu }
                }
            };

            Resources.Add("colGhiChu", style_GhiChu);
            var style_ChiPhi = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value =Convert.ToInt32( PublicValue.var_FontSizeUnit*18)},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value =TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.ChiPhi }
                }
            };

            Resources.Add("colChiPhi", style_ChiPhi);
        }
        #endregion
    }
}
