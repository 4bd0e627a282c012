/*
 * A Xamarin.Forms page for adding or editing one goods item. The constructor labels the editors
 * from localized resources and loads the status list through the GetThongSo procedure. With
 * condition 1 it fills the editors from the existing item; with any other value it generates a new
 * code and hides the status picker. Saving packs the editors into a model, sends it as JSON to
 * GetHangHoa, sets the list page's reload flag and closes the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;
using DevExpress.XamarinForms.Editors;
using Newtonsoft.Json;

namespace eClinic
{
    public partial class frm_ThemHangHoa : ContentPage
    {
        public string var_FileName = "";
        public string var_strSQL = "";
        public string var_PathFileNameLocal = "";
        public string var_PathFileNameServer = "";
        public string strJSON = "";
        List<Lookup_Model> lstTrangThai;
        /// <summary>
        /// Static, so it holds the mode of the most recently constructed page and is readable
        /// without an instance.
        /// </summary>
        public static int var_DieuKien;

        public frm_ThemHangHoa(int pDieuKien, string pMaHH)
        {
            InitializeComponent();
            // Only 0 gets the "new" title, but only 1 loads an existing item below, so a value
            // such as 2 shows the edit title while taking the new-item path.
            if (pDieuKien == 0)
            {
                Title = eClinic.Droid.AppResources.ThemMoi;
            }
            else
            {
                Title = eClinic.Droid.AppResources.ChinhSua;
            }
            edtMaHH.LabelText = Droid.AppResources.MaHH;
            edtMaHH.PlaceholderText = Droid.AppResources.NhapMaHH;
            edtTenHH.LabelText = Droid.AppResources.TenHH;
            edtTenHH.ErrorText = Droid.AppResources.LoiTenHH;
            edtTenHH.PlaceholderText = Droid.AppResources.NhapTenHH;
            edtDvt.LabelText = Droid.AppResources.Dvt;
            edtDvt.ErrorText = Droid.AppResources.LoiDvt;
            edtDvt.PlaceholderText = Droid.AppResources.NhapDvt;
            edtHoatChat.LabelText = Droid.AppResources.HoatChat;
            edtHoatChat.PlaceholderText = Droid.AppResources.NhapHoatChat;
            edtCongDung.LabelText = Droid.AppResources.CongDung;
            edtCongDung.PlaceholderText = Droid.AppResources.NhapCongDung;
            edtGiaGoc.LabelText = Droid.AppResources.GiaVon;
            edtGiaGoc.ErrorText = Droid.AppResources.LoiGiaVon;
            edtGiaGoc.PlaceholderText = Droid.AppResources.NhapGiaVon;
            edtGiaBan.LabelText = Droid.AppResources.GiaBan;
            edtGiaBan.ErrorText = Droid.AppResources.LoiGiaBan;
            edtGiaBan.PlaceholderText = Droid.AppResources.NhapGiaBan;
            cboTrangThai.LabelText = Droid.AppResources.TrangThai;
            cboTrangThai.PlaceholderText = Droid.AppResources.ChonTrangThai;
            btnLuu.Text = Droid.AppResources.Luu;
            // Doubling single quotes keeps the language value inside the SQL string literal, and a
            // null language becomes an empty string.
            var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaTrangThaiKhoa', @NgonNgu='" + (PublicValue.var_NgonNgu ?? "").Replace("'", "''") + "'";

            strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();

            lstTrangThai = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            // The picker's values must include "0" and "1", because both the load path and the
            // save handler use those values for the lock status.
            cboTrangThai.ItemsSource = lstTrangThai;
            var_DieuKien = pDieuKien;
            if (pDieuKien == 1)
            {
                var_strSQL = "EXECUTE GetHangHoa @DieuKien=0"
                    + ", @MaDV='" + (PublicValue.var_MaDonVi ?? "").Replace("'", "''") + "'"
                    + ", @MaHH='" + (pMaHH ?? "").Replace("'", "''") + "'";

                strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();

                List<HangHoa_Model> items = JsonConvert.DeserializeObject<List<HangHoa_Model>>(strJSON);

                // The query must return at least one row; an empty result throws here, out of the
                // constructor.
                edtMaHH.Text = items[0].MaHH;
                edtTenHH.Text = items[0].TenHH;
                edtDvt.Text = items[0].MaDvt;
                edtHoatChat.Text = items[0].HoatChat;
                edtCongDung.Text = items[0].CongDung;
                edtGiaGoc.Value = Convert.ToDecimal(items[0].GiaGoc);
                edtGiaBan.Value = Convert.ToDecimal(items[0].GiaBan);
                // A locked item maps to "1" and any other value to "0", matching the reverse
                // mapping in the save handler.
                if (items[0].Khoa == true)
                {
                    cboTrangThai.SelectedValue = "1";
                }
                else
                {
                    cboTrangThai.SelectedValue = "0";
                }
            }
            else
            {
                // The code is the unit code, "_HH_" and the current time as an OLE Automation
                // date, so unit "DV1" at noon of day 45000 gives "DV1_HH_45000.5". The comma is
                // replaced so that cultures using a decimal comma produce the same form.
                edtMaHH.Text = PublicValue.var_MaDonVi + "_HH_" + DateTime.Now.ToOADate().ToString().Replace(',', '.');
                cboTrangThai.SelectedValue = "0";
                // Hidden, so a new item is always saved with status "0" (unlocked).
                cboTrangThai.IsVisible = false;
            }

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the ad banner is requested each time the page is shown.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {
                HangHoa_Model item = new HangHoa_Model();
                item.MaHH = edtMaHH.Text;
                item.TenHH = edtTenHH.Text;
                item.MaDvt = edtDvt.Text;
                item.HoatChat = edtHoatChat.Text;
                item.CongDung = edtCongDung.Text;
                item.GiaGoc =Convert.ToDouble(edtGiaGoc.Value);
                item.GiaBan = Convert.ToDouble(edtGiaBan.Value);
                // A null selection throws here; the catch below shows that error as an alert.
                if (cboTrangThai.SelectedValue.ToString() == "0")
                {
                    item.Khoa = false;
                }
                else
                {
                    item.Khoa = true;
                }

                string JSON = JsonConvert.SerializeObject(item);

                // Condition 1 makes the same procedure write the item. The N prefix keeps Unicode
                // text in the JSON.
                var_strSQL = "EXECUTE GetHangHoa @DieuKien=1"
                        + ", @JSON=N'" + JSON.Replace("'", "''") + "'"
                        + ", @MaDV='" + (PublicValue.var_MaDonVi ?? "").Replace("'", "''") + "'"
                        + ", @MaChiNhanh='" + (PublicValue.var_MaChiNhanh ?? "").Replace("'", "''") + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQL);

                frm_HangHoa.var_ReLoad = true;
                // PopAsync is not awaited, so the success alert opens while the page is still
                // closing.
                Navigation.PopAsync();
                UserDialogs.Instance.AlertAsync(Droid.AppResources.XuLyThanhCong, Droid.AppResources.ThongBao, "OK");
            }
            catch (Exception ex)
            {
                // The page stays open on failure, so the user can correct the input and save
                // again.
                UserDialogs.Instance.AlertAsync(ex.Message, Droid.AppResources.Loi, "OK");
            }
        }
    }
}
