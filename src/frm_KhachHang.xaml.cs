/*
 * Shows the unit's customers in a searchable list and, depending on the constructor's mode, either
 * manages them or hands the tapped one back to a calling page. The constructor builds styles, adds
 * add and edit buttons only in mode 0, loads the rows and then hooks a live filter over the loaded
 * list. A tap stores the customer's code, name and birth date in static fields; in modes 1 to 3 it
 * also copies them into another page's static fields and pops back. OnAppearing reloads the data
 * when the static var_ReLoad flag is set.
 */
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Editors;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using eClinic.Droid;
using Acr.UserDialogs;

namespace eClinic
{
    public partial class frm_KhachHang : ContentPage
    {
        static int var_DongHienTai = 0;
        int var_DieuKien = 0;
        /// <summary>
        /// Static, so the last tapped customer is shared with every instance of this page and
        /// outlives it; the edit button reads it as the current selection.
        /// </summary>
        public static string var_MaKH = "";
        public static string var_TenKH = "";
        public static DateTime var_NgaySinh = DateTime.Now;

        /// <summary>
        /// Full unfiltered result of the last load; search always filters this list, never the
        /// filtered view.
        /// </summary>
        List<KhachHang_Model> lstSource;

        /// <summary>
        /// When set to true, the next OnAppearing reloads from the database and clears it back to
        /// false.
        /// </summary>
        public static bool var_ReLoad = false;

        public TextEdit edtGiaTri;

        public frm_KhachHang(int pDieuKien = 0)
        {
            InitializeComponent();

            CreateStyle();

            Title = AppResources.KhachHang;
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;
            // Kept per instance, so a listing and a picker open at once each keep their own mode.
            var_DieuKien = pDieuKien;
            if (var_DieuKien == 0)
            {
                ToolbarItem var_BtnChinh = new ToolbarItem
                {
                    Text = "Chỉnh sửa",
                    IconImageSource = "ChinhSua_48x.png"
                };
                this.ToolbarItems.Add(var_BtnChinh);
                var_BtnChinh.Clicked += BtnChinh_Clicked;

                ToolbarItem var_BtnThem = new ToolbarItem
                {
                    Text = "Thêm mới",
                    IconImageSource = "ThemMoi_48x.png"
                };
                this.ToolbarItems.Add(var_BtnThem);
                var_BtnThem.Clicked += BtnThem_Clicked;
            }

            clView.Tap += ClView_Tap;

            LayDuLieu();

            sbrTimKiem.TextChanged += (sender, e) =>
            {
                // Upper-casing both sides makes the match case-insensitive, e.g. typing "an"
                // matches a name "Lan"; null fields count as empty.
                string var_strTimKiem = (sbrTimKiem.Text ?? "").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    // Blank or whitespace-only text restores the whole list.
                    clView.ItemsSource = lstSource;
                    return;
                }

                clView.ItemsSource = lstSource.Where(x =>
                (x.MaKH ?? "").ToUpper().Contains(var_strTimKiem)
                || (x.TenKH ?? "").ToUpper().Contains(var_strTimKiem)
                || (x.DiaChi ?? "").ToUpper().Contains(var_strTimKiem)
                || (x.SoDienThoai ?? "").ToUpper().Contains(var_strTimKiem));
            };
        }

        /// <summary>
        /// A null item makes the member access throw, which lands in the catch and clears only
        /// var_MaKH, leaving the other static fields as they were.
        /// </summary>
        private void ClView_Tap(object sender, CollectionViewGestureEventArgs e)
        {
            try
            {
                KhachHang_Model var_KhachHang_Model = (KhachHang_Model)e.Item;
                var_MaKH = var_KhachHang_Model.MaKH;
                var_TenKH = var_KhachHang_Model.TenKH;
                var_NgaySinh = var_KhachHang_Model.NgaySinh;
                //Nhận Chỉ định
                if (var_DieuKien == 1)
                {
                    // Mode 1 returns only code and name, while mode 2 below also passes the birth
                    // date; in mode 0 the tap just records the selection for the edit button.
                    frm_ChiDinhCanLamSang.var_MaKH = var_MaKH;
                    frm_ChiDinhCanLamSang.var_TenKH = var_TenKH;

                    Navigation.PopAsync();
                }
                //Nhận ra toa thuốc
                else if (var_DieuKien == 2)
                {
                    frm_RaToaThuoc.var_MaKH = var_MaKH;
                    frm_RaToaThuoc.var_TenKH = var_TenKH;
                    frm_RaToaThuoc.var_NgaySinh = var_NgaySinh;
                    Navigation.PopAsync();
                }
                //Nhận khách hàng thu chi
                else if (var_DieuKien == 3)
                {
                    frm_ThuChi.var_MaKH = var_MaKH;
                    frm_ThuChi.var_TenKH = var_TenKH;
                    Navigation.PopAsync();
                }
            }
            catch
            {
                var_MaKH = "";
            }
            
        }

        private void BtnThem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new frm_ThemKhachHang(pDieuKien: 0));
        }

        private void BtnChinh_Clicked(object sender, EventArgs e)
        {
            // With no tapped customer the edit page is not opened; because the field is static, a
            // code chosen on an earlier instance of this page also passes.
            if (PublicFunction.CheckNullValue(var_MaKH) == "")
            {
                UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
                return;
            }
            Navigation.PushAsync(new frm_ThemKhachHang(pDieuKien: 1, pMaKH:var_MaKH));
        }

        static string SqlText(object value)
        {
            // Doubles single quotes so the value can sit inside a quoted T-SQL literal, e.g.
            // O'Brien becomes O''Brien; a null value yields an empty string.
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }

        void LayDuLieu()
        {
            // DieuKien=0 is passed together with the unit code and language taken from global
            // settings.
            string var_strSQL = "EXECUTE GetKhachHang @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";

            string var_resultSQL = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            lstSource = JsonConvert.DeserializeObject<List<KhachHang_Model>>(var_resultSQL);

            // Turns the stored file name into a local path, e.g. folder "/img" and name "kh01.jpg"
            // give "/img/kh01.jpg"; rows below may replace it with a bundled icon.
            lstSource = lstSource.Select(x => { x.HinhDaiDienLocal = PublicValue.var_PathImageKhachHang + "/" + x.HinhDaiDienLocal; return x; }).ToList();

            for (int i = 0; i < lstSource.Count; i++)
            {
                // Locked customers show the lock icon even when they have their own picture.
                if (lstSource[i].Khoa)
                {
                    lstSource[i].HinhDaiDienLocal = "Khoa_64x.png";
                }
                else if (PublicFunction.CheckNullValue(lstSource[i].HinhDaiDien) != "")
                {
                    PublicFunction.CheckImgCanDownload(lstSource[i].HinhDaiDienLocal, lstSource[i].HinhDaiDien);
                }
                else
                {
                    lstSource[i].HinhDaiDienLocal = "NoImage_NhanVien_64x.png";
                }
                // Drops memory and disk cache entries for this path so a newly downloaded or
                // replaced file is shown instead of a stale cached one.
                CachedImage.InvalidateCache(lstSource[i].HinhDaiDienLocal, CacheType.All, true);
            }

            clView.ItemsSource = lstSource;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (var_ReLoad)
            {
                // Clearing the source first makes the view drop its old items before the new list
                // is assigned.
                clView.ItemsSource = null;
                LayDuLieu();
                var_ReLoad = false;
            }

            // Runs on every appearance, not only on reload, so the ad row is refreshed each time
            // the page is shown.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        void CreateStyle()
        {
            // Font size scales an 18 base by the global unit, e.g. a unit of 1.5 gives 27; the
            // Text setter supplies the localized header.
            Style var_colThongTinNhanVien = new Style(typeof(Label))
            {
                Setters = {
                    new Setter {Property = Label.FontSizeProperty,Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value =  TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.ThongTinNhanVien }
                }
            };
            // ResourceDictionary.Add throws on a duplicate key, so this method must run only once
            // per page instance, as the constructor does.
            this.Resources.Add("colThongTinNhanVien", var_colThongTinNhanVien);

            Style var_colChucVu = new Style(typeof(Label))
            {
                Setters = {
                    new Setter {Property = Label.FontSizeProperty,Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value =  TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.ChucVu }
                }
            };
            this.Resources.Add("colChucVu", var_colChucVu);

            Style var_colHinhAnh = new Style(typeof(Label))
            {
                Setters = {
                    new Setter {Property = Label.FontSizeProperty,Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value =  TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.Hinh }
                }
            };
            this.Resources.Add("colHinhAnh", var_colHinhAnh);
        }
    }
}
