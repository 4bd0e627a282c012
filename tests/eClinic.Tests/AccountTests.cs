using System.Linq;
using DevExpress.XamarinForms.Editors;
using Xunit;

namespace eClinic.Tests
{
    public class AccountTests
    {
        /// <summary>Registers a clinic from the login page, as a new user does.</summary>
        internal static void Register(AppSession app, string login, string password)
        {
            app.Tap("lblDangKy");
            app.Page<frm_ThongTinDonVi>();
            app.Find<TextEdit>("edtTenDV").Text = "Phòng khám An Bình";
            app.Find<TextEdit>("edtDiaChi").Text = "12 Lê Lợi";
            app.Find<TextEdit>("edtSoDienThoai").Text = "0901234567";
            app.Find<TextEdit>("edtTenDangNhap").Text = "Nguyễn Văn An";
            app.Find<TextEdit>("edtMaDangNhap").Text = login;
            app.Find<PasswordEdit>("edtMatKhau").Text = password;
            app.Find<TextEdit>("edtEmail").Text = "an@example.com";
            app.Find<SimpleButton>("btnLuu").SendClicked();
        }

        internal static void LogIn(AppSession app, string login, string password, bool remember = false)
        {
            app.Find<TextEdit>("edtMaDangNhap").Text = login;
            app.Find<PasswordEdit>("edtMatKhau").Text = password;
            app.Find<CheckEdit>("chkLuuThongTinDanhNhap").IsChecked = remember;
            app.Find<SimpleButton>("btnDangNhap").SendClicked();
        }

        [Fact]
        public void RegisterAClinicThenLogInWithItsAccount()
        {
            using var app = new AppSession().Start();
            Register(app, "an", "matkhau1");
            Assert.Contains("Đăng Ký Thành Công", app.Text);
            app.Page<frm_DangNhap>();

            LogIn(app, "an", "sai");
            Assert.Contains("Đăng Nhập Không Đúng", app.Text);

            LogIn(app, "an", "matkhau1");
            app.Page<frm_ManHinhChinh>();
            Assert.Equal("an", PublicValue.var_MaDangNhap);
            Assert.Equal("Nguyễn Văn An", PublicValue.var_TenDangNhap);
        }
    }
}
