/*
 * Shows a searchable list of staff loaded from a stored procedure, and either lets the user add or
 * edit staff or lets them pick one for a calling page. The constructor builds the label styles,
 * adds toolbar items only in mode 0, loads the data, and wires up the search box and row taps. A
 * tap records the selection. In modes 1 and 2 it also copies the code and name into static fields
 * of frm_ChiDinhCanLamSang or frm_RaToaThuoc and pops back. OnAppearing reloads the list when the
 * static var_ReLoad flag is set, then clears the flag.
 */
using DevExpress.XamarinForms.CollectionView;
using eClinic.Droid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_NhanVien : ContentPage
    {        
        /// <summary>
        /// Full list from the last load; search assigns filtered views to the grid but never
        /// narrows this list itself.
        /// </summary>
        List<NhanVien_Model> lstSource;

        /// <summary>
        /// Selected staff code, empty until a row is tapped; the edit button refuses to open while
        /// it is empty.
        /// </summary>
        string var_MaNV = "";
        string var_TenNV = "";

        static int var_DongHienTai = 0;
        /// <summary>
        /// Page mode, with 0 for manage and 1 or 2 for picking. It is static, so constructing any
        /// new instance overwrites it for every instance.
        /// </summary>
        static int var_DieuKien = 0;
        /// <summary>
        /// Public static flag that other code can set to force OnAppearing to reload once.
        /// </summary>
        public static bool var_ReLoad = false;
        public frm_NhanVien(int pDieuKien=0)
        {
            InitializeComponent();
            CreateStyle();

            this.Title = AppResources.NhanVien;
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;

            var_DieuKien = pDieuKien;

            // Only manage mode gets add and edit buttons; picker modes offer just selection.
            if(var_DieuKien == 0)
            {
                var chinhSua = new ToolbarItem();
                chinhSua.Text = "Chỉnh sửa";
                chinhSua.IconImageSource = "ChinhSua_48x.png";
                ToolbarItems.Add(chinhSua);
                chinhSua.Clicked += BtnChinh_Clicked;

                var themMoi = new ToolbarItem();
                themMoi.Text = "Thêm mới";
                themMoi.IconImageSource = "ThemMoi_48x.png";
                ToolbarItems.Add(themMoi);
                themMoi.Clicked += BtnThem_Clicked;
            }


            // Must run after var_DieuKien is assigned, because LayDuLieu filters by mode.
            LayDuLieu();

            sbrTimKiem.TextChanged += (sender, e) =>
            {
                // Query and fields are both uppercased, so matching ignores case; for example,
                // "an" matches a TenNV of "Tran An". A null box counts as empty.
                string var_strTimKiem = (sbrTimKiem.Text == null ? "" : sbrTimKiem.Text).ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    // An empty or whitespace-only query restores the whole list.
                    clView.ItemsSource = lstSource;
                }
                else
                {
                    // A row matches if any of these five fields contains the query; null fields
                    // are treated as empty strings.
                    clView.ItemsSource = lstSource.Where(x => (x.MaNV ?? "").ToUpper().Contains(var_strTimKiem)
                    || (x.TenNV ?? "").ToUpper().Contains(var_strTimKiem)
                    || (x.DiaChi ?? "").ToUpper().Contains(var_strTimKiem)
                    || (x.SoDienThoai ?? "").ToUpper().Contains(var_strTimKiem)
                    || (x.MaChucVu ?? "").ToUpper().Contains(var_strTimKiem));
                }
            };

            clView.Tap += ClView_Tap;           

        }
        private void BtnThem_Clicked(object sender, EventArgs e)
        {
            // Add passes 0 with an empty code, whereas edit passes 1 with the selected code.
            Navigation.PushAsync(new frm_ThemNhanVien(0, ""));
        }
        private void BtnChinh_Clicked(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(var_MaNV) == "")
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonNhanVien, AppResources.ThongBao, "OK");
                return;
            }
            Navigation.PushAsync(new frm_ThemNhanVien(1, var_MaNV));
        }
        private void ClView_Tap(object sender, DevExpress.XamarinForms.CollectionView.CollectionViewGestureEventArgs e)
        {
            try
            {
                // If the cast or member access throws, the catch below clears the selection.
                var nhanVien = (NhanVien_Model)e.Item;
                this.var_MaNV = nhanVien.MaNV;
                this.var_TenNV = nhanVien.TenNV;

                // Picker modes hand the choice back through the caller's static fields, then close
                // this page.
                if (var_DieuKien == 1)
                {
                    frm_ChiDinhCanLamSang.var_MaNV = var_MaNV;
                    frm_ChiDinhCanLamSang.var_TenNV = var_TenNV;

                    Navigation.PopAsync();
                }
                else if(var_DieuKien == 2)
                {
                    frm_RaToaThuoc.var_MaNV = var_MaNV;
                    frm_RaToaThuoc.var_TenNV = var_TenNV;

                    Navigation.PopAsync();
                }
            }
            catch { var_MaNV = ""; }
        }

        private void LayDuLieu()
        {
            string var_SQL = "EXECUTE GetNhanVien @DieuKien=0, @MaDV='" + PublicValue.var_MaDonVi + "',  @NgonNgu='" + PublicValue.var_NgonNgu + "'";
            string data = ExecuteDB.SelectSQLServer(var_SQL, null).ToString();
            lstSource = JsonConvert.DeserializeObject<List<NhanVien_Model>>(data);

            // Prefixes the local image folder to each stored file name, e.g. folder "/img" and
            // "a.jpg" give "/img/a.jpg".
            lstSource = lstSource.Select(x =>
                { x.HinhDaiDienLocal = PublicValue.var_PathImageNhanVien + "/" +  x.HinhDaiDienLocal; return x;
            }).ToList();

            for (int i=0;i<lstSource.Count;i++)
            {
                // Locked staff show a lock icon. Rows with a server image name have the local path
                // and remote name passed to CheckImgCanDownload. All other rows get a placeholder.
                if (lstSource[i].Khoa)
                {
                    lstSource[i].HinhDaiDienLocal = "Khoa_64x.png";
                }
                else if (PublicFunction.CheckNullValue(lstSource[i].HinhDaiDien) != "")
                {
                    PublicFunction.CheckImgCanDownload(lstSource[i].HinhDaiDienLocal, lstSource[i].HinhDaiDien);
                } else
                {
                    lstSource[i].HinhDaiDienLocal = "NoImage_NhanVien_64x.png";
                }

                // Clears every cache entry for the chosen path so a replaced image is redrawn
                // after a reload.
                FFImageLoading.Forms.CachedImage.InvalidateCache(lstSource[i].HinhDaiDienLocal, FFImageLoading.Cache.CacheType.All, true);
            }

            // Picker modes keep only rows whose MaChucVu is "0" or "2".
            if (var_DieuKien == 1 || var_DieuKien == 2)
            {
                lstSource = lstSource.Where(x => x.MaChucVu == "0" || x.MaChucVu == "2").ToList();
            }
            clView.ItemsSource = lstSource;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (var_ReLoad)
            {
                // Detaching the source first forces the grid to rebind to the new list.
                clView.ItemsSource = null;
                LayDuLieu();
                // Reset so later appearances do not reload again until the flag is set.
                var_ReLoad = false;
            }

            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
       
        void CreateStyle()
        {
            // The three styles differ only in their text. Font size is var_FontSizeUnit times 18,
            // rounded by Convert.ToInt32; for example, a unit of 1.5 gives 27.
            var style = new Style(typeof(Label)) { Setters = {
                    new Setter  { Property = Label.FontSizeProperty, Value=Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter { Property = Label.TextProperty, Value = AppResources.ThongTinNhanVien}
                }
            };

            // ResourceDictionary.Add throws on a duplicate key, so this must run only once per
            // page instance.
            this.Resources.Add("colThongTinNhanVien", style);

            var style1 = new Style(typeof(Label)) { Setters = {
                    new Setter  { Property = Label.FontSizeProperty, Value=Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter { Property = Label.TextProperty, Value = AppResources.ChucVu}
                }
            };

            this.Resources.Add("colChucVu", style1);

            var style2 = new Style(typeof(Label)) { Setters = {
                    new Setter  { Property = Label.FontSizeProperty, Value=Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter { Property = Label.TextProperty, Value = AppResources.Hinh}
                }
            };

            this.Resources.Add("colHinhAnh", style2);
        }
    }
}
