/*
 * Adds or edits one staff record on a Xamarin.Forms page. The constructor sets the labels and
 * loads the position and status lists. When pDieuKien is 1 it also loads the record by its code
 * and fills in the fields and the avatar. The photo icon's ClassId switches it between adding a
 * photo and deleting it; var_FileName and var_PathFileNameLocal/Server carry the photo state into
 * btnLuu_Clicked. btnLuu_Clicked checks the required fields, uploads a newly chosen photo, sends
 * the record as JSON to GetNhanVien, sets frm_NhanVien.var_ReLoad and pops the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Acr.UserDialogs;
using eClinic.Droid;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace eClinic
{
	public partial class frm_ThemNhanVien : ContentPage
	{
		private List<Lookup_Model> lstChucVu;
		private List<Lookup_Model> lstTrangThai;
		/// <summary>
		/// Static, so it holds the mode of the most recently constructed page rather than one value
		/// per instance.
		/// </summary>
		public static int var_DieuKien;
		/// <summary>
		/// Non-empty only after a photo was taken or picked on this page; the save step uploads
		/// only in that case.
		/// </summary>
		public string var_FileName = "";
		public string var_strSQL = "";
		public string var_PathFileNameLocal = "";
		/// <summary>
		/// Becomes HinhDaiDien on save: the path loaded with the record, the upload target for a
		/// new photo, or empty after a delete.
		/// </summary>
		public string var_PathFileNameServer = "";
		/// <summary>
		/// Stored password loaded in edit mode; the save step compares against it so an untouched
		/// value is not hashed a second time.
		/// </summary>
		public string var_MatKhauCu = "";

		public frm_ThemNhanVien (int pDieuKien, string pMaNV)
		{
			InitializeComponent ();
			// Only 0 titles the page as new; any other value titles it as edit, but only 1 loads a
			// record below.
			if (pDieuKien == 0)
				Title = AppResources.ThemMoi;
			else
				Title = AppResources.ChinhSua;

			edtMaNV.LabelText = AppResources.MaDangNhap;
			edtMaNV.ErrorText = AppResources.LoiMaDangNhap;
			edtMaNV.PlaceholderText = AppResources.NhapMaDangNhap;
			edtMaNV.HelpText = AppResources.NhapKhongDau;
			edtMatKhau.LabelText = AppResources.MatKhau;
			edtMatKhau.ErrorText = AppResources.LoiMatKhau;
			edtMatKhau.PlaceholderText = AppResources.NhapMatKhau;
			edtEmail.LabelText = AppResources.Email;
			edtEmail.ErrorText = AppResources.LoiEmail;
			edtEmail.PlaceholderText = AppResources.NhapEmail;
			edtEmail.HelpText = AppResources.DiaChiLayLaiMatKhau;
			edtSoDienThoai.LabelText = AppResources.SoDienThoai;
			edtSoDienThoai.ErrorText = AppResources.LoiSoDienThoai;
			edtSoDienThoai.PlaceholderText = AppResources.NhapSoDienThoai;
			cboChucVu.LabelText = AppResources.ChucVu;
			cboChucVu.PlaceholderText = AppResources.ChonChucVu;
			cboTrangThai.LabelText = AppResources.TrangThai;
			cboTrangThai.PlaceholderText = AppResources.ChonTrangThai;
			chkXemBaoCao.Label = AppResources.XemBaoCao;
			chkQuanLyDon.Label = AppResources.QuanLyDon;
			chkQuanLyNhanVien.Label = AppResources.QuanLyNhanVien;
			btnLuu.Text = AppResources.Luu;

			// Both lookups call GetThongSo with @DieuKien=3 and differ only in @MaThongSo; the
			// JSON result binds directly as the combo box items.
			var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaChucVu', @NgonNgu='" + SqlText (PublicValue.var_NgonNgu) + "'";
			string json = ExecuteDB.SelectSQLServer (var_strSQL, null).ToString ();
			lstChucVu = JsonConvert.DeserializeObject<List<Lookup_Model>> (json);
			cboChucVu.ItemsSource = lstChucVu;

			var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaTrangThaiKhoa', @NgonNgu='" + SqlText (PublicValue.var_NgonNgu) + "'";
			json = ExecuteDB.SelectSQLServer (var_strSQL, null).ToString ();
			lstTrangThai = JsonConvert.DeserializeObject<List<Lookup_Model>> (json);
			cboTrangThai.ItemsSource = lstTrangThai;

			var_DieuKien = pDieuKien;
			// Edit mode locks the code field because the code identifies the record. Reading
			// lstNhanVien[0] requires the query to return at least one row.
			if (pDieuKien == 1) {
				edtMaNV.IsEnabled = false;
				var_strSQL = "EXECUTE GetNhanVien @DieuKien=0, @MaDV='" + SqlText (PublicValue.var_MaDonVi) + "', @MaNV='" + SqlText (pMaNV) + "'";
				json = ExecuteDB.SelectSQLServer (var_strSQL, null).ToString ();
				List<NhanVien_Model> lstNhanVien = JsonConvert.DeserializeObject<List<NhanVien_Model>> (json);
				edtMaNV.Text = lstNhanVien [0].MaNV;
				edtTenNV.Text = lstNhanVien [0].TenNV;
				edtMatKhau.Text = lstNhanVien [0].MatKhau;
				edtEmail.Text = lstNhanVien [0].Email;
				edtSoDienThoai.Text = lstNhanVien [0].SoDienThoai;
				var_MatKhauCu = lstNhanVien [0].MatKhau;
				cboChucVu.SelectedValue = lstNhanVien [0].MaChucVu;
				// The boolean Khoa maps to status "1" or "0", the same values the save step maps
				// back.
				cboTrangThai.SelectedValue = lstNhanVien [0].Khoa ? "1" : "0";
				chkXemBaoCao.IsChecked = lstNhanVien [0].XemBaoCao;
				chkQuanLyDon.IsChecked = lstNhanVien [0].QuanLyDon;
				chkQuanLyNhanVien.IsChecked = lstNhanVien [0].QuanLyNhanVien;
				// A record with a local image name shows that file and switches the icon to delete
				// mode.
				if (PublicFunction.CheckNullValue (lstNhanVien [0].HinhDaiDienLocal) != "") {
					var_PathFileNameLocal = PublicValue.var_PathImageNhanVien + "/" + lstNhanVien [0].HinhDaiDienLocal;
					imgHienThi.Source = var_PathFileNameLocal;
					var_PathFileNameServer = lstNhanVien [0].HinhDaiDien;
					imgChupAnh.Source = "XoaAnh_128x.png";
					imgChupAnh.ClassId = "XoaAnh";
				}
			} else {
				// A new record's status is fixed at "0" and disabled, so it is always saved with
				// Khoa false.
				edtMaNV.Focus ();
				cboTrangThai.SelectedValue = "0";
				cboTrangThai.IsEnabled = false;
			}

			edtMaNV.Unfocused += EdtMaNV_Unfocused;
			edtEmail.Unfocused += EdtEmail_Unfocused;
		}

		private static string SqlText (object value)
		{
			// Null becomes "", and every single quote is doubled so the value stays inside the SQL
			// string literal; for example a'b becomes a''b.
			return value == null ? "" : value.ToString ().Replace ("'", "''");
		}

		private void EdtMaNV_Unfocused (object sender, FocusEventArgs e)
		{
			if (!PublicFunction.KiemTraDuLieuNhapKhongDau (edtMaNV.Text)) {
				edtMaNV.ErrorText = AppResources.LoiMaDangNhap;
				edtMaNV.HasError = true;
				edtMaNV.Text = "";
				edtMaNV.Focus ();
				return;
			}
			edtMaNV.HasError = false;
			if (PublicFunction.CheckNullValue (edtMaNV.Text) != "") {
				var_strSQL = "EXECUTE GetNhanVien @DieuKien=4, @MaNV='" + SqlText (edtMaNV.Text) + "'";
				object result = ExecuteDB.SelectSQLServer (var_strSQL, null);
				if (PublicFunction.CheckNullValue (result) != "" && result.ToString () != "[]") {
					edtMaNV.ErrorText = AppResources.MaDangNhapTonTai;
					edtMaNV.HasError = true;
					edtMaNV.Text = "";
					edtMaNV.Focus ();
					return;
				}
				edtMaNV.HasError = false;
			}
		}

		private void EdtEmail_Unfocused (object sender, FocusEventArgs e)
		{
			// Unlike the code field, a bad email only sets the error state and keeps the text.
			if (!PublicFunction.CheckIsEmail (edtEmail.Text)) {
				edtEmail.ErrorText = AppResources.LoiEmail;
				edtEmail.HasError = true;
				return;
			}
			edtEmail.HasError = false;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			PublicFunction.LayQuangCaoGoogle (DongQuangCao);
		}

		/// <summary>
		/// Checks the code, email, password and position in that order. At the first one missing it
		/// focuses that field, shows an alert without awaiting it and returns; name and phone are
		/// optional.
		/// </summary>
		private void btnLuu_Clicked (object sender, EventArgs e)
		{
			try {
				if (PublicFunction.CheckNullValue (edtMaNV.Text) == "") {
					edtMaNV.Focus ();
					UserDialogs.Instance.AlertAsync (AppResources.ChuaNhapMaDangNhap, AppResources.ThongBao, "OK");
					return;
				}
				if (PublicFunction.CheckNullValue (edtEmail.Text) == "") {
					edtEmail.Focus ();
					UserDialogs.Instance.AlertAsync (AppResources.EmailChuaNhap, AppResources.ThongBao, "OK");
					return;
				}
				if (PublicFunction.CheckNullValue (edtMatKhau.Text) == "") {
					edtMatKhau.Focus ();
					UserDialogs.Instance.AlertAsync (AppResources.ChuaNhapMatKhau, AppResources.ThongBao, "OK");
					return;
				}
				if (PublicFunction.CheckNullValue (cboChucVu.SelectedValue) == "") {
					cboChucVu.Focus ();
					UserDialogs.Instance.AlertAsync (AppResources.ChuaChonChucVu, AppResources.ThongBao, "OK");
					return;
				}
				// Uploads only a photo chosen on this page; otherwise the loaded or cleared server
				// path is saved unchanged.
				if (var_FileName != "") {
					var_PathFileNameServer = PublicValue.var_PathFTPNhanVien + "/" + var_FileName;
					PublicFunction.UploadFile (var_PathFileNameLocal, var_PathFileNameServer);
				}

				NhanVien_Model nhanVien = new NhanVien_Model ();
				nhanVien.MaNV = edtMaNV.Text;
				nhanVien.TenNV = edtTenNV.Text;
				nhanVien.MatKhau = edtMatKhau.Text;
				nhanVien.Email = edtEmail.Text;
				nhanVien.SoDienThoai = edtSoDienThoai.Text;
				// An unchanged password keeps the stored value. Any other password is MD5-hashed
				// after upper-casing, so "abc" and "ABC" give the same hash. In add mode
				// var_MatKhauCu is "" and an empty password was already rejected, so the password
				// is always hashed.
				if (var_MatKhauCu == edtMatKhau.Text)
					nhanVien.MatKhau = var_MatKhauCu;
				else
					nhanVien.MatKhau = PublicFunction.GetMd5Hash (edtMatKhau.Text.ToUpper ());
				nhanVien.MaChucVu = cboChucVu.SelectedValue.ToString ();
				// Any status other than "0" marks the account as locked.
				nhanVien.Khoa = cboTrangThai.SelectedValue.ToString () != "0";
				nhanVien.HinhDaiDien = var_PathFileNameServer;
				nhanVien.XemBaoCao = chkXemBaoCao.IsChecked.Value;
				nhanVien.QuanLyDon = chkQuanLyDon.IsChecked.Value;
				nhanVien.QuanLyNhanVien = chkQuanLyNhanVien.IsChecked.Value;

				string json = JsonConvert.SerializeObject (nhanVien);
				// @DieuKien=1 writes the record; the N prefix keeps Unicode text in the JSON, and
				// the quotes in it are doubled.
				var_strSQL = "EXECUTE GetNhanVien @DieuKien=1, @JSON=N'" + SqlText (json) + "',  @MaDV='" + SqlText (PublicValue.var_MaDonVi) + "', @MaChiNhanh='" + SqlText (PublicValue.var_MaChiNhanh) + "'";
				ExecuteDB.ExecuteSQLServer (var_strSQL, null);
				frm_NhanVien.var_ReLoad = true;
				Navigation.PopAsync ();
				UserDialogs.Instance.AlertAsync (AppResources.XuLyThanhCong, AppResources.ThongBao, "OK");
			} catch (Exception ex) {
				UserDialogs.Instance.AlertAsync (ex.Message, AppResources.Loi, "OK");
			}
		}

		/// <summary>
		/// A code is required first because the photo file is named after it. ClassId "XoaAnh"
		/// turns the tap into a delete.
		/// </summary>
		private async void imgChupAnh_Clicked (object sender, EventArgs e)
		{
			if (PublicFunction.CheckNullValue (edtMaNV.Text) == "") {
				await UserDialogs.Instance.AlertAsync (AppResources.ChuaNhapMaDangNhap, AppResources.ThongBao, "OK");
				return;
			}
			if (imgChupAnh.ClassId == "XoaAnh") {
				XoaAnh ();
				return;
			}

			var img = (FFImageLoading.Forms.CachedImage)sender;
			await img.ScaleTo (1.5, 100, Easing.CubicIn);
			await img.ScaleTo (1, 100, Easing.CubicOut);

			// Cancelling the sheet returns without changing the icon.
			string action = await UserDialogs.Instance.ActionSheetAsync (AppResources.ThemAnh, "", AppResources.Huy, null, AppResources.MoMayAnh, AppResources.ChonTuThuVien);
			// Both capture methods are async void and are not awaited, so the icon change below
			// runs at once; if the user then cancels the camera or picker, those methods reset the
			// icon to ThemAnh.
			if (action == AppResources.MoMayAnh)
				ChupAnhBangCamera ();
			else if (action == AppResources.ChonTuThuVien)
				ChonAnhTuThuVien ();
			else
				return;

			imgChupAnh.Source = "XoaAnh_128x.png";
			imgChupAnh.ClassId = "XoaAnh";
		}

		private async void ChupAnhBangCamera ()
		{
			if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) {
				await UserDialogs.Instance.AlertAsync (AppResources.KhongMoDuocCamera, AppResources.ThongBao, "OK");
				return;
			}
			// Naming the file after the code means taking another photo overwrites the same local
			// file.
			var_FileName = edtMaNV.Text == null ? "NoImage.jpg" : edtMaNV.Text + ".jpg";
			var options = new StoreCameraMediaOptions {
				Directory = "eClinic",
				SaveToAlbum = false,
				Name = var_FileName,
				CompressionQuality = 50,
				CustomPhotoSize = 50,
				PhotoSize = PhotoSize.Custom,
				MaxWidthHeight = 200,
				DefaultCamera = CameraDevice.Rear
			};
			MediaFile file = await CrossMedia.Current.TakePhotoAsync (options);
			// A null result means no photo was returned, so the photo state and icon are reset.
			if (file == null) {
				var_FileName = "";
				var_PathFileNameLocal = "";
				imgChupAnh.Source = "ThemAnh_128x.png";
				imgChupAnh.ClassId = "ThemAnh";
				return;
			}
			imgChupAnh.Source = "XoaAnh_128x.png";
			imgChupAnh.ClassId = "XoaAnh";
			var_PathFileNameLocal = Path.Combine (PublicValue.var_PathImageNhanVien, var_FileName);
			// A resized copy is written to the local path that the save step uploads; the preview
			// reads the original MediaFile stream.
			ImageResizer.SavePictureToDisk (var_PathFileNameLocal, ImageResizer.ResizeImage (file.Path, PublicValue.var_MaxSizePictureToSave));
			// The stream factory opens the stream first and then disposes the MediaFile.
			imgHienThi.Source = ImageSource.FromStream (() => {
				Stream stream = file.GetStream ();
				file.Dispose ();
				return stream;
			});
		}

		private async void ChonAnhTuThuVien ()
		{
			if (!CrossMedia.Current.IsPickPhotoSupported) {
				await UserDialogs.Instance.AlertAsync (AppResources.CapQuyenTruyCapAnh, AppResources.ThongBao, "OK");
				return;
			}
			MediaFile file = await CrossMedia.Current.PickPhotoAsync (new PickMediaOptions { PhotoSize = PhotoSize.Medium });
			if (file == null) {
				var_FileName = "";
				var_PathFileNameLocal = "";
				imgChupAnh.Source = "ThemAnh_128x.png";
				imgChupAnh.ClassId = "ThemAnh";
				return;
			}
			imgChupAnh.Source = "XoaAnh_128x.png";
			imgChupAnh.ClassId = "XoaAnh";
			// Uses the same naming and resize-and-save steps as the camera path.
			var_FileName = edtMaNV.Text == null ? "NoImage.jpg" : edtMaNV.Text + ".jpg";
			var_PathFileNameLocal = Path.Combine (PublicValue.var_PathImageNhanVien, var_FileName);
			ImageResizer.SavePictureToDisk (var_PathFileNameLocal, ImageResizer.ResizeImage (file.Path, PublicValue.var_MaxSizePictureToSave));
			imgHienThi.Source = ImageSource.FromStream (() => {
				Stream stream = file.GetStream ();
				file.Dispose ();
				return stream;
			});
		}

		/// <summary>
		/// On confirmation it deletes the local file and clears all three path fields, so the save
		/// step writes an empty HinhDaiDien; declining changes nothing.
		/// </summary>
		private async void XoaAnh ()
		{
			bool dongY = await UserDialogs.Instance.ConfirmAsync (AppResources.XoaAnhHienTai, AppResources.XacNhan, AppResources.DongY, AppResources.Huy);
			if (dongY) {
				if (File.Exists (var_PathFileNameLocal))
					File.Delete (var_PathFileNameLocal);
				var_FileName = "";
				var_PathFileNameLocal = "";
				var_PathFileNameServer = "";
				imgHienThi.Source = null;
				imgChupAnh.Source = "ThemAnh_128x.png";
				imgChupAnh.ClassId = "ThemAnh";
			}
		}
	}
}
