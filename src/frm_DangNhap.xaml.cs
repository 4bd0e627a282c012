/*
 * Checks a username and password against stored login data and, on success, replaces the whole app
 * with the main screen. The title bar holds the page name and four flag icons that share one tap
 * recognizer. Its handler reads each image's ClassId to pick a culture, applies it to the thread
 * and to the resource set, records a short language code, then rebuilds this page so every label
 * is read again in the new language. Two more tap handlers also branch on ClassId: one pushes
 * pages or opens a help guide that matches the language code, the other opens external links.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Mono.Data.Sqlite;
using System.Threading;
using System.Globalization;


namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_DangNhap : ContentPage
    {
        public static Boolean var_ReLoad;
        private int var_DieuKien;
        private string var_MaBan = "";
        private string var_strSQL = "", var_strJSON = "";
        /// <summary>
        /// One recognizer instance is shared by all four flag images. It is a field initializer, so
        /// it already exists when CreateTitleView, called from the constructor, attaches it to each
        /// image.
        /// </summary>
        TapGestureRecognizer tapIcon = new TapGestureRecognizer();

        public frm_DangNhap(Int32 pDieuKien = 0, String pTrangThai = "")
        {
            InitializeComponent();

            // The title view is built before Tapped is subscribed further down. This is harmless
            // because no tap can arrive until the constructor has finished.
            NavigationPage.SetTitleView(this, CreateTitleView());

            PublicValue.var_ThongTinBanQuyen = eClinic.Droid.AppResources.HotLine;

            // Every text is read from the resource set under its current Culture, so a page
            // constructed after a language switch shows the new language.
            edtMaDangNhap.LabelText = eClinic.Droid.AppResources.MaDangNhap;
            edtMaDangNhap.ErrorText = eClinic.Droid.AppResources.LoiMaDangNhap;
            edtMaDangNhap.PlaceholderText = eClinic.Droid.AppResources.NhapMaDangNhap;

            edtMatKhau.LabelText = eClinic.Droid.AppResources.MatKhau;
            edtMatKhau.ErrorText = eClinic.Droid.AppResources.LoiMatKhau;
            edtMatKhau.PlaceholderText = eClinic.Droid.AppResources.NhapMatKhau;

            btnDangNhap.Text = eClinic.Droid.AppResources.DangNhap;
            lblHuongDan.Text = eClinic.Droid.AppResources.HuongDan;
            lblQuenMatKhau.Text = eClinic.Droid.AppResources.QuenMatKhau;
            lblDangKy.Text = eClinic.Droid.AppResources.DangKy;
            chkLuuThongTinDangNhap.Label = eClinic.Droid.AppResources.LuuThongTinDangNhap;
            tapIcon.Tapped += TapIcon_Tapped;
        }

        /// <summary>
        /// Tapped handler for the flag icons; the sender is always one of the CachedImage objects
        /// created in CreateTitleView.
        /// </summary>
        async void TapIcon_Tapped(object sender, EventArgs e)
        {
            FFImageLoading.Forms.CachedImage img = (FFImageLoading.Forms.CachedImage)sender;
            string classID = img.ClassId;

            // Quick pulse to 1.5 times the size and back, about 200 ms in all, before the language
            // is changed.
            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1, 100, Easing.CubicOut);

            switch (classID)
            {
                case "Japan":
                    CultureInfo jp = new CultureInfo("ja");
                    Thread.CurrentThread.CurrentUICulture = jp;
                    eClinic.Droid.AppResources.Culture = jp;
                    PublicValue.var_NgonNgu = "ja";
                    break;

                case "VietNam":
                    // An empty culture name gives the invariant culture, so the resources fall
                    // back to the neutral set. The language code is still recorded as "vi".
                    CultureInfo vn = new CultureInfo("");
                    Thread.CurrentThread.CurrentUICulture = vn;
                    eClinic.Droid.AppResources.Culture = vn;
                    PublicValue.var_NgonNgu = "vi";
                    break;

                case "English":
                    CultureInfo en = new CultureInfo("en");
                    Thread.CurrentThread.CurrentUICulture = en;
                    eClinic.Droid.AppResources.Culture = en;
                    PublicValue.var_NgonNgu = "en";
                    break;

                case "China":
                    CultureInfo cn = new CultureInfo("zh-Hans");
                    Thread.CurrentThread.CurrentUICulture = cn;
                    eClinic.Droid.AppResources.Culture = cn;
                    // The recorded code is "cn", not the culture name "zh-Hans". The help-guide
                    // branch in OnTapGestureRecognizerTapped compares against this "CN".
                    PublicValue.var_NgonNgu = "cn";
                    break;
            }

            // Assigning a new MainPage discards the current navigation stack, and the new page's
            // constructor re-reads every label. A ClassId that matches no case still rebuilds the
            // page, with the culture unchanged.
            Application.Current.MainPage = new NavigationPage(new frm_DangNhap(0, ""))
            {
                BarTextColor = Color.White,
                BarBackgroundColor = Color.FromHex("#048be7")
            };

           
        }

        /// <summary>
        /// Builds a horizontal bar with the localized page title on the left and four 32 by 32 flag
        /// images on the right, each tagged with a ClassId that TapIcon_Tapped switches on.
        /// </summary>
        private View CreateTitleView()
        {
            var sl = new StackLayout { Orientation = StackOrientation.Horizontal };

            var label = new Label();
            label.Text = eClinic.Droid.AppResources.DangNhap;
            label.HorizontalOptions = LayoutOptions.Start;
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            label.TextColor = Color.White;
            label.FontFamily = "UVNVanChuongNang_R.TTF";
            // Scales a base size of 24 by the shared font unit and rounds to an integer, for
            // example a unit of 1.25 gives 30.
            label.FontSize = Convert.ToInt32(PublicValue.var_FontSizeUnit * 24);

            sl.Children.Add(label);

            int iconWidth = 32, iconHeight = 32;

            //Việt
            FFImageLoading.Forms.CachedImage vn = new FFImageLoading.Forms.CachedImage();
            vn.Source = "vi.gif";
            // Only this first flag uses EndAndExpand, so it takes up the free space and pushes all
            // four flags to the right edge. The others sit 10 units apart.
            vn.HorizontalOptions = LayoutOptions.EndAndExpand;
            vn.VerticalOptions = LayoutOptions.CenterAndExpand;
            vn.WidthRequest = iconWidth;
            vn.HeightRequest = iconHeight;
            vn.ClassId = "VietNam";
            vn.GestureRecognizers.Add(tapIcon);
            sl.Children.Add(vn);

            //Great Britain - en

            FFImageLoading.Forms.CachedImage en = new FFImageLoading.Forms.CachedImage();
            en.Source = "en.gif";
            en.HorizontalOptions = LayoutOptions.End;
            en.VerticalOptions = LayoutOptions.CenterAndExpand;
            en.WidthRequest = iconWidth;
            en.HeightRequest = iconHeight;
            en.ClassId = "English";
            en.Margin = new Thickness(10, 0, 0, 0);
            en.GestureRecognizers.Add(tapIcon);
            sl.Children.Add(en);

            //Japan
            FFImageLoading.Forms.CachedImage ja = new FFImageLoading.Forms.CachedImage();
            ja.Source = "ja.gif";
            ja.HorizontalOptions = LayoutOptions.End;
            ja.VerticalOptions = LayoutOptions.CenterAndExpand;
            ja.WidthRequest = iconWidth;
            ja.HeightRequest = iconHeight;
            ja.ClassId = "Japan";
            ja.Margin = new Thickness(10, 0, 0, 0);
            ja.GestureRecognizers.Add(tapIcon);
            sl.Children.Add(ja);

            //China
            FFImageLoading.Forms.CachedImage cn = new FFImageLoading.Forms.CachedImage();
            cn.Source = "cn.gif";
            cn.HorizontalOptions = LayoutOptions.End;
            cn.VerticalOptions = LayoutOptions.CenterAndExpand;
            cn.WidthRequest = iconWidth;
            cn.HeightRequest = iconHeight;
            cn.ClassId = "China";
            // The last flag adds 5 units on its right so it does not touch the bar's edge.
            cn.Margin = new Thickness(10, 0, 5, 0);
            cn.GestureRecognizers.Add(tapIcon);
            sl.Children.Add(cn);

            return sl;
        }

        async void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;

            await lbl.ScaleTo(1.2, 100, Easing.CubicIn);
            await lbl.ScaleTo(1, 100, Easing.CubicOut);

            // ClassId is upper-cased, so matching ignores case. An unmatched ClassId only plays
            // the pulse animation.
            switch (lbl.ClassId.ToUpper())
            {
                case "DANGKY":                    
                    await Navigation.PushAsync(new frm_ThongTinDonVi(0, ""));
                    break;

                case "HUONGDAN":
                    // The guide is chosen by the code stored in TapIcon_Tapped: "vi", "ja" and
                    // "cn" each have their own file, and any other value, such as "en", opens the
                    // English guide.
                    if (PublicValue.var_NgonNgu.ToUpper() == "VI")
                    {
                        await Launcher.OpenAsync(new Uri("https://clinic-vendor.example/eClinic/huongdan.pdf"));
                    }                        
                    else
                    {
                        if (PublicValue.var_NgonNgu.ToUpper() == "JA")
                        {
                            await Launcher.OpenAsync(new Uri("https://clinic-vendor.example/eClinic/huongdan_ja.pdf"));
                        }
                        else
                        {
                            if (PublicValue.var_NgonNgu.ToUpper() == "CN")
                            {
                                await Launcher.OpenAsync(new Uri("https://clinic-vendor.example/eClinic/huongdan_cn.pdf"));
                            }
                            else
                            {
                                await Launcher.OpenAsync(new Uri("https://clinic-vendor.example/eClinic/huongdan_en.pdf"));
                            }
                        }                        
                    }
                    break;

                case "QUENMATKHAU":
                    await Navigation.PushAsync(new frm_QuenMatKhau());
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Stops at the first empty field with an alert, checks the credentials, stores them
        /// according to the checkbox, then swaps to the main screen. Failed logins and exceptions
        /// only show an alert, and the page stays.
        /// </summary>
        private void DangNhap_Clicked(object sender, EventArgs e)
        {
            try
            {
                // CheckNullValue is compared to an empty string, so a null Text and an empty one
                // are both treated as missing.
                if (PublicFunction.CheckNullValue(edtMaDangNhap.Text) == "")
                {
                    UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.ChuaNhapMaDangNhap, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }
                if (PublicFunction.CheckNullValue(edtMatKhau.Text) == "")
                {
                    UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.ChuaNhapMatKhau, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }

                string userName = edtMaDangNhap.Text;
                // The password is upper-cased before the MD5 hash, so "abc" and "ABC" give the
                // same hash and compare as equal.
                string pass = PublicFunction.GetMd5Hash(edtMatKhau.Text.ToUpper());

                // The same hash is used both for the check and for the value stored locally, so
                // the plain password is not passed on here.
                if (PublicFunction.LayThongTinDangNhap(userName, pass))
                {
                    // Both branches store the login locally. The mode string tells
                    // XuLyDangNhapSQLite whether to keep the password.
                    if (chkLuuThongTinDangNhap.IsChecked == true)
                    {
                        PublicFunction.XuLyDangNhapSQLite(userName, pass, "LuuMatKhau");
                    }
                    else
                    {
                        PublicFunction.XuLyDangNhapSQLite(userName, pass, "KhongLuuMatKhau");
                    }

                    // The main screen becomes the new root, so the back button cannot return to
                    // this page.
                    NavigationPage navigationPage = new NavigationPage(new frm_ManHinhChinh())
                    {
                        BarTextColor = Color.White,
                        BarBackgroundColor = Color.FromHex("#048be7")
                    };
                    Application.Current.MainPage = navigationPage;
                }
                else
                    UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.DangNhapKhongDung, eClinic.Droid.AppResources.ThongBao, "OK");
            }
            catch (Exception ex)
            {
                // Any exception from the check or the storage step is shown as its raw message
                // under the error title.
                UserDialogs.Instance.AlertAsync(ex.Message, eClinic.Droid.AppResources.Loi, "OK");
            }
        }

        async void CachedImage_Clicked(object sender, EventArgs e)
        {
            FFImageLoading.Forms.CachedImage img = (FFImageLoading.Forms.CachedImage)sender;
            String ChucNang = img.ClassId;

            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1, 100, Easing.CubicOut);

            // Same pulse-then-switch pattern as the flags, matched on the upper-cased ClassId.
            // Each case opens an external link in the system's handler.
            switch (ChucNang.ToUpper())
            {
                case "MESSENGER":
                    await Launcher.OpenAsync(new Uri("https://m.me/clinicsupport"));
                    break;

                case "ZALO":
                    await Launcher.OpenAsync(new Uri("https://zalo.me/0900000000"));
                    break;

                case "TWITTER":
                    await Launcher.OpenAsync(new Uri("https://twitter.com/clinicsupport"));
                    break;

                case "WEBSITE":
                    await Launcher.OpenAsync(new Uri("https://clinic-vendor.example"));
                    break;

                // This case opens the same site as "WEBSITE".
                case "DORRENIX":
                    await Launcher.OpenAsync(new Uri("https://clinic-vendor.example"));
                    break;
            }
        }
    }
}
