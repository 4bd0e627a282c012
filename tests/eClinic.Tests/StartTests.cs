/*
 * Checks what a fresh session shows before login: the local database file copied into the
 * Documents folder, the login page, and the addresses the guide and Zalo icons open. Which guide
 * opens depends on the UI culture.
 */
using System.Globalization;
using System.IO;
using System.Linq;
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
    
        [Fact]
        public void TheGuideAndTheZaloIconOpenTheirAddresses()
        {
            using var app = new AppSession().Start();
            var flags = (StackLayout)NavigationPage.GetTitleView(app.Shown);
            // The Vietnamese flag in the title view is tapped first, so the guide link below is
            // the Vietnamese one.
            AppSession.Tap(flags.Children.First(x => x.ClassId == "VietNam"));
            app.Tap("lblHuongDan");
            Assert.Contains("Open: https://clinic-vendor.example/eClinic/huongdan.pdf", app.Text);
            app.Icon("ZALO");
            Assert.Contains("Open: https://zalo.me/0900000000", app.Text);
            app.Page<frm_DangNhap>();
        }

        [Fact]
        public void AChineseDeviceOpensTheChineseGuide()
        {
            var culture = CultureInfo.CurrentUICulture;
            // The UI culture is switched to Chinese before the session starts and restored in
            // finally, so later tests see the original culture.
            CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
            try
            {
                using var app = new AppSession().Start();
                app.Tap("lblHuongDan");
                Assert.Contains("Open: https://clinic-vendor.example/eClinic/huongdan_cn.pdf", app.Text);
            }
            finally { CultureInfo.CurrentUICulture = culture; }
        }
    }
}
