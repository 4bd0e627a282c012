/*
 * Builds a page that creates or edits one voucher record holding a document type, category,
 * customer, amount, payment method, note and a locked flag. The constructor fills each combo box
 * from stored procedures whose JSON results are deserialized into Lookup_Model lists. In edit mode
 * it then loads the stored record named by var_SoChungTu. Choosing a document type reloads the
 * category list, and saving validates the fields, serializes the record to JSON and writes it in
 * one procedure call before navigating back. The public static fields keep their values between
 * page appearances, and OnAppearing copies var_TenKH into the customer entry each time the page
 * shows.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using eClinic.Droid;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ThuChi : ContentPage
    {
        /// <summary>
        /// Holds the mode: 0 means new and 1 means edit. It is static, so the most recently
        /// constructed page sets it, and btnLuu_Clicked reads it to choose where to navigate after
        /// saving.
        /// </summary>
        public static int var_DieuKien = 0;
        /// <summary>
        /// Must hold the record number before the page is built with pDieuKien 1, because the
        /// constructor uses it to query the stored record.
        /// </summary>
        public static string var_SoChungTu = "";
        public static string var_MaKH = "";
        public static string var_TenKH = "";
        List<Lookup_Model> lstTrangThai;
        List<Lookup_Model> lstLoaiChungTu;
        List<Lookup_Model> lstLoaiThuChi;
        /// <summary>
        /// For a new record this is the construction time, and for an edited record it is the
        /// stored date. It is shown in the toolbar and sent on save.
        /// </summary>
        public static DateTime var_NgayChungTu;
        public string var_FileName = "";
        public string var_strSQL = "";
        public string var_PathFileNameLocal = "";
        public string var_PathFileNameServer = "";
        public string var_MatKhauCu = "";
        public string strJSON = "";

        /// <summary>
        /// A pDieuKien of 0 builds a new record and 1 loads an existing one. Any other value gets
        /// the edit title but the new-record setup, because the title and the data branch test
        /// different conditions.
        /// </summary>
        public frm_ThuChi(int pDieuKien)
        {
            InitializeComponent();

            if (pDieuKien == 0)
            {
                this.Title = AppResources.ThemMoi;
            }
            else
            {
                this.Title = AppResources.ChinhSua;
            }

            cboLoaiChungTu.LabelText = AppResources.LoaiChungTu;
            cboLoaiChungTu.PlaceholderText = AppResources.ChonLoaiChungTu;

            // Passing the language code lets the procedure return display names in that language.
            // The JSON it returns is deserialized directly into the document-type list.
            var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaLoaiChungTu', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            lstLoaiChungTu = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboLoaiChungTu.ItemsSource = lstLoaiChungTu;
            // The category combo stays empty until this handler runs, because lstLoaiThuChi is
            // filled only there.
            cboLoaiChungTu.SelectionChanged += CboLoaiChungTu_SelectionChanged;

            cboLoaiThuChi.LabelText = AppResources.LoaiThuChi;
            cboLoaiThuChi.PlaceholderText = AppResources.ChonLoaiThuChi;
            // The tap handler only warns when no document type is chosen. It does not set
            // e.Handled, so the tap itself is not cancelled.
            cboLoaiThuChi.Tap += CboLoaiThuChi_Tap;

            cboHinhThucThanhToan.LabelText = AppResources.HinhThucThanhToan;
            cboHinhThucThanhToan.PlaceholderText = AppResources.ChonHinhThucThanhToan;
            cboHinhThucThanhToan.ItemsSource = PublicFunction.GetListHinhThucThanhToan();
            cboHinhThucThanhToan.DisplayMember = "Ten";
            cboHinhThucThanhToan.ValueMember = "Ma";
            // The payment method defaults to the code "TM", and edit mode overwrites it from the
            // stored record.
            cboHinhThucThanhToan.SelectedValue = "TM";

            edtSoTien.LabelText = AppResources.SoTien;
            edtSoTien.ErrorText = AppResources.LoiSoTien;
            edtSoTien.PlaceholderText = AppResources.NhapSoTien;

            edtGhiChu.LabelText = AppResources.GhiChu;
            edtGhiChu.PlaceholderText = AppResources.NhapGhiChu;

            cboTrangThai.LabelText = AppResources.TrangThai;
            cboTrangThai.PlaceholderText = AppResources.ChonTrangThai;
            var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaTrangThaiKhoa', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            lstTrangThai = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboTrangThai.ItemsSource = lstTrangThai;

            btnLuu.Text = AppResources.Luu;

            var_DieuKien = pDieuKien;
            if (pDieuKien == 1)
            {
                // With @DieuKien=2, the procedure fetches the record by unit and number. An empty
                // result makes lst[0] throw, and the constructor has no catch for it.
                var_strSQL = "EXECUTE GetThuChi @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @SoChungTu='" + SqlText(var_SoChungTu) + "'";
                strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
                List<ThuChi_Model> lst = JsonConvert.DeserializeObject<List<ThuChi_Model>>(strJSON);
                edtSoChungTu.Text = lst[0].SoChungTu;
                var_NgayChungTu = lst[0].NgayChungTu;
                cboLoaiChungTu.SelectedValue = lst[0].MaLoaiChungTu;
                cboLoaiThuChi.SelectedValue = lst[0].MaLoaiThuChi;
                var_MaKH = lst[0].MaKH;
                var_TenKH = lst[0].TenKH;
                // The model stores the amount as a double, so it is cast to decimal for the
                // numeric entry here and cast back on save.
                edtSoTien.Value = (decimal)lst[0].SoTien;
                edtGhiChu.Text = lst[0].GhiChu;
                cboHinhThucThanhToan.SelectedValue = lst[0].MaHinhThucThanhToan;
                // The boolean maps to the status codes "1" and "0". On save, any code other than
                // "0" becomes true.
                cboTrangThai.SelectedValue = lst[0].Khoa ? "1" : "0";
            }
            else
            {
                var_MaKH = "";
                var_TenKH = "";
                // The record number is the unit code, then "_TC_", then the current OLE Automation
                // date. For example, a culture that prints 45000.5 as "45000,5" still produces
                // "…_TC_45000.5".
                edtSoChungTu.Text = PublicValue.var_MaDonVi + "_TC_" + System.DateTime.Now.ToOADate().ToString().Replace(',', '.');
                var_NgayChungTu = System.DateTime.Now;
                cboLoaiChungTu.Focus();
                cboTrangThai.SelectedValue = "0";
                // The status field is hidden for new records, so they are always saved with status
                // "0", which means unlocked.
                cboTrangThai.IsVisible = false;
            }

            ToolbarItem toolbarItemNgay = new ToolbarItem();
            this.ToolbarItems.Add(toolbarItemNgay);
            // The date is only displayed as toolbar text and cannot be edited on this page.
            toolbarItemNgay.Text = AppResources.Ngay + ": " + var_NgayChungTu.ToString("dd/MM/yyyy HH:mm:ss");
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL '...' literal; "O'Neil"
        /// becomes "O''Neil". A null input returns null, and concatenating null into a string adds
        /// nothing.
        /// </summary>
        private static string SqlText(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

        private void CboLoaiThuChi_Tap(object sender, System.ComponentModel.HandledEventArgs e)
        {
            if (PublicFunction.CheckNullValue(cboLoaiChungTu.SelectedValue) == "")
            {
                cboLoaiChungTu.Focus();
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.ChuaChonLoaiChungTu, AppResources.ThongBao, "OK");
                return;
            }
        }

        private void CboLoaiChungTu_SelectionChanged(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(cboLoaiChungTu.SelectedValue) == "")
            {
                cboLoaiChungTu.Focus();
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.ChuaChonLoaiChungTu, AppResources.ThongBao, "OK");
                return;
            }
            // With @DieuKien=4, the procedure returns the categories for the chosen document type.
            // The whole category list is replaced each time the type changes.
            var_strSQL = "EXECUTE GetThuChi @DieuKien=4, @MaLoaiChungTu='" + SqlText(cboLoaiChungTu.SelectedValue) + "', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            lstLoaiThuChi = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboLoaiThuChi.ItemsSource = lstLoaiThuChi;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The customer name is refreshed on every appearance, not only at construction.
            edtTenKH.Text = var_TenKH;

            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The checks run in this order: document type, category, then amount. The first
                // failure focuses its field, shows an alert without awaiting it, and ends the
                // handler.
                if (PublicFunction.CheckNullValue(cboLoaiChungTu.SelectedValue) == "")
                {
                    cboLoaiChungTu.Focus();
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.ChuaChonLoaiChungTu, AppResources.ThongBao, "OK");
                    return;
                }

                if (PublicFunction.CheckNullValue(cboLoaiThuChi.SelectedValue) == "")
                {
                    cboLoaiThuChi.Focus();
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.ChuaChonLoaiThuChi, AppResources.ThongBao, "OK");
                    return;
                }

                if (PublicFunction.CheckNullValue(edtSoTien.Value) == "")
                {
                    edtSoTien.Focus();
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.ChuaNhapSoTien, AppResources.ThongBao, "OK");
                    return;
                }

                ThuChi_Model thuChi = new ThuChi_Model();
                thuChi.SoChungTu = edtSoChungTu.Text;
                thuChi.MaLoaiChungTu = cboLoaiChungTu.SelectedValue.ToString();
                thuChi.MaLoaiThuChi = cboLoaiThuChi.SelectedValue.ToString();
                thuChi.MaKH = var_MaKH;
                thuChi.TenKH = var_TenKH;
                thuChi.SoTien = (double)((decimal)edtSoTien.Value);
                thuChi.MaHinhThucThanhToan = cboHinhThucThanhToan.SelectedValue.ToString();
                thuChi.GhiChu = edtGhiChu.Text;
                // Any status code other than "0" saves the record as locked.
                thuChi.Khoa = cboTrangThai.SelectedValue.ToString() != "0";
                string var_JSONHeader = JsonConvert.SerializeObject(thuChi);
                // With @DieuKien=3, the procedure receives the whole record as JSON inside an
                // N'...' Unicode literal. The key fields, the login account and the date are also
                // passed as separate parameters.
                var_strSQL = "EXECUTE GetThuChi @DieuKien=3, " +
                                            "@JSONHeader=N'" + SqlText(var_JSONHeader) + "', " +
                                            "@SoChungTu='" + SqlText(edtSoChungTu.Text) + "',  " +
                                            "@MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', " +
                                            "@MaKH='" + SqlText(var_MaKH) + "', " +
                                            "@NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "', " +
                                            "@NgayChungTu='" + var_NgayChungTu.ToString("yyyy-MM-dd HH:mm:ss") + "', " +
                                            "@TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) + "', " +
                                            "@MaLoaiChungTu='" + SqlText(cboLoaiChungTu.SelectedValue) + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQL, null);
                // After an edit, the reload flags on the list and view pages are set and one page
                // is popped. After creating a record, the app returns to the root page. The
                // success alert starts after navigation begins and is not awaited.
                if (var_DieuKien == 1)
                {
                    frm_QuanLyThuChi.var_ReLoad = true;
                    frm_XemThuChi.var_ReLoad = true;
                    Navigation.PopAsync();
                }
                else
                {
                    Navigation.PopToRootAsync();
                }
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.XuLyThanhCong, AppResources.ThongBao, "OK");
            }
            catch (Exception ex)
            {
                // Any exception, including one from the database call, is shown as an alert, and
                // the page stays open with its values.
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(ex.Message, AppResources.Loi, "OK");
                return;
            }
        }
        /// <summary>
        /// The image's ClassId selects the action. The image first grows to 1.5 times its size over
        /// 100 ms and then shrinks back over 100 ms.
        /// </summary>
        async void CachedImage_Clicked(object sender, System.EventArgs e)
        {
            FFImageLoading.Forms.CachedImage img = (FFImageLoading.Forms.CachedImage)sender;
            string ChucNang = img.ClassId;
            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1, 100, Easing.CubicOut);

            switch (ChucNang.ToUpper())
            {
                // Only "KHACHHANG" has an action: it pushes the customer page, constructed with 3,
                // onto the main page's navigation stack.
                case "KHACHHANG":
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new frm_KhachHang(3));
                    break;
            }
        }


    }
}
