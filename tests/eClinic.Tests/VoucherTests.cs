/*
 * UI tests that drive a clinic app session through its voucher, report and chart screens. Each
 * test starts from WithVouchers or OrderTests.Clinic and owns the session through a using
 * declaration. AddVoucher fills the voucher form from the main page and saves it. The tests then
 * read grid rows, labels and the newest printed file to check what was stored, shown or printed.
 */
using System;
using System.IO;
using System.Linq;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using Xunit;

namespace eClinic.Tests
{
    public class VoucherTests
    {
        /// <summary>A voucher from the main page: type, category, payment method, optional patient, amount, note.</summary>
        static void AddVoucher(AppSession app, string type, string category, string method, decimal amount, string note, bool patient)
        {
            app.Tap("lblThuChi");
            app.Find<ComboBoxEdit>("cboLoaiChungTu").SelectedValue = type;
            app.Find<ComboBoxEdit>("cboLoaiThuChi").SelectedValue = category;
            app.Find<ComboBoxEdit>("cboHinhThucThanhToan").SelectedValue = method;
            if (patient)
            {
                app.Icon("KHACHHANG");
                var list = app.Find<DXCollectionView>("clView");
                // Single throws unless the customer list holds exactly one entry, so this fails
                // fast if the seed data changes.
                list.SendTap(list.ItemsSource.Cast<KhachHang_Model>().Single());
                Assert.Equal("Phạm Văn Nam", app.Find<TextEdit>("edtTenKH").Text);
            }
            app.Find<NumericEdit>("edtSoTien").Value = amount;
            app.Find<TextEdit>("edtGhiChu").Text = note;
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_ManHinhChinh>();
        }

        /// <summary>
        /// Seeds two vouchers: a THU of 150000 paid by CK with a patient, and a CHI of 40000 paid
        /// by TM without one. Every test below relies on these two.
        /// </summary>
        static AppSession WithVouchers()
        {
            var app = OrderTests.Clinic();
            AddVoucher(app, "THU", "THUKHAM", "CK", 150000, "Khám lần đầu", patient: true);
            AddVoucher(app, "CHI", "CHIMUAHANG", "TM", 40000, "Mua bông băng", patient: false);
            return app;
        }

        /// <summary>
        /// Returns the text of the most recently written file in the session's print folder, so
        /// each call sees the latest print only.
        /// </summary>
        static string Printed(AppSession app) =>
            File.ReadAllText(Directory.GetFiles(Path.Combine(app.Dir, "print")).OrderBy(File.GetLastWriteTime).Last());

        [Fact]
        public void AReceiptAndAPaymentAreSavedWithTheirNoteAndMethod()
        {
            using var app = WithVouchers();
            app.Tap("lblQuanLyThuChi");
            var vouchers = app.Rows<ThuChi_Model>();
            Assert.Equal(new[] { "Thu tiền khám", "Chi mua thuốc, vật tư" }.OrderBy(x => x), vouchers.Select(x => x.TenLoaiThuChi).OrderBy(x => x));
            // The expected 110000 is 150000 minus 40000, so T must count the CHI voucher
            // negatively.
            Assert.Equal(110000, vouchers.Sum(x => x.T));
            var receipt = vouchers.Single(x => x.MaLoaiChungTu == "THU");
            Assert.Equal("Khám lần đầu", receipt.GhiChu);
            Assert.Equal("CK", receipt.MaHinhThucThanhToan);
            Assert.Equal("Phạm Văn Nam - 0912000111", receipt.ThongTinKhachHang);
            // The CHI voucher was saved without a patient, so its TenKH is expected to be empty.
            Assert.Equal("", vouchers.Single(x => x.MaLoaiChungTu == "CHI").TenKH);
        }

        [Fact]
        public void VouchersAreSearchedViewedEditedPrintedAndDeleted()
        {
            using var app = WithVouchers();
            app.Tap("lblQuanLyThuChi");
            // Only the CHI note contains this text, so the search should leave one row; clearing
            // it restores both rows.
            app.Find<SearchBar>("sbrTimKiem").Text = "bông";
            Assert.Equal("CHI", Assert.Single(app.Rows<ThuChi_Model>()).MaLoaiChungTu);
            app.Find<SearchBar>("sbrTimKiem").Text = "";

            var grid = app.Find<DataGridView>("grdView");
            // Row order is not assumed, so the grid index is looked up by voucher type before
            // tapping.
            int receipt = app.Rows<ThuChi_Model>().FindIndex(x => x.MaLoaiChungTu == "THU");
            grid.SendTap(receipt, "TenLoaiThuChi");
            app.Toolbar("Xem chi tiết");
            app.Page<frm_XemThuChi>();
            Assert.Equal("Hình Thức Thanh Toán: Chuyển khoản", app.Find<Label>("lblHinhThucThanhToan").Text);
            Assert.Equal("Bằng chữ: Một trăm năm mươi nghìn đồng", app.Find<Label>("lblSoTien").Text);
            // Returns to the list page so the print and edit buttons below act on the
            // still-selected THU row.
            Application.Current.MainPage.Navigation.PopAsync();

            app.Find<SimpleButton>("btnIn").SendClicked();
            Assert.Contains("PHIẾU THU", Printed(app));
            // The printed output is compared against the HTML-encoded form of the amount text.
            Assert.Contains(System.Net.WebUtility.HtmlEncode("Một trăm năm mươi nghìn đồng"), Printed(app));

            app.Find<SimpleButton>("btnChinh").SendClicked();
            app.Page<frm_ThuChi>();
            Assert.Equal("CK", app.Find<ComboBoxEdit>("cboHinhThucThanhToan").SelectedValue);
            Assert.Equal("Khám lần đầu", app.Find<TextEdit>("edtGhiChu").Text);
            Assert.Equal("THUKHAM", app.Find<ComboBoxEdit>("cboLoaiThuChi").SelectedValue);
            // Only the amount changes; the method must still be CK after saving.
            app.Find<NumericEdit>("edtSoTien").Value = 200000;
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_QuanLyThuChi>();
            var edited = app.Rows<ThuChi_Model>().Single(x => x.MaLoaiChungTu == "THU");
            Assert.Equal(200000, edited.SoTien);
            Assert.Equal("CK", edited.MaHinhThucThanhToan);

            grid.SendTap(app.Rows<ThuChi_Model>().FindIndex(x => x.MaLoaiChungTu == "CHI"), "TenLoaiThuChi");
            app.Find<SimpleButton>("btnIn").SendClicked();
            Assert.Contains("PHIẾU CHI", Printed(app));
            // Answer("y") is chained before the btnXoa click; afterwards only the THU row remains,
            // which shows the CHI voucher was deleted.
            app.Answer("y").Find<SimpleButton>("btnXoa").SendClicked();
            Assert.Equal("THU", Assert.Single(app.Rows<ThuChi_Model>()).MaLoaiChungTu);
            app.Toolbar("Xem chi tiết");
            // With no row selected after the delete, asking for details yields this message and
            // the list page stays open.
            Assert.Contains("Chưa Chọn Dòng Dữ Liệu", app.Text);
            app.Page<frm_QuanLyThuChi>();
        }

        [Fact]
        public void TheReportsSumTheRange()
        {
            using var app = WithVouchers();
            // A lab order and a prescription are added so every report below has data besides the
            // vouchers.
            OrderTests.CreateLabOrder(app);
            PrescriptionTests.CreatePrescription(app);

            app.Tap("lblBaoCaoSuDungThuoc");
            var usage = Assert.Single(app.Find<DXCollectionView>("clView").ItemsSource.Cast<DonHang_Model>());
            Assert.Equal("10 Viên", usage.SoLuongVaDvt);
            Application.Current.MainPage.Navigation.PopAsync();

            app.Tap("lblBaoCaoChiDinh");
            Assert.Equal(new[] { "Siêu âm bụng", "Công thức máu" }, app.Rows<ChiDinh_Model>().Select(x => x.TenDichVu));
            Assert.Equal(370000m, app.Rows<ChiDinh_Model>().Sum(x => x.ThanhTien));
            // A cleared date keeps the rows shown.
            var from = app.Find<DateEdit>("dtpTuNgay");
            // A null from-date must not filter anything out: both services stay listed.
            from.Date = null;
            Assert.Equal(2, app.Rows<ChiDinh_Model>().Count);
            // This is the first day of the current month: on the 17th, AddDays(-16) gives the 1st.
            from.Date = DateTime.Now.Date.AddDays(-DateTime.Now.Day + 1);
            app.Find<DataGridView>("grdView").SendTap(0, "TenDichVu");
            app.Toolbar("Xem chi tiết");
            app.Page<frm_QuanLyChiDinh>();
            // The detail screen opened from the report starts from the report's from-date and
            // lists only one row.
            Assert.Equal(DateTime.Now.Date.AddDays(-DateTime.Now.Day + 1), app.Find<DateEdit>("dtpTuNgay").Date.Value.Date);
            Assert.Single(app.Rows<ChiDinh_Model>());
            Application.Current.MainPage.Navigation.PopToRootAsync();

            app.Tap("lblBaoCaoBenh");
            var diagnosis = Assert.Single(app.Find<DXCollectionView>("clView").ItemsSource.Cast<BaoCaoChanDoan_Model>());
            // One visit by a single patient makes the maximum, minimum and average age all 40.
            Assert.Equal((1, 40, 40, 40), (diagnosis.SoLuotKham, diagnosis.TuoiLonNhat, diagnosis.TuoiNhoNhat, diagnosis.TuoiTrungBinh));
            Application.Current.MainPage.Navigation.PopAsync();

            app.Tap("lblBaoCaoThuChi");
            var day = Assert.Single(app.Rows<BaoCaoThuChi_Model>());
            // Both vouchers fall on today, so one day row holds 150000 in, 40000 out and 110000
            // profit.
            Assert.Equal((150000.0, 40000.0, 110000.0), (day.SoTienThu, day.SoTienChi, day.LoiNhuan));
            app.Find<DataGridView>("grdView").SendTap(0, "SoTienThu");
            app.Toolbar("Xem chi tiết");
            app.Page<frm_QuanLyThuChi>();
            Assert.Equal(2, app.Rows<ThuChi_Model>().Count);
        }

        [Fact]
        public void TheChartShowsRevenueByDayAndByDrug()
        {
            using var app = OrderTests.Clinic();
            PrescriptionTests.CreatePrescription(app);
            app.Tap("lblBieuDo");
            var chart = app.Page<frm_BieuDo>();
            var byDay = ((BaoCaoDoanhSo_Model)chart.BindingContext).lstDoanhSo;
            // By-day mode labels each point with its date as dd/MM, and only today has a sale.
            Assert.Equal(DateTime.Now.ToString("dd/MM"), Assert.Single(byDay).MaDoiTuong);
            Assert.Equal((15000.0, 5000.0), (byDay[0].ThanhTien, byDay[0].LoiNhuan));
            // Selecting "1" switches the chart from days to drugs.
            app.Find<ComboBoxEdit>("cboLoai").SelectedValue = "1";
            var byDrug = ((BaoCaoDoanhSo_Model)chart.BindingContext).lstDoanhSo;
            Assert.Equal("Panadol", Assert.Single(byDrug).MaDoiTuong);

            // Opened again: its default range, loaded for the kind it shows.
            Application.Current.MainPage.Navigation.PopAsync();
            app.Tap("lblBieuDo");
            chart = app.Page<frm_BieuDo>();
            // On reopening, the from-date is back at the first of the month, while the chosen kind
            // "1" is kept and its data reloaded.
            Assert.Equal(DateTime.Now.Date.AddDays(-DateTime.Now.Day + 1), app.Find<DateEdit>("dtpTuNgay").Date.Value.Date);
            Assert.Equal("1", app.Find<ComboBoxEdit>("cboLoai").SelectedValue);
            Assert.Equal("Panadol", Assert.Single(((BaoCaoDoanhSo_Model)chart.BindingContext).lstDoanhSo).MaDoiTuong);
        }
    }
}
