/*
 * Holds static helpers shared across the app's pages. Most of them build a stored-procedure
 * EXECUTE string from values in PublicValue, send it through ExecuteDB.SelectSQLServer and parse
 * the returned JSON text into models or back into PublicValue fields. CheckVersion fills the
 * update and advertising settings that LayQuangCaoGoogle later reads. LayThongTinDangNhap fills
 * the session values that LuuThongTinSuDung and KiemTraNgayChungTu depend on. Image downloads run
 * in the background and are tracked in a static list, while saved logins live in the local SQLite
 * table tbDangNhap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Acr.UserDialogs;
using System.Net;
using Android.Graphics;
using System.ComponentModel;
using Plugin.CurrentActivity;
using AndroidX.AppCompat.App;
using System.Net.Http;
using DevExpress.XamarinForms.Editors;
using System.Text.RegularExpressions;
using System.Diagnostics;
using DevExpress.XamarinForms.CollectionView;
using ZXing.Net.Mobile.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Android.Provider;
using Android.Database;
using Android.Media;

namespace eClinic
{
    class PublicFunction
    {
        /// <summary>
        /// Holds the last SQL text built by the login methods. CheckVersion declares a local with
        /// the same name and leaves this field untouched.
        /// </summary>
        public static string var_strSQL = "";
        /// <summary>
        /// Starts far in the past so the first CheckVersion call always queries the server.
        /// </summary>
        public static DateTime dtLastTimeCheckVersion = new DateTime(1900, 1, 1);
        /// <summary>
        /// Counts finished image downloads, whether they succeeded, failed or were cancelled.
        /// </summary>
        private static int var_TongFileDownload = 0;
        // Downloads in progress, held until they complete so that they are not collected first.
        private static List<System.Net.WebClient> lstDownload = new List<System.Net.WebClient>();

        public static bool CheckVersion()
        {
            try
            {
                // Checks at most once per 24 hours. With a last check at 08:00, a call at 07:59
                // the next day skips the query and returns true, while one at 08:01 queries. The
                // time is stored before the query, so a failed query also waits a day.
                if (dtLastTimeCheckVersion.AddHours(24) < DateTime.Now)
                {
                    dtLastTimeCheckVersion = DateTime.Now;
                    string TenPhanMem = "eClinicAndroid";
                    string var_strSQL = " EXECUTE GetPhanMem @DieuKien=0, @TenPhanMem='" + TenPhanMem + "', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
                    // Only the first row of the returned JSON array is read. A missing field, or a
                    // non-number in YeuCauCapNhat or QuangCao, throws into the catch, which
                    // returns false.
                    string output = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                    if (output != "")
                    {
                        JArray json = JArray.Parse(output);
                        PublicValue.var_PhienBanPhanMemServer = json[0]["PhienBan"].ToString();
                        PublicValue.var_PhienBanPhanMemServerMoi = json[0]["PhienBanMoi"].ToString();
                        PublicValue.var_LienKetBanner = json[0]["LienKetBanner"].ToString();
                        PublicValue.var_LienKetUpdateAndroid = json[0]["LienKetUpdateAndroid"].ToString();
                        PublicValue.var_LienKetUpdateIOS = json[0]["LienKetUpdateIOS"].ToString();
                        PublicValue.var_YeuCauCapNhat = (int)json[0]["YeuCauCapNhat"];
                        // Turns literal backslash-n sequences from the server into real line
                        // breaks for the dialog.
                        PublicValue.var_NoiDungCapNhat = json[0]["NoiDungCapNhat"].ToString().Replace("\\n", "\n");
                        PublicValue.var_QuangCao = (int)json[0]["QuangCao"];
                        PublicValue.var_ThongTinBanQuyen = json[0]["ThongTinBanQuyen"].ToString().Replace("\\n", "\n");

                        if (PublicValue.var_YeuCauCapNhat == 1)
                        {
                            // An update is demanded only when the installed version matches
                            // neither the current nor the new server version. For example, local
                            // 2.1 with server 2.1 and new 2.2 passes.
                            if (PublicValue.var_PhienBanPhanMemServer != PublicValue.var_PhienBanPhanMemLocal
                                   && PublicValue.var_PhienBanPhanMemServerMoi != PublicValue.var_PhienBanPhanMemLocal)
                            {
                                // Resetting the time makes the next call check again, so the
                                // prompt keeps returning until the versions match.
                                dtLastTimeCheckVersion = new DateTime(1900, 1, 1);
                                // The dialog runs on the UI thread, and the method returns false
                                // without waiting for the answer. Either answer closes the main
                                // window; choosing to update first opens the platform's update
                                // link.
                                Device.BeginInvokeOnMainThread(async () =>
                                 {
                                     bool var_Confirm = await UserDialogs.Instance.ConfirmAsync(eClinic.Droid.AppResources.PhienBanMoiNhat + " " + PublicValue.var_PhienBanPhanMemServerMoi
                                         + "\n" + PublicValue.var_NoiDungCapNhat, eClinic.Droid.AppResources.ThongBao, eClinic.Droid.AppResources.CapNhat, eClinic.Droid.AppResources.Dong);
                                     if (var_Confirm)
                                     {
                                         string PathUpdate = "";
                                         var deviceType = Device.RuntimePlatform;
                                         if (deviceType == Device.iOS)
                                         {
                                             PathUpdate = PublicValue.var_LienKetUpdateIOS;
                                         }
                                         else
                                         {
                                             PathUpdate = PublicValue.var_LienKetUpdateAndroid;
                                         }
                                         await Launcher.OpenAsync(PathUpdate);
                                         System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                                     }
                                     else
                                     {
                                         System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                                     }
                                 });
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Empty output means no row came back, which counts as up to date.
                        return true;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure reports false, the same result as a required update.
                return false;
            }
        }

        public static async Task<bool> CheckPermissionCamera()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The explanation alert is not awaited, so the system request follows straight
                    // after it.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        UserDialogs.Instance.Alert("Ứng dụng cần truy cập Camera");
                    }

                    status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    return true;
                }
                else if (status == Plugin.Permissions.Abstractions.PermissionStatus.Unknown || status == Plugin.Permissions.Abstractions.PermissionStatus.Denied)
                {
                    await UserDialogs.Instance.AlertAsync("Ứng dụng không có quyền truy cập máy ảnh "
                                             + " xin vui lòng cho phép quyền", "Thông báo", "Đồng ý");
                    var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                    intent.AddFlags(ActivityFlags.NewTask);
                    var uri = Android.Net.Uri.FromParts("package", "com.jalvivex.eClinic", "permission");
                    intent.SetData(uri);
                    Android.App.Application.Context.StartActivity(intent);
                    return false;
                }

            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }

        public static void CheckImgCanDownload(string pPathImageLocal, string pPathImageServer)
        {
            try
            {
                // FileInfo on a missing path does not throw, and the short-circuit stops Length
                // from being read for a missing file. Files under 100 bytes are treated as broken
                // and fetched again.
                System.IO.FileInfo info = new System.IO.FileInfo(pPathImageLocal);
                if (!System.IO.File.Exists(pPathImageLocal) || info.Length < 100)
                {
                    // The download runs in the background, so this returns before the file exists.
                    DownloadIMG(pPathImageServer, pPathImageLocal);
                }
            }
            catch
            {

            }
        }

        private static void DownloadIMG(string pPathSoure, string pPathDes)
        {
            try
            {
                System.Net.WebClient Client = new System.Net.WebClient();
                Client.Credentials = new System.Net.NetworkCredential(PublicValue.var_UserFTP, PublicValue.var_PassFTP);
                Client.Headers.Add("pPathDes", pPathDes);
                Client.DownloadFileCompleted += Wc_DownloadFileCompleted;
                lstDownload.Add(Client);
                // Returns at once and reports completion to Wc_DownloadFileCompleted; errors
                // raised while starting are swallowed.
                Client.DownloadFileAsync(new System.Uri(pPathSoure), pPathDes);
            }
            catch (Exception)
            {

            }
        }

        private static void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Runs whether the download succeeded, failed or was cancelled, and counts each case
            // the same way.
            var_TongFileDownload = var_TongFileDownload + 1;
            lstDownload.Remove((System.Net.WebClient)sender);
        }

        public static void UploadFile(string pPathSoure, string pPathDes)
        {
            try
            {
                System.Net.WebClient Client = new System.Net.WebClient();
                Client.Credentials = new System.Net.NetworkCredential(PublicValue.var_UserFTP, PublicValue.var_PassFTP);
                // WebClient.UploadFile takes the remote address first, so pPathDes is the server
                // target and pPathSoure the local file. The call blocks until the upload is done.
                Client.UploadFile(pPathDes, pPathSoure);
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the method returns while it is still showing.
                UserDialogs.Instance.AlertAsync("Lỗi: " + ex.Message
                                             , "Thông báo", "OK");
            }
        }

        public static string CheckNullValue(Object pValue)
        {
            // Turns null into an empty string, so callers can compare or concatenate without their
            // own checks.
            return pValue == null ? "" : pValue.ToString();
        }

        public static List<Lookup_Model> GetListTrangThaiBan()
        {
            // Each GetList method sends one EXECUTE with the current language and parses the JSON
            // text into Lookup_Model rows. Exceptions from the service or the parser are not
            // caught here.
            string strSQL = "EXECUTE GetThongSo @DieuKien=7, @MaThongSo='MaTrangThaiBan', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string output = ExecuteDB.SelectSQLServer(strSQL).ToString();
            return JsonConvert.DeserializeObject<List<Lookup_Model>>(output);
        }

        public static List<Lookup_Model> GetListTrangThaiDonHang()
        {
            string strSQL = "EXECUTE GetThongSo @DieuKien=7, @MaThongSo='MaTrangThaiDonHang', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string output = ExecuteDB.SelectSQLServer(strSQL).ToString();
            return JsonConvert.DeserializeObject<List<Lookup_Model>>(output);
        }

        public static List<Lookup_Model> GetListNhomBenh()
        {
            string strSQL = "EXECUTE GetThongSo @DieuKien=7, @MaThongSo='MaNhomBenh', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string output = ExecuteDB.SelectSQLServer(strSQL).ToString();
            return JsonConvert.DeserializeObject<List<Lookup_Model>>(output);
        }

        public static List<Lookup_Model> GetListNhomDichVu()
        {
            string strSQL = "EXECUTE GetThongSo @DieuKien=7, @MaThongSo='MaNhomDichVu', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string output = ExecuteDB.SelectSQLServer(strSQL).ToString();
            return JsonConvert.DeserializeObject<List<Lookup_Model>>(output);
        }

        public static List<Lookup_Model> GetListTrangThaiDonHangKhongCoTatCa()
        {
            // Same query text as GetListTrangThaiDonHang, so it returns the same rows.
            string strSQL = "EXECUTE GetThongSo @DieuKien=7, @MaThongSo='MaTrangThaiDonHang', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string output = ExecuteDB.SelectSQLServer(strSQL).ToString();
            return JsonConvert.DeserializeObject<List<Lookup_Model>>(output);
        }

        public static List<Lookup_Model> GetListBan()
        {
            // Tables are listed for the current unit and branch rather than by a parameter code.
            string strSQL = "EXECUTE GetBan @DieuKien=2, @MaDV='" + PublicValue.var_MaDonVi +
                    "', @MaChiNhanh='"+ PublicValue.var_MaChiNhanh + "', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string output = ExecuteDB.SelectSQLServer(strSQL).ToString();
            return JsonConvert.DeserializeObject<List<Lookup_Model>>(output);
        }

        public static List<Lookup_Model> GetListHinhThucThanhToan()
        {
            // Uses condition 3, where the other lookups use 7.
            string strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaHinhThucThanhToan', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string output = ExecuteDB.SelectSQLServer(strSQL).ToString();
            return JsonConvert.DeserializeObject<List<Lookup_Model>>(output);
        }

        public static bool KiemTraDuLieuNhap(string pDuLieuNhap)
        {
            try
            {
                // Char.IsLetterOrDigit accepts any Unicode letter, so accented text such as "Đức1"
                // passes while "a b" or "a-b" fails. An empty string passes because All finds no
                // exception, and null throws into the catch, which also returns true.
                if (pDuLieuNhap.All(Char.IsLetterOrDigit))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return true;
            }
        }

        public static bool KiemTraDuLieuNhapKhongDau(string pDuLieuNhap)
        {
            try
            {
                string RegExp = "[a-zA-Z0-9]"; //Chuỗi mô tả RegExp
                // Each character is tested alone against ASCII letters and digits: "abc123" passes
                // and "Đức" fails at its first character. An empty string returns true, and null
                // returns false through the catch.
                for (int i = 0; i < pDuLieuNhap.Length; i++)
                {
                    //Cắt từng ký tự gởi cho hàm IsMatch
                    if (!Regex.IsMatch(pDuLieuNhap.Substring(i, 1), RegExp))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void LuuThongTinSuDung()
        {
            try
            {
                // Usage is recorded only after a login has set var_MaDangNhap, and the error text
                // from ExecuteSQLServer is ignored.
                if (PublicValue.var_MaDangNhap != "")
                {
                    string var_strSQL = "EXECUTE GetThongTinSuDung @DieuKien = 1, @MaDV = '" + PublicValue.var_MaDonVi
                                         + "', @MaDangNhap = '" + PublicValue.var_MaDangNhap + "'";
                    ExecuteDB.ExecuteSQLServer(var_strSQL);
                }
            }
            catch
            {

            }
        }

        public static bool CheckIsEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) return false;

            return Regex.IsMatch(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
        }

        public static void LayQuangCaoGoogle(Grid DongQuangCao)
        {
            try
            {
                // Removes the row's first child so repeated calls do not stack banners; an empty
                // row throws and is ignored.
                DongQuangCao.Children.RemoveAt(0);
            }
            catch
            {

            }

            try
            {
                // var_QuangCao comes from CheckVersion. A value of 1 shows an ad banner, and any
                // other value shows var_ThongTinBanQuyen from the same response as a label.
                if (PublicValue.var_QuangCao == 1)
                {
                    AdBanner QuangCao = new AdBanner()
                    {
                        Size = AdBanner.Sizes.SmartBannerPortrait
                    };
                    DongQuangCao.Children.Add(QuangCao);
                }
                else
                {
                    Label QuangCao = new Label()
                    {
                        Text = PublicValue.var_ThongTinBanQuyen,
                        FontSize = PublicValue.var_FontSizeUnit * 18,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Xamarin.Forms.Color.Blue,
                        FontFamily = "UVNVanChuongNang_R.TTF"
                    };
                    DongQuangCao.Children.Add(QuangCao);
                }
            }
            catch
            {

            }
        }

        public static ZXingBarcodeImageView TaoQRCode(string codeValue)
        {
            // Builds a 350 by 350 QR image, encoded at the same size it is laid out.
            return new ZXingBarcodeImageView
            {
                BarcodeFormat = ZXing.BarcodeFormat.QR_CODE,
                BarcodeOptions = new ZXing.QrCode.QrCodeEncodingOptions
                {
                    Height = 350,
                    Width = 350
                },
                BarcodeValue = codeValue,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 350,
                HeightRequest = 350
            };
        }

        public static ZXingBarcodeImageView TaoBarCode(string codeValue)
        {
            // Codabar is given QR encoding options for a 350 by 350 encoding size, then shown in a
            // 350 by 80 box.
            return new ZXingBarcodeImageView
            {
                BarcodeFormat = ZXing.BarcodeFormat.CODABAR,
                BarcodeOptions = new ZXing.QrCode.QrCodeEncodingOptions
                {
                    Height = 350,
                    Width = 350
                },
                BarcodeValue = codeValue,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 350,
                HeightRequest = 80
            };
        }

        public static List<Lookup_Model> GetListLoaiChungTu()
        {
            string strSQL = "EXECUTE GetThongSo @DieuKien=7, @MaThongSo='MaLoaiChungTu', @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string output = ExecuteDB.SelectSQLServer(strSQL).ToString();
            return JsonConvert.DeserializeObject<List<Lookup_Model>>(output);
        }

        private static string SqlText(string pValue)
        {
            // Doubles single quotes so the value stays inside a quoted SQL literal: O'Neil becomes
            // O''Neil, and null becomes empty.
            return pValue == null ? "" : pValue.Replace("'", "''");
        }

        public static bool LayThongTinDangNhap(string pMaDangNhap, string pMatKhau)
        {
            // Also leaves the SQL text in var_strSQL; both the user code and the password pass
            // through SqlText.
            var_strSQL = "EXECUTE GetNhanVien @DieuKien=2, @MaNV='" + SqlText(pMaDangNhap) + "',  @MatKhau='" + SqlText(pMatKhau) + "'";
            string output = ExecuteDB.SelectSQLServer(var_strSQL).ToString();

            List<NhanVien_Model> JsonNhanVien = JsonConvert.DeserializeObject<List<NhanVien_Model>>(output);
            // A null or empty parse result both mean a failed login, while a service error throws
            // to the caller.
            if (JsonNhanVien == null || JsonNhanVien.Count == 0)
            {
                return false;
            }
            else
            {
                // On success, the entered code becomes the logged-in code, and the rest of the
                // first row fills the session values in PublicValue.
                PublicValue.var_MaDangNhap = pMaDangNhap;
                PublicValue.var_TenDangNhap = JsonNhanVien[0].TenNV;
                PublicValue.var_MaChucVu = JsonNhanVien[0].MaChucVu;
                PublicValue.var_MaDonVi = JsonNhanVien[0].MaDV;
                PublicValue.var_XemBaoCao = JsonNhanVien[0].XemBaoCao;
                PublicValue.var_QuanLyDon = JsonNhanVien[0].QuanLyDon;
                PublicValue.var_QuanLyNhanVien = JsonNhanVien[0].QuanLyNhanVien;
                PublicValue.var_SoNgayKiemTraChungTu = JsonNhanVien[0].SoNgayKiemTraChungTu;
                return true;
            }
        }

        public static void XuLyDangNhapSQLite(string pTaiKhoan, string pMatKhau, string pHoatDong = "")
        {
            try
            {
                // Only "LuuMatKhau" saves: an existing row for the account is updated, otherwise
                // one is inserted, so each account keeps one row. Any other value deletes every
                // saved row.
                if (pHoatDong == "LuuMatKhau")
                {
                    var_strSQL = "SELECT * FROM tbDangNhap WHERE TaiKhoan='" + SqlText(pTaiKhoan) + "'";
                    Mono.Data.Sqlite.SqliteDataReader kq = ExecuteDB.SelectSQLite(var_strSQL);
                    bool coDong = kq.HasRows;
                    // Closed before the write because both commands use ExecuteDB's single
                    // connection.
                    kq.Close();
                    if (coDong)
                    {
                        var_strSQL = " UPDATE tbDangNhap SET MatKhau='" + SqlText(pMatKhau) + "', HoatDong='" + SqlText(pHoatDong)
                            + "',  ThoiGianCapNhat=DATETIME('NOW', 'LOCALTIME') WHERE TaiKhoan='" + SqlText(pTaiKhoan) + "'";
                    }
                    else
                    {
                        var_strSQL = "INSERT INTO tbDangNhap(TaiKhoan, MatKhau, HoatDong, ThoiGianCapNhat) "
                         + " VALUES ('" + SqlText(pTaiKhoan) + "', '" + SqlText(pMatKhau) + "', '" + SqlText(pHoatDong) + "', DATETIME('NOW', 'LOCALTIME'))";
                    }
                }
                else
                {
                    var_strSQL = "DELETE FROM tbDangNhap";
                }
                // Failures come back as text from ExecuteSQLite and are not shown; exceptions are
                // swallowed by the catch.
                ExecuteDB.ExecuteSQLite(var_strSQL);
            }
            catch (Exception)
            {
            }


        }

        public static bool KiemTraNgayChungTu(DateTime pNgay)
        {
            // The difference is in days with fractions, and Convert.ToInt16 rounds to the nearest
            // whole day, with halves going to even. With a limit of 3, a date 3.4 days ago gives 3
            // and passes, while 3.6 days gives 4 and fails. Future dates give negative values and
            // pass, and gaps beyond 32767 days throw OverflowException to the caller.
            int SoNgayChenhLech = Convert.ToInt16(DateTime.Now.ToOADate() - pNgay.ToOADate());
            if (SoNgayChenhLech <= PublicValue.var_SoNgayKiemTraChungTu)
            {
                return true;
            }
            return false;
        }

        public static double GetFontSize(double input)
        {
            // Equals input times the square root of width/1024. A width of 1024 keeps 18 at 18,
            // and a width of 256 gives 9.
            return Math.Sqrt(PublicValue.var_WidthDevice / 1024d * input * input);
        }

        public static string GetMd5Hash(string input)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider x = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Input is upper-cased before hashing, so "abc" and "ABC" give the same hash. The
            // result is 32 upper-case hex digits.
            byte[] bs = System.Text.Encoding.UTF8.GetBytes(input.ToUpper());
            bs = x.ComputeHash(bs);
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            foreach (byte b in bs)
            {
                s.Append(b.ToString("x2"));
            }
            return s.ToString().ToUpper();
        }

        /// <summary>
        /// Callers cannot await this async void method, so var_CurrentPosition is set later. It may
        /// be null when no last location is known, and it keeps its old value when an exception is
        /// swallowed.
        /// </summary>
        public static async void GetLocation()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                var position = await locator.GetLastKnownLocationAsync();
                PublicValue.var_CurrentPosition = position;
            }
            catch (Exception ex)
            {

            }
        }
    }
}
