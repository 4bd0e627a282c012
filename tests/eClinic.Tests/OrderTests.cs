/*
 * Exercises lab orders from start to finish. Clinic builds a logged-in clinic with seeded
 * catalogue rows and one patient. Helpers pick that patient and tick services by name. The tests
 * cover the required-field messages, listing under date and search filters, viewing, editing,
 * deleting and the printed HTML. Printed output is read back from the newest file in the session's
 * print folder. Each helper assumes the page it acts on is already shown.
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
    public class OrderTests
    {
        /// <summary>A logged-in doctor's clinic with its catalogue and one patient, 40 years old.</summary>
        internal static AppSession Clinic()
        {
            var app = AccountTests.LoggedIn();
            PatientTests.Seed();
            app.Tap("lblKhachHang");
            PatientTests.AddPatient(app, "Phạm Văn Nam", 40);
            // Returns to the root page, so each caller starts from the main page's menu.
            Application.Current.MainPage.Navigation.PopToRootAsync();
            return app;
        }

        static void PickPatient(AppSession app)
        {
            app.Icon("KHACHHANG");
            var list = app.Find<DXCollectionView>("clView");
            // Single throws unless the list holds exactly one patient, so this helper fits
            // sessions built by Clinic.
            list.SendTap(list.ItemsSource.Cast<KhachHang_Model>().Single());
        }

        static void Tick(AppSession app, string grid, Func<DichVu_Model, bool> row) =>
            app.Find<DataGridView>(grid).SendTap(app.Rows<DichVu_Model>(grid).FindIndex(x => row(x)), "Chon");

        static string Printed(AppSession app) =>
            File.ReadAllText(Directory.GetFiles(Path.Combine(app.Dir, "print")).OrderBy(File.GetLastWriteTime).Last());

        /// <summary>A lab order for the patient with "Viêm họng" and both services.</summary>
        internal static void CreateLabOrder(AppSession app)
        {
            app.Tap("lblChiDinhCanLamSang");
            Assert.Equal("Nguyễn Văn An", app.Find<TextEdit>("edtTenNV").Text);
            PickPatient(app);
            app.Icon("CHANDOAN");
            TemplateTests.PickDiagnoses(app, "Viêm họng");
            Tick(app, "grdViewDichVu", x => x.TenDichVu == "Công thức máu");
            Tick(app, "grdViewDichVu", x => x.TenDichVu == "Siêu âm bụng");
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_ManHinhChinh>();
        }

        [Fact]
        public void ALabOrderNeedsADoctorAPatientAndAService()
        {
            using var app = Clinic();
            // Adds a second staff account straight through the stored procedure, with the MD5 hash
            // of its password. Logging in as it leaves the order form's doctor empty, as the first
            // message below shows.
            ExecuteDB.ExecuteSQLServer("EXECUTE GetNhanVien @DieuKien=1, @JSON=N'{\"MaNV\":\"thu\",\"TenNV\":\"Thu\",\"MatKhau\":\"" +
                PublicFunction.GetMd5Hash("1") + "\",\"MaChucVu\":\"1\"}', @MaDV='" + PublicValue.var_MaDonVi + "'");
            // The queued "y" answers the prompt raised by the first toolbar item before the next
            // login.
            app.Answer("y").Toolbar(1);
            AccountTests.LogIn(app, "thu", "1");
            app.Tap("lblChiDinhCanLamSang");
            var save = app.Find<SimpleButton>("btnLuu");
            // Each save stops at the first missing item, in order doctor, patient, service, and
            // the form stays open after the last refusal.
            save.SendClicked();
            Assert.Contains("Chưa Chọn Bác Sĩ", app.Text);
            app.Icon("NHANVIEN");
            var doctors = app.Find<DXCollectionView>("clView");
            doctors.SendTap(Assert.Single(doctors.ItemsSource.Cast<NhanVien_Model>()));
            Assert.Equal("Nguyễn Văn An", app.Find<TextEdit>("edtTenNV").Text);
            save.SendClicked();
            Assert.Contains("Chưa Chọn Khách Hàng", app.Text);
            PickPatient(app);
            save.SendClicked();
            Assert.Contains("Chưa Chọn Dịch Vụ", app.Text);
            app.Page<frm_ChiDinhCanLamSang>();
        }

        [Fact]
        public void LabOrdersAreListedViewedEditedAndDeleted()
        {
            using var app = Clinic();
            CreateLabOrder(app);
            app.Tap("lblQuanLyChiDinh");
            var order = Assert.Single(app.Rows<ChiDinh_Model>());
            Assert.Equal("Viêm họng", order.ThongTinChanDoan);
            Assert.Equal("Công thức máu; Siêu âm bụng", order.ThongTinDichVu);

            var to = app.Find<DateEdit>("dtpDenNgay");
            // A to-date of yesterday puts the editor in error; setting it back to today shows the
            // order again.
            to.Date = DateTime.Now.Date.AddDays(-1);
            Assert.True(to.HasError);
            to.Date = DateTime.Now.Date;
            Assert.Single(app.Rows<ChiDinh_Model>());
            // "khác" matches neither the diagnosis nor the service names, so the list empties.
            // "siêu âm" then keeps the order in view for the tap below.
            app.Find<SearchBar>("sbrTimKiem").Text = "khác";
            Assert.Empty(app.Rows<ChiDinh_Model>());
            app.Find<SearchBar>("sbrTimKiem").Text = "siêu âm";

            app.Find<DataGridView>("grdView").SendTap(0, "ThongTinKhachHang");
            app.Toolbar("Xem chi tiết");
            app.Page<frm_XemChiDinh>();
            Assert.Equal(new[] { "Siêu âm bụng", "Công thức máu" }, app.Rows<ChiDinh_Model>().Select(x => x.TenDichVu));
            // The seeded prices give 120000 for the blood count plus 250000 for the ultrasound,
            // which makes 370000.
            Assert.Equal(370000m, app.Rows<ChiDinh_Model>().Sum(x => x.ThanhTien));
            Application.Current.MainPage.Navigation.PopAsync();

            app.Find<SimpleButton>("btnChinh").SendClicked();
            app.Page<frm_ChiDinhCanLamSang>();
            Assert.Equal("Viêm họng; ", app.Find<TextEdit>("edtChanDoan").Text);
            // Tapping the ticked ultrasound row unticks it, so the saved order keeps only the
            // blood count.
            Tick(app, "grdViewDichVu", x => x.TenDichVu == "Siêu âm bụng");
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_QuanLyChiDinh>();
            Assert.Equal("Công thức máu", Assert.Single(app.Rows<ChiDinh_Model>()).ThongTinDichVu);

            app.Find<DataGridView>("grdView").SendTap(0, "ThongTinKhachHang");
            // The "y" is queued before the click so the delete confirmation is accepted.
            app.Answer("y").Find<SimpleButton>("btnXoa").SendClicked();
            Assert.Empty(app.Rows<ChiDinh_Model>());
        }

        [Fact]
        public void ViewAndPrintPagesOfACodeWithNoRowsOpenEmpty()
        {
            using var app = AccountTests.LoggedIn();
            var navigation = Application.Current.MainPage.Navigation;
            // Pages opened for a code with no rows still load: the view pages show empty lists,
            // and the income and expense print writes a message instead of details.
            navigation.PushAsync(new frm_XemChiDinh());
            Assert.Empty(app.Rows<ChiDinh_Model>());
            navigation.PushAsync(new frm_XemToaThuoc("KHONGCO"));
            Assert.Empty(app.Find<DXCollectionView>("clView").ItemsSource.Cast<DonHang_Model>());
            navigation.PushAsync(new frm_InThuChi("KHONGCO", "THU"));
            Assert.Contains("Chưa Có Thông Tin Chi Tiết", Printed(app));
        }

        [Fact]
        public void APrintedLabOrderHoldsTheClinicPatientServicesAndTotal()
        {
            using var app = Clinic();
            CreateLabOrder(app);
            app.Tap("lblQuanLyChiDinh");
            app.Find<DataGridView>("grdView").SendTap(0, "ThongTinKhachHang");
            app.Find<SimpleButton>("btnIn").SendClicked();
            app.Page<frm_QuanLyChiDinh>();
            var html = Printed(app);
            // The total appears both with a comma thousands separator and spelled out in words.
            // Each text is HTML-encoded before the search because the printout is HTML.
            foreach (var text in new[] { "Phòng khám An Bình", "PHẠM VĂN NAM", "Công thức máu", "Siêu âm bụng", "370,000",
                                         "Ba trăm bảy mươi nghìn đồng" })
                Assert.Contains(System.Net.WebUtility.HtmlEncode(text), html);
        }
    }
}
