/*
 * Builds the app's main menu page and routes each tap on a menu label or image to the screen it
 * stands for. The constructor fills every menu label from the localized resources and adds three
 * toolbar items for changing the password, logging out and opening the clinic settings. It also
 * registers the login code with OneSignal, clears the cached banner image and checks the app
 * version. Label and image taps are matched on the tapped element's upper-cased ClassId. Logging
 * out swaps the application's root page for a fresh login screen.
 */
using Acr.UserDialogs;
using eClinic.Droid;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using OneSignalSDK.Xamarin;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ManHinhChinh : ContentPage
    {
        /// <summary>
        /// Set by each constructor run, so it always points at the most recently created menu page
        /// rather than at any page on screen.
        /// </summary>
        public static Page page_ManHinhChinh;
        public bool NeedRollBack { get; set; }
        List<ManHinhChinh_Model> lstSource = new List<ManHinhChinh_Model>();
        /// <summary>
        /// InitializeComponent has to run first, because the named labels below are created by it
        /// and are null before it runs.
        /// </summary>
        public frm_ManHinhChinh()
        {
            InitializeComponent();
            page_ManHinhChinh = this;
            Title = AppResources.TrangChu;
            // Not awaited: the constructor goes on setting up the page while the OneSignal
            // registration is still running.
            SetExternalUserId();
            lblDanhMuc.Text = AppResources.DanhMuc;
            lblThuoc.Text = AppResources.ThuocVaVatTu;
            lblDichVu.Text = AppResources.DichVu;
            lblChiDanDungThuoc.Text = AppResources.ChiDanDungThuoc;
            lblChanDoan.Text = AppResources.ChanDoan;
            lblNhanVien.Text = AppResources.NhanVien;
            lblKhachHang.Text = AppResources.KhachHang;
            lblToaThuocMau.Text = AppResources.ToaThuocMau;
            lblKhamBenh.Text = AppResources.KhamBenh;
            lblChiDinhCanLamSang.Text = AppResources.ChiDinhCLS;
            lblRaToaThuoc.Text = AppResources.RaToaThuoc;
            lblThuChi.Text = AppResources.ThuChi;
            lblQuanLyChiDinh.Text = AppResources.QuanLyChiDinh;
            lblQuanLyToaThuoc.Text = AppResources.QuanLyToa;
            lblQuanLyThuChi.Text = AppResources.QuanLyThuChi;
            lblBaoCao.Text = AppResources.BaoCao;
            lblBaoCaoSuDungThuoc.Text = AppResources.SuDungThuoc;
            lblBaoCaoChiDinh.Text = AppResources.CanLamSang;
            lblBaoCaoBenh.Text = AppResources.ThongKeBenh;
            // Uses the same resource text as lblThuChi, so both labels show identical wording
            // under different menu groups.
            lblBaoCaoThuChi.Text = AppResources.ThuChi;
            lblBieuDo.Text = AppResources.BieuDo;

            // Toolbar items appear in the order they are added: password, then logout, then
            // settings.
            ToolbarItem tbrUpdate = new ToolbarItem();
            tbrUpdate.IconImageSource = "Unlock24x.png";
            ToolbarItems.Add(tbrUpdate);
            // The push is not awaited, so tapping again before the first push finishes can open a
            // second password screen.
            tbrUpdate.Clicked += (e, t) =>
            {
                Navigation.PushAsync(new frm_DoiMatKhau());
            };

            ToolbarItem tbrLogOut = new ToolbarItem();
            tbrLogOut.IconImageSource = "LogOut24x.png";
            ToolbarItems.Add(tbrLogOut);
            tbrLogOut.Clicked += BtnDangXuat_Clicked;


            ToolbarItem tbrThongTinDonVi = new ToolbarItem();
            tbrThongTinDonVi.IconImageSource = "Setting24x.png";
            ToolbarItems.Add(tbrThongTinDonVi);
            tbrThongTinDonVi.Clicked += (e, t) =>
            {

                // Mode 1 with the current unit code opens the settings of the logged-in clinic.
                // The DANGKY tap uses mode 0 with an empty code for registering a new one.
                Navigation.PushAsync(new frm_ThongTinDonVi(1, PublicValue.var_MaDonVi));
            };
            // Passing CacheType.All with removeSimilar true drops every cached copy of the banner,
            // both in memory and on disk, including entries whose keys resemble this one, so the
            // next load fetches it again.
            CachedImage.InvalidateCache("QuangCao.png", CacheType.All, true);
            PublicFunction.CheckVersion();
        }
        /// <summary>
        /// Upper-casing makes the external id independent of how the login code was typed, so
        /// "ab12" and "AB12" register as the same "AB12". A null login code would throw at ToUpper.
        /// </summary>
        async void SetExternalUserId()
        {
            string strExternalUserId = PublicValue.var_MaDangNhap.ToUpper();
            await OneSignal.Default.SetExternalUserId(strExternalUserId);
        }
        /// <summary>
        /// Animates the Grid that contains the tapped view: up to 1.2 times its size over 100 ms,
        /// then back over another 100 ms. The cast throws if the sender's parent is not a Grid.
        /// </summary>
        async void GrdTap_Tapped(object sender, EventArgs e)
        {
            var img = (Xamarin.Forms.View)sender;
            var grd = (Grid)(Xamarin.Forms.Element)img.Parent;
            await grd.ScaleTo(1.2, 100);
            await grd.ScaleTo(1, 100);
            string ChucNang = ((Xamarin.Forms.Element)grd).ClassId;
        }
        /// <summary>
        /// Asks for confirmation first and does nothing if the user picks Huy. Any exception inside
        /// the block is caught and dropped, so a failure leaves the user on this page.
        /// </summary>
        async void BtnDangXuat_Clicked(object sender, EventArgs e)
        {
            try
            {
                bool var_Confirm = await UserDialogs.Instance.ConfirmAsync(AppResources.BanMuonDangXuat,
                             AppResources.XacNhan, AppResources.DongY, AppResources.Huy);
                if (var_Confirm)
                {
                    // Writes the logout to the SQLite store while var_TenDangNhap still holds the
                    // user name, before the login state is cleared on the next line.
                    PublicFunction.XuLyDangNhapSQLite(PublicValue.var_TenDangNhap, "", "DangXuat");
                    PublicValue.var_MaDangNhap = "";
                    NavigationPage nav = new NavigationPage(new frm_DangNhap(0,""))
                    {
                        BarTextColor = Color.White,
                        BarBackgroundColor = Color.FromHex("#048be7")
                    };
                    // Replacing MainPage throws away the whole current navigation stack, including
                    // this page, so Back cannot return to the menu after logout.
                    Application.Current.MainPage = nav;
                }
            }
            catch { }
        }
        /// <summary>
        /// Runs each time the page becomes visible, including on return from a pushed screen, so
        /// the banner row DongQuangCao is loaded again on every return.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
        /// <summary>
        /// Plays the same grow-and-shrink effect as the other handlers, easing in on the way up and
        /// out on the way down, but it only reads ClassId and opens no screen.
        /// </summary>
        async void TapGestureRecognizerLabel_Tapped(object sender, EventArgs e)
        {
            var lbl = (Label)sender;
            await lbl.ScaleTo(1.2, 100, Easing.CubicIn);
            await lbl.ScaleTo(1, 100, Easing.CubicOut);
            string ChucNang = ((Xamarin.Forms.Element)lbl).ClassId;
        }
        /// <summary>
        /// Waits for the roughly 200 ms animation, then upper-cases ClassId and pushes the matching
        /// screen. For example "thuoc" becomes "THUOC" and opens frm_HangHoa. An id that matches no
        /// case opens nothing, and a null ClassId throws at ToUpper.
        /// </summary>
        async void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            var lbl = (Label)sender;
            await lbl.ScaleTo(1.2, 100, Easing.CubicIn);
            await lbl.ScaleTo(1, 100, Easing.CubicOut);
            string ChucNang = ((Xamarin.Forms.Element)lbl).ClassId.ToUpper();
            switch (ChucNang)
            {
                // DANGKY, HUONGDAN and QUENMATKHAU use this page's own Navigation, while the menu
                // screens below push through Application.Current.MainPage.Navigation.
                case "DANGKY":
                    await Navigation.PushAsync(new frm_ThongTinDonVi(0, ""));
                    break;
                case "HUONGDAN":
                    // Picks the user guide from the app language, compared in upper case so "ja"
                    // matches "JA". VI, JA and CN each have their own document, and any other
                    // value falls back to the English guide.
                    if(PublicValue.var_NgonNgu.ToUpper() == "VI")
                        await Launcher.OpenAsync("https://docs.example/eClinic/huongdan.pdf");
                    else if (PublicValue.var_NgonNgu.ToUpper() == "JA")
                        await Launcher.OpenAsync("https://docs.example/eClinic/huongdan_ja.pdf");
                    else if (PublicValue.var_NgonNgu.ToUpper() == "CN")
                        await Launcher.OpenAsync("https://docs.example/eClinic/huongdan_cn.pdf");
                    else
                        await Launcher.OpenAsync("https://docs.example/eClinic/huongdan_en.pdf");
                    break;
                case "QUENMATKHAU":
                    await Navigation.PushAsync(new frm_QuenMatKhau());
                    break;
                case "THUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_HangHoa());
                    break;
                case "CHANDOAN":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChanDoan());
                    break;
                case "DICHVU":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_DichVu());
                    break;
                case "NHANVIEN":
                    // Several screens take the number 0 as their constructor argument. Keep the
                    // same value in the image switch below so both entry points open a screen the
                    // same way.
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_NhanVien(0));
                    break;
                case "KHACHHANG":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_KhachHang(0));
                    break;
                case "CHIDINHCANLAMSANG":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChiDinhCanLamSang(0));
                    break;
                case "RATOATHUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_RaToaThuoc(0));
                    break;
                case "QUANLYCHIDINH":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_QuanLyChiDinh());
                    break;
                case "QUANLYTOATHUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_QuanLyToaThuoc());
                    break;
                case "THUCHI":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ThuChi(0));
                    break;
                case "QUANLYTHUCHI":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_QuanLyThuChi());
                    break;
                case "CHIDANDUNGTHUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChiDan());
                    break;
                case "BAOCAOSUDUNGTHUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BaoCaoSuDungThuoc());
                    break;
                case "BAOCAOBENH":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BaoCaoLoaiBenh());
                    break;
                case "BAOCAOCHIDINH":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BaoCaoChiDinh());
                    break;
                case "BAOCAOTHUCHI":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BaoCaoThuChi());
                    break;
                case "BIEUDO":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BieuDo());
                    break;
                case "TOATHUOCMAU":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ToaThuocMau(0));
                    break;
            }
        }
        /// <summary>
        /// ClassId is read before the animation starts, and the image grows to 1.5 times its size,
        /// larger than the labels' 1.2. This switch has no DANGKY, HUONGDAN or QUENMATKHAU case, so
        /// those actions can only be reached by tapping their labels.
        /// </summary>
        async void CachedImage_Clicked(object sender, EventArgs e)
        {
            var img = (CachedImage)sender;
            string ChucNang = ((Xamarin.Forms.Element)img).ClassId;
            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1, 100, Easing.CubicOut);
            // These cases repeat the label routing for the same ids. Keep both switches in step
            // when a screen is added or renamed.
            switch (ChucNang.ToUpper())
            {
                // Upper-casing the id lets ClassId values in any letter case match these cases,
                // the same way the label handler does.
                case "THUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_HangHoa());
                    break;
                case "DICHVU":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_DichVu());
                    break;
                case "CHANDOAN":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChanDoan());
                    break;
                case "NHANVIEN":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_NhanVien(0));
                    break;
                case "KHACHHANG":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_KhachHang(0));
                    break;
                case "CHIDINHCANLAMSANG":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChiDinhCanLamSang(0));
                    break;
                case "RATOATHUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_RaToaThuoc(0));
                    break;
                case "QUANLYCHIDINH":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_QuanLyChiDinh());
                    break;
                case "QUANLYTOATHUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_QuanLyToaThuoc());
                    break;
                case "THUCHI":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ThuChi(0));
                    break;
                case "QUANLYTHUCHI":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_QuanLyThuChi());
                    break;
                case "CHIDANDUNGTHUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChiDan());
                    break;
                case "BAOCAOSUDUNGTHUOC":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BaoCaoSuDungThuoc());
                    break;
                case "BAOCAOBENH":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BaoCaoLoaiBenh());
                    break;
                case "BAOCAOCHIDINH":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BaoCaoChiDinh());
                    break;
                case "BAOCAOTHUCHI":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BaoCaoThuChi());
                    break;
                case "BIEUDO":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_BieuDo());
                    break;
                // An id with no case here falls through the switch without opening a screen, so an
                // image whose ClassId has no case here does nothing beyond its animation.
                case "TOATHUOCMAU":
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ToaThuocMau(0));
                    break;
            }
        }
    }
}
