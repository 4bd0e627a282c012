/*
 * Drives a whole app session through what it does at start-up and on resume. A version row changed
 * on the server decides whether an update prompt appears after login. Resuming the activity adds a
 * usage row for the logged-in account and unit. The advertising flag decides what fills the main
 * page's bottom row. Each test opens its own session and disposes of it at the end.
 */
using System;
using Xamarin.Forms;
using Xunit;

namespace eClinic.Tests
{
    /// <summary>What the app does on its own: the version check, the usage record and the banner row.</summary>
    public class LifecycleTests
    {
        [Fact]
        public void ARequiredUpdateIsOfferedWhenTheMainPageOpens()
        {
            using var app = new AppSession().Start();
            AccountTests.Register(app, "an", "matkhau1");
            // The server row is changed before logging in, so the check that runs when the main
            // page opens sees an update marked as required.
            app.Server("UPDATE PhanMem SET PhienBan = '0.0.21', PhienBanMoi = '0.0.21', YeuCauCapNhat = 1, NoiDungCapNhat = 'Sửa lỗi in',"
                + " LienKetUpdateAndroid = 'https://store.example/eclinic'");
            // Queued before the login, so the update prompt gets this answer as soon as it
            // appears.
            app.Answer("Cập Nhật");
            AccountTests.LogIn(app, "an", "matkhau1");
            Assert.Contains("Phiên Bản Mới Nhất 0.0.21\nSửa lỗi in", app.Text);
            Assert.Contains("Open: https://store.example/eclinic", app.Text);
        }

        [Fact]
        public void NoUpdateRequiredAsksNothing()
        {
            using var app = AccountTests.LoggedIn();
            Assert.DoesNotContain("[Confirm]", app.Text);
            Assert.Equal("0.0.20", PublicValue.var_PhienBanPhanMemServer);
        }

        [Fact]
        public void ComingBackToTheForegroundRecordsOneUsageRow()
        {
            using var app = AccountTests.LoggedIn();
            // Logging in alone writes no usage row; only the resume below adds one, keyed by the
            // login name and the current unit.
            Assert.Equal(0L, app.Server("SELECT count(*) FROM ThongTinSuDung"));
            app.Activity.SendResume();
            Assert.Equal(1L, app.Server("SELECT count(*) FROM ThongTinSuDung WHERE MaDangNhap = 'an' AND MaDV = '" + PublicValue.var_MaDonVi + "'"));
        }

        [Fact]
        public void TheBottomRowHoldsTheBannerOnlyWhenAdsAreOn()
        {
            using var app = AccountTests.LoggedIn();
            var row = app.Find<Grid>("DongQuangCao");
            Assert.Equal("eClinic - Phần mềm quản lý phòng khám", Assert.IsType<Label>(Assert.Single(row.Children)).Text);

            app.Server("UPDATE PhanMem SET QuangCao = 1");
            // Setting the last-check time far in the past makes the next resume run the version
            // check again, so it reads the changed flag. Opening another page then rebuilds the
            // bottom row with the banner.
            PublicFunction.dtLastTimeCheckVersion = new DateTime(1900, 1, 1);
            app.Activity.SendResume();
            app.Tap("lblThuoc");
            Assert.IsType<AdBanner>(Assert.Single(app.Find<Grid>("DongQuangCao").Children));
        }
    }
}
