/*
 * Builds a page for adding or editing one diagnosis record, with every database call sent as SQL
 * text whose values pass through SqlText. The constructor first fills the disease-group and status
 * pickers from GetThongSo JSON results, then either loads an existing record (pDieuKien 1) or
 * prepares a new one with a generated code. The save handler packs the fields into a
 * ChanDoan_Model, sends it as JSON to GetChanDoan, flags the list page to reload and closes this
 * page.
 */
using System;
using System.Collections.Generic;
using eClinic.Droid;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ThemChanDoan : ContentPage
    {
        public string var_FileName = "";
        public string var_strSQL = "";
        public string var_PathFileNameLocal = "";
        public string var_PathFileNameServer = "";
        public string strJSON = "";
        List<Lookup_Model> lstNhomBenh;
        List<Lookup_Model> lstTrangThai;

        /// <summary>
        /// Static, so the mode from the most recently built page is shared by every instance of
        /// this page.
        /// </summary>
        public static int var_DieuKien = 0;
        public frm_ThemChanDoan(int pDieuKien, string pMaChanDoan)
        {
            InitializeComponent();
            edtTenChanDoan.LabelText = AppResources.ChanDoan;
            edtTenChanDoan.PlaceholderText = AppResources.NhapChanDoan;

            edtGhiChu.LabelText = AppResources.GhiChu;
            edtGhiChu.PlaceholderText = AppResources.NhapGhiChu;
            
            cboNhomBenh.LabelText = AppResources.NhomBenh;
            cboNhomBenh.PlaceholderText = AppResources.ChonNhomBenh;
            var_strSQL = @"EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaNhomBenh', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            lstNhomBenh = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboNhomBenh.ItemsSource = lstNhomBenh;

            cboTrangThai.LabelText = AppResources.TrangThai;
            var_strSQL = @"EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaTrangThaiKhoa', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            lstTrangThai = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboTrangThai.ItemsSource = lstTrangThai;
            btnLuu.Text = AppResources.Luu;

            var_DieuKien = pDieuKien;
            if (pDieuKien == 1)
            {
                Title = AppResources.ChinhSua;
                // Mode 1 reads the record with @DieuKien=0, and the next lines read lst[0]
                // directly, so an empty result throws here in the constructor.
                var_strSQL = @"EXECUTE GetChanDoan @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @MaChanDoan='" + SqlText(pMaChanDoan) + "'";
                strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
                List<ChanDoan_Model> lst = JsonConvert.DeserializeObject<List<ChanDoan_Model>>(strJSON);

                edtMaChanDoan.Text = lst[0].MaChanDoan;
                edtTenChanDoan.Text = lst[0].TenChanDoan;
                edtPhatDoDieuTri.Text = lst[0].PhatDoDieuTri;
                edtGhiChu.Text = lst[0].GhiChu;
                cboNhomBenh.SelectedValue = lst[0].MaNhomBenh;
                // The status picker uses "1" for locked and "0" for unlocked; the save handler
                // reverses this by treating any value other than "0" as locked.
                cboTrangThai.SelectedValue = lst[0].Khoa == true ? "1" : "0";
            }
            else
            {
                Title = AppResources.ThemMoi;
                // A new record is always saved unlocked, because the picker is hidden and cannot
                // be changed.
                cboTrangThai.SelectedValue = "0";
                cboTrangThai.IsVisible = false;
                // The code is the unit code, "_CD_" and the current time as an OLE Automation day
                // count. In cultures that write the decimal as a comma, that comma becomes a dot,
                // so for example "45000,5" becomes "45000.5".
                edtMaChanDoan.Text = PublicValue.var_MaDonVi + "_CD_" + DateTime.Now.ToOADate().ToString().Replace(',', '.');
            }
        }

        private static string SqlText(object value)
        {
            // A null value becomes an empty string, and each single quote is doubled so the value
            // stays inside its quoted SQL literal.
            return (Convert.ToString(value) ?? "").Replace("'", "''");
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

                // A file is uploaded only when a file name has been set on this page, and the
                // upload happens before the record is saved.
                if (var_FileName != "")
                {
                    var_PathFileNameServer = PublicValue.var_PathFTPBan + "/" + var_FileName;
                    PublicFunction.UploadFile(var_PathFileNameLocal, var_PathFileNameServer);
                }

                ChanDoan_Model chanDoan = new ChanDoan_Model();
                chanDoan.MaChanDoan = edtMaChanDoan.Text;
                chanDoan.TenChanDoan = edtTenChanDoan.Text;
                chanDoan.PhatDoDieuTri = edtPhatDoDieuTri.Text;
                chanDoan.GhiChu = edtGhiChu.Text;
                // If no group is selected, SelectedValue is null and this line throws; the catch
                // below shows that error and the page stays open.
                chanDoan.MaNhomBenh = cboNhomBenh.SelectedValue.ToString();
                chanDoan.Khoa = cboTrangThai.SelectedValue.ToString() != "0";

                string strJSON = JsonConvert.SerializeObject(chanDoan);
                var_strSQL = @"EXECUTE GetChanDoan @DieuKien=1, @JSON=N'" + SqlText(strJSON) + "',  @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQL, null);

                // Tells the list page to reload the next time it is used, so the saved record
                // shows up.
                frm_ChanDoan.var_ReLoad = true;
                Navigation.PopAsync();

                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.XuLyThanhCong, AppResources.ThongBao, "OK");
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync(ex.Message, AppResources.Loi, "OK");
            }
        }
    }
}
