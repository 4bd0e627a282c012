-- The procedures of the database service stand-in. Each "-- @proc Name DieuKien" (or "-- @proc Name") section is
-- the SQL that "EXECUTE Name @DieuKien=..." runs (headers on consecutive lines share it); values arrive as
-- parameters, a value not sent is NULL.
-- The rows of its last SELECT are the result.

-- @proc GetThongSo 3
SELECT t.Ma, COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = t.MaThongSo AND x.Ma = t.Ma AND x.NgonNgu = @NgonNgu), t.Ten) AS Ten
FROM ThongSo t WHERE t.MaThongSo = @MaThongSo AND t.NgonNgu = 'vi' ORDER BY t.Stt;

-- @proc GetThongSo 7
SELECT Ma, Ten FROM (
    SELECT '' AS Ma, CASE WHEN @NgonNgu = 'en' THEN 'All' ELSE 'Tất cả' END AS Ten, -1 AS Stt
    UNION ALL
    SELECT t.Ma, COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = t.MaThongSo AND x.Ma = t.Ma AND x.NgonNgu = @NgonNgu), t.Ten), t.Stt
    FROM ThongSo t WHERE t.MaThongSo = @MaThongSo AND t.NgonNgu = 'vi')
ORDER BY Stt;

-- @proc GetPhanMem 0
SELECT PhienBan, PhienBanMoi, LienKetBanner, LienKetUpdateAndroid, LienKetUpdateIOS, YeuCauCapNhat, NoiDungCapNhat, QuangCao, ThongTinBanQuyen
FROM PhanMem WHERE TenPhanMem = COALESCE(@TenPhanMem, 'eClinicAndroid');

-- @proc GetThongTinSuDung 1
INSERT INTO ThongTinSuDung (MaDV, MaDangNhap, ThoiGian) VALUES (@MaDV, @MaDangNhap, datetime('now', 'localtime'));

-- @proc GetHeThongGhiSo
INSERT INTO HeThongGhiSo (MaChucNang, KyHieu, SoHienTai) VALUES (@MaChucNang, @KyHieu, 1)
    ON CONFLICT (MaChucNang, KyHieu) DO UPDATE SET SoHienTai = SoHienTai + 1;
SELECT KyHieu || printf('%06d', SoHienTai) AS KetQua FROM HeThongGhiSo WHERE MaChucNang = @MaChucNang AND KyHieu = @KyHieu;

-- @proc GetDonVi 0
SELECT MaDV, TenDV, DiaChi, SoDienThoai, Email, HinhDaiDien, MaTrangThai FROM DonVi WHERE MaDV = @MaDV;

-- @proc GetDonVi 1
-- A unit that does not exist yet is registered with its owner as a staff member with every right.
INSERT INTO NhanVien (MaNV, MaDV, TenNV, MatKhau, Email, MaChucVu, XemBaoCao, QuanLyDon, QuanLyNhanVien)
    SELECT json_extract(@JSON, '$.MaDangNhap'), json_extract(@JSON, '$.MaDV'), COALESCE(json_extract(@JSON, '$.TenDangNhap'), ''),
           COALESCE(json_extract(@JSON, '$.MatKhau'), ''), COALESCE(json_extract(@JSON, '$.Email'), ''), '0', 1, 1, 1
    WHERE json_extract(@JSON, '$.MaDangNhap') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM DonVi WHERE MaDV = json_extract(@JSON, '$.MaDV'));
UPDATE DonVi SET TenDV = COALESCE(json_extract(@JSON, '$.TenDV'), ''), DiaChi = COALESCE(json_extract(@JSON, '$.DiaChi'), ''),
    SoDienThoai = COALESCE(json_extract(@JSON, '$.SoDienThoai'), ''), Email = COALESCE(json_extract(@JSON, '$.Email'), Email)
    WHERE MaDV = json_extract(@JSON, '$.MaDV');
INSERT OR IGNORE INTO DonVi (MaDV, TenDV, DiaChi, SoDienThoai, Email)
    VALUES (json_extract(@JSON, '$.MaDV'), COALESCE(json_extract(@JSON, '$.TenDV'), ''), COALESCE(json_extract(@JSON, '$.DiaChi'), ''),
            COALESCE(json_extract(@JSON, '$.SoDienThoai'), ''), COALESCE(json_extract(@JSON, '$.Email'), ''));

-- @proc GetDonVi 2
DELETE FROM ToaThuocMauChanDoan WHERE MaToaThuocMau IN (SELECT MaToaThuocMau FROM ToaThuocMau WHERE MaDV = @MaDV);
DELETE FROM ToaThuocMauChiTiet WHERE MaToaThuocMau IN (SELECT MaToaThuocMau FROM ToaThuocMau WHERE MaDV = @MaDV);
DELETE FROM ChiDinhChanDoan WHERE MaChiDinh IN (SELECT MaChiDinh FROM ChiDinh WHERE MaDV = @MaDV);
DELETE FROM ChiDinhDichVu WHERE MaChiDinh IN (SELECT MaChiDinh FROM ChiDinh WHERE MaDV = @MaDV);
DELETE FROM DonHangChanDoan WHERE MaDonHang IN (SELECT MaDonHang FROM DonHang WHERE MaDV = @MaDV);
DELETE FROM DonHangChiTiet WHERE MaDonHang IN (SELECT MaDonHang FROM DonHang WHERE MaDV = @MaDV);
DELETE FROM ToaThuocMau WHERE MaDV = @MaDV;
DELETE FROM ChiDinh WHERE MaDV = @MaDV;
DELETE FROM DonHang WHERE MaDV = @MaDV;
DELETE FROM ThuChi WHERE MaDV = @MaDV;
DELETE FROM KhachHang WHERE MaDV = @MaDV;
DELETE FROM HangHoa WHERE MaDV = @MaDV;
DELETE FROM DichVu WHERE MaDV = @MaDV;
DELETE FROM ChanDoan WHERE MaDV = @MaDV;
DELETE FROM ChiDan WHERE MaDV = @MaDV;
DELETE FROM NhanVien WHERE MaDV = @MaDV;
DELETE FROM DonVi WHERE MaDV = @MaDV;

-- @proc GetNhanVien 0
SELECT n.MaNV, n.TenNV, n.DiaChi, n.SoDienThoai, n.MaChucVu, n.MatKhau, n.MaDV, n.MaChiNhanh, n.HinhDaiDien,
       CASE WHEN n.HinhDaiDien = '' THEN '' ELSE replace(n.HinhDaiDien, rtrim(n.HinhDaiDien, replace(n.HinhDaiDien, '/', '')), '') END AS HinhDaiDienLocal,
       n.TenNV || ' - ' || n.SoDienThoai AS ThongTinNhanVien,
       COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaChucVu' AND x.Ma = n.MaChucVu AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaChucVu' AND x.Ma = n.MaChucVu AND x.NgonNgu = 'vi'), '') AS TenChucVu,
       n.Email, n.XemBaoCao, n.QuanLyDon, n.QuanLyNhanVien, n.Khoa, n.SoNgayKiemTraChungTu
FROM NhanVien n WHERE n.MaDV = @MaDV AND (@MaNV IS NULL OR n.MaNV = @MaNV) ORDER BY n.TenNV;

-- @proc GetNhanVien 1
-- Adds or updates a staff member of @MaDV; an update keeps what the form does not send (DiaChi, SoNgayKiemTraChungTu).
INSERT INTO NhanVien (MaNV, MaDV, TenNV, DiaChi, SoDienThoai, MaChucVu, MatKhau, MaChiNhanh, HinhDaiDien, Email, XemBaoCao, QuanLyDon, QuanLyNhanVien, Khoa)
VALUES (json_extract(@JSON, '$.MaNV'), @MaDV, COALESCE(json_extract(@JSON, '$.TenNV'), ''), COALESCE(json_extract(@JSON, '$.DiaChi'), ''),
        COALESCE(json_extract(@JSON, '$.SoDienThoai'), ''), COALESCE(json_extract(@JSON, '$.MaChucVu'), ''), COALESCE(json_extract(@JSON, '$.MatKhau'), ''),
        COALESCE(@MaChiNhanh, ''), COALESCE(json_extract(@JSON, '$.HinhDaiDien'), ''), COALESCE(json_extract(@JSON, '$.Email'), ''),
        COALESCE(json_extract(@JSON, '$.XemBaoCao'), 0), COALESCE(json_extract(@JSON, '$.QuanLyDon'), 0),
        COALESCE(json_extract(@JSON, '$.QuanLyNhanVien'), 0), COALESCE(json_extract(@JSON, '$.Khoa'), 0))
ON CONFLICT (MaNV) DO UPDATE SET TenNV = excluded.TenNV, DiaChi = COALESCE(json_extract(@JSON, '$.DiaChi'), NhanVien.DiaChi),
    SoDienThoai = excluded.SoDienThoai, MaChucVu = excluded.MaChucVu, MatKhau = excluded.MatKhau, HinhDaiDien = excluded.HinhDaiDien,
    Email = excluded.Email, XemBaoCao = excluded.XemBaoCao, QuanLyDon = excluded.QuanLyDon, QuanLyNhanVien = excluded.QuanLyNhanVien,
    Khoa = excluded.Khoa
WHERE NhanVien.MaDV = excluded.MaDV;

-- @proc GetNhanVien 2
SELECT MaNV, TenNV, MaChucVu, MaDV, MaChiNhanh, Email, XemBaoCao, QuanLyDon, QuanLyNhanVien, Khoa, SoNgayKiemTraChungTu
FROM NhanVien WHERE MaNV = @MaNV AND MatKhau = @MatKhau AND Khoa = 0 AND MaDV IN (SELECT MaDV FROM DonVi);

-- @proc GetNhanVien 3
UPDATE NhanVien SET MatKhau = @MatKhau WHERE MaDV = @MaDV AND MaNV = @MaNV;

-- @proc GetNhanVien 4
SELECT MaNV, MaDV FROM NhanVien WHERE MaNV = @MaNV;

-- @proc GetNhanVien 5
SELECT MaDV, MaNV, Email FROM NhanVien WHERE MaNV = @MaNV;

-- @proc GetNhanVien 6
UPDATE NhanVien SET MatKhau = @MatKhau WHERE MaNV = @MaNV;

-- @proc GetHangHoa 0
SELECT MaHH, TenHH, MaDvt, TenDvt, HinhDaiDien, HoatChat, CongDung, GiaGoc, GiaBan, 0 AS SoLuong, Khoa
FROM HangHoa WHERE MaDV = @MaDV AND (COALESCE(@MaHH, '') = '' OR MaHH = @MaHH) ORDER BY TenHH;

-- @proc GetHangHoa 1
-- The unit the user types arrives as MaDvt; it is also the unit's name.
INSERT INTO HangHoa (MaDV, MaHH, TenHH, MaDvt, TenDvt, HoatChat, CongDung, GiaGoc, GiaBan, Khoa, NgayTao)
VALUES (@MaDV, json_extract(@JSON, '$.MaHH'), COALESCE(json_extract(@JSON, '$.TenHH'), ''), COALESCE(json_extract(@JSON, '$.MaDvt'), ''),
        COALESCE(json_extract(@JSON, '$.TenDvt'), json_extract(@JSON, '$.MaDvt'), ''), COALESCE(json_extract(@JSON, '$.HoatChat'), ''),
        COALESCE(json_extract(@JSON, '$.CongDung'), ''), COALESCE(json_extract(@JSON, '$.GiaGoc'), 0), COALESCE(json_extract(@JSON, '$.GiaBan'), 0),
        COALESCE(json_extract(@JSON, '$.Khoa'), 0), datetime('now', 'localtime'))
ON CONFLICT (MaDV, MaHH) DO UPDATE SET TenHH = excluded.TenHH, MaDvt = excluded.MaDvt, TenDvt = excluded.TenDvt, HoatChat = excluded.HoatChat,
    CongDung = excluded.CongDung, GiaGoc = excluded.GiaGoc, GiaBan = excluded.GiaBan, Khoa = excluded.Khoa;

-- @proc GetHangHoa 2
-- Every open drug of the unit, with the lines of prescription @MaDonHang ticked.
SELECT h.MaHH, h.TenHH, h.MaDvt, h.TenDvt, h.HoatChat, h.GiaGoc, h.GiaBan,
       h.TenHH || CASE WHEN h.HoatChat <> '' THEN ' (' || h.HoatChat || ')' ELSE '' END || ' - ' || h.TenDvt AS ThongTinHangHoa,
       CASE WHEN d.MaHH IS NULL THEN 0 ELSE 1 END AS Chon, COALESCE(d.SoLuong, 0) AS SoLuong, COALESCE(d.MaChiDan, '') AS MaChiDan,
       COALESCE(d.SoLuong, 0) * h.GiaBan AS ThanhTien
FROM HangHoa h LEFT JOIN DonHangChiTiet d ON d.MaDonHang = @MaDonHang AND d.MaHH = h.MaHH
WHERE h.MaDV = @MaDV AND (h.Khoa = 0 OR d.MaHH IS NOT NULL) ORDER BY Chon DESC, h.TenHH;

-- @proc GetHangHoa 3
-- @proc GetHangHoa 4
-- Every open drug of the unit, with the lines of template @MaToaThuocMau ticked (a template's form, or a prescription
-- filled from it).
SELECT h.MaHH, h.TenHH, h.MaDvt, h.TenDvt, h.HoatChat, h.GiaGoc, h.GiaBan,
       h.TenHH || CASE WHEN h.HoatChat <> '' THEN ' (' || h.HoatChat || ')' ELSE '' END || ' - ' || h.TenDvt AS ThongTinHangHoa,
       CASE WHEN d.MaHH IS NULL THEN 0 ELSE 1 END AS Chon, COALESCE(d.SoLuong, 0) AS SoLuong, COALESCE(d.MaChiDan, '') AS MaChiDan,
       COALESCE(d.SoLuong, 0) * h.GiaBan AS ThanhTien
FROM HangHoa h LEFT JOIN ToaThuocMauChiTiet d ON d.MaToaThuocMau = @MaToaThuocMau AND d.MaHH = h.MaHH
WHERE h.MaDV = @MaDV AND (h.Khoa = 0 OR d.MaHH IS NOT NULL) ORDER BY Chon DESC, h.TenHH;

-- @proc GetDichVu 0
SELECT v.MaDichVu, v.MaNhomDichVu,
       COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomDichVu' AND x.Ma = v.MaNhomDichVu AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomDichVu' AND x.Ma = v.MaNhomDichVu AND x.NgonNgu = 'vi'), '') AS "Group",
       v.TenDichVu, v.GhiChu, v.HinhDaiDien, v.ChiPhi, v.Khoa, 0 AS Chon
FROM DichVu v WHERE v.MaDV = @MaDV AND (COALESCE(@MaDichVu, '') = '' OR v.MaDichVu = @MaDichVu) ORDER BY "Group", v.TenDichVu;

-- @proc GetDichVu 1
INSERT INTO DichVu (MaDV, MaDichVu, MaNhomDichVu, TenDichVu, GhiChu, ChiPhi, Khoa)
VALUES (@MaDV, json_extract(@JSON, '$.MaDichVu'), COALESCE(json_extract(@JSON, '$.MaNhomDichVu'), ''), COALESCE(json_extract(@JSON, '$.TenDichVu'), ''),
        COALESCE(json_extract(@JSON, '$.GhiChu'), ''), COALESCE(json_extract(@JSON, '$.ChiPhi'), 0), COALESCE(json_extract(@JSON, '$.Khoa'), 0))
ON CONFLICT (MaDV, MaDichVu) DO UPDATE SET MaNhomDichVu = excluded.MaNhomDichVu, TenDichVu = excluded.TenDichVu, GhiChu = excluded.GhiChu,
    ChiPhi = excluded.ChiPhi, Khoa = excluded.Khoa;

-- @proc GetDichVu 2
-- The unit's open services, with those of lab order @MaChiDinh ticked.
SELECT v.MaDichVu, v.MaNhomDichVu,
       COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomDichVu' AND x.Ma = v.MaNhomDichVu AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomDichVu' AND x.Ma = v.MaNhomDichVu AND x.NgonNgu = 'vi'), '') AS "Group",
       v.TenDichVu, v.GhiChu, v.ChiPhi, v.Khoa,
       EXISTS (SELECT 1 FROM ChiDinhDichVu c WHERE c.MaChiDinh = @MaChiDinh AND c.MaDichVu = v.MaDichVu) AS Chon
FROM DichVu v WHERE v.MaDV = @MaDV AND (v.Khoa = 0 OR EXISTS (SELECT 1 FROM ChiDinhDichVu c WHERE c.MaChiDinh = @MaChiDinh AND c.MaDichVu = v.MaDichVu))
ORDER BY Chon DESC, "Group", v.TenDichVu;

-- @proc GetChanDoan 0
SELECT c.MaChanDoan, c.TenChanDoan, c.PhatDoDieuTri, c.MaNhomBenh, c.GhiChu, c.Khoa,
       COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomBenh' AND x.Ma = c.MaNhomBenh AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomBenh' AND x.Ma = c.MaNhomBenh AND x.NgonNgu = 'vi'), '') AS "Group",
       0 AS Chon, 0 AS TuoiBD, 0 AS TuoiKT, COALESCE(c.NgayTao, '') AS NgayTao
FROM ChanDoan c WHERE c.MaDV = @MaDV AND (COALESCE(@MaChanDoan, '') = '' OR c.MaChanDoan = @MaChanDoan) ORDER BY "Group", c.TenChanDoan;

-- @proc GetChanDoan 1
INSERT INTO ChanDoan (MaDV, MaChanDoan, TenChanDoan, PhatDoDieuTri, MaNhomBenh, GhiChu, Khoa, NgayTao)
VALUES (@MaDV, json_extract(@JSON, '$.MaChanDoan'), COALESCE(json_extract(@JSON, '$.TenChanDoan'), ''), COALESCE(json_extract(@JSON, '$.PhatDoDieuTri'), ''),
        COALESCE(json_extract(@JSON, '$.MaNhomBenh'), ''), COALESCE(json_extract(@JSON, '$.GhiChu'), ''), COALESCE(json_extract(@JSON, '$.Khoa'), 0),
        datetime('now', 'localtime'))
ON CONFLICT (MaDV, MaChanDoan) DO UPDATE SET TenChanDoan = excluded.TenChanDoan, PhatDoDieuTri = excluded.PhatDoDieuTri,
    MaNhomBenh = excluded.MaNhomBenh, GhiChu = excluded.GhiChu, Khoa = excluded.Khoa;

-- @proc GetChanDoan 2
-- The unit's open diagnoses, with those of lab order @MaChiDinh ticked.
SELECT c.MaChanDoan, c.TenChanDoan, c.PhatDoDieuTri, c.MaNhomBenh, c.GhiChu, c.Khoa,
       COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomBenh' AND x.Ma = c.MaNhomBenh AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomBenh' AND x.Ma = c.MaNhomBenh AND x.NgonNgu = 'vi'), '') AS "Group",
       EXISTS (SELECT 1 FROM ChiDinhChanDoan d WHERE d.MaChiDinh = @MaChiDinh AND d.MaChanDoan = c.MaChanDoan) AS Chon,
       0 AS TuoiBD, 0 AS TuoiKT, COALESCE(c.NgayTao, '') AS NgayTao
FROM ChanDoan c WHERE c.MaDV = @MaDV AND (c.Khoa = 0 OR EXISTS (SELECT 1 FROM ChiDinhChanDoan d WHERE d.MaChiDinh = @MaChiDinh AND d.MaChanDoan = c.MaChanDoan))
ORDER BY Chon DESC, "Group", c.TenChanDoan;

-- @proc GetChanDoan 3
-- The unit's open diagnoses, with those of prescription @MaDonHang ticked.
SELECT c.MaChanDoan, c.TenChanDoan, c.PhatDoDieuTri, c.MaNhomBenh, c.GhiChu, c.Khoa,
       COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomBenh' AND x.Ma = c.MaNhomBenh AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomBenh' AND x.Ma = c.MaNhomBenh AND x.NgonNgu = 'vi'), '') AS "Group",
       EXISTS (SELECT 1 FROM DonHangChanDoan d WHERE d.MaDonHang = @MaDonHang AND d.MaChanDoan = c.MaChanDoan) AS Chon,
       0 AS TuoiBD, 0 AS TuoiKT, COALESCE(c.NgayTao, '') AS NgayTao
FROM ChanDoan c WHERE c.MaDV = @MaDV AND (c.Khoa = 0 OR EXISTS (SELECT 1 FROM DonHangChanDoan d WHERE d.MaDonHang = @MaDonHang AND d.MaChanDoan = c.MaChanDoan))
ORDER BY Chon DESC, "Group", c.TenChanDoan;

-- @proc GetChiDan 0
-- Read both as instructions and as a lookup (Ma, Ten).
SELECT MaChiDan, TenChiDan, GhiChu, Khoa, COALESCE(ThoiGianCapNhat, '') AS ThoiGianCapNhat, MaChiDan AS Ma, TenChiDan AS Ten
FROM ChiDan WHERE MaDV = @MaDV AND (COALESCE(@MaChiDan, '') = '' OR MaChiDan = @MaChiDan) ORDER BY TenChiDan;

-- @proc GetChiDan 1
INSERT INTO ChiDan (MaDV, MaChiDan, TenChiDan, GhiChu, Khoa, ThoiGianCapNhat)
VALUES (@MaDV, json_extract(@JSON, '$.MaChiDan'), COALESCE(json_extract(@JSON, '$.TenChiDan'), ''), COALESCE(json_extract(@JSON, '$.GhiChu'), ''),
        COALESCE(json_extract(@JSON, '$.Khoa'), 0), datetime('now', 'localtime'))
ON CONFLICT (MaDV, MaChiDan) DO UPDATE SET TenChiDan = excluded.TenChiDan, GhiChu = excluded.GhiChu, Khoa = excluded.Khoa,
    ThoiGianCapNhat = excluded.ThoiGianCapNhat;

-- @proc GetKhachHang 0
SELECT k.MaKH, k.TenKH, k.DiaChi, k.SoDienThoai, k.MaDV, k.MaChiNhanh, k.HinhDaiDien,
       CASE WHEN k.HinhDaiDien = '' THEN '' ELSE replace(k.HinhDaiDien, rtrim(k.HinhDaiDien, replace(k.HinhDaiDien, '/', '')), '') END AS HinhDaiDienLocal,
       k.TenKH || ' - ' || k.SoDienThoai AS ThongTinKhachHang, COALESCE(k.NgaySinh, '1900-01-01 00:00:00') AS NgaySinh, k.MaGioiTinh,
       COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaGioiTinh' AND x.Ma = k.MaGioiTinh AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaGioiTinh' AND x.Ma = k.MaGioiTinh AND x.NgonNgu = 'vi'), '') AS TenGioiTinh,
       k.Email, k.Khoa
FROM KhachHang k WHERE k.MaDV = @MaDV AND (COALESCE(@MaKH, '') = '' OR k.MaKH = @MaKH) ORDER BY k.TenKH;

-- @proc GetKhachHang 1
INSERT INTO KhachHang (MaDV, MaKH, TenKH, DiaChi, SoDienThoai, HinhDaiDien, NgaySinh, MaGioiTinh, Email, Khoa, MaChiNhanh)
VALUES (@MaDV, json_extract(@JSON, '$.MaKH'), COALESCE(json_extract(@JSON, '$.TenKH'), ''), COALESCE(json_extract(@JSON, '$.DiaChi'), ''),
        COALESCE(json_extract(@JSON, '$.SoDienThoai'), ''), COALESCE(json_extract(@JSON, '$.HinhDaiDien'), ''), datetime(json_extract(@JSON, '$.NgaySinh')),
        COALESCE(json_extract(@JSON, '$.MaGioiTinh'), ''), COALESCE(json_extract(@JSON, '$.Email'), ''), COALESCE(json_extract(@JSON, '$.Khoa'), 0),
        COALESCE(@MaChiNhanh, ''))
ON CONFLICT (MaDV, MaKH) DO UPDATE SET TenKH = excluded.TenKH, DiaChi = excluded.DiaChi, SoDienThoai = excluded.SoDienThoai,
    HinhDaiDien = excluded.HinhDaiDien, NgaySinh = excluded.NgaySinh, MaGioiTinh = excluded.MaGioiTinh, Khoa = excluded.Khoa;

-- @proc GetToaThuocMau 0
SELECT t.MaToaThuocMau, t.TenToaThuocMau, t.NgayTao, t.TuoiBD, t.TuoiKT, t.GhiChu,
       COALESCE((SELECT group_concat(c.TenChanDoan, '; ') FROM ToaThuocMauChanDoan d JOIN ChanDoan c ON c.MaDV = t.MaDV AND c.MaChanDoan = d.MaChanDoan
                 WHERE d.MaToaThuocMau = t.MaToaThuocMau), '') AS TenChanDoan,
       t.TenToaThuocMau || ' (' || t.TuoiBD || ' - ' || t.TuoiKT || ' tuổi)' || COALESCE(' - ' || (SELECT group_concat(c.TenChanDoan, '; ')
           FROM ToaThuocMauChanDoan d JOIN ChanDoan c ON c.MaDV = t.MaDV AND c.MaChanDoan = d.MaChanDoan WHERE d.MaToaThuocMau = t.MaToaThuocMau), '') AS ThongTinToaThuocMau,
       COALESCE((SELECT group_concat(h.TenHH || ': ' || printf('%g', l.SoLuong) || ' ' || h.TenDvt, '; ') FROM ToaThuocMauChiTiet l
                 JOIN HangHoa h ON h.MaDV = t.MaDV AND h.MaHH = l.MaHH WHERE l.MaToaThuocMau = t.MaToaThuocMau), '') AS ThongTinHangHoa
FROM ToaThuocMau t WHERE t.MaDV = @MaDV ORDER BY t.TenToaThuocMau;

-- @proc GetToaThuocMau 2
-- One template: a row per drug line, the header and its diagnosis repeated on each.
SELECT t.MaToaThuocMau, t.TenToaThuocMau, t.NgayTao, t.TuoiBD, t.TuoiKT, t.GhiChu,
       'Từ ' || t.TuoiBD || ' đến ' || t.TuoiKT || ' tuổi' AS ThongTinTuoi,
       COALESCE((SELECT min(d.MaChanDoan) FROM ToaThuocMauChanDoan d WHERE d.MaToaThuocMau = t.MaToaThuocMau), '') AS MaChanDoan,
       COALESCE((SELECT group_concat(c.TenChanDoan, '; ') FROM ToaThuocMauChanDoan d JOIN ChanDoan c ON c.MaDV = t.MaDV AND c.MaChanDoan = d.MaChanDoan
                 WHERE d.MaToaThuocMau = t.MaToaThuocMau), '') AS TenChanDoan,
       l.Stt, l.MaHH, h.TenHH, h.TenDvt, h.HoatChat, l.SoLuong, l.MaChiDan, COALESCE(cd.TenChiDan, '') AS TenChiDan,
       h.TenHH || CASE WHEN h.HoatChat <> '' THEN ' (' || h.HoatChat || ')' ELSE '' END AS ThongTinHangHoa,
       printf('%g', l.SoLuong) || ' ' || h.TenDvt AS SoLuongVaDvt
FROM ToaThuocMau t JOIN ToaThuocMauChiTiet l ON l.MaToaThuocMau = t.MaToaThuocMau
     JOIN HangHoa h ON h.MaDV = t.MaDV AND h.MaHH = l.MaHH LEFT JOIN ChiDan cd ON cd.MaDV = t.MaDV AND cd.MaChiDan = l.MaChiDan
WHERE t.MaToaThuocMau = @MaToaThuocMau AND (@MaDV IS NULL OR t.MaDV = @MaDV) ORDER BY l.Stt;

-- @proc GetToaThuocMau 3
DELETE FROM ToaThuocMauChanDoan WHERE MaToaThuocMau = @MaToaThuocMau;
DELETE FROM ToaThuocMauChiTiet WHERE MaToaThuocMau = @MaToaThuocMau;
DELETE FROM ToaThuocMau WHERE MaToaThuocMau = @MaToaThuocMau;

-- @proc GetToaThuocMau 5
-- The header's name and ages ride on the first diagnosis; its diagnoses and lines are replaced.
INSERT INTO ToaThuocMau (MaDV, MaToaThuocMau, TenToaThuocMau, TuoiBD, TuoiKT, NgayTao, TaiKhoan)
VALUES (@MaDV, @MaToaThuocMau, COALESCE(json_extract(@JSONHeader, '$[0].TenToaThuocMau'), ''), COALESCE(json_extract(@JSONHeader, '$[0].TuoiBD'), 0),
        COALESCE(json_extract(@JSONHeader, '$[0].TuoiKT'), 0), COALESCE(@NgayTao, datetime('now', 'localtime')), @TaiKhoan)
ON CONFLICT (MaToaThuocMau) DO UPDATE SET TenToaThuocMau = excluded.TenToaThuocMau, TuoiBD = excluded.TuoiBD, TuoiKT = excluded.TuoiKT, TaiKhoan = excluded.TaiKhoan;
DELETE FROM ToaThuocMauChanDoan WHERE MaToaThuocMau = @MaToaThuocMau;
INSERT INTO ToaThuocMauChanDoan (MaToaThuocMau, MaChanDoan)
    SELECT DISTINCT @MaToaThuocMau, json_extract(value, '$.MaChanDoan') FROM json_each(@JSONHeader);
DELETE FROM ToaThuocMauChiTiet WHERE MaToaThuocMau = @MaToaThuocMau;
INSERT INTO ToaThuocMauChiTiet (MaToaThuocMau, Stt, MaHH, SoLuong, MaChiDan)
    SELECT @MaToaThuocMau, key + 1, json_extract(value, '$.MaHH'), COALESCE(json_extract(value, '$.SoLuong'), 0), COALESCE(json_extract(value, '$.MaChiDan'), '')
    FROM json_each(@JSONLine);

-- @proc GetToaThuocMau 6
-- Templates of the unit for any diagnosis in @MaChanDoan ("code1; code2; ") whose age range holds @TuoiBD, the patient's age.
SELECT t.MaToaThuocMau, t.TenToaThuocMau, t.NgayTao, t.TuoiBD, t.TuoiKT, t.GhiChu,
       COALESCE((SELECT group_concat(c.TenChanDoan, '; ') FROM ToaThuocMauChanDoan d JOIN ChanDoan c ON c.MaDV = t.MaDV AND c.MaChanDoan = d.MaChanDoan
                 WHERE d.MaToaThuocMau = t.MaToaThuocMau), '') AS TenChanDoan,
       t.TenToaThuocMau || ' (' || t.TuoiBD || ' - ' || t.TuoiKT || ' tuổi)' AS ThongTinToaThuocMau,
       COALESCE((SELECT group_concat(h.TenHH || ': ' || printf('%g', l.SoLuong) || ' ' || h.TenDvt, '; ') FROM ToaThuocMauChiTiet l
                 JOIN HangHoa h ON h.MaDV = t.MaDV AND h.MaHH = l.MaHH WHERE l.MaToaThuocMau = t.MaToaThuocMau), '') AS ThongTinHangHoa
FROM ToaThuocMau t
WHERE t.MaDV = @MaDV AND @TuoiBD BETWEEN t.TuoiBD AND t.TuoiKT
  AND EXISTS (SELECT 1 FROM ToaThuocMauChanDoan d WHERE d.MaToaThuocMau = t.MaToaThuocMau AND instr('; ' || @MaChanDoan, '; ' || d.MaChanDoan || ';') > 0)
ORDER BY t.TenToaThuocMau;

-- @proc GetChiDinh 0
-- The unit's lab orders in the range (the whole of its last day), one row each.
SELECT c.MaChiDinh, c.NgayChiDinh, c.MaKH, COALESCE(k.TenKH, '') AS TenKH, COALESCE(k.NgaySinh, '1900-01-01 00:00:00') AS NgaySinh,
       c.MaNV, COALESCE(n.TenNV, '') AS TenNV, c.MaDV, strftime('%Y-%m-%d', c.NgayChiDinh) AS "Group",
       COALESCE(k.TenKH || ' - ' || k.SoDienThoai, '') AS ThongTinKhachHang,
       COALESCE((SELECT group_concat(x.TenChanDoan, '; ') FROM ChiDinhChanDoan d JOIN ChanDoan x ON x.MaDV = c.MaDV AND x.MaChanDoan = d.MaChanDoan
                 WHERE d.MaChiDinh = c.MaChiDinh), '') AS ThongTinChanDoan,
       COALESCE((SELECT group_concat(v.TenDichVu, '; ') FROM ChiDinhDichVu l JOIN DichVu v ON v.MaDV = c.MaDV AND v.MaDichVu = l.MaDichVu
                 WHERE l.MaChiDinh = c.MaChiDinh), '') AS ThongTinDichVu,
       COALESCE((SELECT sum(l.SoLuong * l.ChiPhi) FROM ChiDinhDichVu l WHERE l.MaChiDinh = c.MaChiDinh), 0) AS ThanhTien
FROM ChiDinh c LEFT JOIN KhachHang k ON k.MaDV = c.MaDV AND k.MaKH = c.MaKH LEFT JOIN NhanVien n ON n.MaNV = c.MaNV
WHERE c.MaDV = @MaDV AND date(c.NgayChiDinh) BETWEEN date(@NgayBD) AND date(@NgayKT)
ORDER BY c.NgayChiDinh DESC;

-- @proc GetChiDinh 1
-- Saves a lab order: its header, then its diagnoses and ticked services replace the old ones.
INSERT INTO ChiDinh (MaDV, MaChiDinh, NgayChiDinh, MaKH, MaNV, TaiKhoan)
VALUES (@MaDV, @MaChiDinh, COALESCE(@NgayChiDinh, datetime('now', 'localtime')), COALESCE(@MaKH, ''), COALESCE(@MaNV, ''), @TaiKhoan)
ON CONFLICT (MaChiDinh) DO UPDATE SET MaKH = excluded.MaKH, MaNV = excluded.MaNV, TaiKhoan = excluded.TaiKhoan;
DELETE FROM ChiDinhChanDoan WHERE MaChiDinh = @MaChiDinh;
INSERT INTO ChiDinhChanDoan (MaChiDinh, MaChanDoan)
    SELECT DISTINCT @MaChiDinh, json_extract(value, '$.MaChanDoan') FROM json_each(CASE WHEN json_type(@JSONChanDoan) = 'array' THEN @JSONChanDoan ELSE '[]' END);
DELETE FROM ChiDinhDichVu WHERE MaChiDinh = @MaChiDinh;
INSERT INTO ChiDinhDichVu (MaChiDinh, Stt, MaDichVu, SoLuong, ChiPhi)
    SELECT @MaChiDinh, row_number() OVER (), json_extract(value, '$.MaDichVu'), 1, COALESCE(json_extract(value, '$.ChiPhi'), 0)
    FROM json_each(@JSONDichVu) WHERE COALESCE(json_extract(value, '$.Chon'), 1) = 1;

-- @proc GetChiDinh 2
-- One lab order: a row per service with the header, patient, doctor, unit and the total in words.
SELECT c.MaChiDinh, c.NgayChiDinh, c.MaKH, COALESCE(k.TenKH, '') AS TenKH, COALESCE(k.NgaySinh, '1900-01-01 00:00:00') AS NgaySinh,
       COALESCE(k.DiaChi, '') AS DiaChi, COALESCE(k.SoDienThoai, '') AS SoDienThoai, c.MaNV, COALESCE(n.TenNV, '') AS TenNV, c.MaDV,
       COALESCE((SELECT group_concat(x.TenChanDoan, '; ') FROM ChiDinhChanDoan d JOIN ChanDoan x ON x.MaDV = c.MaDV AND x.MaChanDoan = d.MaChanDoan
                 WHERE d.MaChiDinh = c.MaChiDinh), '') AS ThongTinChanDoan,
       l.Stt, l.MaDichVu, COALESCE(v.TenDichVu, '') AS TenDichVu, l.ChiPhi, l.SoLuong, l.SoLuong * l.ChiPhi AS ThanhTien,
       u.TenDV, u.DiaChi AS DiaChiDV, u.SoDienThoai AS SoDienThoaiDV,
       DocSoTien((SELECT sum(t.SoLuong * t.ChiPhi) FROM ChiDinhDichVu t WHERE t.MaChiDinh = c.MaChiDinh)) AS ThanhTienBangChu
FROM ChiDinh c JOIN ChiDinhDichVu l ON l.MaChiDinh = c.MaChiDinh JOIN DonVi u ON u.MaDV = c.MaDV
     LEFT JOIN DichVu v ON v.MaDV = c.MaDV AND v.MaDichVu = l.MaDichVu
     LEFT JOIN KhachHang k ON k.MaDV = c.MaDV AND k.MaKH = c.MaKH LEFT JOIN NhanVien n ON n.MaNV = c.MaNV
WHERE c.MaChiDinh = @MaChiDinh AND (@MaDV IS NULL OR c.MaDV = @MaDV) ORDER BY l.Stt;

-- @proc GetChiDinh 3
DELETE FROM ChiDinhChanDoan WHERE MaChiDinh = @MaChiDinh;
DELETE FROM ChiDinhDichVu WHERE MaChiDinh = @MaChiDinh;
DELETE FROM ChiDinh WHERE MaChiDinh = @MaChiDinh;

-- @proc GetChiDinh 4
-- Ordered services in the range, per service.
SELECT COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomDichVu' AND x.Ma = v.MaNhomDichVu AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaNhomDichVu' AND x.Ma = v.MaNhomDichVu AND x.NgonNgu = 'vi'), '') AS "Group",
       l.MaDichVu, COALESCE(v.TenDichVu, '') AS TenDichVu, sum(l.SoLuong) AS SoLuong, sum(l.SoLuong * l.ChiPhi) AS ThanhTien
FROM ChiDinh c JOIN ChiDinhDichVu l ON l.MaChiDinh = c.MaChiDinh LEFT JOIN DichVu v ON v.MaDV = c.MaDV AND v.MaDichVu = l.MaDichVu
WHERE c.MaDV = @MaDV AND date(c.NgayChiDinh) BETWEEN date(@NgayBD) AND date(@NgayKT)
GROUP BY l.MaDichVu ORDER BY "Group", TenDichVu;

-- @proc GetDonHang 0
-- The unit's prescriptions in the range (the whole of its last day), one row each.
SELECT h.MaDonHang, h.NgayDonHang, h.MaKH, COALESCE(k.TenKH, '') AS TenKH, COALESCE(k.NgaySinh, '1900-01-01 00:00:00') AS NgaySinh,
       h.MaNV, COALESCE(n.TenNV, '') AS TenNV, strftime('%Y-%m-%d', h.NgayDonHang) AS "Group",
       COALESCE(k.TenKH || ' - ' || k.SoDienThoai, '') AS ThongTinKhachHang,
       COALESCE((SELECT group_concat(x.TenChanDoan, '; ') FROM DonHangChanDoan d JOIN ChanDoan x ON x.MaDV = h.MaDV AND x.MaChanDoan = d.MaChanDoan
                 WHERE d.MaDonHang = h.MaDonHang), '') AS ThongTinChanDoan,
       COALESCE((SELECT group_concat(p.TenHH || ': ' || printf('%g', l.SoLuong) || ' ' || p.TenDvt, '; ') FROM DonHangChiTiet l
                 JOIN HangHoa p ON p.MaDV = h.MaDV AND p.MaHH = l.MaHH WHERE l.MaDonHang = h.MaDonHang), '') AS ThongTinHangHoa,
       COALESCE((SELECT sum(l.SoLuong * l.GiaBan) FROM DonHangChiTiet l WHERE l.MaDonHang = h.MaDonHang), 0) AS ThanhTien
FROM DonHang h LEFT JOIN KhachHang k ON k.MaDV = h.MaDV AND k.MaKH = h.MaKH LEFT JOIN NhanVien n ON n.MaNV = h.MaNV
WHERE h.MaDV = @MaDV AND date(h.NgayDonHang) BETWEEN date(@NgayBD) AND date(@NgayKT)
ORDER BY h.NgayDonHang DESC;

-- @proc GetDonHang 2
-- One prescription: a row per drug with the header, patient, doctor, unit, advice and the total in words.
SELECT h.MaDonHang, h.NgayDonHang, h.MaKH, COALESCE(k.TenKH, '') AS TenKH, COALESCE(k.NgaySinh, '1900-01-01 00:00:00') AS NgaySinh,
       COALESCE(k.DiaChi, '') AS DiaChi, COALESCE(k.SoDienThoai, '') AS SoDienThoai, h.MaNV, COALESCE(n.TenNV, '') AS TenNV,
       COALESCE((SELECT group_concat(x.TenChanDoan, '; ') FROM DonHangChanDoan d JOIN ChanDoan x ON x.MaDV = h.MaDV AND x.MaChanDoan = d.MaChanDoan
                 WHERE d.MaDonHang = h.MaDonHang), '') AS ThongTinChanDoan,
       COALESCE((SELECT group_concat(x.PhatDoDieuTri, '; ') FROM DonHangChanDoan d JOIN ChanDoan x ON x.MaDV = h.MaDV AND x.MaChanDoan = d.MaChanDoan
                 WHERE d.MaDonHang = h.MaDonHang AND x.PhatDoDieuTri <> ''), '') AS LoiDan,
       l.Stt, l.MaHH, p.TenHH, p.MaDvt, p.TenDvt, p.HoatChat, l.SoLuong, l.GiaGoc, l.GiaBan, l.SoLuong * l.GiaBan AS ThanhTien,
       0 AS TienGG, 0 AS TienThue, l.SoLuong * l.GiaBan AS ThanhTienSauThue, 1 AS Chon, l.MaChiDan, COALESCE(c.TenChiDan, '') AS TenChiDan,
       p.TenHH || CASE WHEN p.HoatChat <> '' THEN ' (' || p.HoatChat || ')' ELSE '' END AS ThongTinHangHoa,
       printf('%g', l.SoLuong) || ' ' || p.TenDvt AS SoLuongVaDvt,
       u.TenDV, u.DiaChi AS DiaChiDV, u.SoDienThoai AS SoDienThoaiDV,
       DocSoTien((SELECT sum(t.SoLuong * t.GiaBan) FROM DonHangChiTiet t WHERE t.MaDonHang = h.MaDonHang)) AS ThanhTienBangChu
FROM DonHang h JOIN DonHangChiTiet l ON l.MaDonHang = h.MaDonHang JOIN HangHoa p ON p.MaDV = h.MaDV AND p.MaHH = l.MaHH
     JOIN DonVi u ON u.MaDV = h.MaDV LEFT JOIN ChiDan c ON c.MaDV = h.MaDV AND c.MaChiDan = l.MaChiDan
     LEFT JOIN KhachHang k ON k.MaDV = h.MaDV AND k.MaKH = h.MaKH LEFT JOIN NhanVien n ON n.MaNV = h.MaNV
WHERE h.MaDonHang = @MaDonHang AND (@MaDV IS NULL OR h.MaDV = @MaDV) ORDER BY l.Stt;

-- @proc GetDonHang 3
DELETE FROM DonHangChanDoan WHERE MaDonHang = @MaDonHang;
DELETE FROM DonHangChiTiet WHERE MaDonHang = @MaDonHang;
DELETE FROM DonHang WHERE MaDonHang = @MaDonHang;

-- @proc GetDonHang 5
-- Saves a prescription: its header, then its diagnoses (@JSONHeader) and drug lines (@JSONLine) replace the old ones.
INSERT INTO DonHang (MaDV, MaDonHang, NgayDonHang, MaKH, MaNV, TaiKhoan)
VALUES (@MaDV, @MaDonHang, COALESCE(@NgayDonHang, datetime('now', 'localtime')), COALESCE(@MaKH, ''), COALESCE(@MaNV, ''), @TaiKhoan)
ON CONFLICT (MaDonHang) DO UPDATE SET MaKH = excluded.MaKH, MaNV = excluded.MaNV, TaiKhoan = excluded.TaiKhoan;
DELETE FROM DonHangChanDoan WHERE MaDonHang = @MaDonHang;
INSERT INTO DonHangChanDoan (MaDonHang, MaChanDoan)
    SELECT DISTINCT @MaDonHang, json_extract(value, '$.MaChanDoan') FROM json_each(CASE WHEN json_type(@JSONHeader) = 'array' THEN @JSONHeader ELSE '[]' END);
DELETE FROM DonHangChiTiet WHERE MaDonHang = @MaDonHang;
INSERT INTO DonHangChiTiet (MaDonHang, Stt, MaHH, SoLuong, MaChiDan, GiaGoc, GiaBan)
    SELECT @MaDonHang, key + 1, json_extract(value, '$.MaHH'), COALESCE(json_extract(value, '$.SoLuong'), 0), COALESCE(json_extract(value, '$.MaChiDan'), ''),
           COALESCE(json_extract(value, '$.GiaGoc'), 0), COALESCE(json_extract(value, '$.GiaBan'), 0)
    FROM json_each(@JSONLine);

-- @proc GetDonHang 7
-- Medicines prescribed in the range, per drug.
SELECT row_number() OVER (ORDER BY p.TenHH) AS Stt, l.MaHH, p.TenHH, p.HoatChat, p.TenDvt, sum(l.SoLuong) AS SoLuong,
       printf('%g', sum(l.SoLuong)) || ' ' || p.TenDvt AS SoLuongVaDvt
FROM DonHang h JOIN DonHangChiTiet l ON l.MaDonHang = h.MaDonHang JOIN HangHoa p ON p.MaDV = h.MaDV AND p.MaHH = l.MaHH
WHERE h.MaDV = @MaDV AND date(h.NgayDonHang) BETWEEN date(@NgayBD) AND date(@NgayKT)
GROUP BY l.MaHH ORDER BY p.TenHH;

-- @proc GetChanDoan 4
-- Per diagnosis in the range: the visits (a patient's lab orders and prescriptions of one day) and the patients' ages then.
WITH Kham AS (
    SELECT DISTINCT d.MaChanDoan, c.MaKH, date(c.NgayChiDinh) AS Ngay FROM ChiDinh c JOIN ChiDinhChanDoan d ON d.MaChiDinh = c.MaChiDinh
    WHERE c.MaDV = @MaDV AND date(c.NgayChiDinh) BETWEEN date(@NgayBD) AND date(@NgayKT)
    UNION
    SELECT d.MaChanDoan, h.MaKH, date(h.NgayDonHang) FROM DonHang h JOIN DonHangChanDoan d ON d.MaDonHang = h.MaDonHang
    WHERE h.MaDV = @MaDV AND date(h.NgayDonHang) BETWEEN date(@NgayBD) AND date(@NgayKT)),
Tuoi AS (
    SELECT m.MaChanDoan, CAST(strftime('%Y', m.Ngay) AS INTEGER) - CAST(strftime('%Y', k.NgaySinh) AS INTEGER) AS Tuoi
    FROM Kham m LEFT JOIN KhachHang k ON k.MaDV = @MaDV AND k.MaKH = m.MaKH)
SELECT row_number() OVER (ORDER BY count(*) DESC, c.TenChanDoan) AS Stt, t.MaChanDoan, c.TenChanDoan, c.MaNhomBenh, c.GhiChu,
       count(*) AS SoLuotKham, COALESCE(max(t.Tuoi), 0) AS TuoiLonNhat, COALESCE(min(t.Tuoi), 0) AS TuoiNhoNhat,
       CAST(round(COALESCE(avg(t.Tuoi), 0)) AS INTEGER) AS TuoiTrungBinh
FROM Tuoi t JOIN ChanDoan c ON c.MaDV = @MaDV AND c.MaChanDoan = t.MaChanDoan
GROUP BY t.MaChanDoan ORDER BY Stt;

-- @proc GetThuChi 0
-- The unit's vouchers in the range, T signed + for receipts and - for payments.
SELECT t.SoChungTu, t.NgayChungTu, t.MaLoaiChungTu, t.MaLoaiThuChi,
       COALESCE((SELECT x.TenLoaiThuChi FROM LoaiThuChi x WHERE x.MaLoaiThuChi = t.MaLoaiThuChi AND x.NgonNgu = @NgonNgu),
                (SELECT x.TenLoaiThuChi FROM LoaiThuChi x WHERE x.MaLoaiThuChi = t.MaLoaiThuChi AND x.NgonNgu = 'vi'), '') AS TenLoaiThuChi,
       t.MaHinhThucThanhToan, t.MaKH, COALESCE(k.TenKH, '') AS TenKH, COALESCE(k.TenKH || ' - ' || k.SoDienThoai, '') AS ThongTinKhachHang,
       t.SoTien, CASE WHEN t.MaLoaiChungTu = 'THU' THEN t.SoTien ELSE -t.SoTien END AS T, strftime('%Y-%m-%d', t.NgayChungTu) AS "Group",
       t.GhiChu, t.Khoa
FROM ThuChi t LEFT JOIN KhachHang k ON k.MaDV = t.MaDV AND k.MaKH = t.MaKH
WHERE t.MaDV = @MaDV AND date(t.NgayChungTu) BETWEEN date(@NgayBD) AND date(@NgayKT)
ORDER BY t.NgayChungTu DESC;

-- @proc GetThuChi 2
-- One voucher with its unit, patient ('' when none), creator and the amount in words.
SELECT t.SoChungTu, t.NgayChungTu, t.MaLoaiChungTu, t.MaLoaiThuChi, 1 AS Stt,
       COALESCE((SELECT x.TenLoaiThuChi FROM LoaiThuChi x WHERE x.MaLoaiThuChi = t.MaLoaiThuChi AND x.NgonNgu = @NgonNgu),
                (SELECT x.TenLoaiThuChi FROM LoaiThuChi x WHERE x.MaLoaiThuChi = t.MaLoaiThuChi AND x.NgonNgu = 'vi'), '') AS TenLoaiThuChi,
       t.MaHinhThucThanhToan,
       COALESCE((SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaHinhThucThanhToan' AND x.Ma = t.MaHinhThucThanhToan AND x.NgonNgu = @NgonNgu),
                (SELECT x.Ten FROM ThongSo x WHERE x.MaThongSo = 'MaHinhThucThanhToan' AND x.Ma = t.MaHinhThucThanhToan AND x.NgonNgu = 'vi'), '') AS TenHinhThucThanhToan,
       t.MaKH, COALESCE(k.TenKH, '') AS TenKH, COALESCE(k.DiaChi, '') AS DiaChi, COALESCE(k.SoDienThoai, '') AS SoDienThoai,
       COALESCE(k.NgaySinh, '1900-01-01 00:00:00') AS NgaySinh, t.SoTien, CASE WHEN t.MaLoaiChungTu = 'THU' THEN t.SoTien ELSE -t.SoTien END AS T,
       DocSoTien(t.SoTien) AS SoTienBangChu, t.GhiChu, t.Khoa, u.TenDV, u.DiaChi AS DiaChiDV, u.SoDienThoai AS SoDienThoaiDV,
       t.TaiKhoan AS MaNV, COALESCE(n.TenNV, '') AS TenNV
FROM ThuChi t JOIN DonVi u ON u.MaDV = t.MaDV LEFT JOIN KhachHang k ON k.MaDV = t.MaDV AND k.MaKH = t.MaKH LEFT JOIN NhanVien n ON n.MaNV = t.TaiKhoan
WHERE t.SoChungTu = @SoChungTu AND (@MaDV IS NULL OR t.MaDV = @MaDV);

-- @proc GetThuChi 3
-- Saves the voucher of @JSONHeader, dated @NgayChungTu; without @JSONHeader, deletes voucher @MaDonHang.
DELETE FROM ThuChi WHERE @JSONHeader IS NULL AND SoChungTu = @MaDonHang;
INSERT INTO ThuChi (MaDV, SoChungTu, NgayChungTu, MaLoaiChungTu, MaLoaiThuChi, MaHinhThucThanhToan, MaKH, SoTien, GhiChu, Khoa, TaiKhoan)
SELECT @MaDV, json_extract(@JSONHeader, '$.SoChungTu'), COALESCE(@NgayChungTu, datetime('now', 'localtime')),
       COALESCE(json_extract(@JSONHeader, '$.MaLoaiChungTu'), @MaLoaiChungTu), COALESCE(json_extract(@JSONHeader, '$.MaLoaiThuChi'), ''),
       COALESCE(json_extract(@JSONHeader, '$.MaHinhThucThanhToan'), 'TM'), COALESCE(json_extract(@JSONHeader, '$.MaKH'), @MaKH, ''),
       COALESCE(json_extract(@JSONHeader, '$.SoTien'), 0), COALESCE(json_extract(@JSONHeader, '$.GhiChu'), ''),
       COALESCE(json_extract(@JSONHeader, '$.Khoa'), 0), COALESCE(@TaiKhoan, '')
WHERE @JSONHeader IS NOT NULL
ON CONFLICT (SoChungTu) DO UPDATE SET MaLoaiChungTu = excluded.MaLoaiChungTu, MaLoaiThuChi = excluded.MaLoaiThuChi,
    MaHinhThucThanhToan = excluded.MaHinhThucThanhToan, MaKH = excluded.MaKH, SoTien = excluded.SoTien, GhiChu = excluded.GhiChu,
    Khoa = excluded.Khoa;

-- @proc GetThuChi 4
SELECT t.MaLoaiThuChi AS Ma,
       COALESCE((SELECT x.TenLoaiThuChi FROM LoaiThuChi x WHERE x.MaLoaiThuChi = t.MaLoaiThuChi AND x.NgonNgu = @NgonNgu), t.TenLoaiThuChi) AS Ten
FROM LoaiThuChi t WHERE t.MaLoaiChungTu = @MaLoaiChungTu AND t.NgonNgu = 'vi' ORDER BY t.Stt;

-- @proc GetThuChi 5
-- Per day in the range: receipts, payments and their difference.
SELECT date(NgayChungTu) || ' 00:00:00' AS NgayChungTu,
       sum(CASE WHEN MaLoaiChungTu = 'THU' THEN SoTien ELSE 0 END) AS SoTienThu,
       sum(CASE WHEN MaLoaiChungTu = 'THU' THEN 0 ELSE SoTien END) AS SoTienChi,
       sum(CASE WHEN MaLoaiChungTu = 'THU' THEN SoTien ELSE -SoTien END) AS LoiNhuan
FROM ThuChi WHERE MaDV = @MaDV AND date(NgayChungTu) BETWEEN date(@NgayBD) AND date(@NgayKT)
GROUP BY date(NgayChungTu) ORDER BY date(NgayChungTu);

-- @proc GetDoanhSo 2
-- Prescription revenue in the range, by day (@LoaiBaoCao 0) or by drug (1).
SELECT CASE WHEN @LoaiBaoCao = 1 THEN p.TenHH ELSE strftime('%d/%m', h.NgayDonHang) END AS MaDoiTuong,
       CASE WHEN @LoaiBaoCao = 1 THEN p.TenHH ELSE strftime('%d/%m/%Y', h.NgayDonHang) END AS TenDoiTuong,
       sum(l.SoLuong) AS SoLuong, sum(l.SoLuong * l.GiaBan) AS ThanhTien, sum(l.SoLuong * l.GiaBan) AS ThanhTienSauThue,
       sum(l.SoLuong * (l.GiaBan - l.GiaGoc)) AS LoiNhuan
FROM DonHang h JOIN DonHangChiTiet l ON l.MaDonHang = h.MaDonHang JOIN HangHoa p ON p.MaDV = h.MaDV AND p.MaHH = l.MaHH
WHERE h.MaDV = @MaDV AND date(h.NgayDonHang) BETWEEN date(@NgayBD) AND date(@NgayKT) AND @LoaiBaoCao IN (0, 1)
GROUP BY 1 ORDER BY min(h.NgayDonHang), 2;
