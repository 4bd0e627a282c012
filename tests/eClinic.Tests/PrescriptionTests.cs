/*
 * Tests prescriptions from the drug grid through to the management list. StartPrescription fills
 * in the patient and diagnosis. CreatePrescription checks the no-drug message, then saves one
 * Panadol line. The tests cover filling drugs from a matching template, listing, viewing, editing,
 * deleting, the lock on old prescriptions and the printed HTML. They rely on OrderTests.Clinic for
 * the seeded catalogue and the single patient.
 */
using System;
using System.Linq;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using Xunit;

namespace eClinic.Tests
{
    public class PrescriptionTests
    {
        /// <summary>The prescription form for the clinic's patient with "Viêm họng".</summary>
        static void StartPrescription(AppSession app)
        {
            app.Tap("lblRaToaThuoc");
            app.Icon("KHACHHANG");
            var list = app.Find<DXCollectionView>("clView");
            // Single ties this helper to a session holding exactly one patient.
            list.SendTap(list.ItemsSource.Cast<KhachHang_Model>().Single());
            app.Icon("CHANDOAN");
            TemplateTests.PickDiagnoses(app, "Viêm họng");
            app.Page<frm_RaToaThuoc>();
        }

        internal static void CreatePrescription(AppSession app)
        {
            StartPrescription(app);
            app.Find<SimpleButton>("btnLuu").SendClicked();
            Assert.Contains("Chưa Chọn Thuốc", app.Text);
            TemplateTests.TickDrug(app, "Panadol", 10);
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_ManHinhChinh>();
        }

        [Fact]
        public void ATemplateThatFitsFillsThePrescriptionsDrugs()
        {
            using var app = OrderTests.Clinic();
            StartPrescription(app);
            // Before any template exists, the button reports that none exists and the prescription
            // form stays open.
            app.Find<SimpleButton>("btnLayToaThuocMau").SendClicked();
            Assert.Contains("Không tồn tại Toa thuốc mẫu", app.Text);
            app.Page<frm_RaToaThuoc>();

            // The template list is pushed on top of the prescription form and popped after saving,
            // so the form beneath keeps its patient and diagnosis.
            Application.Current.MainPage.Navigation.PushAsync(new frm_ToaThuocMau(0));
            TemplateTests.AddTemplate(app, "Viêm họng người lớn");
            Application.Current.MainPage.Navigation.PopAsync();
            app.Find<SimpleButton>("btnLayToaThuocMau").SendClicked();
            app.Page<frm_ToaThuocMau>();
            // The template fits the 40-year-old patient (ages 10 to 60) and the Viêm họng
            // diagnosis; tapping its row returns to the prescription.
            app.Find<DataGridView>("grdView").SendTap(0, "ThongTinToaThuocMau");
            app.Page<frm_RaToaThuoc>();
            var ticked = app.Rows<DonHang_Model>("grdViewHangHoa").Where(x => x.Chon).ToList();
            // The template's quantities come back in the grid's row order: 3 for Amoxicillin ahead
            // of 2 for Panadol.
            Assert.Equal(new[] { 3.0, 2.0 }, ticked.Select(x => x.SoLuong));

            // Coming back from a picker keeps what the user changed since.
            app.Find<DataGridView>("grdViewHangHoa").SendTap(0, "Chon");
            app.Icon("CHANDOAN");
            TemplateTests.PickDiagnoses(app, "Viêm họng");
            // One ticked line left shows that the untick outlived the trip to the diagnosis
            // picker.
            Assert.Single(app.Rows<DonHang_Model>("grdViewHangHoa").Where(x => x.Chon));
        }

        [Fact]
        public void PrescriptionsAreListedViewedEditedDeletedAndOldOnesLocked()
        {
            using var app = OrderTests.Clinic();
            CreatePrescription(app);
            // DieuKien 5 writes a prescription coded CU, dated ten days ago, straight on the
            // server with one Amoxicillin line.
            ExecuteDB.ExecuteSQLServer("EXECUTE GetDonHang @DieuKien=5, @MaDonHang='CU', @NgayDonHang='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") +
                "', @MaDV='" + PublicValue.var_MaDonVi + "', @JSONHeader=N'[]', @JSONLine=N'[{\"MaHH\":\"AMOX\",\"SoLuong\":1}]'");
            app.Tap("lblQuanLyToaThuoc");
            var prescription = Assert.Single(app.Rows<DonHang_Model>());
            // The list summary gives name, quantity and unit per line. The default date range
            // leaves out the ten-day-old CU row, so only one row shows.
            Assert.Equal("Panadol: 10 Viên", prescription.ThongTinHangHoa);
            app.Find<SearchBar>("sbrTimKiem").Text = "viêm";
            Assert.Single(app.Rows<DonHang_Model>());

            var grid = app.Find<DataGridView>("grdView");
            grid.SendTap(0, "ThongTinKhachHang");
            app.Toolbar("Xem chi tiết");
            app.Page<frm_XemToaThuoc>();
            var line = Assert.Single(app.Find<DXCollectionView>("clView").ItemsSource.Cast<DonHang_Model>());
            Assert.Equal("10 Viên", line.SoLuongVaDvt);
            Assert.Equal("Uống sau ăn", line.TenChiDan);
            Application.Current.MainPage.Navigation.PopAsync();

            app.Find<SimpleButton>("btnChinh").SendClicked();
            app.Page<frm_RaToaThuoc>();
            Assert.Equal("Viêm họng; ", app.Find<TextEdit>("edtChanDoan").Text);
            TemplateTests.TickDrug(app, "Amoxicillin", 4);
            // Tapping a ticked line's quantity to change it keeps the line.
            var lines = app.Find<DataGridView>("grdViewHangHoa");
            int panadol = app.Rows<DonHang_Model>("grdViewHangHoa").FindIndex(x => x.TenHH == "Panadol");
            // Tapping the quantity cell of a ticked line must not untick it; the value 12 is then
            // written into that cell.
            lines.SendTap(panadol, "SoLuong");
            lines.SetCellValue(panadol, "SoLuong", 12.0);
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_QuanLyToaThuoc>();
            // Amoxicillin is listed ahead of Panadol in the summary, as in the template list.
            Assert.Equal("Amoxicillin: 4 Viên; Panadol: 12 Viên", Assert.Single(app.Rows<DonHang_Model>()).ThongTinHangHoa);

            app.Find<SearchBar>("sbrTimKiem").Text = "";
            // Clearing the search and moving the from-date back twenty days brings the ten-day-old
            // CU row into the list.
            app.Find<DateEdit>("dtpTuNgay").Date = DateTime.Now.Date.AddDays(-20);
            grid.SendTap(app.Rows<DonHang_Model>().FindIndex(x => x.MaDonHang == "CU"), "ThongTinKhachHang");
            // An old prescription can be neither edited nor deleted, while today's one can still
            // be deleted.
            Assert.False(app.Find<SimpleButton>("btnChinh").IsEnabled);
            Assert.False(app.Find<SimpleButton>("btnXoa").IsEnabled);

            grid.SendTap(app.Rows<DonHang_Model>().FindIndex(x => x.MaDonHang != "CU"), "ThongTinKhachHang");
            Assert.True(app.Find<SimpleButton>("btnXoa").IsEnabled);
            app.Answer("y").Find<SimpleButton>("btnXoa").SendClicked();
            Assert.Equal("CU", Assert.Single(app.Rows<DonHang_Model>()).MaDonHang);
        }

        [Fact]
        public void APrintedPrescriptionHoldsItsDrugsWithQuantityAndInstruction()
        {
            using var app = OrderTests.Clinic();
            CreatePrescription(app);
            app.Tap("lblQuanLyToaThuoc");
            app.Find<DataGridView>("grdView").SendTap(0, "ThongTinKhachHang");
            app.Find<SimpleButton>("btnIn").SendClicked();
            // Single expects exactly one printed file, which holds in a fresh session that has
            // printed once.
            var html = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(System.IO.Path.Combine(app.Dir, "print")).Single());
            foreach (var text in new[] { "TOA THUỐC", "Phòng khám An Bình", "PHẠM VĂN NAM", "Panadol (Paracetamol)", "10 Viên", "Uống sau ăn" })
                Assert.Contains(System.Net.WebUtility.HtmlEncode(text), html);
        }
    }
}
