/*
 * Declares plain property bags that carry codes, display names, money amounts, quantities, dates
 * and bool flags. Only TableItem and BaoCaoDoanhSo_Model hold any logic. TableItem.lstLoaiDoanhSo
 * builds a fixed list of Lookup_Model code and label pairs, and its static lstThongSo is state
 * shared by the whole process. Several types repeat the same field names, such as MaKH, MaDV,
 * HinhDaiDien with HinhDaiDienLocal, Khoa, Group, Chon and Stt, and no shown code keeps such
 * copies in step. Unset fields keep C# defaults: null strings, false bools, zero numbers and
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace eClinic
{
    /// <summary>
    /// Mixes two per-instance account strings with static members. The static members belong to the
    /// type, so every TableItem sees the same lstThongSo, and lstLoaiDoanhSo can be called without
    /// an instance.
    /// </summary>
    public class TableItem
    {
        public string TaiKhoan { get; set; }
        public string TenNguoiDung { get; set; }

        /// <summary>
        /// Shared and settable, with no initializer, so it is null until some caller assigns it.
        /// Calling a member on it before then throws NullReferenceException.
        /// </summary>
        public static List<string> lstThongSo { get; set; }



        /// <summary>
        /// Builds a fresh list on each call, so a caller may add or remove entries without
        /// affecting later calls. Entries come back in code order "0", "1", "2", each paired with
        /// the label text written below.
        /// </summary>
        public static List<Lookup_Model> lstLoaiDoanhSo()
        {
            List<Lookup_Model> lstTemp = new List<Lookup_Model>();
            Lookup_Model objNgay = new Lookup_Model
            {
                Ma = "0",
                Ten = "Theo ngày"
            };
            lstTemp.Add(objNgay);

            // Assigning objNgay again creates a new object each time, so the list ends up holding
            // three separate instances rather than one object added three times.
            objNgay = new Lookup_Model
            {
                Ma = "1",
                Ten = "Theo sản phẩm"
            };
            lstTemp.Add(objNgay);

            objNgay = new Lookup_Model
            {
                Ma = "2",
                Ten = "Theo Bàn"
            };
            lstTemp.Add(objNgay);

            return lstTemp;
        }
    }








    /// <summary>
    /// Has no members, so an instance carries no data.
    /// </summary>
    public class ManHinhChinh_Model
    {
    }

    /// <summary>
    /// Prices and quantity use double arithmetic. Copying them into ChiDinh_Model's decimal fields
    /// needs an explicit conversion.
    /// </summary>
    public class HangHoa_Model
    {
        public string MaHH { get; set; }
        public string TenHH { get; set; }
        public string MaDvt { get; set; }
        public string TenDvt { get; set; }
        public string HinhDaiDien { get; set; }
        public string HinhDaiDienLocal { get; set; }
        public string HoatChat { get; set; }
        public string CongDung { get; set; }
        public double GiaGoc { get; set; }
        public double GiaBan { get; set; }
        public double SoLuong { get; set; }
        public bool Khoa { get; set; }


    }

    public class DichVu_Model
    {
        public string MaDichVu { get; set; }
        public string MaNhomDichVu { get; set; }
        public string Group { get; set; }
        public string TenDichVu { get; set; }
        public string GhiChu { get; set; }
        public string HinhDaiDien { get; set; }
        public string HinhDaiDienLocal { get; set; }
        public double ChiPhi { get; set; }
        public bool Khoa { get; set; }
        /// <summary>
        /// Defaults to false when never set, like every other bool flag in these types.
        /// </summary>
        public bool Chon { get; set; }
    }

    public class ChanDoan_Model
    {
        public string MaChanDoan { get; set; }
        public string TenChanDoan { get; set; }
        public string PhatDoDieuTri { get; set; }
        public string MaNhomBenh { get; set; }
        public string GhiChu { get; set; }
        public bool Khoa { get; set; }
        public string Group { get; set; }
        public bool Chon { get; set; }
        public string TenToaThuocMau { get; set; }
        /// <summary>
        /// TuoiBD and TuoiKT are plain ints that accept any value, negative included. Both are 0
        /// when unset.
        /// </summary>
        public int TuoiBD { get; set; }
        public int TuoiKT { get; set; }
        /// <summary>
        /// When never assigned, this holds DateTime.MinValue rather than null, so a missing date
        /// can only be told apart by that value.
        /// </summary>
        public DateTime NgayTao { get; set; }

    }

    /// <summary>
    /// Holds aggregated values exactly as given; none of them is derived from another here. Because
    /// TuoiTrungBinh is an int, an average must already be a whole number when it is stored.
    /// </summary>
    public class BaoCaoChanDoan_Model
    {
        public string MaChanDoan { get; set; }
        public string TenChanDoan { get; set; }
        public string MaNhomBenh { get; set; }
        public string GhiChu { get; set; }
        public int TuoiLonNhat { get; set; }
        public int TuoiNhoNhat { get; set; }
        public int TuoiTrungBinh { get; set; }
        public int SoLuotKham { get; set; }
        public int Stt { get; set; }

    }

    public class BenhLy_Model
    {
        public string MaBenhLy { get; set; }
        public string TenBenhLy { get; set; }
        public string MaNhomBenh { get; set; }
        public string PhatDoDieuTri { get; set; }
        public string GhiChu { get; set; }
        public bool Khoa { get; set; }
        public string Group { get; set; }
        public bool Chon { get; set; }

    }

    /// <summary>
    /// A code and label pair. Ma is a string, so codes compare as text: "0" and "00" count as
    /// different codes.
    /// </summary>
    public class Lookup_Model
    {
        public string Ma { get; set; }
        public string Ten { get; set; }
    }


    public class ChiDan_Model
    {
        public string MaChiDan { get; set; }
        public string TenChiDan { get; set; }
        public string GhiChu { get; set; }
        public bool Khoa { get; set; }
        /// <summary>
        /// Non-nullable, so an update time that was never set reads as DateTime.MinValue.
        /// </summary>
        public DateTime ThoiGianCapNhat { get; set; }


    }

    /// <summary>
    /// The three permission bools match PublicValue.var_XemBaoCao, var_QuanLyDon and
    /// var_QuanLyNhanVien by name. No shown code copies values between them.
    /// </summary>
    public class NhanVien_Model
    {
        public string MaNV { get; set; }
        public string TenNV { get; set; }
        public string DiaChi { get; set; }
        public string SoDienThoai { get; set; }
        public string MaChucVu { get; set; }
        public string MatKhau { get; set; }
        public string MaDV { get; set; }
        public string MaChiNhanh { get; set; }
        public string HinhDaiDien { get; set; }
        public string HinhDaiDienLocal { get; set; }
        public string ThongTinNhanVien { get; set; }
        public string TenChucVu { get; set; }
        public string Email { get; set; }

        public bool XemBaoCao { get; set; }
        public bool QuanLyDon { get; set; }
        public bool QuanLyNhanVien { get; set; }
        public bool Khoa { get; set; }
        /// <summary>
        /// Int16 caps this at 32767. PublicValue.var_SoNgayKiemTraChungTu is an int, so assigning
        /// this value there widens without a cast, while the reverse direction needs one.
        /// </summary>
        public Int16 SoNgayKiemTraChungTu { get; set; }

    }

    /// <summary>
    /// NgaySinh is a non-nullable DateTime, so an unknown birth date cannot be null and reads as
    /// DateTime.MinValue unless set.
    /// </summary>
    public class KhachHang_Model
    {
        public string MaKH { get; set; }
        public string TenKH { get; set; }
        public string DiaChi { get; set; }
        public string SoDienThoai { get; set; }
        public string MatKhau { get; set; }
        public string MaDV { get; set; }
        public string MaChiNhanh { get; set; }
        public string HinhDaiDien { get; set; }
        public string HinhDaiDienLocal { get; set; }
        public string ThongTinKhachHang { get; set; }
        public DateTime NgaySinh { get; set; }
        public string MaGioiTinh { get; set; }
        public string TenGioiTinh { get; set; }
        public string Email { get; set; }
        public bool Khoa { get; set; }
    }

    /// <summary>
    /// ChiPhi, SoLuong and ThanhTien use decimal, unlike the double amounts elsewhere. ThanhTien is
    /// stored, not computed. For example, setting ChiPhi to 100 and SoLuong to 2 leaves ThanhTien
    /// at 0 until something assigns 200.
    /// </summary>
    public class ChiDinh_Model
    {
        public string MaChiDinh { get; set; }
        public string MaKH { get; set; }
        public string TenKH { get; set; }
        public string DiaChi { get; set; }
        public string SoDienThoai { get; set; }
        public string ThongTinKhachHang { get; set; }
        public string ThongTinChanDoan { get; set; }
        public string ThongTinDichVu { get; set; }
        public DateTime NgayChiDinh { get; set; }
        public DateTime NgaySinh { get; set; }
        public string MaDV { get; set; }
        public string MaNV { get; set; }
        public string TenNV { get; set; }
        public string Group { get; set; }
        public bool Khoa { get; set; }
        public int Stt { get; set; }
        public string TenDichVu { get; set; }
        public decimal ChiPhi { get; set; }
        public decimal SoLuong { get; set; }
        public decimal ThanhTien { get; set; }
        public string TenDV { get; set; }
        public string DiaChiDV { get; set; }
        public string SoDienThoaiDV { get; set; }
        /// <summary>
        /// A separate string that does not follow changes to ThanhTien.
        /// </summary>
        public string ThanhTienBangChu { get; set; }
        public string MaDichVu { get; set; }

    }

    /// <summary>
    /// Flattens header, line and party data into one row. Every amount is a stored double with no
    /// computed property, so ThanhTien, TienGG, TienThue, ThanhTienSauThue and the ConLai fields
    /// agree only if the caller sets them together.
    /// </summary>
    public class DonHang_Model
    {
        public string MaDonHang { get; set; }
        public string MaBan { get; set; }
        public string TenBan { get; set; }
        public string ViTri { get; set; }
        public DateTime NgayDonHang { get; set; }
        public string MaHH { get; set; }
        public string TenHH { get; set; }
        public string MaDvt { get; set; }
        public string TenDvt { get; set; }
        public string HinhDaiDien { get; set; }
        public string HinhDaiDienLocal { get; set; }
        public double GiaGoc { get; set; }
        public double GiaBan { get; set; }
        public double SoLuong { get; set; }
        public double ThanhTien { get; set; }
        public double ThanhTienSauThue { get; set; }
        public bool Chon { get; set; }
        public string ThongTinHangHoa { get; set; }
        public string ThongTinDonHang { get; set; }
        public string ThongTinKhachHang { get; set; }
        public string ThongTinChanDoan { get; set; }
        public string MaTrangThai { get; set; }
        public double ThanhTienConLai { get; set; }
        public double ThanhTienSauThueConLai { get; set; }
        public double SoLuongConLai { get; set; }
        public double SoLuongDaThanhToan { get; set; }
        /// <summary>
        /// Stored apart from TienGG, so changing one leaves the other as it was.
        /// </summary>
        public double TyLeGG { get; set; }
        public double TienGG { get; set; }
        public double TienThue { get; set; }
        public string TenDV { get; set; }
        public string DiaChiDV { get; set; }
        public string SoDienThoaiDV { get; set; }
        public string ThanhTienBangChu { get; set; }
        public string MaNV { get; set; }
        public string TenNV { get; set; }
        public string MaKH { get; set; }
        public string TenKH { get; set; }
        public string MaChiDan { get; set; }
        public string Group { get; set; }
        public string DiaChi { get; set; }
        public string SoDienThoai { get; set; }
        public DateTime NgaySinh { get; set; }
        public string TenChiDan { get; set; }
        public int Stt { get; set; }
        public string HoatChat { get; set; }
        /// <summary>
        /// A separate string, not built from SoLuong and TenDvt, so it does not reflect later edits
        /// to either of them.
        /// </summary>
        public string SoLuongVaDvt { get; set; }
        public string LoiDan { get; set; }




    }

    /// <summary>
    /// Shares most field names with DonHang_Model and adds the age bounds TuoiBD and TuoiKT. The
    /// text in ThongTinTuoi sits beside them and is not computed from them.
    /// </summary>
    public class ToaThuocMau_Model
    {
        public string MaToaThuocMau { get; set; }
        public string TenToaThuocMau { get; set; }
        public string ThongTinToaThuocMau { get; set; }
        public DateTime NgayTao { get; set; }
        public string MaHH { get; set; }
        public string TenHH { get; set; }
        public string MaDvt { get; set; }
        public string TenDvt { get; set; }
        public double GiaGoc { get; set; }
        public double GiaBan { get; set; }
        public double SoLuong { get; set; }
        public double ThanhTien { get; set; }
        public double ThanhTienSauThue { get; set; }
        public bool Chon { get; set; }
        public string ThongTinHangHoa { get; set; }
        public string ThongTinChanDoan { get; set; }
        public string MaChanDoan { get; set; }
        public string TenChanDoan { get; set; }
        public string TenDV { get; set; }
        public string DiaChiDV { get; set; }
        public string SoDienThoaiDV { get; set; }
        public string ThanhTienBangChu { get; set; }
        public string MaChiDan { get; set; }
        public string DiaChi { get; set; }
        public string SoDienThoai { get; set; }
        public DateTime NgaySinh { get; set; }
        public string TenChiDan { get; set; }
        public int Stt { get; set; }
        public int TuoiBD { get; set; }
        public int TuoiKT { get; set; }
        public string ThongTinTuoi { get; set; }
        public string GhiChu { get; set; }
        public string HoatChat { get; set; }
        public string SoLuongVaDvt { get; set; }

    }

    public class ThuChi_Model
    {
        /// <summary>
        /// SoTienBangSo and SoTienBangChu are strings held apart from the double SoTien. None of
        /// the three updates the others.
        /// </summary>
        public string SoChungTu { get; set; }
        public DateTime NgayChungTu { get; set; }
        public string MaLoaiThuChi { get; set; }
        public string TenLoaiThuChi { get; set; }
        public string MaDoiTuong { get; set; }
        public double SoTien { get; set; }
        public bool Khoa { get; set; }
        public string MaHinhThucThanhToan { get; set; }
        public string TenHinhThucThanhToan { get; set; }
        public string MaLoaiChungTu { get; set; }
        public string Group { get; set; }
        public string GroupNgay { get; set; }
        public string GhiChu { get; set; }
        public string MaKH { get; set; }
        public string TenKH { get; set; }
        public string DiaChi { get; set; }
        public string SoDienThoai { get; set; }
        public string ThongTinKhachHang { get; set; }
        public double T { get; set; }
        public string SoTienBangChu { get; set; }
        public string SoTienBangSo { get; set; }
        public DateTime NgaySinh { get; set; }
        public string TenDV { get; set; }
        public string DiaChiDV { get; set; }
        public string SoDienThoaiDV { get; set; }
        public string MaNV { get; set; }
        public string TenNV { get; set; }
        public int Stt { get; set; }
    }

    /// <summary>
    /// LoiNhuan is a settable property, not SoTienThu minus SoTienChi computed on read. For
    /// example, with 500 in and 200 out it stays 0 unless 300 is stored.
    /// </summary>
    public class BaoCaoThuChi_Model
    {
        public DateTime NgayChungTu { get; set; }
        public double SoTienThu { get; set; }
        public double SoTienChi { get; set; }
        public double LoiNhuan { get; set; }
    }


    /// <summary>
    /// The only constructor takes a list, so every instance needs an argument, and a bare object
    /// initializer such as new BaoCaoDoanhSo_Model { } does not compile.
    /// </summary>
    public class BaoCaoDoanhSo_Model
    {
        public string HinhDaiDien { get; set; }
        public string HinhDaiDienLocal { get; set; }
        public string ThongTinHangHoa { get; set; }
        public double GiaGoc { get; set; }
        public double GiaBan { get; set; }
        public double SoLuong { get; set; }
        public double ThanhTien { get; set; }
        public double ThanhTienSauThue { get; set; }
        public double LoiNhuan { get; set; }
        public bool Chon { get; set; }
        public string MaDoiTuong { get; set; }
        public string TenDoiTuong { get; set; }

        public string MaLoai { get; set; }

        /// <summary>
        /// Get-only, so only the constructor can set it. Its element type is this same class, which
        /// lets a row hold nested rows.
        /// </summary>
        public List<BaoCaoDoanhSo_Model> lstDoanhSo { get; }

        public BaoCaoDoanhSo_Model(List<BaoCaoDoanhSo_Model> plstDoanhSo)
        {
            // Stores the caller's list reference itself rather than a copy. Later changes the
            // caller makes to that list show through here, and a null argument leaves the property
            // null.
            lstDoanhSo = plstDoanhSo;
        }

    }

    /// <summary>
    /// ThanhTienGiaGoc and ThanhTien are stored totals. Nothing here computes them from SoLuong
    /// together with GiaGoc or GiaBan.
    /// </summary>
    public class BaoCaoLaiLo_Model
    {
        public DateTime NgayDonHang { get; set; }
        public double ThanhTienGiaGoc { get; set; }
        public double ThanhTien { get; set; }
        public string HinhDaiDien { get; set; }
        public string HinhDaiDienLocal { get; set; }
        public string MaHH { get; set; }
        public string TenHH { get; set; }
        public string TenDvt { get; set; }
        public double SoLuong { get; set; }
        public double GiaGoc { get; set; }
        public double GiaBan { get; set; }
        public double ThanhTienSauThue { get; set; }
    }

    /// <summary>
    /// MaDV is the same key field name used by NhanVien_Model, KhachHang_Model and others, and
    /// PublicValue keeps a matching var_MaDonVi string.
    /// </summary>
    public class DonVi_Model
    {
        public string MaDV { get; set; }
        public string TenDV { get; set; }
        public string GhiChu { get; set; }
        public string DiaChi { get; set; }
        public string SoDienThoai { get; set; }
        public string HinhDaiDien { get; set; }
        public string HinhDaiDienLocal { get; set; }
        public string ThongTinDonVi { get; set; }
        public string MaTrangThai { get; set; }
        public string MaDangNhap { get; set; }
        public string TenDangNhap { get; set; }
        public string MatKhau { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Holds a single string. Any structure inside KetQua is left to the code that reads it.
    /// </summary>
    public class ThongSo_Model
    {
        public string KetQua { get; set; }
    }

    /// <summary>
    /// Three strings and no behaviour; all of them start null.
    /// </summary>
    public class QuenMatKhau_Model
    {
        public string MaDV { get; set; }
        public string MaNV { get; set; }
        public string Email { get; set; }
    }
}
