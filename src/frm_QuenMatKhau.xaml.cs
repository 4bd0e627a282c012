/*
 * Implements a forgotten-password screen that takes a login code and an email, checks them against
 * the employee record, and emails a newly generated password. The email field is validated when it
 * loses focus, and the confirm handler reads that result before querying the stored procedure
 * GetNhanVien in lookup mode and comparing the registered email. When every check passes,
 * SendEmail builds a localized HTML message, sends it over SMTP and then stores the MD5 hash of
 * the new password. Both methods reuse the public var_strSQL field for the statement they run.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.Editors;
using eClinic.Droid;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_QuenMatKhau : ContentPage
    {
        List<Lookup_Model> lstTrangThaiBan;
        /// <summary>
        /// The Unfocused handler must be attached here so that HasError reflects the email text
        /// before CapNhat_Clicked reads it.
        /// </summary>
        public frm_QuenMatKhau()
        {
            InitializeComponent();
            Title = AppResources.QuenMatKhau;
            edtEmail.Unfocused += EdtEmail_Unfocused;

            edtMaNV.LabelText = AppResources.MaDangNhap;
            edtMaNV.ErrorText = AppResources.LoiMaDangNhap;
            edtMaNV.PlaceholderText = AppResources.NhapMaDangNhap;

            edtEmail.LabelText = AppResources.Email;
            edtEmail.ErrorText = AppResources.LoiEmail;
            edtEmail.PlaceholderText = AppResources.NhapEmail;

            btnXacNhan.Text = AppResources.XacNhan;
        }
        /// <summary>
        /// On failure this replaces ErrorText, so after the first failed check the field shows the
        /// invalid-email message rather than the text set in the constructor.
        /// </summary>
        private void EdtEmail_Unfocused(object sender, FocusEventArgs e)
        {
            if (!PublicFunction.CheckIsEmail(edtEmail.Text))
            {
                edtEmail.ErrorText = AppResources.EmailKhongHopLe;
                edtEmail.HasError = true;
            }
            else
                edtEmail.HasError = false;
        }
        /// <summary>
        /// The advertisement is reloaded into DongQuangCao every time the page appears, not only on
        /// first display.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
        /// <summary>
        /// These public fields keep the last file names, SQL text and JSON result, and the two
        /// methods below overwrite var_strSQL in turn.
        /// </summary>
        public string var_FileName ="";
        public string var_strSQL = "";
        public string var_PathFileNameLocal = "";
        public string var_PathFileNameServer = "";
        public string var_strJSON = "";
        /// <summary>
        /// Each failed check shows an alert and returns, so SendEmail runs only when all checks
        /// pass.
        /// </summary>
        private void CapNhat_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (edtEmail.HasError)
                {
                    edtEmail.Focus();
                    UserDialogs.Instance.AlertAsync(AppResources.EmailKhongHopLe, AppResources.ThongBao, "OK");
                    return;
                }
                // HasError is set only after the field loses focus, so an email box that was never
                // focused reaches this emptiness check instead.
                if (PublicFunction.CheckNullValue(edtEmail.Text) == "")
                {
                    edtEmail.Focus();
                    UserDialogs.Instance.AlertAsync(AppResources.EmailKhongHopLe, AppResources.ThongBao, "OK");
                    return;
                }
                if (PublicFunction.CheckNullValue(edtEmail.Text) != "")
                {
                    // Single quotes are doubled so the login code fits inside the SQL string
                    // literal, and a null code becomes an empty string.
                    var_strSQL = "EXECUTE GetNhanVien @DieuKien=5, @MaNV='" + (edtMaNV.Text ?? "").Replace("'", "''") + "'";
                    var_strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
                    List<QuenMatKhau_Model> var_lstData = JsonConvert.DeserializeObject<List<QuenMatKhau_Model>>(var_strJSON);

                    // An empty result means no employee has this login code, and only the first
                    // row is used afterwards.
                    if (var_lstData.Count == 0)
                    {
                        UserDialogs.Instance.AlertAsync(AppResources.MaDangNhapKhongTonTai, AppResources.ThongBao, "OK");
                        return;
                    }

                    
   
                    if (PublicFunction.CheckNullValue(var_lstData[0].Email) == "")
                    {
                        UserDialogs.Instance.AlertAsync(AppResources.EmailChuaDangKy, AppResources.ThongBao, "OK");
                        return;
                    }

                    if (PublicFunction.CheckNullValue(var_lstData[0].Email.ToUpper()) != edtEmail.Text.ToUpper())
                    {
                        UserDialogs.Instance.AlertAsync(AppResources.EmailKhongTrungKhop, AppResources.ThongBao, "OK");
                        return;
                    }
                   
                }
                SendEmail();
            }
            catch (Exception ex)
            {
                // AlertAsync is not awaited, so the handler returns while the alert is still
                // showing.
                UserDialogs.Instance.AlertAsync(ex.Message, AppResources.Loi, "OK");
            }
        }
        private void SendEmail()
        {
            try
            {
                string var_strNoiDungMail = "";
   
                // Format "N" gives 32 hex digits with no hyphens, so the password is 10 characters
                // drawn from 0-9 and A-F.
                String pass = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();

                #region NoiDungMail     
                // "vi", "ja" and "cn" pick a translated body, and any other language value falls
                // back to English. Each body puts the login code and the new password in bold.
                if (PublicValue.var_NgonNgu == "vi")
                {
                    var_strNoiDungMail = "Kính chào Quý Anh/Chị !!!" + "<p>" + "Hệ thống chúng tôi đã nhận được yêu cầu cấp lại Mật khẩu cho tài khoản: " + "<b>" + edtMaNV.Text + "</b>" + "</p>" + "<p>" + "<b>" + "Mật khẩu mới là: " + pass + "</b>" + "</p>" + "<p>" + "Anh chị vui lòng đăng nhập hệ thống với mật khẩu mới và đổi lại mật khẩu." + "</p>" + "Xin cảm ơn !!!";
                }
                else
                if (PublicValue.var_NgonNgu == "ja")
                {
                    var_strNoiDungMail = "こんにちは、ご列席の皆様!!! " + "<p>" + "システムはアカウントのパスワードをリセットするリクエストを受け取りました: " + "<b>" + edtMaNV.Text + "</b>" + "</p>" + "<p>" + "<b>" + "新しいパスワードは次のとおりです: " + pass + "</b>" + "</p>" + "<p>" + "新しいパスワードでシステムにログインし、パスワードを変更してください。" + "</p>" + "ありがとう ！！！";
                }
                else
                if (PublicValue.var_NgonNgu == "cn")
                {
                    var_strNoiDungMail = "先生/女士您好！！！ " + "<p>" + "我们的系统已收到重新发布帐户密码的请求： " + "<b>" + edtMaNV.Text + "</b>" + "</p>" + "<p>" + "<b>" + "新密码是： " + pass + "</b>" + "</p>" + "<p>" + "请使用新密码登录系统并修改密码。" + "</p>" + "谢谢！！！";
                }
                else
                {
                    var_strNoiDungMail = "Hello Ladies and Gentlemen!!!" + "<p>" + "Our system has received a request to reset the password for the account: " + "<b>" + edtMaNV.Text + "</b>" + "</p>" + "<p>" + "<b>" + "New password is: " + pass + "</b>" + "</p>" + "<p>" + "Please login to the system with new password and change password." + "</p>" + "Thank you !!!";
                }
                #endregion

                using MailMessage mail = new MailMessage();
                mail.IsBodyHtml = true;
                using SmtpClient SmtpServer = new SmtpClient("smtp.gmail.com");
                mail.From = new MailAddress("noreply@mailer.example", "eClinic");
                mail.To.Add(edtEmail.Text);
                mail.Subject = AppResources.TieuDeMailQuenMatKhau;
                mail.Body = var_strNoiDungMail;
                SmtpServer.Port = 587;
                // This overrides the host given to the constructor, using the environment variable
                // when it is set and the same default otherwise.
                SmtpServer.Host = Environment.GetEnvironmentVariable("ECLINIC_SMTP_HOST") ?? "smtp.gmail.com";
                SmtpServer.EnableSsl = true;
                SmtpServer.UseDefaultCredentials = false;
                SmtpServer.Credentials = new System.Net.NetworkCredential("noreply@mailer.example", "YOUR_SMTP_APP_PASSWORD");
                // Send is synchronous, and if it throws, the catch shows the error and the
                // password update below never runs.
                SmtpServer.Send(mail);
                //cap nhat lai mat khau moi
                var_strSQL = "EXECUTE GetNhanVien @DieuKien=6, @MatKhau='" + PublicFunction.GetMd5Hash(pass) + "', @MaNV='" + (edtMaNV.Text ?? "").Replace("'", "''")  + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQL);
  
                    
             


                // PopAsync is not awaited, so the success alert is raised while the page is being
                // removed.
                Navigation.PopAsync();
                UserDialogs.Instance.AlertAsync(AppResources.CapLaiMatKhau, AppResources.ThongBao, "OK");
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.AlertAsync(ex.Message, AppResources.Loi, "OK");
            }
        }
    }
}
