/*
 * Adds or edits one service record. The constructor fills the group and status pickers from two
 * GetThongSo lookups in the current language. With pDieuKien equal to 1 it loads an existing
 * service by code into the fields; otherwise it prepares a new record with a generated code.
 * Saving serializes the fields to JSON, passes them to GetDichVu with the unit code, flags
 * frm_DichVu to reload, closes the page and shows a notice.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.Editors;
using eClinic.Droid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ThemDichVu : ContentPage
    {
        #region <<---------Khai Bao Bien---------->>
        List<Lookup_Model> lstTrangThai;
        List<Lookup_Model> lstNhomDichVu;
        /// <summary>
        /// Static, so every constructor call overwrites it and the last page opened sets the mode
        /// for all instances.
        /// </summary>
        public static int var_DieuKien;
        public string var_FileName = "";        
        public string var_strSQL = "";
        public string var_PathFileNameLocal = "";
        public string var_PathFileNameServer = "";
        public string strJSON = "";
        #endregion

        #region <<---------Khai Bao Function------>>
        public frm_ThemDichVu(int pDieuKien, string pMaDichVu)
        {
            #region <<---------Khoi tao control thư viện ngôn ngữ-------->>
            InitializeComponent();
            // GAN NGÔN NGỮ
            edtTenDichVu.LabelText = AppResources.TenDichVu;
            edtTenDichVu.PlaceholderText = AppResources.NhapTenDichVu;
            edtGhiChu.LabelText = AppResources.GhiChu;
            edtGhiChu.PlaceholderText = AppResources.NhapGhiChu;
            cboNhomDichVu.LabelText = AppResources.NhomDichVu;
            cboNhomDichVu.PlaceholderText = AppResources.ChonNhomDichVu;
            // Doubling single quotes keeps any quote in the language value inside the SQL string
            // literal; a null language becomes an empty string.
            var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaNhomDichVu', @NgonNgu='" + (PublicValue.var_NgonNgu ?? "").Replace("'", "''") + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            // The deserialized list becomes the picker source, and the picker's SelectedValue is
            // matched against these entries.
            lstNhomDichVu = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboNhomDichVu.ItemsSource = lstNhomDichVu;
            cboTrangThai.LabelText = AppResources.TrangThai;
            var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaTrangThaiKhoa', @NgonNgu='" + (PublicValue.var_NgonNgu ?? "").Replace("'", "''") + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            lstTrangThai = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboTrangThai.ItemsSource = lstTrangThai;
            btnLuu.Text = AppResources.Luu;
            var_DieuKien = pDieuKien;
            // Any value other than 1 takes the add path.
            if (pDieuKien == 1)
            {
                this.Title = AppResources.ChinhSua;
                #region <<----------------Lay Dich vu----------------------->>
                var_strSQL = "EXECUTE GetDichVu @DieuKien=0, @MaDV='" + (PublicValue.var_MaDonVi ?? "").Replace("'", "''") + "', @MaDichVu='" + (pMaDichVu ?? "").Replace("'", "''") + "'";
                strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
                List<DichVu_Model> DuLieu = JsonConvert.DeserializeObject<List<DichVu_Model>>(strJSON);
                // Only the first returned row is read; an empty result throws here, in the
                // constructor.
                edtMaDichVu.Text = DuLieu[0].MaDichVu;
                edtTenDichVu.Text = DuLieu[0].TenDichVu;
                edtChiPhi.Value = Convert.ToDecimal(DuLieu[0].ChiPhi);
                edtGhiChu.Text = DuLieu[0].GhiChu;
                cboNhomDichVu.SelectedValue = DuLieu[0].MaNhomDichVu;
                // Anything but a true Khoa maps to "0", the unlocked status.
                cboTrangThai.SelectedValue = DuLieu[0].Khoa == true ? "1" : "0";
                #endregion
            }
            else
            {
                this.Title = AppResources.ThemMoi;
                // A new service starts unlocked, and hiding the picker keeps the user from
                // changing that.
                cboTrangThai.SelectedValue = "0";
                cboTrangThai.IsVisible = false;
                // The code joins the unit code with the current OLE Automation date, for example
                // "DV01_DV_45123.5"; the comma replacement keeps a dot as separator in cultures
                // that write decimals with commas.
                edtMaDichVu.Text = PublicValue.var_MaDonVi + "_DV_" + DateTime.Now.ToOADate().ToString().Replace(",",".");
            }
            #endregion
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            #region << ---------Lay Quang cao--------->>
            // Runs on every appearance, so the ad is reloaded each time the page is shown.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
            #endregion
        }
        #endregion

        #region <<---------Khai Bao Event---------->>
        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {
                #region << ---------Luu Dich vu--------->>
                DichVu_Model dichVu = new DichVu_Model();
                dichVu.MaDichVu = edtMaDichVu.Text;
                dichVu.TenDichVu = edtTenDichVu.Text;
                dichVu.ChiPhi = Convert.ToDouble(edtChiPhi.Value);
                // An empty group picker makes SelectedValue null, and the resulting exception
                // lands in the catch below.
                dichVu.MaNhomDichVu = cboNhomDichVu.SelectedValue.ToString();
                dichVu.GhiChu = edtGhiChu.Text;
                // Any status value other than "0" counts as locked.
                dichVu.Khoa = cboTrangThai.SelectedValue.ToString() != "0";
                string var_json = JsonConvert.SerializeObject(dichVu);
                // The JSON goes in an N'' literal so Unicode names survive, with quotes doubled;
                // the same call is sent in both add and edit mode.
                var_strSQL = @"EXECUTE GetDichVu @DieuKien=1, @JSON=N'" + var_json.Replace("'", "''") + "',  @MaDV='" + (PublicValue.var_MaDonVi ?? "").Replace("'", "''") + "' ";
                ExecuteDB.ExecuteSQLServer(var_strSQL, null);
                #endregion
                // Set before closing so the list page can reload when it is shown again.
                frm_DichVu.var_ReLoad = true;
                // Neither call is awaited, so the success alert appears while the page is still
                // closing.
                this.Navigation.PopAsync();
                UserDialogs.Instance.AlertAsync(AppResources.XuLyThanhCong, AppResources.ThongBao, "OK");
            }
            catch (Exception ex)
            {
                // Any failure leaves the page open with the exception message, so the user can
                // correct the input and retry.
                UserDialogs.Instance.AlertAsync(ex.Message, AppResources.Loi, "OK");
            }
        }
        #endregion
    }
}
