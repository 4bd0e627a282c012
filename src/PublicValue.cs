/*
 * Keeps process-wide settings and session state as public static fields: local folders under the
 * user's documents folder, FTP locations, device measurements, user identity fields, permission
 * flags and version data. Every value is set once, when the type is first used, by initializers
 * that run in declaration order. Any code can overwrite any field afterwards. Derived values such
 * as the path fields and var_PhienBanPhanMem are computed at that first use and do not follow
 * later changes to the fields they came from.
 */
using System;

using System.IO;

using Xamarin.Essentials;

namespace eClinic
{
    class PublicValue
    {

        /// <summary>
        /// Base for every local path below. It must stay declared before them, because static
        /// initializers run top to bottom. A base declared later would still be null when
        /// Path.Combine reads it, and Path.Combine throws on a null argument.
        /// </summary>
        public static string var_PathClient_Folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

        public static string var_PathImageGioiThieu = Path.Combine(var_PathClient_Folder, "GioiThieu");
        public static string var_PathImageKinhDoanh = Path.Combine(var_PathClient_Folder, "KinhDoanh");
        public static string var_PathImageSanPham = Path.Combine(var_PathClient_Folder, "HinhSanPham");
        public static string var_PathImageNhanVien = Path.Combine(var_PathClient_Folder, "HinhNhanVien");
        public static string var_PathImageKhachHang = Path.Combine(var_PathClient_Folder, "HinhKhachHang");
        public static string var_PathImageBan = Path.Combine(var_PathClient_Folder, "HinhBan");
        public static string var_PathImageDonVi = Path.Combine(var_PathClient_Folder, "HinhDonVi");

        /// <summary>
        /// The FTP paths below are built with Path.Combine, which joins segments with the platform
        /// directory separator, so they depend on this value ending in '/'. The setting
        /// ECLINIC_FTP_SERVER, when set, points it at another server.
        /// </summary>
        public static string var_PathFTPServer = Environment.GetEnvironmentVariable("ECLINIC_FTP_SERVER") ?? "ftp://ftp.clinicfiles.example/ftp/eClinic/";
        /// <summary>
        /// Computed once from var_PathFTPServer during type initialization. Assigning a new server
        /// value later leaves this and the other FTP paths pointing at the old one.
        /// </summary>
        public static string var_PathFTPSanPham = Path.Combine(var_PathFTPServer, "HinhSanPham");
        public static string var_PathFTPNhanVien = Path.Combine(var_PathFTPServer, "HinhNhanVien");
        public static string var_PathFTPKhachHang = Path.Combine(var_PathFTPServer, "HinhKhachHang");
        public static string var_PathFTPBan = Path.Combine(var_PathFTPServer, "HinhBan");
        public static string var_PathFTPDonVi = Path.Combine(var_PathFTPServer, "HinhDonVi");


        public static string var_UserFTP = "<FTP_USER>";
        public static string var_PassFTP = "<FTP_PASSWORD>";

        public static string var_PathClientDB = Path.Combine(var_PathClient_Folder, "eClinic.db");
        /// <summary>
        /// Built from the same FTP base as the image paths, so it shares their dependence on
        /// var_PathFTPServer's trailing separator.
        /// </summary>
        public static string var_PathServerDB = Path.Combine(var_PathFTPServer, "eClinic.db");

        public static string var_PhienBanPhanMemLocal = "0.0.20";
        public static double var_ScaleScreen = 1;
        public static double var_WidthDevice = 0;
        public static double var_HeighDevice = 0;
        public static double var_MaxLengthDevice = 0;
        public static double var_HeighBarNavigation = 0;
        public static double var_FontNormal = 1;
        public static Plugin.Geolocator.Abstractions.Position var_CurrentPosition;
        public static string var_SavedLogin = "";
        public static string var_UserNameLogin = "";
        public static string var_Device = "";
        public static string var_DeviceOS = "";
        public static string var_DeviceName = "";
        public static string var_HoTen = "";
        public static string var_deviceRunning = "";
        public static string var_MatKhau = "";
        public static string var_ID = "";
        public static string var_SoDienThoai = "";
        /// <summary>
        /// Captured once, at type initialization, as year-month-day text. Like the month and year
        /// fields below it, it is not refreshed if the app keeps running into a new day.
        /// </summary>
        public static string var_NgayHienTai = String.Format("{0:yyyy-MM-dd}", DateTime.Now);
        public static int var_ThangHienTai = DateTime.Now.Month;
        public static int var_NamHienTai = DateTime.Now.Year;
        public static double var_Heightrows = 0;
        public static double var_WidthofSTT = 0;
        public static double var_WidthKhung = 0.5;

        public static double var_FontSize = 0;
        public static double var_FontSizeUnit = 0;
        public static double var_tyle = 0;

        public static int var_KichHoat = 0;
        public static int var_QuanTri = 0;

        public static double var_WidthStandard = 850;
        public static double var_HeightRequestLine = 2;
        public static string var_LineNgang = "";
        public static double var_DoCaoDongListView = 35;

        /// <summary>
        /// Reads var_PhienBanPhanMemLocal, so that field must be declared earlier. With the current
        /// order this yields "eClinic 0.0.20", and changing the local version later does not update
        /// it.
        /// </summary>
        public static string var_PhienBanPhanMem = "eClinic " + var_PhienBanPhanMemLocal;
        public static string var_HotLine = "0900000000";
        /// <summary>
        /// A shared mutable array holding the asterisk, space and double quote characters. Changing
        /// an element through any reference changes it for every user.
        /// </summary>
        public static char[] charsToTrim = { '*', ' ', '\"' };


        public static string var_MaDangNhap = "";
        public static string var_TenDangNhap = "";
        public static string var_MaDonVi = "";
        public static string var_TenDonVi = "";
        public static string var_MaChiNhanh = "";
        public static string var_MaChucVu = "";


        /// <summary>
        /// These flags start false and carry no link to the same-named NhanVien_Model fields. They
        /// change only when code assigns them.
        /// </summary>
        public static bool var_XemBaoCao = false;
        public static bool var_QuanLyDon = false;
        public static bool var_QuanLyNhanVien = false;

        public static double var_MaxSizePictureToSave = 512;
        public static string var_LienKetBanner = "";
        public static string var_NoiDungCapNhat = "";
        public static string var_ThongBaoDoiMatKhau = "";

        public static string var_PhienBanPhanMemServer = "";
        public static string var_PhienBanPhanMemServerMoi = "";
        public static string var_LienKetUpdateAndroid = "";
        public static string var_LienKetUpdateIOS = "";

        public static int var_YeuCauCapNhat = 0;
        public static int var_QuangCao = 1;

        public static string var_NgonNgu = "vi";
        public static string var_ThongTinBanQuyen = "";
        public static int var_SoNgayKiemTraChungTu = 0;

    }


}
