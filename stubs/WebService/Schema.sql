-- Schema of the database service stand-in, created on first use. Dates are text ('yyyy-MM-dd HH:mm:ss'),
-- flags are 0/1 integers.
CREATE TABLE DonVi (MaDV TEXT PRIMARY KEY, TenDV TEXT NOT NULL DEFAULT '', GhiChu TEXT, DiaChi TEXT NOT NULL DEFAULT '',
    SoDienThoai TEXT NOT NULL DEFAULT '', HinhDaiDien TEXT NOT NULL DEFAULT '', Email TEXT NOT NULL DEFAULT '', MaTrangThai TEXT NOT NULL DEFAULT '0');
CREATE TABLE NhanVien (MaNV TEXT PRIMARY KEY COLLATE NOCASE, MaDV TEXT NOT NULL, TenNV TEXT NOT NULL DEFAULT '', DiaChi TEXT NOT NULL DEFAULT '',
    SoDienThoai TEXT NOT NULL DEFAULT '', MaChucVu TEXT NOT NULL DEFAULT '', MatKhau TEXT NOT NULL DEFAULT '', MaChiNhanh TEXT NOT NULL DEFAULT '',
    HinhDaiDien TEXT NOT NULL DEFAULT '', Email TEXT NOT NULL DEFAULT '', XemBaoCao INTEGER NOT NULL DEFAULT 0, QuanLyDon INTEGER NOT NULL DEFAULT 0,
    QuanLyNhanVien INTEGER NOT NULL DEFAULT 0, Khoa INTEGER NOT NULL DEFAULT 0, SoNgayKiemTraChungTu INTEGER NOT NULL DEFAULT 3);
CREATE TABLE ThongSo (MaThongSo TEXT NOT NULL, Ma TEXT NOT NULL, NgonNgu TEXT NOT NULL, Ten TEXT NOT NULL, Stt INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (MaThongSo, Ma, NgonNgu));
CREATE TABLE PhanMem (TenPhanMem TEXT PRIMARY KEY, PhienBan TEXT NOT NULL, PhienBanMoi TEXT NOT NULL, LienKetBanner TEXT NOT NULL DEFAULT '',
    LienKetUpdateAndroid TEXT NOT NULL DEFAULT '', LienKetUpdateIOS TEXT NOT NULL DEFAULT '', YeuCauCapNhat INTEGER NOT NULL DEFAULT 0,
    NoiDungCapNhat TEXT NOT NULL DEFAULT '', QuangCao INTEGER NOT NULL DEFAULT 0, ThongTinBanQuyen TEXT NOT NULL DEFAULT '');
CREATE TABLE ThongTinSuDung (MaDV TEXT, MaDangNhap TEXT, ThoiGian TEXT NOT NULL);
CREATE TABLE HeThongGhiSo (MaChucNang TEXT NOT NULL, KyHieu TEXT NOT NULL, SoHienTai INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (MaChucNang, KyHieu));

CREATE TABLE HangHoa (MaDV TEXT NOT NULL, MaHH TEXT NOT NULL, TenHH TEXT NOT NULL DEFAULT '', MaDvt TEXT NOT NULL DEFAULT '', TenDvt TEXT NOT NULL DEFAULT '',
    HinhDaiDien TEXT NOT NULL DEFAULT '', HoatChat TEXT NOT NULL DEFAULT '', CongDung TEXT NOT NULL DEFAULT '', GiaGoc REAL NOT NULL DEFAULT 0,
    GiaBan REAL NOT NULL DEFAULT 0, Khoa INTEGER NOT NULL DEFAULT 0, NgayTao TEXT, PRIMARY KEY (MaDV, MaHH));
CREATE TABLE DichVu (MaDV TEXT NOT NULL, MaDichVu TEXT NOT NULL, MaNhomDichVu TEXT NOT NULL DEFAULT '', TenDichVu TEXT NOT NULL DEFAULT '',
    GhiChu TEXT NOT NULL DEFAULT '', HinhDaiDien TEXT NOT NULL DEFAULT '', ChiPhi REAL NOT NULL DEFAULT 0, Khoa INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (MaDV, MaDichVu));
CREATE TABLE ChanDoan (MaDV TEXT NOT NULL, MaChanDoan TEXT NOT NULL, TenChanDoan TEXT NOT NULL DEFAULT '', PhatDoDieuTri TEXT NOT NULL DEFAULT '',
    MaNhomBenh TEXT NOT NULL DEFAULT '', GhiChu TEXT NOT NULL DEFAULT '', Khoa INTEGER NOT NULL DEFAULT 0, NgayTao TEXT, PRIMARY KEY (MaDV, MaChanDoan));
CREATE TABLE ChiDan (MaDV TEXT NOT NULL, MaChiDan TEXT NOT NULL, TenChiDan TEXT NOT NULL DEFAULT '', GhiChu TEXT NOT NULL DEFAULT '',
    Khoa INTEGER NOT NULL DEFAULT 0, ThoiGianCapNhat TEXT, PRIMARY KEY (MaDV, MaChiDan));
CREATE TABLE KhachHang (MaDV TEXT NOT NULL, MaKH TEXT NOT NULL, TenKH TEXT NOT NULL DEFAULT '', DiaChi TEXT NOT NULL DEFAULT '',
    SoDienThoai TEXT NOT NULL DEFAULT '', HinhDaiDien TEXT NOT NULL DEFAULT '', NgaySinh TEXT, MaGioiTinh TEXT NOT NULL DEFAULT '',
    Email TEXT NOT NULL DEFAULT '', Khoa INTEGER NOT NULL DEFAULT 0, MaChiNhanh TEXT NOT NULL DEFAULT '', PRIMARY KEY (MaDV, MaKH));

CREATE TABLE ToaThuocMau (MaDV TEXT NOT NULL, MaToaThuocMau TEXT PRIMARY KEY, TenToaThuocMau TEXT NOT NULL DEFAULT '', TuoiBD INTEGER NOT NULL DEFAULT 0,
    TuoiKT INTEGER NOT NULL DEFAULT 0, GhiChu TEXT NOT NULL DEFAULT '', NgayTao TEXT, TaiKhoan TEXT);
CREATE TABLE ToaThuocMauChanDoan (MaToaThuocMau TEXT NOT NULL, MaChanDoan TEXT NOT NULL);
CREATE TABLE ToaThuocMauChiTiet (MaToaThuocMau TEXT NOT NULL, Stt INTEGER NOT NULL, MaHH TEXT NOT NULL, SoLuong REAL NOT NULL DEFAULT 0, MaChiDan TEXT NOT NULL DEFAULT '');

CREATE TABLE ChiDinh (MaDV TEXT NOT NULL, MaChiDinh TEXT PRIMARY KEY, NgayChiDinh TEXT NOT NULL, MaKH TEXT NOT NULL DEFAULT '', MaNV TEXT NOT NULL DEFAULT '', TaiKhoan TEXT);
CREATE TABLE ChiDinhChanDoan (MaChiDinh TEXT NOT NULL, MaChanDoan TEXT NOT NULL);
CREATE TABLE ChiDinhDichVu (MaChiDinh TEXT NOT NULL, Stt INTEGER NOT NULL, MaDichVu TEXT NOT NULL, SoLuong REAL NOT NULL DEFAULT 1, ChiPhi REAL NOT NULL DEFAULT 0);

CREATE TABLE DonHang (MaDV TEXT NOT NULL, MaDonHang TEXT PRIMARY KEY, NgayDonHang TEXT NOT NULL, MaKH TEXT NOT NULL DEFAULT '', MaNV TEXT NOT NULL DEFAULT '',
    LoiDan TEXT NOT NULL DEFAULT '', TaiKhoan TEXT);
CREATE TABLE DonHangChanDoan (MaDonHang TEXT NOT NULL, MaChanDoan TEXT NOT NULL);
CREATE TABLE DonHangChiTiet (MaDonHang TEXT NOT NULL, Stt INTEGER NOT NULL, MaHH TEXT NOT NULL, SoLuong REAL NOT NULL DEFAULT 0, MaChiDan TEXT NOT NULL DEFAULT '',
    GiaGoc REAL NOT NULL DEFAULT 0, GiaBan REAL NOT NULL DEFAULT 0);

CREATE TABLE LoaiThuChi (MaLoaiThuChi TEXT NOT NULL, MaLoaiChungTu TEXT NOT NULL, NgonNgu TEXT NOT NULL, TenLoaiThuChi TEXT NOT NULL, Stt INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (MaLoaiThuChi, NgonNgu));
CREATE TABLE ThuChi (MaDV TEXT NOT NULL, SoChungTu TEXT PRIMARY KEY, NgayChungTu TEXT NOT NULL, MaLoaiChungTu TEXT NOT NULL, MaLoaiThuChi TEXT NOT NULL DEFAULT '',
    MaHinhThucThanhToan TEXT NOT NULL DEFAULT 'TM', MaKH TEXT NOT NULL DEFAULT '', SoTien REAL NOT NULL DEFAULT 0, GhiChu TEXT NOT NULL DEFAULT '',
    Khoa INTEGER NOT NULL DEFAULT 0, TaiKhoan TEXT NOT NULL DEFAULT '');

-- The software row: this version, no update required, no ads.
INSERT INTO PhanMem (TenPhanMem, PhienBan, PhienBanMoi, YeuCauCapNhat, QuangCao, ThongTinBanQuyen)
    VALUES ('eClinicAndroid', '0.0.20', '0.0.20', 0, 0, 'eClinic - Phần mềm quản lý phòng khám');
INSERT INTO HeThongGhiSo (MaChucNang, KyHieu, SoHienTai) VALUES ('DV', 'DV', 0);

-- Lookups, in Vietnamese (every language falls back to it) and some in English.
INSERT INTO ThongSo (MaThongSo, Ma, NgonNgu, Ten, Stt) VALUES
 ('MaTrangThaiKhoa', '0', 'vi', 'Đang sử dụng', 1), ('MaTrangThaiKhoa', '1', 'vi', 'Tạm khóa', 2),
 ('MaTrangThaiKhoa', '0', 'en', 'Active', 1), ('MaTrangThaiKhoa', '1', 'en', 'Locked', 2),
 ('MaChucVu', '0', 'vi', 'Bác sĩ', 1), ('MaChucVu', '1', 'vi', 'Nhân viên', 2), ('MaChucVu', '2', 'vi', 'Bác sĩ trưởng khoa', 3),
 ('MaChucVu', '0', 'en', 'Doctor', 1), ('MaChucVu', '1', 'en', 'Staff', 2), ('MaChucVu', '2', 'en', 'Head doctor', 3),
 ('MaGioiTinh', '0', 'vi', 'Nam', 1), ('MaGioiTinh', '1', 'vi', 'Nữ', 2),
 ('MaGioiTinh', '0', 'en', 'Male', 1), ('MaGioiTinh', '1', 'en', 'Female', 2),
 ('MaNhomBenh', 'NOI', 'vi', 'Bệnh nội khoa', 1), ('MaNhomBenh', 'NGOAI', 'vi', 'Bệnh ngoại khoa', 2), ('MaNhomBenh', 'NHI', 'vi', 'Bệnh nhi', 3),
 ('MaNhomBenh', 'KHAC', 'vi', 'Bệnh khác', 4),
 ('MaNhomDichVu', 'XN', 'vi', 'Xét nghiệm', 1), ('MaNhomDichVu', 'CDHA', 'vi', 'Chẩn đoán hình ảnh', 2), ('MaNhomDichVu', 'THUTHUAT', 'vi', 'Thủ thuật', 3),
 ('MaNhomDichVu', 'KHAC', 'vi', 'Dịch vụ khác', 4),
 ('MaHinhThucThanhToan', 'TM', 'vi', 'Tiền mặt', 1), ('MaHinhThucThanhToan', 'CK', 'vi', 'Chuyển khoản', 2), ('MaHinhThucThanhToan', 'THE', 'vi', 'Thẻ', 3),
 ('MaLoaiChungTu', 'THU', 'vi', 'Phiếu thu', 1), ('MaLoaiChungTu', 'CHI', 'vi', 'Phiếu chi', 2),
 ('MaTrangThaiDonHang', '0', 'vi', 'Đang mở', 1), ('MaTrangThaiDonHang', '1', 'vi', 'Đã thanh toán', 2),
 ('MaTrangThaiBan', '0', 'vi', 'Trống', 1), ('MaTrangThaiBan', '1', 'vi', 'Có khách', 2),
 ('MaLoaiBaoCao', '0', 'vi', 'Theo ngày', 1), ('MaLoaiBaoCao', '1', 'vi', 'Theo sản phẩm', 2);
INSERT INTO LoaiThuChi (MaLoaiThuChi, MaLoaiChungTu, NgonNgu, TenLoaiThuChi, Stt) VALUES
 ('THUKHAM', 'THU', 'vi', 'Thu tiền khám', 1), ('THUTHUOC', 'THU', 'vi', 'Thu tiền thuốc', 2), ('THUKHAC', 'THU', 'vi', 'Thu khác', 3),
 ('CHIMUAHANG', 'CHI', 'vi', 'Chi mua thuốc, vật tư', 1), ('CHILUONG', 'CHI', 'vi', 'Chi lương', 2), ('CHIKHAC', 'CHI', 'vi', 'Chi khác', 3);
