/*
 * A page for entering or editing one record of the DonVi_Model kind. Constructor mode 1 loads an
 * existing record by code into the fields; any other mode sets up a new registration with login
 * fields. CapNhat_Clicked validates the fields and, in registration mode, first obtains a
 * generated code. It then serializes the fields to JSON and sends them through the GetDonVi
 * procedure. Separate handlers take a photo from the camera or gallery and save a resized copy
 * under the record's code, with imgChupAnh's ClassId tracking whether a picture is present;
 * another handler deletes the session's record and returns to the login page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using System.Data;
using Android.Provider;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace eClinic
{
    public partial class frm_ThongTinDonVi : ContentPage
    {

        /// <summary>
        /// Mode passed to the constructor; being static, it holds the mode of the most recently
        /// constructed page, and CapNhat_Clicked branches on it.
        /// </summary>
        public static Int32 var_DieuKien = 0;
        /// <summary>
        /// var_FileName and var_PathFileNameLocal are set by the photo methods, cleared when a pick
        /// is cancelled, and read by XoaAnh to delete the saved copy; var_strSQL is reused for
        /// every query text.
        /// </summary>
        public string var_FileName = "", var_strSQL = "", var_PathFileNameLocal = "", var_PathFileNameServer = "";
        /// <summary>
        /// Holds the JSON text returned by SelectSQLServer before it is deserialized.
        /// </summary>
        public string var_strJSON = "";

        /// <summary>
        /// pMaDV is only read when pDieuKien is 1, where it selects the record to load; with the
        /// default 0 the page starts empty for registration.
        /// </summary>
        public frm_ThongTinDonVi(Int32 pDieuKien = 0, String pMaDV = "")
        {
            InitializeComponent();

            imgChupAnh.IsVisible = false;
            imgHienThi.IsVisible = false;

            Title = eClinic.Droid.AppResources.ThongTinChung;

            edtMaDV.LabelText = eClinic.Droid.AppResources.MaDV;
            edtMaDV.ErrorText = eClinic.Droid.AppResources.LoiMaDV;
            edtMaDV.PlaceholderText = eClinic.Droid.AppResources.NhapMaDV;

            edtTenDV.LabelText = eClinic.Droid.AppResources.TenDV;
            edtTenDV.ErrorText = eClinic.Droid.AppResources.LoiTenDV;
            edtTenDV.PlaceholderText = eClinic.Droid.AppResources.NhapTenDV;

            edtDiaChi.LabelText = eClinic.Droid.AppResources.DiaChi;
            edtDiaChi.ErrorText = eClinic.Droid.AppResources.LoiDiaChi;
            edtDiaChi.PlaceholderText = eClinic.Droid.AppResources.NhapDiaChi;

            edtSoDienThoai.LabelText = eClinic.Droid.AppResources.SoDienThoai;
            edtSoDienThoai.ErrorText = eClinic.Droid.AppResources.LoiSoDienThoai;
            edtSoDienThoai.PlaceholderText = eClinic.Droid.AppResources.NhapSoDienThoai;

            edtTenDangNhap.LabelText = eClinic.Droid.AppResources.HoTenChu;
            edtTenDangNhap.ErrorText = eClinic.Droid.AppResources.LoiHoTenChu;
            edtTenDangNhap.PlaceholderText = eClinic.Droid.AppResources.NhapHoTenChu;

            edtMaDangNhap.LabelText = eClinic.Droid.AppResources.MaDangNhap;
            edtMaDangNhap.ErrorText = eClinic.Droid.AppResources.LoiMaDangNhap;
            edtMaDangNhap.PlaceholderText = eClinic.Droid.AppResources.NhapMaDangNhap;
            edtMaDangNhap.HelpText = eClinic.Droid.AppResources.NhapKhongDau;

            edtMatKhau.LabelText = eClinic.Droid.AppResources.MatKhau;
            edtMatKhau.ErrorText = eClinic.Droid.AppResources.LoiMatKhau;
            edtMatKhau.PlaceholderText = eClinic.Droid.AppResources.NhapMatKhau;

            edtEmail.LabelText = eClinic.Droid.AppResources.Email;
            edtEmail.ErrorText = eClinic.Droid.AppResources.LoiEmail;
            edtEmail.PlaceholderText = eClinic.Droid.AppResources.NhapEmail;

            btnLuu.Text = eClinic.Droid.AppResources.Luu;
            btnXoaThongTin.Text = eClinic.Droid.AppResources.XoaThongTin;
            // Hidden by default; it is shown only in mode 1 for the login checked below.
            btnXoaThongTin.IsVisible = false;

            var_DieuKien = pDieuKien;

            if (pDieuKien == 1)//cap nhat
            {
                // ToUpper makes the comparison case-insensitive, so "test" or "Test" also reveals
                // the delete button.
                if (PublicValue.var_MaDangNhap.ToUpper() == "TEST")
                    btnXoaThongTin.IsVisible = true;

                // Login, owner name, password and email are hidden in mode 1, yet email is still
                // filled below, so CapNhat_Clicked saves the loaded email back unchanged.
                edtMaDangNhap.IsVisible = false;
                edtTenDangNhap.IsVisible = false;
                edtMatKhau.IsVisible = false;
                edtEmail.IsVisible = false;
                // SqlText doubles quotes so the code stays inside the literal, e.g. A'B is sent as
                // 'A''B'.
                var_strSQL = "EXECUTE GetDonVi @DieuKien=0, @MaDV='" + SqlText(pMaDV) + "'";
                var_strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                // The result is read as a JSON array and only its first element is used; an empty
                // array makes list[0] throw out of the constructor.
                var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DonVi_Model>>(var_strJSON);
                edtMaDV.Text = list[0].MaDV;
                edtTenDV.Text = list[0].TenDV;
                edtDiaChi.Text = list[0].DiaChi;
                edtSoDienThoai.Text = list[0].SoDienThoai;
                edtEmail.Text = list[0].Email;
            }
            else//dang ky
            {
                // The code field stays hidden during registration because CapNhat_Clicked fills it
                // with a generated value at save time.
                edtMaDV.IsVisible = false;
                edtMaDangNhap.Unfocused += EdtMaDangNhap_Unfocused;
            }

            // Email validation is wired in both modes, whereas the login-code check is only
            // attached for registration.
            edtEmail.Unfocused += EdtEmail_Unfocused;
        }

        /// <summary>
        /// Returns null for null input, which string concatenation then inserts as empty text;
        /// otherwise each single quote becomes two, e.g. d'x becomes d''x.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Resets ErrorText before flagging, then clears the flag whenever CheckIsEmail accepts the
        /// text.
        /// </summary>
        private void EdtEmail_Unfocused(object sender, FocusEventArgs e)
        {
            if (!PublicFunction.CheckIsEmail(edtEmail.Text))
            {
                edtEmail.ErrorText = eClinic.Droid.AppResources.LoiEmail;
                edtEmail.HasError = true;
            }
            else edtEmail.HasError = false;
        }

        /// <summary>
        /// Two checks in order: a character check that clears the field and refocuses it on
        /// failure, then a lookup that rejects a code already present.
        /// </summary>
        private void EdtMaDangNhap_Unfocused(object sender, FocusEventArgs e)
        {
            if (!PublicFunction.KiemTraDuLieuNhapKhongDau(edtMaDangNhap.Text))
            {
                edtMaDangNhap.ErrorText = eClinic.Droid.AppResources.LoiMaDangNhap;
                edtMaDangNhap.HasError = true;
                edtMaDangNhap.Text = "";
                edtMaDangNhap.Focus();
                return;
            }
            else edtMaDangNhap.HasError = false;
            // The lookup is skipped for empty input, so clearing the field never queries the
            // server.
            if (PublicFunction.CheckNullValue(edtMaDangNhap) != "")
            {
                var_strSQL = "EXECUTE GetNhanVien @DieuKien=4, @MaNV='" + SqlText(edtMaDangNhap.Text) + "'";
                var var_TonTai = ExecuteDB.SelectSQLServer(var_strSQL);
                // An empty JSON array "[]" means no matching row, so only a non-empty result marks
                // the code as taken and clears the field.
                if (PublicFunction.CheckNullValue(var_TonTai) != "" && var_TonTai.ToString() != "[]")
                {
                    edtMaDangNhap.ErrorText = eClinic.Droid.AppResources.MaDangNhapTonTai;
                    edtMaDangNhap.HasError = true;
                    edtMaDangNhap.Text = "";
                }
                else edtMaDangNhap.HasError = false;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so DongQuangCao is refilled each time the page comes back
            // into view.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        private void CapNhat_Clicked(object sender, EventArgs e)
        {
            try
            {
                // This check covers both modes; registration mode repeats it below through
                // CheckNullValue together with the other required fields.
                if (edtTenDV.Text == "")
                {
                    UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.ChuaNhapTenDonVi, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }

                // In registration mode the required fields are checked in a fixed order, and the
                // first empty one receives focus and an alert before the method returns.
                if (var_DieuKien == 0)
                {

                    if (PublicFunction.CheckNullValue(edtTenDV.Text) == "")
                    {
                        edtTenDV.Focus();
                        UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.ChuaNhapTenDonVi, eClinic.Droid.AppResources.ThongBao, "OK");
                        return;
                    }
                    if (PublicFunction.CheckNullValue(edtMaDangNhap.Text) == "")
                    {
                        edtMaDangNhap.Focus();
                        UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.ChuaNhapMaDangNhap, eClinic.Droid.AppResources.ThongBao, "OK");
                        return;
                    }
                    if (PublicFunction.CheckNullValue(edtMatKhau.Text) == "")
                    {
                        edtMatKhau.Focus();
                        UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.ChuaNhapMatKhau, eClinic.Droid.AppResources.ThongBao, "OK");
                        return;
                    }
                    if (PublicFunction.CheckNullValue(edtEmail.Text) == "")
                    {
                        edtEmail.Focus();
                        UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.EmailChuaNhap, eClinic.Droid.AppResources.ThongBao, "OK");
                        return;
                    }
                    //lấy mã đơn vị
                    var_strSQL = "EXECUTE GetHeThongGhiSo @MaChucNang='DV', @KyHieu='DV'";
                    // The procedure returns a JSON list whose first KetQua becomes the new code;
                    // it is written into the hidden edtMaDV so the model below and later photo
                    // file names use it.
                    var_strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                    var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ThongSo_Model>>(var_strJSON);
                    edtMaDV.Text = list[0].KetQua;
                }

                DonVi_Model clsDonVi_Model = new DonVi_Model();

                // Login credentials are only sent when registering.
                if (var_DieuKien == 0)
                {
                    clsDonVi_Model.MaDangNhap = edtMaDangNhap.Text;
                    clsDonVi_Model.TenDangNhap = edtTenDangNhap.Text;
                    // The password is upper-cased before hashing, so "abc" and "ABC" produce the
                    // same MD5 value.
                    clsDonVi_Model.MatKhau = PublicFunction.GetMd5Hash(edtMatKhau.Text.ToUpper());
                }

                clsDonVi_Model.MaDV = edtMaDV.Text;
                clsDonVi_Model.TenDV = edtTenDV.Text;
                clsDonVi_Model.DiaChi = edtDiaChi.Text;
                clsDonVi_Model.SoDienThoai = edtSoDienThoai.Text;
                clsDonVi_Model.Email = edtEmail.Text;

                // All field values travel as one JSON string; the N prefix below makes it a
                // Unicode literal so Vietnamese text keeps its characters.
                string var_JSON = Newtonsoft.Json.JsonConvert.SerializeObject(clsDonVi_Model);

                // @MaDV here is the session's PublicValue.var_MaDonVi, while the record's own code
                // travels inside the JSON; in mode 1 edtMaDangNhap is hidden, so its text usually
                // contributes an empty value.
                var_strSQL = "EXECUTE GetDonVi @DieuKien=1, @JSON=N'" + SqlText(var_JSON) + "', " +
              " @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @MaChiNhanh='" + SqlText(PublicValue.var_MaChiNhanh) + "', " +
              " @MaDangNhap='" + SqlText(edtMaDangNhap.Text) + "'";
                // Exceptions from this call go to the catch below before the page is popped; the
                // returned text is not inspected here.
                ExecuteDB.ExecuteSQLServer(var_strSQL);
                // PopAsync is not awaited, so the success alert is raised while the page is
                // leaving.
                Navigation.PopAsync();

                if (var_DieuKien == 0)
                {
                    UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.DangKyThanhCong, eClinic.Droid.AppResources.ThongBao, "OK");
                }
                else
                {
                    UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.XuLyThanhCong, eClinic.Droid.AppResources.ThongBao, "OK");
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.AlertAsync(ex.Message, eClinic.Droid.AppResources.Loi, "OK");
            }
        }

        /// <summary>
        /// A non-empty code is required because it becomes the photo's file name.
        /// </summary>
        private async void imgChupAnh_Clicked(object sender, EventArgs e)
        {

            if (PublicFunction.CheckNullValue(edtMaDV.Text) == "")
            {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.ChuaNhapMaCoSoKinhDoanh, eClinic.Droid.AppResources.ThongBao, "OK");
                return;
            }

            // ClassId is the picture state: "XoaAnh" once a photo is set, "ThemAnh" otherwise, so
            // the same button either adds or removes.
            if (imgChupAnh.ClassId == "XoaAnh")
            {
                XoaAnh();
                return;
            }
            CachedImage img = (CachedImage)sender;
            // Pulse animation: scale to 1.5 over 100 ms, then back to 1 over 100 ms.
            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1, 100, Easing.CubicOut);
            // With var_Option at 3, the action-sheet branch is the one taken.
            var var_Option = 3;
            switch (var_Option)
            {
                case 1:
                    ChupAnhBangCamera();
                    break;
                case 2:
                    ChonAnhTuThuVien();
                    break;
                case 3:
                    string action = await UserDialogs.Instance.ActionSheetAsync(eClinic.Droid.AppResources.ThemAnh, "", Droid.AppResources.Huy, null, new string[] { eClinic.Droid.AppResources.MoMayAnh, eClinic.Droid.AppResources.ChonTuThuVien });
                    // The choice is matched by comparing the returned text with the localized
                    // labels; cancel or any other text returns before the icon changes.
                    switch (action)
                    {
                        case string _ when action == eClinic.Droid.AppResources.MoMayAnh:
                            ChupAnhBangCamera();
                            break;
                        case string _ when action == eClinic.Droid.AppResources.ChonTuThuVien:
                            ChonAnhTuThuVien();
                            break;
                        default:
                            return;
                    }
                    break;
            }
            // The capture methods are async void and not awaited, so this runs before a photo
            // exists; if the user cancels, those methods reset the icon to "ThemAnh" themselves.
            imgChupAnh.Source = "XoaAnh_128x.png";
            imgChupAnh.ClassId = "XoaAnh";
        }

        /// <summary>
        /// Checks camera support, captures a small rear-camera photo named after the code, saves a
        /// resized copy locally and shows it in imgHienThi.
        /// </summary>
        private async void ChupAnhBangCamera()
        {
            if (!CrossMedia.Current.IsCameraAvailable ||
                !CrossMedia.Current.IsTakePhotoSupported)
            {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.KhongMoDuocCamera, eClinic.Droid.AppResources.ThongBao, "OK");
                return;
            }

            // For example, code ABC gives ABC.jpg; a null code gives NoImage.jpg.
            var_FileName = edtMaDV.Text == null ? "NoImage.jpg" : edtMaDV.Text + ".jpg";
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "eClinic",
                SaveToAlbum = false,
                Name = var_FileName,
                CompressionQuality = 50,
                CustomPhotoSize = 50,
                PhotoSize = PhotoSize.Custom,
                MaxWidthHeight = 200,
                DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
            });

            // A cancelled capture returns null; the name, path and add-photo icon are reset so
            // XoaAnh has nothing to delete.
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
            //save image to public folder
            var_PathFileNameLocal = System.IO.Path.Combine(PublicValue.var_PathImageDonVi, var_FileName);
            ImageResizer.SavePictureToDisk(var_PathFileNameLocal,
                 ImageResizer.ResizeImage(file.Path, PublicValue.var_MaxSizePictureToSave));
            //hien thi hinh tren form
            imgHienThi.Source = ImageSource.FromStream(() =>
            {
                // The lambda runs when the image loads; the stream is taken first and the media
                // file object is disposed afterwards.
                var stream = file.GetStream();
                file.Dispose();
                return stream;
            });
        }

        /// <summary>
        /// Same flow as ChupAnhBangCamera for a gallery pick, except the file name is computed only
        /// after a photo is chosen.
        /// </summary>
        private async void ChonAnhTuThuVien()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.CapQuyenTruyCapAnh, eClinic.Droid.AppResources.ThongBao, "OK");
                return;
            }

            // Medium size only limits the picked image; the stored copy is still resized to
            // PublicValue.var_MaxSizePictureToSave.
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

            var_FileName = edtMaDV.Text == null ? "NoImage.jpg" : edtMaDV.Text + ".jpg";
            var_PathFileNameLocal = System.IO.Path.Combine(PublicValue.var_PathImageDonVi, var_FileName);
            ImageResizer.SavePictureToDisk(var_PathFileNameLocal,
                        ImageResizer.ResizeImage(file.Path, PublicValue.var_MaxSizePictureToSave));

            //hien thi hinh tren form
            imgHienThi.Source = ImageSource.FromStream(() =>
            {
                var stream = file.GetStream();
                file.Dispose();
                return stream;
            });
        }
        /// <summary>
        /// Deletes only after confirmation; declining leaves the file, preview and icon as they
        /// are.
        /// </summary>
        private async void XoaAnh()
        {
            Boolean confirm = await UserDialogs.Instance.ConfirmAsync(eClinic.Droid.AppResources.XoaAnhHienTai, eClinic.Droid.AppResources.XacNhan, eClinic.Droid.AppResources.DongY, eClinic.Droid.AppResources.Huy);
            if (confirm)
            {
                // File.Exists returns false for an empty path, so nothing is deleted when no photo
                // was saved.
                if (System.IO.File.Exists(var_PathFileNameLocal)) System.IO.File.Delete(var_PathFileNameLocal);
                imgHienThi.Source = null;
                imgChupAnh.Source = "ThemAnh_128x.png";
                imgChupAnh.ClassId = "ThemAnh";
            }
        }

        /// <summary>
        /// Deletes the record of the session's PublicValue.var_MaDonVi, not the code shown on the
        /// page.
        /// </summary>
        private async void Xoa_Clicked(object sender, EventArgs e)
        {
            Boolean confirm = await UserDialogs.Instance.ConfirmAsync(eClinic.Droid.AppResources.BanMuonXoaThongTin, eClinic.Droid.AppResources.XacNhan, eClinic.Droid.AppResources.DongY, eClinic.Droid.AppResources.Huy);
            if (confirm)
            {
                String var_strSQL = "EXECUTE GetDonVi @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "'";
                String var_Loi = ExecuteDB.ExecuteSQLServer(var_strSQL);
                // ExecuteSQLServer's empty return text is treated as success; any other text is
                // shown as the error.
                if (var_Loi == "")
                {
                    UserDialogs.Instance.Alert(eClinic.Droid.AppResources.XuLyThanhCong, eClinic.Droid.AppResources.ThongBao, "OK");
                    PublicValue.var_MaDangNhap = "";
                    // Replacing MainPage drops the whole navigation stack, so the user cannot go
                    // back to this page after the login is cleared.
                    Application.Current.MainPage = new NavigationPage(new frm_DangNhap(0, ""))
                    {
                        BarBackgroundColor = Color.FromHex("#048be7"),
                        BarTextColor = Color.White
                    };
                }
                else
                    UserDialogs.Instance.Alert(var_Loi, eClinic.Droid.AppResources.Loi, "OK");
            }
        }
    }
}
