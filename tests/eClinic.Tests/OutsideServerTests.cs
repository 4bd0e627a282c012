/*
 * Covers features that talk to real local servers started through Servers. Staff and patient
 * pictures are uploaded to FTP, and a staff picture is restored from it. A password-reset mail is
 * delivered over SMTP, and its new password must then log in. The picture is a 500-byte file, so a
 * complete copy can be recognised by its length. Waits poll asynchronously rather than block,
 * leaving the thread free for the app's background work.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using Xunit;

namespace eClinic.Tests
{
    public class OutsideServerTests
    {
        /// <summary>Waits for a background transfer; the test's thread stays free meanwhile.</summary>
        static async Task WaitFor(Func<bool> done, int seconds)
        {
            // Polls ten times a second for up to the given number of seconds and returns either
            // way; callers check the outcome themselves.
            for (int i = 0; i < seconds * 10 && !done(); i++) await Task.Delay(100);
        }

        [Fact]
        public async Task PicturesGoToTheFtpServerAndComeBackWhenTheLocalCopyIsGone()
        {
            Servers.StartFtp();
            using var app = AccountTests.LoggedIn();
            var picture = Path.Combine(app.Dir, "anh.jpg");
            // Each byte is i*7 cut to a byte, giving 500 varied bytes rather than a real image.
            File.WriteAllBytes(picture, Enumerable.Range(0, 500).Select(i => (byte)(i * 7)).ToArray());

            app.Tap("lblNhanVien");
            app.Toolbar(1);
            app.Find<TextEdit>("edtMaNV").Text = "binh";
            app.Find<TextEdit>("edtEmail").Text = "binh@example.com";
            app.Find<PasswordEdit>("edtMatKhau").Text = "1";
            app.Find<ComboBoxEdit>("cboChucVu").SelectedValue = "1";
            // Queues answer "2" and the file path for the picture prompt that the next tap raises.
            app.Answer("2", picture);
            app.Tap("imgChupAnh");
            app.Find<SimpleButton>("btnLuu").SendClicked();
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(Path.Combine(Servers.FtpRoot, "ftp", "eClinic", "HinhNhanVien", "binh.jpg")));
            // The record stores the FTP address followed by the folder and the staff code, not a
            // local path.
            Assert.Equal(Servers.FtpAddress + "HinhNhanVien/binh.jpg", app.Server("SELECT HinhDaiDien FROM NhanVien WHERE MaNV = 'binh'"));
            Application.Current.MainPage.Navigation.PopToRootAsync();

            string code = PatientTests.AddPatientWithPicture(app, picture);
            Assert.True(File.Exists(Path.Combine(Servers.FtpRoot, "ftp", "eClinic", "HinhKhachHang", code + ".jpg")));
            Application.Current.MainPage.Navigation.PopToRootAsync();

            var local = Path.Combine(PublicValue.var_PathImageNhanVien, "binh.jpg");
            // Removing the local copy makes the staff list fetch the picture from FTP again.
            File.Delete(local);
            // .NET's asynchronous FTP download now and then ends with an empty file; the app's rule (a local
            // picture under 100 bytes is downloaded again) fetches it on the list's next opening, as a user would.
            for (int opening = 0; opening < 5 && !(File.Exists(local) && new FileInfo(local).Length == 500); opening++)
            {
                Application.Current.MainPage.Navigation.PopToRootAsync();
                app.Tap("lblNhanVien");
                await WaitFor(() => File.Exists(local) && new FileInfo(local).Length == 500, 3);
            }
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(local));
        }

        [Fact]
        public void ForgottenPasswordMailHoldsANewPasswordThatLogsIn()
        {
            Servers.StartSmtp();
            using var app = new AppSession().Start();
            AccountTests.Register(app, "an", "matkhau1");
            app.Tap("lblQuenMatKhau");
            app.Find<TextEdit>("edtMaNV").Text = "an";
            app.Find<TextEdit>("edtEmail").Text = "an@example.com";
            app.Find<SimpleButton>("btnXacNhan").SendClicked();
            Assert.Contains("Cấp Lại Mật Khẩu", app.Text);

            var mail = Directory.GetFiles(Path.Combine(Servers.MailDir, "new")).Select(File.ReadAllText).Single(x => x.Contains("an@example.com"));
            // If the mail is base64-encoded, the lines after the first blank line that follows
            // "base64" are joined up to the next blank or boundary line and decoded as UTF-8.
            // Otherwise the raw mail is searched.
            var body = mail.Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(
                string.Concat(mail.Substring(mail.IndexOf("\n\n", mail.IndexOf("base64")) + 2).Split('\n').TakeWhile(l => l.Trim() != "" && !l.StartsWith("--"))))) : mail;
            // The new password is ten upper-case hex characters in a bold tag, after a colon.
            var password = Regex.Match(body, @"<b>[^<]*: ([0-9A-F]{10})</b>").Groups[1].Value;
            // Given the hash of the old password in upper case, the login check must now fail.
            Assert.False(PublicFunction.LayThongTinDangNhap("an", PublicFunction.GetMd5Hash("MATKHAU1")));
            AccountTests.LogIn(app, "an", password);
            app.Page<frm_ManHinhChinh>();
        }
    }
}
