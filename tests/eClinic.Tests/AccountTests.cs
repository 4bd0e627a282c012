/*
 * Drives the clinic app's account screens end to end through AppSession: registering a clinic,
 * logging in and out, the remembered login across restarts, changing and recovering a password,
 * clinic settings and deletion, staff, the language flags and the home screen's module links. Each
 * test starts its own session, in a new temporary folder unless it restarts on an earlier
 * session's folder. It then fills named editors and sends clicks and taps as a user would. It
 * checks the page on top of the navigation stack, the captured console output the dialogs write
 * to, the app's static PublicValue fields, or the server database through plain SQL. CatalogTests
 * also uses the Register, LogIn and LoggedIn helpers to reach a logged-in main page.
 */
using System.IO;
using System.Linq;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using Xunit;

namespace eClinic.Tests
{
    public class AccountTests
    {
        /// <summary>Registers a clinic from the login page, as a new user does.</summary>
        internal static void Register(AppSession app, string login, string password)
        {
            // Tapping the register link must open the clinic form; Page fails the test otherwise,
            // so the fields below are always filled on that form.
            app.Tap("lblDangKy");
            app.Page<frm_ThongTinDonVi>();
            app.Find<TextEdit>("edtTenDV").Text = "Phòng khám An Bình";
            app.Find<TextEdit>("edtDiaChi").Text = "12 Lê Lợi";
            app.Find<TextEdit>("edtSoDienThoai").Text = "0901234567";
            // edtTenDangNhap holds the owner's display name, which a later login leaves in
            // PublicValue.var_TenDangNhap.
            app.Find<TextEdit>("edtTenDangNhap").Text = "Nguyễn Văn An";
            app.Find<TextEdit>("edtMaDangNhap").Text = login;
            app.Find<PasswordEdit>("edtMatKhau").Text = password;
            app.Find<TextEdit>("edtEmail").Text = "an@example.com";
            // No page is checked after saving, so the caller asserts where the app lands: the
            // login page on success, or the same form when a check refuses the save.
            app.Find<SimpleButton>("btnLuu").SendClicked();
        }

        /// <summary>
        /// Fills and submits the login fields of whatever page is shown, so the login page must be
        /// on top. The remember box is written on every call so that an earlier true does not carry
        /// over, and it decides whether a later Start skips the login page.
        /// </summary>
        internal static void LogIn(AppSession app, string login, string password, bool remember = false)
        {
            app.Find<TextEdit>("edtMaDangNhap").Text = login;
            app.Find<PasswordEdit>("edtMatKhau").Text = password;
            app.Find<CheckEdit>("chkLuuThongTinDangNhap").IsChecked = remember;
            app.Find<SimpleButton>("btnDangNhap").SendClicked();
        }

        /// <summary>A new clinic, its owner logged in on the main page.</summary>
        internal static AppSession LoggedIn(string login = "an", string password = "matkhau1")
        {
            // The session is returned undisposed; the caller owns it and disposes it, which
            // restores console output and closes the local database connection.
            var app = new AppSession().Start();
            Register(app, login, password);
            LogIn(app, login, password);
            // Fails here unless registration and login reached the main page, so every caller
            // starts from home.
            app.Page<frm_ManHinhChinh>();
            return app;
        }

        [Fact]
        public void RegisterAClinicThenLogInWithItsAccount()
        {
            using var app = new AppSession().Start();
            Register(app, "an", "matkhau1");
            // AppSession.Text is all console output since the session began and is never cleared,
            // so each Contains here passes if the message appeared at any point so far, not only
            // after the latest action.
            Assert.Contains("Đăng Ký Thành Công", app.Text);
            app.Page<frm_DangNhap>();

            // The wrong password leaves the login page on top, so the right one can be tried at
            // once on the same fields.
            LogIn(app, "an", "sai");
            Assert.Contains("Đăng Nhập Không Đúng", app.Text);

            LogIn(app, "an", "matkhau1");
            app.Page<frm_ManHinhChinh>();
            // The successful login leaves the entered code, and the owner name given at
            // registration, in the app's static PublicValue state.
            Assert.Equal("an", PublicValue.var_MaDangNhap);
            Assert.Equal("Nguyễn Văn An", PublicValue.var_TenDangNhap);
        }
    
        [Fact]
        public void RegistrationRefusesAnExistingLoginCodeAndAMissingName()
        {
            using var app = new AppSession().Start();
            Register(app, "an", "matkhau1");
            // Reopens the clinic form from the login page that the first registration returned to.
            app.Tap("lblDangKy");
            var code = app.Find<TextEdit>("edtMaDangNhap");
            // The existing code in capitals is flagged as taken when the field loses focus, and
            // the field is emptied, so codes are compared without regard to case.
            code.Text = "AN";
            code.SendUnfocused();
            Assert.True(code.HasError);
            Assert.Equal("Mã Đăng Nhập Đã Tồn Tại", code.ErrorText);
            Assert.Equal("", code.Text);

            // The email is also checked when its field loses focus, before any save.
            var email = app.Find<TextEdit>("edtEmail");
            email.Text = "khong-hop-le";
            email.SendUnfocused();
            Assert.True(email.HasError);

            // The clinic name on this second form was never filled, so the save is refused with an
            // alert and the form stays on top.
            app.Find<SimpleButton>("btnLuu").SendClicked();
            Assert.Contains("Chưa Nhập Tên Đơn Vị", app.Text);
            app.Page<frm_ThongTinDonVi>();
        }

        [Fact]
        public void LoginAlertsAndTheSavedLogin()
        {
            using (var app = new AppSession().Start())
            {
                Register(app, "an", "matkhau1");
                // An empty code and then an empty password are each refused with their own alert,
                // and the login page stays for the next attempt.
                LogIn(app, "", "x");
                Assert.Contains("Chưa Nhập Mã Đăng Nhập", app.Text);
                LogIn(app, "an", "");
                Assert.Contains("Chưa Nhập Mật Khẩu", app.Text);
                // Logging in with the remember box set is what lets the next start open on the
                // main page.
                LogIn(app, "an", "matkhau1", remember: true);
                app.Page<frm_ManHinhChinh>();

                // A second start on the same folder keeps the saved login and local database, but
                // Start resets the app's writable static fields. The main page and var_MaDangNhap
                // therefore come from what was saved, not from the first session's memory. Its
                // constructor also redirects console output, so later alerts land in again.Text.
                using var again = new AppSession(app.Dir).Start();
                again.Page<frm_ManHinhChinh>();
                Assert.Equal("an", PublicValue.var_MaDangNhap);

                // Log out from the toolbar, confirming: the next start shows the login page.
                again.Answer("y").Toolbar(1);
                again.Page<frm_DangNhap>();
                // After logging out, a resume is checked against the server, whose ThongTinSuDung
                // table must then have no rows.
                again.Activity.SendResume();
                // SQLite returns count(*) as a 64-bit integer, so the expected value is written 0L
                // for Assert.Equal to compare like types.
                Assert.Equal(0L, again.Server("SELECT count(*) FROM ThongTinSuDung"));
                // Logging in again with the remember box cleared is what makes the third start
                // open on the login page.
                LogIn(again, "an", "matkhau1", remember: false);
                again.Page<frm_ManHinhChinh>();
            }
            // ResetStatics moves each path that starts with the original client folder under
            // Dir/Documents, so var_PathClient_Folder is Dir/Documents and its parent is Dir; the
            // third session reuses the same folder. The block above has ended by now, disposing
            // both earlier sessions and closing their local connections.
            using var third = new AppSession(Directory.GetParent(PublicValue.var_PathClient_Folder).FullName).Start();
            third.Page<frm_DangNhap>();
        }

        [Fact]
        public void ChangePasswordThenOnlyTheNewOneLogsIn()
        {
            using var app = LoggedIn();
            // The main page's first toolbar item opens the password form with the logged-in code
            // filled and the current password empty.
            app.Toolbar(0);
            var form = app.Page<frm_DoiMatKhau>();
            Assert.Equal("an", app.Find<TextEdit>("edtMaNV").Text);
            Assert.Null(app.Find<PasswordEdit>("edtMatKhau").Text);
            // Saving with no new password is refused with an alert.
            app.Find<SimpleButton>("btnLuu").SendClicked();
            Assert.Contains("Mật Khẩu Mới Không Được Rỗng", app.Text);
            app.Find<PasswordEdit>("edtMatKhauMoi").Text = "moi123";
            // Once a new password is typed, the current-password box is enabled to take the old
            // one.
            Assert.True(app.Find<PasswordEdit>("edtMatKhau").IsEnabled);
            app.Find<PasswordEdit>("edtMatKhau").Text = "sai";
            app.Find<SimpleButton>("btnLuu").SendClicked();
            // A wrong current password shows an alert and keeps the form on top.
            Assert.Contains("Lỗi Mật Khẩu", app.Text);
            app.Page<frm_DoiMatKhau>();
            // The account was registered as matkhau1, yet the hash checked is that of MATKHAU1, so
            // stored credentials are compared by the MD5 hash of the upper-case password.
            Assert.True(PublicFunction.LayThongTinDangNhap("an", PublicFunction.GetMd5Hash("MATKHAU1")));
            app.Find<PasswordEdit>("edtMatKhau").Text = "matkhau1";
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_ManHinhChinh>();
            // After the change only the new password, upper-cased as MOI123, matches.
            Assert.False(PublicFunction.LayThongTinDangNhap("an", PublicFunction.GetMd5Hash("MATKHAU1")));
            Assert.True(PublicFunction.LayThongTinDangNhap("an", PublicFunction.GetMd5Hash("MOI123")));
        }

        [Fact]
        public void ClinicSettingsAreSavedAndTheTestClinicCanBeDeleted()
        {
            // This account's login code is TEST, and its clinic form offers the delete button
            // checked below.
            using var app = LoggedIn("TEST");
            // The third toolbar item opens the clinic form filled from the saved clinic; the
            // address saved here is read back on reopening.
            app.Toolbar(2);
            app.Page<frm_ThongTinDonVi>();
            Assert.Equal("Phòng khám An Bình", app.Find<TextEdit>("edtTenDV").Text);
            app.Find<TextEdit>("edtDiaChi").Text = "34 Trần Phú";
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_ManHinhChinh>();
            app.Toolbar(2);
            Assert.Equal("34 Trần Phú", app.Find<TextEdit>("edtDiaChi").Text);

            var delete = app.Find<SimpleButton>("btnXoaThongTin");
            Assert.True(delete.IsVisible);
            // A delete that the server fails shows its error and logs nobody out.
            app.Server("ALTER TABLE ThuChi RENAME TO ThuChiCu");
            // With ThuChi renamed on the server, the confirmed delete fails with SQLite's own
            // message. Answer is called again before the second click because the first
            // confirmation has already been read from the input.
            app.Answer("y");
            delete.SendClicked();
            Assert.Contains("no such table: ThuChi", app.Text);
            Assert.DoesNotContain("Xử Lý Thành Công", app.Text);
            app.Page<frm_ThongTinDonVi>();
            // With the table name restored, the confirmed delete returns to the login page and the
            // TEST account no longer logs in.
            app.Server("ALTER TABLE ThuChiCu RENAME TO ThuChi");
            app.Answer("y");
            delete.SendClicked();
            app.Page<frm_DangNhap>();
            Assert.False(PublicFunction.LayThongTinDangNhap("TEST", PublicFunction.GetMd5Hash("MATKHAU1")));
        }

        [Fact]
        public void StaffAreAddedEditedAndLockedAndThePickerListsDoctors()
        {
            using var app = LoggedIn();
            app.Tap("lblNhanVien");
            app.Page<frm_NhanVien>();
            // With no row selected, the first toolbar item only shows an alert; the second opens
            // the add form.
            app.Toolbar(0);
            Assert.Contains("Chưa Chọn Nhân Viên", app.Text);

            app.Toolbar(1);
            app.Page<frm_ThemNhanVien>();
            var code = app.Find<TextEdit>("edtMaNV");
            // A code with a diacritic is flagged when the field loses focus, and the plain
            // spelling is accepted.
            code.Text = "bình";
            code.SendUnfocused();
            Assert.True(code.HasError);
            code.Text = "binh";
            code.SendUnfocused();
            Assert.False(code.HasError);
            app.Find<TextEdit>("edtTenNV").Text = "Trần Bình";
            app.Find<PasswordEdit>("edtMatKhau").Text = "123";
            app.Find<TextEdit>("edtEmail").Text = "binh@example.com";
            // A 300-byte file of zeros in the session folder is the picture. Answer queues two
            // dialog lines, an option choice and then that file's path, which are read when the
            // picture is tapped.
            var picture = Path.Combine(app.Dir, "anh.jpg");
            File.WriteAllBytes(picture, new byte[300]);
            app.Answer("2", picture);
            app.Tap("imgChupAnh");
            app.Find<SimpleButton>("btnLuu").SendClicked();
            // Saving without a role is refused; role value 1 is then chosen and the save returns
            // to the list.
            Assert.Contains("Chưa Chọn Chức Vụ", app.Text);
            app.Find<ComboBoxEdit>("cboChucVu").SelectedValue = "1";
            app.Find<SimpleButton>("btnLuu").SendClicked();

            var list = app.Page<frm_NhanVien>();
            var view = app.Find<DevExpress.XamarinForms.CollectionView.DXCollectionView>("clView");
            var staff = view.ItemsSource.Cast<NhanVien_Model>().ToList();
            // The list shows the owner and then the new member, whose role 1 is displayed as Nhân
            // viên, and binh's password now logs in.
            Assert.Equal(new[] { "Nguyễn Văn An", "Trần Bình" }, staff.Select(x => x.TenNV));
            Assert.Equal("Nhân viên", staff[1].TenChucVu);
            Assert.True(PublicFunction.LayThongTinDangNhap("binh", PublicFunction.GetMd5Hash("123")));

            // The search with the accented name leaves only the new member.
            app.Find<Xamarin.Forms.SearchBar>("sbrTimKiem").Text = "bình";
            Assert.Single(view.ItemsSource.Cast<NhanVien_Model>());

            // Tapping the row selects it, so the first toolbar item now opens it for editing, with
            // the code locked.
            view.SendTap(staff[1]);
            app.Toolbar(0);
            app.Page<frm_ThemNhanVien>();
            Assert.False(app.Find<TextEdit>("edtMaNV").IsEnabled);
            // The picture deleted on the form is gone from the saved record.
            app.Answer("y");
            app.Tap("imgChupAnh");
            // Status value 1 locks the account: after saving, binh's password no longer logs in
            // and HinhDaiDien on the server is an empty string.
            app.Find<ComboBoxEdit>("cboTrangThai").SelectedValue = "1";
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_NhanVien>();
            Assert.False(PublicFunction.LayThongTinDangNhap("binh", PublicFunction.GetMd5Hash("123")));
            Assert.Equal("", app.Server("SELECT HinhDaiDien FROM NhanVien WHERE MaNV = 'binh'"));

            // A picker built with argument 1 lists only an; binh is both locked and not a doctor,
            // so either rule would leave it out.
            var picker = new frm_NhanVien(1);
            Assert.Equal(new[] { "an" }, picker.FindByName<DevExpress.XamarinForms.CollectionView.DXCollectionView>("clView")
                .ItemsSource.Cast<NhanVien_Model>().Select(x => x.MaNV));
        }

        [Fact]
        public void ForgotPasswordChecksTheCodeAndTheEmail()
        {
            using var app = new AppSession().Start();
            Register(app, "an", "matkhau1");
            app.Tap("lblQuenMatKhau");
            app.Page<frm_QuenMatKhau>();
            // Ask fills the recovery form and submits it; each call reuses the same page, so the
            // alerts build up in app.Text.
            void Ask(string code, string email)
            {
                app.Find<TextEdit>("edtMaNV").Text = code;
                app.Find<TextEdit>("edtEmail").Text = email;
                app.Find<SimpleButton>("btnXacNhan").SendClicked();
            }
            // An unknown code, and then a known code with another email, each get their own alert.
            Ask("khongco", "an@example.com");
            Assert.Contains("Mã Đăng Nhập Không Tồn Tại", app.Text);
            Ask("an", "khac@example.com");
            Assert.Contains("Email không trùng khớp !", app.Text);
            // The request for thu below expects the unregistered-email alert rather than the
            // unknown-code one, so it relies on this direct web service call having made code thu
            // known under clinic DV000001.
            new Droid.WebService.Service1().Execute("EXECUTE GetNhanVien @DieuKien=1, @JSON=N'{\"MaNV\":\"thu\"}', @MaDV='DV000001'", "", "", "");
            Ask("thu", "thu@example.com");
            Assert.Contains("Email chưa đăng ký", app.Text);
        }

        [Fact]
        public void TheEnglishFlagSwitchesTextsAndLookups()
        {
            using var app = new AppSession().Start();
            // The language flags are the children of a StackLayout set as the login page's
            // navigation title view, each told apart by its ClassId.
            var flags = (Xamarin.Forms.StackLayout)Xamarin.Forms.NavigationPage.GetTitleView(app.Shown);
            AppSession.Tap(flags.Children.First(x => x.ClassId == "English"));
            Assert.Equal("en", PublicValue.var_NgonNgu);
            Assert.Equal("Login", app.Find<SimpleButton>("btnDangNhap").Text);
            // Registering and logging in still work after the switch, and the owner's role in the
            // staff list comes back in English too.
            Register(app, "an", "matkhau1");
            LogIn(app, "an", "matkhau1");
            app.Tap("lblNhanVien");
            Assert.Equal("Doctor", app.Find<DevExpress.XamarinForms.CollectionView.DXCollectionView>("clView")
                .ItemsSource.Cast<NhanVien_Model>().Single().TenChucVu);
        }

        /// <summary>
        /// Each row gives a flag's ClassId, the login button text expected after tapping it, and
        /// the code left in var_NgonNgu.
        /// </summary>
        [Theory]
        [InlineData("Japan", "ログイン", "ja")]
        [InlineData("China", "登录", "cn")]
        [InlineData("VietNam", "Đăng Nhập", "vi")]
        public void EachFlagRebuildsTheLoginPageInItsLanguage(string flag, string login, string language)
        {
            using var app = new AppSession().Start();
            var flags = (StackLayout)NavigationPage.GetTitleView(app.Shown);
            AppSession.Tap(flags.Children.First(x => x.ClassId == flag));
            Assert.Equal(login, app.Find<SimpleButton>("btnDangNhap").Text);
            Assert.Equal(language, PublicValue.var_NgonNgu);
            // Lookups in a language the server has no rows for come back in Vietnamese.
            Assert.Contains("Bác sĩ", ExecuteDB.SelectSQLServer("EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaChucVu', @NgonNgu='" + language + "'").ToString());
        }
    
        [Fact]
        public void EveryModuleLabelAndIconOpensItsScreen()
        {
            using var app = LoggedIn();
            // Maps each home-screen ClassId to the page its link must open; there are 18 keys.
            var screens = new System.Collections.Generic.Dictionary<string, System.Type>
            {
                ["THUOC"] = typeof(frm_HangHoa), ["DICHVU"] = typeof(frm_DichVu), ["CHIDANDUNGTHUOC"] = typeof(frm_ChiDan),
                ["CHANDOAN"] = typeof(frm_ChanDoan), ["NHANVIEN"] = typeof(frm_NhanVien), ["KHACHHANG"] = typeof(frm_KhachHang),
                ["TOATHUOCMAU"] = typeof(frm_ToaThuocMau), ["CHIDINHCANLAMSANG"] = typeof(frm_ChiDinhCanLamSang),
                ["RATOATHUOC"] = typeof(frm_RaToaThuoc), ["THUCHI"] = typeof(frm_ThuChi), ["QUANLYCHIDINH"] = typeof(frm_QuanLyChiDinh),
                ["QUANLYTOATHUOC"] = typeof(frm_QuanLyToaThuoc), ["QUANLYTHUCHI"] = typeof(frm_QuanLyThuChi),
                ["BAOCAOSUDUNGTHUOC"] = typeof(frm_BaoCaoSuDungThuoc), ["BAOCAOCHIDINH"] = typeof(frm_BaoCaoChiDinh),
                ["BAOCAOBENH"] = typeof(frm_BaoCaoLoaiBenh), ["BAOCAOTHUCHI"] = typeof(frm_BaoCaoThuChi), ["BIEUDO"] = typeof(frm_BieuDo),
            };
            var home = app.Shown;
            // Gathers every view on the home page whose ClassId is a key. The checks that follow
            // require 18 labels and 18 icons among them, so every key should have both a label and
            // an icon.
            var targets = home.Descendants().OfType<View>().Where(x => x.ClassId != null && screens.ContainsKey(x.ClassId)).ToList();
            Assert.Equal(screens.Count, targets.OfType<Label>().Count());
            foreach (var target in targets)
            {
                AppSession.Tap(target);
                Assert.IsType(screens[target.ClassId], app.Shown);
                // Popping to the root brings the home page back on top before the next target, all
                // of which were gathered from it before the loop.
                Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            Assert.Equal(screens.Count, targets.OfType<FFImageLoading.Forms.CachedImage>().Count());
        }
    }
}
