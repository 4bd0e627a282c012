/*
 * Builds a page for adding or editing a customer. The constructor sets labels from resources,
 * loads the gender and status lookup lists through stored-procedure calls and, in edit mode, loads
 * the customer into the controls. The birth date and age fields update each other when either
 * loses focus. A photo taken or picked is resized and saved locally under the customer code, and
 * the picture button's ClassId switches it between adding and removing a photo. Saving checks the
 * required fields, uploads a newly chosen photo, sends the record as JSON to the same procedure
 * and closes the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Data;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ThemKhachHang : ContentPage
    {
        /// <summary>
        /// Gender and status lookup rows, deserialized from JSON and bound to the two combo boxes.
        /// </summary>
        List<Lookup_Model> lstGioiTinh;
        List<Lookup_Model> lstTrangThai;

        /// <summary>
        /// Local photo file name, set only when a photo is taken or picked and cleared on cancel or
        /// delete; a non-empty value makes save upload the photo.
        /// </summary>
        public string var_FileName = "";

        /// <summary>
        /// Last SQL text built; each query overwrites it before it is run.
        /// </summary>
        public string var_strSQL = "";
        /// <summary>
        /// Full local path of the photo shown; the upload on save reads from it.
        /// </summary>
        public string var_PathFileNameLocal = "";
        /// <summary>
        /// Path stored as HinhDaiDien on save: the loaded value in edit mode, the upload path after
        /// a new photo, or empty after deleting.
        /// </summary>
        public string var_PathFileNameServer = "";
        public string var_MatKhauCu = "";

        /// <summary>
        /// Static, so it holds the mode of the most recently constructed page and is shared by
        /// every instance.
        /// </summary>
        public static int var_DieuKien;

        /// <summary>
        /// pDieuKien 0 opens a new record and 1 loads pMaKH for editing; any other non-zero value
        /// gets the edit title but no loaded data.
        /// </summary>
        public frm_ThemKhachHang(int pDieuKien, string pMaKH = "")
        {
            InitializeComponent();

            // Cài đặt thông số cho các control
            if (pDieuKien == 0)
                Title = Droid.AppResources.ThemMoi;
            else Title = Droid.AppResources.ChinhSua;

            edtMaKH.LabelText = Droid.AppResources.MaKH;
            edtMaKH.PlaceholderText = Droid.AppResources.NhapMaKH;

            edtTenKH.LabelText = Droid.AppResources.TenKH;
            edtTenKH.ErrorText = Droid.AppResources.LoiTenKH;
            edtTenKH.PlaceholderText = Droid.AppResources.NhapTenKH;

            edtDiaChi.LabelText = Droid.AppResources.DiaChi;
            edtDiaChi.PlaceholderText = Droid.AppResources.NhapDiaChi;

            edtSoDienThoai.LabelText = Droid.AppResources.SoDienThoai;
            edtSoDienThoai.ErrorText = Droid.AppResources.LoiSoDienThoai;
            edtSoDienThoai.PlaceholderText = Droid.AppResources.NhapSoDienThoai;

            dtpNgaySinh.LabelText = Droid.AppResources.NgaySinh;
            dtpNgaySinh.ErrorText = Droid.AppResources.LoiNgaySinh;
            dtpNgaySinh.PlaceholderText = Droid.AppResources.ChonNgaySinh;
            dtpNgaySinh.Unfocused += DtpNgaySinh_Unfocused;

            edtTuoi.LabelText = Droid.AppResources.Tuoi;
            edtTuoi.ErrorText = Droid.AppResources.LoiTuoi;
            edtTuoi.PlaceholderText = Droid.AppResources.NhapTuoi;
            edtTuoi.Unfocused += EdtTuoi_Unfocused;

            cboGioiTinh.LabelText = Droid.AppResources.GioiTinh;
            cboGioiTinh.PlaceholderText = Droid.AppResources.ChonGioiTinh;

            cboTrangThai.LabelText = Droid.AppResources.TrangThai;
            cboTrangThai.PlaceholderText = Droid.AppResources.ChonTrangThai;

            btnLuu.Text = Droid.AppResources.Luu;

            // Lấy dữ liệu Giới tính
            var_strSQL = @"EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaGioiTinh', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            // The procedure result is converted to a JSON string and turned into lookup rows.
            string lstrJson = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstGioiTinh = JsonConvert.DeserializeObject<List<Lookup_Model>>(lstrJson);
            cboGioiTinh.ItemsSource = lstGioiTinh;

            // Lấy dữ liệu Trạng thái
            var_strSQL = @"EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaTrangThaiKhoa', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            lstrJson = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstTrangThai = JsonConvert.DeserializeObject<List<Lookup_Model>>(lstrJson);
            cboTrangThai.ItemsSource = lstTrangThai;

            var_DieuKien = pDieuKien;
            if (pDieuKien == 1)
            {
                // Lấy thông tin sau đó gán dữ liệu vào các control.
                var_strSQL = @"EXECUTE GetKhachHang @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @MaKH='" + SqlText(pMaKH) + "'";
                lstrJson = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                // At least one row is needed; an empty list makes lst[0] throw, and no handler
                // here catches it.
                List<KhachHang_Model> lst = JsonConvert.DeserializeObject<List<KhachHang_Model>>(lstrJson);
                edtMaKH.Text = lst[0].MaKH;
                edtTenKH.Text = lst[0].TenKH;
                edtSoDienThoai.Text = lst[0].SoDienThoai;
                edtDiaChi.Text = lst[0].DiaChi;
                dtpNgaySinh.Date = lst[0].NgaySinh;
                // Age is the plain year difference, with no birthday adjustment.
                edtTuoi.Text = (DateTime.Now.Year - lst[0].NgaySinh.Year).ToString();
                cboGioiTinh.SelectedValue = lst[0].MaGioiTinh;
                // The status combo uses "1" for a locked customer and "0" otherwise, matching how
                // save turns it back into Khoa.
                cboTrangThai.SelectedValue = lst[0].Khoa == true ? "1" : "0";

                // Hình đại diện
                if (PublicFunction.CheckNullValue(lst[0].HinhDaiDienLocal) != "")
                {
                    // The database keeps only the local file name; the folder comes from
                    // PublicValue.
                    var_PathFileNameLocal = PublicValue.var_PathImageKhachHang + "/" + lst[0].HinhDaiDienLocal;
                    imgHienThi.Source = var_PathFileNameLocal;

                    var_PathFileNameServer = lst[0].HinhDaiDien;
                    // A photo exists, so the button starts in its remove state.
                    imgChupAnh.Source = "XoaAnh_128x.png";
                    imgChupAnh.ClassId = "XoaAnh";
                }

                grdQRCode.Children.Add(PublicFunction.TaoQRCode(lst[0].MaKH));
            }
            else
            {
                // A new code is the unit code, "_KH_" and the current time as an OLE Automation
                // date (days plus a fraction of a day); a comma decimal separator is turned into a
                // dot so the code does not depend on culture.
                edtMaKH.Text = PublicValue.var_MaDonVi + "_KH_" + DateTime.Now.ToOADate().ToString().Replace(',', '.');
                cboTrangThai.SelectedValue = "0";
                // New customers always start unlocked, and the status choice is hidden.
                cboTrangThai.IsVisible = false;
            }

            edtTenKH.Focus();
        }

        // Event--------------------------------------------------------
        #region Event
        private void DtpNgaySinh_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {                                
                // A birth year equal to the current year shows age 1; otherwise it is the year
                // difference, so a birth year ten years back gives "10". A null date makes .Value
                // throw, and the empty catch leaves the age unchanged.
                edtTuoi.Text = dtpNgaySinh.Date.Value.Year == DateTime.Now.Year ? "1" : (DateTime.Now.Year - dtpNgaySinh.Date.Value.Year).ToString();                                
            }
            catch { }
        }

        private void EdtTuoi_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // Age 1 maps to 1 January of the current year, and any other age N to 1 January N
                // years back; age 10 gives 1 January ten years ago, and age 0 gives the current
                // year. Text that is not a number, or that is too large for Int16 or AddYears,
                // throws and is ignored.
                dtpNgaySinh.Date = Convert.ToInt16(edtTuoi.Text) == 1 ? new DateTime(DateTime.Now.Year, 1, 1) : new DateTime(DateTime.Now.Year, 1, 1).AddYears(-Convert.ToInt16(edtTuoi.Text));
            }
            catch { }
        }

        /// <summary>
        /// Converts a value to text, using "" for null, and doubles single quotes so the value
        /// stays inside a quoted SQL literal; O'Hara becomes O''Hara.
        /// </summary>
        private static string SqlText(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }

        private bool KiemTraNgaySinh(string dateInString)
        {
            if (DateTime.TryParse("19840101", out DateTime result))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// When the code fails PublicFunction.KiemTraDuLieuNhapKhongDau, the field shows an error,
        /// is emptied and takes focus back.
        /// </summary>
        private void EdtMaKH_Unfocused(object sender, FocusEventArgs e)
        {
            if (!PublicFunction.KiemTraDuLieuNhapKhongDau(edtMaKH.Text))
            {
                edtMaKH.ErrorText = Droid.AppResources.LoiMaDangNhap;
                edtMaKH.HasError = true;
                edtMaKH.Text = "";
                edtMaKH.Focus();
            }
            else edtMaKH.HasError = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, passing DongQuangCao to PublicFunction.LayQuangCaoGoogle.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
        #endregion

        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {                
                // Checks run in this order and stop at the first failure; the alerts are not
                // awaited, so the method returns right away.
                if (PublicFunction.CheckNullValue(edtMaKH.Text) == "")
                {
                    edtMaKH.Focus();
                    UserDialogs.Instance.AlertAsync(Droid.AppResources.ChuaNhapMaKH, Droid.AppResources.ThongBao, "OK");
                    return;
                }

                if (PublicFunction.CheckNullValue(edtTenKH.Text) == "")
                {
                    edtTenKH.Focus();
                    UserDialogs.Instance.AlertAsync(Droid.AppResources.ChuaNhapTenKH, Droid.AppResources.ThongBao, "OK");
                    return;
                }
                if (PublicFunction.CheckNullValue(cboGioiTinh.SelectedValue) == "")
                {
                    cboGioiTinh.Focus();
                    UserDialogs.Instance.AlertAsync(Droid.AppResources.ChuaChonChucVu, Droid.AppResources.ThongBao, "OK");
                    return;
                }
                if (dtpNgaySinh.Date == null)
                {
                    dtpNgaySinh.Focus();
                    UserDialogs.Instance.AlertAsync(Droid.AppResources.LoiNgaySinh, Droid.AppResources.ThongBao, "OK");
                    return;
                }
                // Uploads only when a new photo was chosen in this session, and this must happen
                // before HinhDaiDien is filled from var_PathFileNameServer.
                if (var_FileName != "")
                {
                    var_PathFileNameServer = PublicValue.var_PathFTPKhachHang + "/" + var_FileName;
                    PublicFunction.UploadFile(var_PathFileNameLocal, var_PathFileNameServer);
                }

                KhachHang_Model item = new KhachHang_Model();
                item.MaKH = edtMaKH.Text;
                item.TenKH = edtTenKH.Text;
                item.DiaChi = edtDiaChi.Text;
                item.SoDienThoai = edtSoDienThoai.Text;
                item.NgaySinh = dtpNgaySinh.Date.Value;
                item.MaGioiTinh = cboGioiTinh.SelectedValue.ToString();
                // Any status other than "0" counts as locked.
                item.Khoa = cboTrangThai.SelectedValue.ToString() != "0";
                item.HinhDaiDien = var_PathFileNameServer;

                // Lưu dữ liệu
                string lstrJson = JsonConvert.SerializeObject(item);
                // The JSON is passed as an N'...' Unicode literal so Vietnamese characters in
                // names and addresses survive. Its quotes are doubled by SqlText like every other
                // value.
                var_strSQL = @"EXECUTE GetKhachHang @DieuKien=1, @JSON=N'" + SqlText(lstrJson) + "', " +
                             " @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @MaChiNhanh='" + SqlText(PublicValue.var_MaChiNhanh) + "'";
                // @DieuKien=1 on GetKhachHang saves the record, while the constructor reads it
                // with 0.
                ExecuteDB.ExecuteSQLServer(var_strSQL);                

                // Load lại dữ liệu
                frm_KhachHang.var_ReLoad = true;
                Navigation.PopAsync();

                UserDialogs.Instance.AlertAsync(Droid.AppResources.XuLyThanhCong, Droid.AppResources.ThongBao, "OK");                
            }
            catch (Exception ex)
            {
                // Any failure, including a failed upload, shows the message and leaves the page
                // open with its data.
                UserDialogs.Instance.AlertAsync(ex.Message, Droid.AppResources.Loi, "OK");
            }
        }

        private async void imgChupAnh_Clicked(object sender, EventArgs e)
        {
            // The photo file is named after the customer code, so a code is required first.
            if (PublicFunction.CheckNullValue(edtMaKH.Text) == "")
            {
                await UserDialogs.Instance.AlertAsync(Droid.AppResources.ChuaNhapMaDangNhap, Droid.AppResources.ThongBao, "OK");
                return;
            }
            // ClassId records the button state: "XoaAnh" means a photo is present and a tap offers
            // to remove it.
            if (imgChupAnh.ClassId == "XoaAnh")
            {
                XoaAnh();
                return;
            }

            var img = (FFImageLoading.Forms.CachedImage)sender;
            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1.0, 100, Easing.CubicOut);

            // With the value fixed at 3, the user picks the camera or the gallery from an action
            // sheet; cancelling returns without changing the button.
            int var_Option = 3;
            switch (var_Option)
            {
                case 1:
                    ChupAnhBangCamera();
                    break;

                case 2:
                    ChonAnhTuThuVien();
                    break;

                case 3:
                    string action = await UserDialogs.Instance.ActionSheetAsync(Droid.AppResources.ThemAnh, "", Droid.AppResources.Huy, null, Droid.AppResources.MoMayAnh, Droid.AppResources.ChonTuThuVien);
                    if (action == Droid.AppResources.MoMayAnh)
                        ChupAnhBangCamera();
                    else if (action == Droid.AppResources.ChonTuThuVien)
                        ChonAnhTuThuVien();
                    else
                        return;
                    break;
            }

            imgChupAnh.Source = "XoaAnh_128x.png";
            imgChupAnh.ClassId = "XoaAnh";
        }

        private async void ChupAnhBangCamera()
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await UserDialogs.Instance.AlertAsync(Droid.AppResources.KhongMoDuocCamera, Droid.AppResources.ThongBao, "OK");
                return;
            }

            // Saving again with the same code replaces the file with the same name.
            var_FileName = edtMaKH.Text == null ? "NoImage.jpg" : edtMaKH.Text + ".jpg";

            var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "eClinic",
                SaveToAlbum = false,
                Name = var_FileName,
                CompressionQuality = 50,
                CustomPhotoSize = 50,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                MaxWidthHeight = 200,
                DefaultCamera = CameraDevice.Rear
            });

            // A null result means the capture was cancelled, so the photo state is reset to "no
            // photo".
            if (file == null)
            {
                var_FileName = "";
                var_PathFileNameLocal = "";

                imgChupAnh.Source = "ThemAnh_128x.png";
                imgChupAnh.ClassId = "ThemAnh";

                return;
            }

            imgChupAnh.Source = "XoaAnh_128x.png";
            imgChupAnh.ClassId = "XoaAnh";

            var_PathFileNameLocal = Path.Combine(PublicValue.var_PathImageKhachHang, var_FileName);
            // Saves a copy resized to PublicValue.var_MaxSizePictureToSave at the local path,
            // which save later uploads.
            ImageResizer.SavePictureToDisk(var_PathFileNameLocal, ImageResizer.ResizeImage(file.Path, PublicValue.var_MaxSizePictureToSave));
            imgHienThi.Source = ImageSource.FromStream(() =>
            {
                // The preview reads the picked file's stream, and the file object is disposed once
                // the stream is obtained.
                var stream = file.GetStream();
                file.Dispose();
                return stream;
            });
        }

        private async void ChonAnhTuThuVien()
        {
            // Without gallery support the user is asked for photo access and nothing changes.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await UserDialogs.Instance.AlertAsync(Droid.AppResources.CapQuyenTruyCapAnh, Droid.AppResources.ThongBao, "OK");
                return;
            }
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium
            });

            if (file == null)
            {                
                var_FileName = "";
                var_PathFileNameLocal = "";

                imgChupAnh.Source = "ThemAnh_128x.png";
                imgChupAnh.ClassId = "ThemAnh";

                return;
            }
            
            imgChupAnh.Source = "XoaAnh_128x.png";
            imgChupAnh.ClassId = "XoaAnh";

            // Same naming and resizing as the camera path, so both sources produce the same local
            // file name.
            var_FileName = edtMaKH.Text == null ? "NoImage.jpg" : edtMaKH.Text + ".jpg";
            var_PathFileNameLocal = Path.Combine(PublicValue.var_PathImageKhachHang, var_FileName);
            ImageResizer.SavePictureToDisk(var_PathFileNameLocal, ImageResizer.ResizeImage(file.Path, PublicValue.var_MaxSizePictureToSave));
            imgHienThi.Source = ImageSource.FromStream(() =>
            {
                var stream = file.GetStream();
                file.Dispose();
                return stream;
            });
        }

        private async void XoaAnh()
        {
            // Nothing changes unless the user confirms.
            bool dongY = await UserDialogs.Instance.ConfirmAsync(Droid.AppResources.XoaAnhHienTai, Droid.AppResources.XacNhan, Droid.AppResources.DongY, Droid.AppResources.Huy);
            if (dongY)
            {
                // Xóa theo path
                if (File.Exists(var_PathFileNameLocal))
                    File.Delete(var_PathFileNameLocal);
                // Clearing both names makes the next save skip the upload and store an empty
                // HinhDaiDien.
                var_FileName = "";
                var_PathFileNameServer = "";

                imgHienThi.Source = null;
                                
                imgChupAnh.Source = "ThemAnh_128x.png";
                imgChupAnh.ClassId = "ThemAnh";
            }
        }
    }
}
