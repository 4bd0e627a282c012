using System.IO;
using Xunit;
using Xamarin.Forms;

namespace eClinic.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartCopiesTheLocalDatabaseAndShowsTheLoginPage()
        {
            using var app = new AppSession().Start();
            var login = app.Page<frm_DangNhap>();
            Assert.True(File.Exists(Path.Combine(app.Dir, "Documents", "eClinic.db")));
            Assert.Equal("Đăng Nhập", login.FindByName<DevExpress.XamarinForms.Editors.SimpleButton>("btnDangNhap").Text);
        }
    }
}
