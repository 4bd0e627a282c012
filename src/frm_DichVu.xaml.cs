/*
 * Lists the services of the current unit in a grid, in the current language. LayDuLieu runs a
 * stored procedure, deserializes the JSON reply into lstSource, then LocDuLieu narrows it by the
 * chosen service group into lstSource_Filter for display. The search box instead filters lstSource
 * by code, name or note, ignoring case. A grid tap stores the row's service code, which the edit
 * button needs before it opens frm_ThemDichVu. OnAppearing reloads everything only when the static
 * var_ReLoad flag is set, then clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using eClinic.Droid;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_DichVu : ContentPage
    {
        /// <summary>
        /// Every service returned by the last load; both group filtering and searching start from
        /// it.
        /// </summary>
        List<DichVu_Model> lstSource;
        /// <summary>
        /// Code of the last tapped row; it stays empty until a tap, which blocks editing.
        /// </summary>
        string var_MaDichVu = "";
        /// <summary>
        /// Selected group code; an empty string means no group filter.
        /// </summary>
        string var_MaNhomDichVu = "";
        List<DichVu_Model> lstSource_Filter;
        /// <summary>
        /// Static, so the last tapped row handle is shared by every instance of this page.
        /// </summary>
        static int var_DongHienTai;
        /// <summary>
        /// When true, the next OnAppearing fetches the list again.
        /// </summary>
        public static bool var_ReLoad;

        public frm_DichVu()
        {
            InitializeComponent();
            CreateStyle();

            Title = AppResources.DichVu;
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;

            ToolbarItem itemChinhSua = new ToolbarItem
            {
                Text = "Chỉnh sửa",
                IconImageSource = "ChinhSua_48x.png"
            };
            ToolbarItems.Add(itemChinhSua);
            itemChinhSua.Clicked += BtnChinh_Clicked;

            ToolbarItem itemThemMoi = new ToolbarItem
            {
                Text = "Thêm mới",
                IconImageSource = "ThemMoi_48x.png"
            };
            ToolbarItems.Add(itemThemMoi);
            itemThemMoi.Clicked += BtnThem_Clicked;

            List<Lookup_Model> var_lstNhomDichVu = PublicFunction.GetListNhomDichVu();
            cboNhomDichVu.ItemsSource = var_lstNhomDichVu;
            cboNhomDichVu.SelectionChanged += CboNhomDichVu_SelectionChanged;
            // An empty selection means all groups, so the first LocDuLieu call shows every row.
            cboNhomDichVu.SelectedValue = "";

            LayDuLieu();
            //Tìm Kiếm
            sbrTimKiem.TextChanged += (sender, e) => {
                // A null text counts as empty, and upper-casing both sides makes the match ignore
                // case: typing "xn" matches a code "XN01".
                string var_strTimKiem = (sbrTimKiem.Text ?? "").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                    grdView.ItemsSource = lstSource;
                else
                    grdView.ItemsSource = lstSource.Where(x =>
                            x.MaDichVu.ToUpper().Contains(var_strTimKiem)
                            || x.TenDichVu.ToUpper().Contains(var_strTimKiem)
                            || (x.GhiChu ?? "").ToUpper().Contains(var_strTimKiem)
                        );
            };
            grdView.Tap += GrdView_Tap;
        }

        private void CboNhomDichVu_SelectionChanged(object sender, EventArgs e)
        {
            // Store the group code, then refilter the rows already loaded without querying again.
            var_MaNhomDichVu = cboNhomDichVu.SelectedValue.ToString();
            LocDuLieu();
        }

        void BtnThem_Clicked(object sender, EventArgs e)
        {
            // Opens the form with 0 and no code; the edit button passes 1 with the tapped code.
            Navigation.PushAsync(new frm_ThemDichVu(0, ""));
        }

        void BtnChinh_Clicked(object sender, EventArgs e)
        {
            // Without a tapped row the user gets an alert and the page stays put.
            if (PublicFunction.CheckNullValue(var_MaDichVu) == "")
            {
                UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
                return;
            }
            Navigation.PushAsync(new frm_ThemDichVu(1, var_MaDichVu));
        }

        private void GrdView_Tap(object sender, DataGridGestureEventArgs e)
        {
            var_DongHienTai = e.RowHandle;
            // Reads the MaDichVu column of the tapped row by its field name.
            var_MaDichVu = (System.String)grdView.GetCellValue(var_DongHienTai, "MaDichVu");
        }

        override protected void OnAppearing()
        {
            base.OnAppearing();
            if (var_ReLoad)
            {
                // The grid source is cleared before the new list is loaded.
                grdView.ItemsSource = null;
                LayDuLieu();
                // Resetting the flag stops later returns to this page from fetching again.
                var_ReLoad = false;
            }
            // Loads the ad into DongQuangCao each time the page appears.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        /// <summary>
        /// Builds the EXECUTE text with single quotes doubled in the unit code and language, so
        /// O'Hara becomes O''Hara; a null value becomes an empty string through the + ""
        /// concatenation.
        /// </summary>
        void LayDuLieu()
        {
            //Load từ CSDL
            string strSQL = "EXECUTE GetDichVu @DieuKien=0, @MaDV='" + (PublicValue.var_MaDonVi + "").Replace("'", "''") + "',  @NgonNgu='" + (PublicValue.var_NgonNgu + "").Replace("'", "''") + "'";
            string results = ExecuteDB.SelectSQLServer(strSQL, null).ToString();

            lstSource = JsonConvert.DeserializeObject<List<DichVu_Model>>(results);
            grdView.ItemsSource = lstSource;

            // Reapplies the current group filter so a reload keeps the chosen group.
            LocDuLieu();
        }

        private void LocDuLieu()
        {
            try
            {
                // With no group chosen, lstSource_Filter points to the same list as lstSource.
                if (var_MaNhomDichVu == "")
                    lstSource_Filter = lstSource;
                else
                    lstSource_Filter = lstSource.Where(x => x.MaNhomDichVu == cboNhomDichVu.SelectedValue.ToString()).ToList();

                grdView.ItemsSource = lstSource_Filter;
                // Any exception during filtering is discarded, leaving the grid with its last
                // source.
                grdView.Focus();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Adds four Label styles under the keys colTenDichVu, colGhiChu, colChiPhi and
        /// colTenNhomDichVu. Each has black, vertically centred text, a localized caption and a
        /// font size of 18 times var_FontSizeUnit. Convert.ToInt32 rounds halves to even, so a unit
        /// of 1.25 gives 22.5 and then 22.
        /// </summary>
        void CreateStyle()
        {
            Style styleTenDichVu = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter {Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter {Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.TextProperty, Value = AppResources.TenDichVu}
                }
            };
            Resources.Add("colTenDichVu", styleTenDichVu);

            Style styleGhiChu = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter {Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter {Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.TextProperty, Value = AppResources.GhiChu}
                }
            };
            Resources.Add("colGhiChu", styleGhiChu);

            Style styleChiPhi = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter {Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter {Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.TextProperty, Value = AppResources.ChiPhi}
                }
            };
            Resources.Add("colChiPhi", styleChiPhi);

            Style styleTenNhomDichVu = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter {Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter {Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.TextProperty, Value = AppResources.NhomDichVu}
                }
            };
            Resources.Add("colTenNhomDichVu", styleTenNhomDichVu);
        }
    }
}
