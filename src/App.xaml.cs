/*
 * Sets up the whole app before its first page appears. It hooks push-notification callbacks,
 * starts the DevExpress control libraries, derives a screen-based font scale into the shared
 * PublicValue fields, builds keyed styles from that scale, and stores the UI language code. It
 * then picks the first page from the most recent login row kept in SQLite. The order matters: the
 * scale must be computed before any style reads it, and the controls must be initialised before a
 * page that uses them is built. Later lifecycle hooks create the image folders on start and run
 * version and usage calls on resume.
 */
using System;
using System.IO;
using System.Data.Common;
using System.Globalization;
using Acr.UserDialogs;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.DataForm;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using eClinic.Droid;
using FFImageLoading.Forms;
using Mono.Data.Sqlite;
using OneSignalSDK.Xamarin;
using OneSignalSDK.Xamarin.Core;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Notification = OneSignalSDK.Xamarin.Core.Notification;

namespace eClinic
{
    public partial class App : Application
    {

        public App()
        {
            #region OneSignal

            // Runs when the user taps a push notification. It always lands on a fresh main screen,
            // whatever page was showing.
            void onNotificationOpened(NotificationOpenedResult result)
            {
                // SDK callbacks may arrive off the UI thread, and changing MainPage must happen on
                // the main thread, so the swap is queued there.
                Device.BeginInvokeOnMainThread(async () => //reset MainPage all  time receive notify.
                {
                    NavigationPage navigation =
                            new NavigationPage(new frm_ManHinhChinh())
                            {
                                BarTextColor = Color.White,
                                BarBackgroundColor = Color.FromHex("#048be7")
                            };
                    // Assigning a new NavigationPage drops the whole previous navigation stack, so
                    // Back cannot return to pages open before the tap.
                    Application.Current.MainPage = navigation;

                });

            }
            // Runs for a notification received while the app is in the foreground. It shows the
            // body in an in-app alert and hands the same notification object back to the SDK
            // unchanged.
            Notification onNotificationWillShow(Notification notification)
            {
                 // The alert task is started but not awaited, so the method returns at once
                 // instead of waiting for the user to tap OK.
                 UserDialogs.Instance.AlertAsync(notification.body, AppResources.ThongBao, "OK");
                 return notification;
            }
            #endregion

            // Loads the resources declared in App.xaml. The styles added below go into this same
            // dictionary, so a key already declared there would clash with an Add.
            InitializeComponent();

            // The DevExpress grid, collection view, data form, editor and chart controls are
            // initialised here. This must run before the first page is constructed further down,
            // since pages may contain these controls.
            DevExpress.XamarinForms.DataGrid.Initializer.Init();
            DevExpress.XamarinForms.CollectionView.Initializer.Init();
            DevExpress.XamarinForms.DataForm.Initializer.Init();
            DevExpress.XamarinForms.Editors.Initializer.Init();
            DevExpress.XamarinForms.Charts.Initializer.Init();

            // Both branches equal min(height, 1.775 × width) / WidthStandard, and they agree when
            // height is exactly 1.775 × width. Screens taller than that ratio are scaled by width
            // instead, so a narrow tall phone does not get oversized text. For example, a height
            // of 600 and a width of 400 give a ratio of 1.5, so the height branch is used.
            if (PublicValue.var_HeighDevice / PublicValue.var_WidthDevice < 1.775)
            {
                PublicValue.var_FontSizeUnit = PublicValue.var_HeighDevice / PublicValue.var_WidthStandard;
            }
            else
            {
                PublicValue.var_FontSizeUnit = (PublicValue.var_WidthDevice / PublicValue.var_WidthStandard) * 1.775;
            }

            // Base font size is 16 scaled units. Convert.ToInt32 rounds to the nearest integer,
            // with halves going to the even neighbour: a unit of 1.5 gives 24, and a unit of 1.53
            // gives 24.48, which rounds to 24.
            PublicValue.var_FontSize = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16);
            // Device width taken relative to 1024 and stored in var_tyle for use elsewhere.
            PublicValue.var_tyle = PublicValue.var_WidthDevice / 1024;

            #region Style

            // Every style below is keyed, so it applies only to elements that reference its key.
            // Its setter values are fixed numbers captured now; they are not recomputed if the
            // screen size values change later.
            Style stlLblDataForm = new Style(typeof(Label)); //Tạo style label
            stlLblDataForm.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = PublicValue.var_FontSize }); // set độ fontsize
            stlLblDataForm.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#000000") }); // set màu chữ
            stlLblDataForm.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }); // căn chữ
            stlLblDataForm.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });// căn chữ
            stlLblDataForm.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });

            // ResourceDictionary.Add rejects a key that is already present, so each style key must
            // be unique across this constructor and App.xaml.
            Resources.Add("lblDataForm", stlLblDataForm);

            Style stlTextEdit = new Style(typeof(TextEdit));
            // Editor text is 4 points larger than the label base size.
            stlTextEdit.Setters.Add(new Setter { Property = TextEdit.TextFontSizeProperty, Value = PublicValue.var_FontSize + 4 }); // set độ fontsize
            stlTextEdit.Setters.Add(new Setter { Property = TextEdit.TextColorProperty, Value = Color.FromHex("#000000") }); // set màu chữ
            // The editor is one tenth of the device height tall.
            stlTextEdit.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = PublicValue.var_HeighDevice / 10 });

            Resources.Add("txtEdit", stlTextEdit);

            Style stlFFImageButton = new Style(typeof(CachedImage)); //Tạo style nút
            // Square icon sized at one twenty-second of the device height, converted to a short
            // with rounding. For example, a height of 800 gives 36.36, which becomes 36.
            stlFFImageButton.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = Convert.ToInt16(PublicValue.var_HeighDevice / 22) }); // set chiều rộng
            stlFFImageButton.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = Convert.ToInt16(PublicValue.var_HeighDevice / 22) }); // set chiều cao
            stlFFImageButton.Setters.Add(new Setter { Property = FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, Value = "Loading.png" });
            Resources.Add("FFImageButton", stlFFImageButton);

            Style stlFFImageDaiDien = new Style(typeof(CachedImage)); //Tạo style nút
            // The avatar image is a larger square, one fifth of the device height, centred
            // horizontally and pinned to the top.
            stlFFImageDaiDien.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = Convert.ToInt16(PublicValue.var_HeighDevice / 5) }); // set chiều rộng
            stlFFImageDaiDien.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = Convert.ToInt16(PublicValue.var_HeighDevice / 5) }); // set chiều cao
            stlFFImageDaiDien.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            stlFFImageDaiDien.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });

            stlFFImageDaiDien.Setters.Add(new Setter { Property = CachedImage.ErrorPlaceholderProperty, Value = "icon.png" });
            Resources.Add("FFImageDaiDien", stlFFImageDaiDien);

            Style stlLblFontSizeButton16 = new Style(typeof(Label)); //Tạo style nút
            // Same formula as var_FontSize, so this size matches the base label size. The 18, 20,
            // 22 and 24 variants below scale the same unit.
            stlLblFontSizeButton16.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 16) }); // set độ fontsize16
            stlLblFontSizeButton16.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black }); // set màu chữ
            stlLblFontSizeButton16.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }); // căn chữ
            stlLblFontSizeButton16.Setters.Add(new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Center });

            Resources.Add("lblFontSize16", stlLblFontSizeButton16);

            Style stlLblFontSize18 = new Style(typeof(Label)); //Tạo style nút
            stlLblFontSize18.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) }); // set độ fontsize18
            stlLblFontSize18.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black }); // set màu chữ
            stlLblFontSize18.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }); // căn chữ

            Resources.Add("lblFontSize18", stlLblFontSize18);

            Style stlLblFontSize20 = new Style(typeof(Label)); //Tạo style nút
            stlLblFontSize20.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 20) }); // set độ fontsize20
            stlLblFontSize20.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black }); // set màu chữ
            stlLblFontSize20.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }); // căn chữ

            Resources.Add("lblFontSize20", stlLblFontSize20);

            Style stlLblFontSize22 = new Style(typeof(Label)); //Tạo style nút
            stlLblFontSize22.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 22) }); // set độ fontsize22
            stlLblFontSize22.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black }); // set màu chữ
            stlLblFontSize22.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }); // căn chữ

            Resources.Add("lblFontSize22", stlLblFontSize22);

            Style stlLblFontSize24 = new Style(typeof(Label)); //Tạo style nút
            stlLblFontSize24.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 24) }); // set độ fontsize24
            stlLblFontSize24.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black }); // set màu chữ
            stlLblFontSize24.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }); // căn chữ

            Resources.Add("lblFontSize24", stlLblFontSize24);


            Style stlLblMenu = new Style(typeof(Label));
            // The menu label uses 19 units, a size between the 18 and 20 styles.
            stlLblMenu.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 19) }); // set độ fontsize
            stlLblMenu.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black }); // set màu chữ
            stlLblMenu.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }); // căn chữ
            stlLblMenu.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });// căn chữ
            Resources.Add("lblMenu", stlLblMenu);

            Style stlLblGridContent = new Style(typeof(Label));
            stlLblGridContent.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) }); // set độ fontsize
            stlLblGridContent.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black }); // set màu chữ
            stlLblGridContent.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start }); // căn chữ
            stlLblGridContent.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "UVNAiCap_R.TTF" });
            Resources.Add("lblGridContent", stlLblGridContent);

            Style stlSbrNavigation = new Style(typeof(SearchBar)); //Tạo style 
            stlSbrNavigation.Setters.Add(new Setter { Property = SearchBar.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) });  // set độ lớn chữ 
            stlSbrNavigation.Setters.Add(new Setter { Property = SearchBar.TextColorProperty, Value = Color.Red });  // set màu chữ 
            stlSbrNavigation.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });  // set nền
            stlSbrNavigation.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start }); // căn chữ
            stlSbrNavigation.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End }); // căn chữ
            stlSbrNavigation.Setters.Add(new Setter { Property = SearchBar.HorizontalTextAlignmentProperty, Value = TextAlignment.Center}); // căn chữ
            // The search bar height is 5 % of the device height, rounded to an int.
            stlSbrNavigation.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = Convert.ToInt32(PublicValue.var_HeighDevice * 0.05) }); // set chiều cao
            stlSbrNavigation.Setters.Add(new Setter { Property = SearchBar.CancelButtonColorProperty, Value = Color.Black });
            stlSbrNavigation.Setters.Add(new Setter { Property = SearchBar.FontAttributesProperty, Value = FontAttributes.Italic });
            // The placeholder text is read from AppResources once, here. A language change after
            // startup will not update it.
            stlSbrNavigation.Setters.Add(new Setter { Property = SearchBar.PlaceholderProperty, Value = AppResources.NhapThongTinCanTim });
            Resources.Add("sbrNavigation", stlSbrNavigation);

            Style stlBtnLuu = new Style(typeof(SimpleButton)); //Tạo style nút
            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) }); // set độ fontsize
            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.HorizontalContentAlignmentProperty, Value = TextAlignment.Center }); // căn chữ
            // Unlike the other sizes, the save button is a fixed 80 × 80 and does not follow the
            // screen scale.
            stlBtnLuu.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 80 }); // set chiều rộng
            stlBtnLuu.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 80 }); // set chiều cao

            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.BorderThicknessProperty, Value = 1 });
            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.BorderColorProperty, Value = Color.Yellow });
            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.TextColorProperty, Value = Color.Blue });
            stlBtnLuu.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.AliceBlue });
            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.PressedBackgroundColorProperty, Value = Color.Gray });
            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.CornerModeProperty, Value = CornerMode.Round });
            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.CornerRadiusProperty, Value = 10 });
            stlBtnLuu.Setters.Add(new Setter { Property = SimpleButton.TextProperty, Value = AppResources.Luu });
            // Thickness(100, 5) means 100 on the left and right and 5 on the top and bottom, which
            // narrows the button's available width by 200.
            stlBtnLuu.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(100, 5) });
            Resources.Add("btnLuu", stlBtnLuu);

            #endregion

          
            // The two-letter ISO 639-1 code of the UI culture, such as "en". The invariant culture
            // gives "iv". Chinese ("zh") is stored as "cn", the code the flags, guides and mails use.
            PublicValue.var_NgonNgu = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Replace("zh", "cn");
            // Push must be initialised before the permission prompt and the handler subscriptions
            // that follow.
            OneSignalSDK.Xamarin.OneSignal.Default.Initialize("YOUR_ONESIGNAL_APP_ID");
            // Asks the user for push permission. The user's answer does not change the startup
            // path below.
            OneSignalSDK.Xamarin.OneSignal.Default.PromptForPushNotificationsWithUserResponse();
            // Both local functions above are subscribed here; the first handles taps and the
            // second handles foreground arrivals.
            OneSignalSDK.Xamarin.OneSignal.Default.NotificationOpened += onNotificationOpened;
            OneSignalSDK.Xamarin.OneSignal.Default.NotificationWillShow += onNotificationWillShow;//Foreground

            #region Sử dụng thông tin người dùng trong SQLIite

            // Takes only the most recently updated login row, ordered by thoigiancapnhat. Older
            // saved logins are ignored.
            string strSQLDangNhap = "SELECT * FROM tbDangNhap ORDER BY thoigiancapnhat DESC LIMIT 1;";
            using SqliteDataReader sqliteDangNhap = ExecuteDB.SelectSQLite(strSQLDangNhap);

            // No stored row means no previous login, so the login page is shown.
            if (sqliteDangNhap.HasRows)
            {
                // The stored account and password are passed to LayThongTinDangNhap. Only a true
                // result opens the main screen directly.
                if (PublicFunction.LayThongTinDangNhap(sqliteDangNhap["TaiKhoan"].ToString(), sqliteDangNhap["MatKhau"].ToString()))
                {
                    this.MainPage = new NavigationPage(new frm_ManHinhChinh()) { BarTextColor = Color.White, BarBackgroundColor = Color.FromHex("#048be7") };
                }
                else
                {
                    // A failed check falls back to the same login page as having no row.
                    this.MainPage = new NavigationPage(new frm_DangNhap(0, "")) { BarTextColor = Color.White, BarBackgroundColor = Color.FromHex("#048be7") };
                }
            }
            else
            {
                this.MainPage = new NavigationPage(new frm_DangNhap(0, "")) { BarTextColor = Color.White, BarBackgroundColor = Color.FromHex("#048be7") };
            }

            #endregion
        }

        /// <summary>
        /// Ensures the image folders exist before any page writes images into them.
        /// </summary>
        protected override void OnStart()
        {
            CheckAndCreateFolder();
        }

        protected override void OnSleep()
        {

        }

        /// <summary>
        /// Called when the app returns from the background, not on first launch, so the version
        /// check and usage save run only on each resume.
        /// </summary>
        protected override void OnResume()
        {
            PublicFunction.CheckVersion();
            PublicFunction.LuuThongTinSuDung();
        }

        /// <summary>
        /// Public and static so other code can recreate the product, staff and customer image
        /// folders without an App instance. Directory.CreateDirectory also creates any missing
        /// parent folders, and each path is handled on its own.
        /// </summary>
        public static void CheckAndCreateFolder()
        {
            if (!Directory.Exists(PublicValue.var_PathImageSanPham))
            {
                Directory.CreateDirectory(PublicValue.var_PathImageSanPham);
            }
            if (!Directory.Exists(PublicValue.var_PathImageNhanVien))
            {
                Directory.CreateDirectory(PublicValue.var_PathImageNhanVien);
            }
            if (!Directory.Exists(PublicValue.var_PathImageKhachHang))
            {
                Directory.CreateDirectory(PublicValue.var_PathImageKhachHang);
            }
          
     
        }
    }
}
