/*
 * Tests the patient list and form, and provides helpers the other test classes share. Seed writes
 * catalogue rows through the unit's stored procedures; AddPatient and AddPatientWithPicture fill
 * the add form. The tests cover required fields, converting between age and birth date, search,
 * editing, locking, picture storage, and the picker modes that hand a patient back to the page
 * beneath. Seed and the helpers need a logged-in session, since they read the current unit and act
 * on the page shown.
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
    public class PatientTests
    {
        /// <summary>Catalogue rows for the logged-in unit, saved as the catalogue forms save them.</summary>
        internal static void Seed()
        {
            string unit = PublicValue.var_MaDonVi;
            // Every row goes through DieuKien 1 with its JSON object and the current unit code.
            // The JSON is spliced into the SQL text as it stands, so it must hold no single
            // quotes.
            void Save(string proc, string json) => ExecuteDB.ExecuteSQLServer("EXECUTE " + proc + " @DieuKien=1, @JSON=N'" + json + "', @MaDV='" + unit + "'");
            // Two drugs, two diagnoses, one instruction and two services; the service prices
            // 120000 and 250000 give the 370000 total the order tests check.
            Save("GetHangHoa", "{\"MaHH\":\"PARA\",\"TenHH\":\"Panadol\",\"MaDvt\":\"Viên\",\"HoatChat\":\"Paracetamol\",\"GiaGoc\":1000,\"GiaBan\":1500}");
            Save("GetHangHoa", "{\"MaHH\":\"AMOX\",\"TenHH\":\"Amoxicillin\",\"MaDvt\":\"Viên\",\"HoatChat\":\"\",\"GiaGoc\":2000,\"GiaBan\":3000}");
            Save("GetChanDoan", "{\"MaChanDoan\":\"VH\",\"TenChanDoan\":\"Viêm họng\",\"MaNhomBenh\":\"NOI\",\"GhiChu\":\"\"}");
            Save("GetChanDoan", "{\"MaChanDoan\":\"SOT\",\"TenChanDoan\":\"Sốt\",\"MaNhomBenh\":\"NOI\",\"GhiChu\":\"\"}");
            Save("GetChiDan", "{\"MaChiDan\":\"SAUAN\",\"TenChiDan\":\"Uống sau ăn\"}");
            Save("GetDichVu", "{\"MaDichVu\":\"CTM\",\"TenDichVu\":\"Công thức máu\",\"MaNhomDichVu\":\"XN\",\"ChiPhi\":120000}");
            Save("GetDichVu", "{\"MaDichVu\":\"SA\",\"TenDichVu\":\"Siêu âm bụng\",\"MaNhomDichVu\":\"CDHA\",\"ChiPhi\":250000}");
        }

        /// <summary>Adds a patient through the list's "Thêm mới".</summary>
        internal static void AddPatient(AppSession app, string name, int age)
        {
            app.Toolbar("Thêm mới");
            app.Find<TextEdit>("edtTenKH").Text = name;
            app.Find<TextEdit>("edtDiaChi").Text = "Huế";
            app.Find<TextEdit>("edtSoDienThoai").Text = "0912000111";
            var ageEdit = app.Find<TextEdit>("edtTuoi");
            ageEdit.Text = age.ToString();
            // Leaving the age box is what turns the age into a birth date, so the unfocus must
            // come after the text.
            ageEdit.SendUnfocused();
            app.Find<ComboBoxEdit>("cboGioiTinh").SelectedValue = "1";
            app.Find<SimpleButton>("btnLuu").SendClicked();
        }

        static DXCollectionView List(AppSession app) => app.Find<DXCollectionView>("clView");
        static KhachHang_Model[] Patients(AppSession app) => List(app).ItemsSource.Cast<KhachHang_Model>().ToArray();

        [Fact]
        public void PatientsAreAddedSearchedEditedAndLocked()
        {
            using var app = AccountTests.LoggedIn();
            app.Tap("lblKhachHang");
            app.Toolbar("Thêm mới");
            app.Find<TextEdit>("edtTenKH").Text = "Lê Thị Hoa";
            var birth = app.Find<DateEdit>("dtpNgaySinh");
            birth.Date = new DateTime(1990, 5, 1);
            birth.SendUnfocused();
            // Leaving the birth-date editor fills the age from the difference in years alone,
            // ignoring month and day.
            Assert.Equal((DateTime.Now.Year - 1990).ToString(), app.Find<TextEdit>("edtTuoi").Text);
            app.Find<SimpleButton>("btnLuu").SendClicked();
            // Saving with no gender chosen stops with this message and keeps the form open, so the
            // next lines finish the same patient.
            Assert.Contains("Chưa Chọn Chức Vụ", app.Text);
            app.Find<ComboBoxEdit>("cboGioiTinh").SelectedValue = "1";
            app.Find<SimpleButton>("btnLuu").SendClicked();
            AddPatient(app, "Phạm Văn Nam", 40);

            app.Page<frm_KhachHang>();
            Assert.Equal(new[] { "Lê Thị Hoa", "Phạm Văn Nam" }, Patients(app).Select(x => x.TenKH));
            // A typed age becomes 1 January of the current year minus that age: 40 gives 1 January
            // forty years back.
            Assert.Equal(new DateTime(DateTime.Now.Year - 40, 1, 1), Patients(app)[1].NgaySinh);
            // The search ignores case: "nam" finds only Phạm Văn Nam.
            app.Find<SearchBar>("sbrTimKiem").Text = "nam";
            var nam = Assert.Single(Patients(app));

            List(app).SendTap(nam);
            app.Toolbar("Chỉnh sửa");
            Assert.Equal("40", app.Find<TextEdit>("edtTuoi").Text);
            app.Find<TextEdit>("edtDiaChi").Text = "Đà Nẵng";
            // Status 1 locks the patient, and the list then shows the lock picture in place of the
            // patient's own.
            app.Find<ComboBoxEdit>("cboTrangThai").SelectedValue = "1";
            app.Find<SimpleButton>("btnLuu").SendClicked();
            var saved = Patients(app).Single(x => x.TenKH == "Phạm Văn Nam");
            Assert.Equal("Đà Nẵng", saved.DiaChi);
            Assert.True(saved.Khoa);
            Assert.Equal("Khoa_64x.png", saved.HinhDaiDienLocal);
        }

        /// <summary>Adds a patient with a picture from the gallery; returns the patient's code.</summary>
        internal static string AddPatientWithPicture(AppSession app, string picture)
        {
            app.Tap("lblKhachHang");
            app.Toolbar("Thêm mới");
            // The code is read before saving because the form has filled it in when the add form
            // opens, and the picture file is named after it.
            string code = app.Find<TextEdit>("edtMaKH").Text;
            app.Find<TextEdit>("edtTenKH").Text = "Lê Thị Hoa";
            app.Find<DateEdit>("dtpNgaySinh").Date = new DateTime(1990, 5, 1);
            app.Find<ComboBoxEdit>("cboGioiTinh").SelectedValue = "1";
            // Answer "2" with the path takes the picture from the gallery. The form copies it into
            // the patient folder at once, before saving.
            app.Answer("2", picture);
            app.Tap("imgChupAnh");
            var saved = Path.Combine(PublicValue.var_PathImageKhachHang, code + ".jpg");
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(saved));
            app.Find<SimpleButton>("btnLuu").SendClicked();
            return code;
        }

        [Fact]
        public void APictureFromTheGalleryIsKeptInThePatientFolder()
        {
            using var app = AccountTests.LoggedIn();
            var picture = Path.Combine(app.Dir, "anh.jpg");
            File.WriteAllBytes(picture, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
            string code = AddPatientWithPicture(app, picture);
            app.Page<frm_KhachHang>();
            // The list holds the patient folder and the code joined with a forward slash.
            Assert.Equal(PublicValue.var_PathImageKhachHang + "/" + code + ".jpg", Assert.Single(Patients(app)).HinhDaiDienLocal);

            // Deleted on the form, the picture is gone from the saved record.
            List(app).SendTap(Patients(app).Single());
            app.Toolbar("Chỉnh sửa");
            // Tapping the picture of an existing patient asks to delete it; "y" agrees. Saving
            // then clears the stored name and removes the file.
            app.Answer("y");
            app.Tap("imgChupAnh");
            app.Find<SimpleButton>("btnLuu").SendClicked();
            Assert.Equal("", app.Server("SELECT HinhDaiDien FROM KhachHang WHERE MaKH = '" + code + "'"));
            Assert.False(File.Exists(Path.Combine(PublicValue.var_PathImageKhachHang, code + ".jpg")));
        }

        [Theory]
        [InlineData(1, typeof(frm_ChiDinhCanLamSang))]
        [InlineData(2, typeof(frm_RaToaThuoc))]
        [InlineData(3, typeof(frm_ThuChi))]
        public void ThePickerHandsTheTappedPatientBack(int mode, Type form)
        {
            using var app = AccountTests.LoggedIn();
            PatientTests.Seed();
            app.Tap("lblKhachHang");
            AddPatient(app, "Phạm Văn Nam", 40);
            // Each form is built with argument 0. The patient list built with mode 1, 2 or 3 acts
            // as a picker: it returns to the form beneath it and fills that form's patient name.
            var caller = (Page)Activator.CreateInstance(form, 0);
            Application.Current.MainPage.Navigation.PushAsync(caller);
            Application.Current.MainPage.Navigation.PushAsync(new frm_KhachHang(mode));
            List(app).SendTap(Patients(app).Single());
            Assert.Same(caller, app.Shown);
            Assert.Equal("Phạm Văn Nam", app.Find<TextEdit>("edtTenKH").Text);
        }
    }
}
