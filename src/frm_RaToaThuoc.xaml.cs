/*
 * Builds the prescription order page: it loads goods rows for the current order into a DevExpress
 * grid, filters them as the search text changes, lets the user tick rows and set quantities, and
 * saves the ticked rows through a stored procedure. Its state lives mostly in public static fields
 * that code outside the instance can set, and OnAppearing copies them into the editors each time
 * the page shows. The constructor either clears these fields and builds a new order code
 * (pDieuKien 0) or keeps them for editing, and only then calls LayDuLieu, which needs
 * var_MaDonHang. Saving serialises the chosen diagnoses and lines to JSON, pops the page and shows
 * a confirmation.
 */
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_RaToaThuoc : ContentPage
    {
        /// <summary>
        /// Row handle stored by the Tap handler and read by TapConfirmed, so TapConfirmed acts on
        /// the last row tapped. Being static, it is shared by every instance of the page.
        /// </summary>
        private static int var_DongHienTai = 0;

        /// <summary>
        /// Order code. In new mode the constructor builds it; in edit mode it must already hold the
        /// order's code before the page is constructed, because LayDuLieu queries with it.
        /// </summary>
        public static string var_MaDonHang = "";
        public static string var_strSQL = "";
        public static string var_strJSON = "";
        public static string var_MaKH = "";
        public static string var_TenKH = "";
        public static string var_MaNV = "";
        public static string var_TenNV = "";
        public static string var_MaChanDoan = "";

        /// <summary>
        /// Template prescription code. When it is non-empty, OnAppearing replaces the grid rows
        /// with that template's lines and then clears it.
        /// </summary>
        public static string var_MaToaThuocMau = "";
        public static DateTime var_NgayDonHang;
        public static DateTime var_NgaySinh;

        List<DonHang_Model> lstHangHoa;
        /// <summary>
        /// Diagnoses attached to the order. Static, so its value outlives this page instance;
        /// OnAppearing turns it into the diagnosis text, and saving sends it as the JSON header.
        /// </summary>
        public static List<ChanDoan_Model> lstChanDoan;
        List<Lookup_Model> lstChiDan;

        /// <summary>
        /// Page mode: 0 creates a new order, any positive value edits one, and exactly 1 also
        /// raises the reload flags on save.
        /// </summary>
        public static int var_DieuKien = 0;

        public frm_RaToaThuoc(int pDieuKien = 0)
        {
            InitializeComponent();
            Title = eClinic.Droid.AppResources.RaToaThuoc;

            sbrTimKiemHangHoa.Placeholder = eClinic.Droid.AppResources.NhapThongTinCanTim;


            CreateStyle();

            // Case-insensitive search that matches the text anywhere in MaHH or TenHH. Empty or
            // whitespace-only text puts the full list back.
            sbrTimKiemHangHoa.TextChanged += delegate
            {
                string var_strTimKiem = (sbrTimKiemHangHoa.Text ?? "").ToUpper();

                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    grdViewHangHoa.ItemsSource = lstHangHoa;
                    return;
                }

                grdViewHangHoa.ItemsSource = lstHangHoa.Where(x => x.MaHH.ToUpper().Contains(var_strTimKiem) || x.TenHH.ToUpper().Contains(var_strTimKiem));
            };

            grdViewHangHoa.Tap += GrdViewHangHoa_Tap;

            grdViewHangHoa.TapConfirmed += GrdViewHangHoa_TapConfirmed;

            btnLuu.Text = eClinic.Droid.AppResources.Luu;
            btnLayToaThuocMau.Text = eClinic.Droid.AppResources.ToaThuocMau;

            // Editing keeps the existing customer and employee, so their editors are locked.
            var_DieuKien = pDieuKien;
            if (var_DieuKien > 0)
            {
                Title = eClinic.Droid.AppResources.ChinhSua;
                edtTenKH.IsEnabled = false;
                edtTenNV.IsEnabled = false;
            }
            else
            {

                Title = eClinic.Droid.AppResources.ThemMoi  ;
                var_MaKH = "";
                var_TenKH = "";
                var_MaToaThuocMau = "";
                var_MaNV = "";
                var_TenNV = "";
                var_MaChanDoan = "";
                lstChanDoan = null;
                lstHangHoa = null;

                // For a unit code "A" and an OLE date of 45000.5, the code becomes "A_DH_45000.5".
                // The Replace turns a comma decimal separator, which some cultures produce, into a
                // dot.
                var_MaDonHang = PublicValue.var_MaDonVi + "_DH_" + DateTime.Now.ToOADate().ToString().Replace(",", ".");
                var_NgayDonHang = DateTime.Now;
                // When the job code is "0" or "2", the logged-in user is preset as the order's
                // employee.
                if (PublicValue.var_MaChucVu == "0" || PublicValue.var_MaChucVu == "2")
                {
                    var_MaNV = PublicValue.var_MaDangNhap;
                    var_TenNV = PublicValue.var_TenDangNhap;
                }

            }

            ToolbarItem toolbarItem = new ToolbarItem();
            ToolbarItems.Add(toolbarItem);
            // In edit mode this shows whatever var_NgayDonHang held before construction, since
            // only new mode sets it.
            toolbarItem.Text = eClinic.Droid.AppResources.Ngay + ": " + var_NgayDonHang.ToString("dd/MM/yyyy HH:mm:ss");


            LayDuLieu();

            cboChiDan.PlaceholderText = eClinic.Droid.AppResources.ChonChiDan;

            // Loads the instruction lookup that fills cboChiDan.
            var_strSQL = "EXECUTE GetChiDan @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            var var_strResult = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstChiDan = JsonConvert.DeserializeObject<List<Lookup_Model>>(var_strResult);

            cboChiDan.ItemsSource = lstChiDan;


            grdViewHangHoa.Unfocused += GrdViewHangHoa_Unfocused;

        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; null becomes an
        /// empty string. For example, O'Hara becomes O''Hara.
        /// </summary>
        private static string SqlText(string pGiaTri)
        {
            return (pGiaTri ?? "").Replace("'", "''");
        }

        private void GrdViewHangHoa_Unfocused(object sender, FocusEventArgs e)
        {

        }

        /// <summary>
        /// Tapping the tick cell toggles it on the row stored by the Tap handler, and tapping the
        /// quantity or instruction cell ticks that row. Any exception is swallowed, including a
        /// null cell value being cast to bool.
        /// </summary>
        private void GrdViewHangHoa_TapConfirmed(object sender, DataGridGestureEventArgs e)
        {
            try
            {
                if (e.FieldName == "Chon")
                {
                    if ((bool)grdViewHangHoa.GetCellValue(var_DongHienTai, "Chon") == false)
                    {
                        grdViewHangHoa.SetCellValue(var_DongHienTai, "Chon", true);
                    }
                    else
                    {
                        grdViewHangHoa.SetCellValue(var_DongHienTai, "Chon", false);
                    }
                }


                if (e.FieldName == "SoLuong" || e.FieldName == "MaChiDan")
                {
                    grdViewHangHoa.SetCellValue(var_DongHienTai, "Chon", true);
                }
            }
            catch { }
        }

        private void GrdViewHangHoa_Tap(object sender, DataGridGestureEventArgs e)
        {
            var_DongHienTai = e.RowHandle;

        }

        /// <summary>
        /// In edit mode, first loads the order's diagnoses and keeps only those marked Chon. It
        /// then loads the goods rows for the order (DieuKien=2) and binds them to the grid.
        /// </summary>
        private void LayDuLieu()
        {
            if (var_DieuKien > 0)
            {
                var_strSQL = "EXECUTE GetChanDoan @DieuKien=3, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "', @MaDonHang='" + SqlText(var_MaDonHang) +  "'";
                var_strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                lstChanDoan = JsonConvert.DeserializeObject<List<ChanDoan_Model>>(var_strJSON);
                lstChanDoan = lstChanDoan.Where(x => x.Chon == true).ToList();
            }

            var_strSQL = "EXECUTE GetHangHoa @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @MaDonHang='" + SqlText(var_MaDonHang) + "', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            var var_strResult = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstHangHoa = JsonConvert.DeserializeObject<List<DonHang_Model>>(var_strResult);

            grdViewHangHoa.ItemsSource = lstHangHoa;

        }

        /// <summary>
        /// Requires a customer and a diagnosis. It then passes the diagnosis codes and the
        /// patient's age to the template page through that page's static fields before pushing it.
        /// </summary>
        private async void btnLayToaThuocMau_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PublicFunction.CheckNullValue(edtTenKH.Text) == "")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonKhachHang, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }


                if (PublicFunction.CheckNullValue(edtChanDoan.Text) == "")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonChanDoan, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }

                // The year difference is reduced by one if this year's birthday has not come yet.
                // For a birthday in June and today in March 24 years later, moving today back 24
                // years lands in March, before the birthday, so the age is 23.
                var var_Tuoi = DateTime.Now.Year - var_NgaySinh.Year;
                if (var_NgaySinh.Date > DateTime.Now.AddYears(-var_Tuoi)) var_Tuoi--;
                frm_ToaThuocMau.var_MaChanDoan = var_MaChanDoan;
                frm_ToaThuocMau.var_Tuoi = var_Tuoi;
                await Application.Current.MainPage.Navigation.PushAsync(new frm_ToaThuocMau(1));
            }
            catch (Exception ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }

        /// <summary>
        /// Checks the employee, customer and diagnosis in that order, stopping at the first one
        /// that is missing, then requires at least one valid line before saving.
        /// </summary>
        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {

                if (PublicFunction.CheckNullValue(edtTenNV.Text) == "")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonBacSi, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }

                if (PublicFunction.CheckNullValue(edtTenKH.Text) == "")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonKhachHang, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }


                if (PublicFunction.CheckNullValue(edtChanDoan.Text) == "")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonChanDoan, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }


                // Reads the full list, not the filtered grid view, so ticked rows hidden by a
                // search are still saved. Ticked rows with a quantity of 0 or less are dropped.
                var var_Line = lstHangHoa.Where(x => x.Chon == true && x.SoLuong > 0).ToList();


                if (var_Line.Count == 0)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonThuoc, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }



                // Both JSON strings are quote-doubled and sent as N'' literals so that Unicode
                // text survives.
                string var_JSONHeader = JsonConvert.SerializeObject(lstChanDoan);
                string var_JSONLine = JsonConvert.SerializeObject(var_Line);

                // The fixed yyyy-MM-dd HH:mm:ss format keeps the date string independent of the
                // device culture.
                var_strSQL = "EXECUTE GetDonHang @DieuKien=5, @MaDonHang='" + SqlText(var_MaDonHang) + "',  @NgayDonHang='" + var_NgayDonHang.ToString("yyyy-MM-dd HH:mm:ss") +
                "',  @MaNV='" + SqlText(var_MaNV) + "', @MaKH='" + SqlText(var_MaKH) + "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) +  "', @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @JSONHeader=N'" + SqlText(var_JSONHeader) + "', @JSONLine=N'" + SqlText(var_JSONLine) + "'";

                ExecuteDB.ExecuteSQLServer(var_strSQL);

                // Only mode 1 sets the reload flags on the management and view pages before going
                // back.
                if (var_DieuKien == 1)
                {
                    frm_QuanLyToaThuoc.var_ReLoad = true;
                    frm_XemToaThuoc.var_ReLoad = true;
                    Navigation.PopAsync();
                }
                else
                {
                    Navigation.PopAsync();
                }

                // The pop is not awaited, so this alert is raised right after the pop is
                // requested.
                Acr.UserDialogs.UserDialogs.Instance.Alert(eClinic.Droid.AppResources.XuLyThanhCong, eClinic.Droid.AppResources.ThongBao, "OK");
            }
            catch(Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(eClinic.Droid.AppResources.Loi + ": " + ex.ToString() , eClinic.Droid.AppResources.Loi, "OK");
            }

        }

        /// <summary>
        /// Runs on the first show and again on returning from any pushed page. It rebuilds the
        /// customer, employee and diagnosis fields from the static fields; two diagnoses A and B
        /// give the text "A; B; " and matching codes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            edtTenKH.Text = var_TenKH;
            edtTenNV.Text = var_TenNV;
            edtChanDoan.Text = "";
            var_MaChanDoan = "";

            if (lstChanDoan != null)
            {
                for (var i = 0; i < lstChanDoan.Count; i++)
                {
                    edtChanDoan.Text = edtChanDoan.Text + lstChanDoan[i].TenChanDoan + "; ";
                    var_MaChanDoan = var_MaChanDoan + lstChanDoan[i].MaChanDoan + "; ";
                }
            }

            if (var_MaToaThuocMau != "")
            {
                // DieuKien=4 loads the template's lines. They replace the whole list, so earlier
                // ticks and quantities are lost.
                var_strSQL = "EXECUTE GetHangHoa @DieuKien=4, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @MaToaThuocMau='" + SqlText(var_MaToaThuocMau) + "', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";

                var var_strResult = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                lstHangHoa = JsonConvert.DeserializeObject<List<DonHang_Model>>(var_strResult);

                grdViewHangHoa.ItemsSource = lstHangHoa;
                // Loaded once: later appearances keep the user's lines.
                var_MaToaThuocMau = "";
            }

            PublicFunction.LayQuangCaoGoogle(DongQuangCao);

        }

        /// <summary>
        /// The image's ClassId picks the page to open after a short pulse: scale to 1.5 and back,
        /// 100 ms each way. An unknown ClassId only animates. Each page is opened with argument 2.
        /// </summary>
        async void CachedImage_Clicked(object sender, System.EventArgs e)
        {
            FFImageLoading.Forms.CachedImage img = (FFImageLoading.Forms.CachedImage)sender;
            string ChucNang = img.ClassId;

            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1, 100, Easing.CubicOut);

            switch (ChucNang.ToUpper())
            {
                case "KHACHHANG":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_KhachHang(2));

                    break;
                case "NHANVIEN":

                    await Application.Current.MainPage.Navigation.PushAsync(new frm_NhanVien(2));
                    break;
                case "CHANDOAN":
                    // The diagnosis picker gets the order code through its static field before it
                    // is pushed.
                    frm_ChonChanDoan.var_MaDonHang = var_MaDonHang;
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChonChanDoan(2));

                    break;

            }

        }

        /// <summary>
        /// Adds three Label styles to the page's resources, each carrying its header text. The font
        /// size is var_FontSizeUnit times 18, rounded to even by Convert.ToInt32, so 1.25 gives
        /// 22.5 and then 22. Adding the same key again would throw, which is why this runs only
        /// once, in the constructor.
        /// </summary>
        private void CreateStyle()
        {

            Style colThongTinHangHoa = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter {Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit*18)},
                    new Setter {Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.TextProperty, Value = eClinic.Droid.AppResources.SanPham}
                }
            };
            Resources.Add("colThongTinHangHoa", colThongTinHangHoa);


            Style colChiDan = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter {Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit*18)},
                    new Setter {Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.TextProperty, Value = eClinic.Droid.AppResources.ChiDan}
                }
            };
            Resources.Add("colChiDan", colChiDan);

            Style colSoLuong = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter {Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit*18)},
                    new Setter {Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.TextProperty, Value = eClinic.Droid.AppResources.SoLuongVietTat}
                }
            };
            Resources.Add("colSoLuong", colSoLuong);


        }
    }
}
