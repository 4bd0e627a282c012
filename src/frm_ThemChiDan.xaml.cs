/*
 * Builds a page that creates or edits one ChiDan_Model record held in SQL Server. The constructor
 * sets localized labels and fills the status picker from GetThongSo. In edit mode (pDieuKien 1) it
 * loads the record through GetChiDan @DieuKien=0; otherwise it generates a new code and hides the
 * picker. Saving serializes the fields to JSON, sends them to GetChiDan @DieuKien=1, sets
 * frm_ChiDan.var_ReLoad and pops the page. Text values are put into the SQL strings after SqlText
 * doubles their single quotes.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Plugin.Geolocator;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace eClinic
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ThemChiDan : ContentPage
    {
        List<Lookup_Model> lstTrangThai;
        /// <summary>
        /// Being static, this holds the mode of the most recently constructed page, shared by every
        /// instance.
        /// </summary>
        public static int var_DieuKien = 0;
        public string var_FileName = "";
        public string var_strSQL = "";
        public string var_PathFileNameLocal = "";
        public string var_PathFileNameServer = "";
        public string strJSON = "";
        public frm_ThemChiDan(int pDieuKien, string pMaChiDan)
        {
            InitializeComponent();
            if (pDieuKien == 0)
            {
                this.Title = eClinic.Droid.AppResources.ThemMoi;
            }
            else
            {
                this.Title = eClinic.Droid.AppResources.ChinhSua;
            }
            edtMaChiDan.LabelText = eClinic.Droid.AppResources.MaChiDan;
            edtMaChiDan.PlaceholderText = eClinic.Droid.AppResources.NhapMaChiDan;
            edtTenChiDan.LabelText = eClinic.Droid.AppResources.NoiDungChiDan;
            edtTenChiDan.PlaceholderText = eClinic.Droid.AppResources.NhapNoiDungChiDan;
            edtGhiChu.LabelText = eClinic.Droid.AppResources.GhiChu;
            edtGhiChu.PlaceholderText = eClinic.Droid.AppResources.NhapGhiChu;

            cboTrangThai.LabelText = eClinic.Droid.AppResources.TrangThai;
            cboTrangThai.PlaceholderText = eClinic.Droid.AppResources.ChonTrangThai;
            btnLuu.Text = eClinic.Droid.AppResources.Luu;

            var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaTrangThaiKhoa', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstTrangThai = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboTrangThai.ItemsSource = lstTrangThai;
            var_DieuKien = pDieuKien;
            if (pDieuKien == 1)
            {
                // If GetChiDan returns no rows, the [0] index below throws inside the constructor,
                // where nothing catches it.
                var_strSQL = "EXECUTE GetChiDan @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @MaChiDan='" + SqlText(pMaChiDan) + "'";
                strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                var lstChiDan = JsonConvert.DeserializeObject<List<ChiDan_Model>>(strJSON);
                edtMaChiDan.Text = lstChiDan[0].MaChiDan;
                edtTenChiDan.Text = lstChiDan[0].TenChiDan;
                edtGhiChu.Text = lstChiDan[0].GhiChu;
                // The picker values are the strings "1" and "0": Khoa true maps to "1" and
                // anything else maps to "0".
                cboTrangThai.SelectedValue = lstChiDan[0].Khoa == true ? "1" : "0";
            }
            else
            {
                // ToOADate yields a double such as 45000.5, which comma-decimal cultures format as
                // "45000,5". The Replace keeps the result as "45000.5", giving a code like
                // "<MaDonVi>_CDA_45000.5".
                edtMaChiDan.Text = PublicValue.var_MaDonVi + "_CDA_" + DateTime.Now.ToOADate().ToString().Replace(',', '.');
                cboTrangThai.SelectedValue = "0";
                // New records are saved with status "0" because the user cannot change the hidden
                // picker.
                cboTrangThai.IsVisible = false;
            }
        }

        private static string SqlText(string pGiaTri)
        {
            // Null input returns null, and concatenation then treats it as empty; O'Neil becomes
            // O''Neil so it stays inside the quoted SQL literal.
            return pGiaTri?.Replace("'", "''");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {
                var chiDan = new ChiDan_Model();
                chiDan.MaChiDan = edtMaChiDan.Text;
                chiDan.TenChiDan = edtTenChiDan.Text;
                chiDan.GhiChu = edtGhiChu.Text;
                // Any selected value other than "0" sets Khoa true; a null selection throws here
                // and is reported by the catch block.
                chiDan.Khoa = cboTrangThai.SelectedValue.ToString() != "0";
                var strJSON = JsonConvert.SerializeObject(chiDan);

                // The N prefix keeps the JSON as a Unicode literal, and its quotes are doubled the
                // same way as the other values.
                var_strSQL = "EXECUTE GetChiDan @DieuKien=1, @JSON=N'" + SqlText(strJSON) + "'," + "  @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @MaChiNhanh='" + SqlText(PublicValue.var_MaChiNhanh) + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQL);
                frm_ChiDan.var_ReLoad = true;
                // PopAsync is not awaited, so the success alert is raised while the page is being
                // removed.
                Navigation.PopAsync();
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.XuLyThanhCong, eClinic.Droid.AppResources.ThongBao, "OK");

            }
            catch (Exception ex)
            {
                // Any failure, including an error from the SQL call, is shown as an alert and the
                // page stays open.
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(ex.Message, eClinic.Droid.AppResources.Loi, "OK");
            }
        }
    }
}
