/*
 * Lets the signed-in user change their password. The constructor fetches the user's employee
 * record with the GetNhanVien procedure and shows the code and name, keeping the stored password
 * hash. CapNhat_Clicked first requires a new password. It then hashes the typed old password and
 * compares it with the stored hash. Only on a match does it send the new hash to the server, log
 * out locally and close the page.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Runtime;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.QrCode;
using ZXing.Net.Mobile.Forms;
using Plugin.Permissions;
using DevExpress.XamarinForms;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Charts;
using Plugin.Geolocator;
using FFImageLoading.Forms;
using Java.Interop;
using Android.Gms.Ads;
using Mono.Data.Sqlite;
using Acr.UserDialogs;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Forms.Platform;
using FFImageLoading.Work;
using Android.Content.PM;
using OneSignalSDK.Xamarin;
using Plugin.CurrentActivity;
using Plugin.Media;
using Xamarin.Forms.Platform.Android;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_DoiMatKhau : ContentPage
	{
		List<Lookup_Model> lstTrangThaiBan;
		public string var_FileName = "";
		public string var_strSQL = "";
		public string var_PathFileNameLocal = "";
		public string var_PathFileNameServer = "";
		public string var_strJSON = "";
		// The stored hash of the current password, which the old password typed must match.
		string var_MatKhauCu = "";
		public frm_DoiMatKhau ()
		{
			InitializeComponent ();
			Title = eClinic.Droid.AppResources.DoiMatKhau;
			// DieuKien=0 fetches the record for the current unit and login. Each value passes
			// through SqlText, so ab'c is sent as ab''c.
			var_strSQL = "EXECUTE GetNhanVien @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @MaNV='" + SqlText(PublicValue.var_MaDangNhap) + "'";
			var_strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
			var lstGetDM = JsonConvert.DeserializeObject<List<NhanVien_Model>>(var_strJSON);
			// Only the first row is read. An empty result makes lstGetDM[0] throw, and the
			// constructor has no catch around it.
			edtMaNV.Text = lstGetDM[0].MaNV;
			edtTenNV.Text = lstGetDM[0].TenNV;
			var_MatKhauCu = lstGetDM[0].MatKhau;
			edtMaNV.LabelText = eClinic.Droid.AppResources.MaDangNhap;
			edtTenNV.LabelText = eClinic.Droid.AppResources.TenDangNhap;
			edtMatKhau.LabelText = eClinic.Droid.AppResources.MatKhauCu;
			edtMatKhauMoi.LabelText = eClinic.Droid.AppResources.MatKhauMoi;
			edtMatKhauMoi.ErrorText = eClinic.Droid.AppResources.LoiMatKhauMoi;
			edtMatKhauMoi.PlaceholderText = eClinic.Droid.AppResources.NhapMatKhauMoi;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs each time the page appears, so the ad in DongQuangCao is requested again on
			// every return to this page.
			PublicFunction.LayQuangCaoGoogle(DongQuangCao);
		}

		private void CapNhat_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(edtMatKhauMoi.Text))
				{
					edtMatKhauMoi.Focus();
					UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.MatKhauMoiKhongDuocRong, eClinic.Droid.AppResources.ThongBao, "OK");
					return;
				}
				// The old password is upper-cased before hashing, just as the new one is below, so
				// both sides are hashed the same way. Empty input is hashed as an empty string.
				if (PublicFunction.GetMd5Hash((edtMatKhau.Text ?? "").ToUpper()) != var_MatKhauCu)
				{
					edtMatKhau.Focus();
					UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.LoiMatKhau, eClinic.Droid.AppResources.ThongBao, "OK");
					return;
				}
				// DieuKien=3 with @MatKhau writes the upper-cased, hashed new password for this
				// unit and login.
				var_strSQL = "EXECUTE GetNhanVien @DieuKien=3, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @MaNV='" + SqlText(PublicValue.var_MaDangNhap) + "', @MatKhau='" + SqlText(PublicFunction.GetMd5Hash(edtMatKhauMoi.Text.ToUpper())) + "'";
				ExecuteDB.ExecuteSQLServer(var_strSQL, null);
				// Runs only after the server update succeeds. It passes the login name, an empty
				// password and the DangXuat action to the local login handler.
				PublicFunction.XuLyDangNhapSQLite(PublicValue.var_TenDangNhap, "", "DangXuat");
				Navigation.PopAsync();
				UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.XuLyThanhCong, eClinic.Droid.AppResources.ThongBao, "OK");
			}
			catch(Exception ex) {
				// Any failure in the query, the update or the local logout ends here, and its
				// message is shown in an alert.
				UserDialogs.Instance.AlertAsync(ex.Message, eClinic.Droid.AppResources.Loi, "OK");
			}

		}

		/// <summary>
		/// Doubles each single quote so the text fits inside a quoted SQL literal. A null value
		/// becomes an empty string.
		/// </summary>
		private static string SqlText(object value)
		{
			return Convert.ToString(value).Replace("'", "''");
		}
	}
}
