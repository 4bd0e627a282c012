/*
 * Shows diagnosis records from a SQL Server stored procedure in a DevExpress data grid, filtered
 * by disease group through a combo box and by free text through a search bar. LayDuLieu loads the
 * full list into lstSource, and LocDuLieu narrows it by group into lstSource_Filter. The search
 * text filters lstSource_Filter again for display without changing either list. Tapping a row
 * records its code for the edit toolbar button, and the add and edit buttons both open
 * frm_ThemChanDoan. The page reloads its data on reappearing when the public static var_ReLoad
 * flag is true.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.DataGrid;
using eClinic.Droid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace eClinic
{
	public partial class frm_ChanDoan : ContentPage
    {
        /// <summary>
        /// Full list as deserialized from the database, before any filtering.
        /// </summary>
        List<ChanDoan_Model> lstSource;
        /// <summary>
        /// Group-filtered subset that the search bar filters further for display; search never
        /// overwrites it.
        /// </summary>
        List<ChanDoan_Model> lstSource_Filter;

        /// <summary>
        /// Static, so the last tapped row handle is shared by every instance of this page.
        /// </summary>
        static int var_DongHienTai = 0;
        public static bool var_ReLoad = false;
        /// <summary>
        /// Code of the last tapped row; while empty, the edit button falls back to the first grid
        /// row.
        /// </summary>
        string var_MaChanDoan = "";
        /// <summary>
        /// Empty string means no group filter.
        /// </summary>
        string var_MaNhomBenh = "";

        public frm_ChanDoan()
		{
			InitializeComponent();
            CreateStyle();

            Title = AppResources.ChanDoan;
            

            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;

            // Tạo các toolbaritem
            ToolbarItem tbrChinh = new ToolbarItem
            {
                Text = "Chỉnh sửa",
                IconImageSource = "ChinhSua_48x.png"
            };
            ToolbarItems.Add(tbrChinh);
            tbrChinh.Clicked += BtnChinh_Clicked;


            ToolbarItem tbrThem = new ToolbarItem()
            {
                Text = "Thêm mới",
                IconImageSource = "ThemMoi_48x.png"
            };
            ToolbarItems.Add(tbrThem);
            tbrThem.Clicked += BtnThem_Clicked;

            List<Lookup_Model> var_lstNhomBenh = PublicFunction.GetListNhomBenh();
            cboNhomBenh.ItemsSource = var_lstNhomBenh;            

            cboNhomBenh.SelectionChanged += CboNhomBenh_SelectionChanged;
            
            cboNhomBenh.SelectedValue = "";
            // Loading also runs LocDuLieu, so the first display already respects the current group
            // value.
            LayDuLieu();

            sbrTimKiem.TextChanged += ((sender, e) =>
            {
                // Both sides are upper-cased for case-insensitive matching, and null text counts
                // as empty.
                string var_strTimKiem = (sbrTimKiem.Text == null ? "" : sbrTimKiem.Text).ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    // Blank or whitespace-only search shows the whole group-filtered list.
                    grdView.ItemsSource = lstSource_Filter;
                }
                else
                {
                    // Substring match on code, name, note or group code, with null fields treated
                    // as empty; typing "a10" becomes "A10" and matches code "A100".
                    grdView.ItemsSource = lstSource_Filter.Where(x => (x.MaChanDoan ?? "").ToUpper().Contains(var_strTimKiem) || (x.TenChanDoan ?? "").ToUpper().Contains(var_strTimKiem) || (x.GhiChu ?? "").ToUpper().Contains(var_strTimKiem) || (x.GhiChu ?? "").ToUpper().Contains(var_strTimKiem) || (x.MaNhomBenh ?? "").ToUpper().Contains(var_strTimKiem));
                }

            });

            //Sự kiện
            grdView.Tap += GrdView_Tap;
        }

        private void CboNhomBenh_SelectionChanged(object sender, EventArgs e)
        {
            // The selected value becomes the group filter; an empty value clears it.
            var_MaNhomBenh = cboNhomBenh.SelectedValue.ToString();
            LocDuLieu();
        }

        private void BtnThem_Clicked(object sender, EventArgs e)
        {
            // Opens the entry page with 0 and an empty code, whereas the edit button passes 1 and
            // a code.
            Navigation.PushAsync(new frm_ThemChanDoan(0, ""));
        }
        private void BtnChinh_Clicked(object sender, EventArgs e)
        {
            // No row tapped yet: use the first row if the filtered list has any, otherwise alert
            // and stay on this page.
            if (PublicFunction.CheckNullValue(var_MaChanDoan) == "")
            {
                if (lstSource_Filter.Count > 0)
                {
                    var_DongHienTai = 0;
                    // Row handle 0 reads the first row the grid currently shows, which may be
                    // narrowed by the search text.
                    var_MaChanDoan = (string)grdView.GetCellValue(var_DongHienTai, "MaChanDoan");
                }
                else
                {
                    UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
                    return;
                }                
            }
            Navigation.PushAsync(new frm_ThemChanDoan(1, var_MaChanDoan));
        }
        private void GrdView_Tap(object sender, DataGridGestureEventArgs e)
        {
            // Keeps the tapped row and its code so a later edit click targets that record.
            var_DongHienTai = e.RowHandle;
            var_MaChanDoan = (string)grdView.GetCellValue(var_DongHienTai, "MaChanDoan");
        }

        private void LayDuLieu()
        {
            // Single quotes in the unit code and language are doubled before being placed in the
            // EXECUTE text, so "A'B" becomes "A''B"; appending "" turns null into an empty string.
            string var_SQL = "EXECUTE GetChanDoan @DieuKien=0, @MaDV='" + (PublicValue.var_MaDonVi + "").Replace("'", "''") + "',  @NgonNgu='" + (PublicValue.var_NgonNgu + "").Replace("'", "''") + "'";

            // The query result's string form is JSON, deserialized into the model list.
            string var_strJSon = ExecuteDB.SelectSQLServer(var_SQL).ToString();

            lstSource = JsonConvert.DeserializeObject<List<ChanDoan_Model>>(var_strJSon);
            // LocDuLieu replaces this source right after with the group-filtered list.
            grdView.ItemsSource = lstSource;

            LocDuLieu();
        }

        private void LocDuLieu()
        {
            // Any exception, such as Where on a null lstSource, is swallowed, and the grid keeps
            // its previous source.
            try
            {
                if (var_MaNhomBenh == "")
                {
                    // With no group chosen, the filter list is the same instance as lstSource.
                    lstSource_Filter = lstSource;
                } 
                else
                {
                    // Exact, case-sensitive comparison of group codes.
                    lstSource_Filter = lstSource.Where(x => x.MaNhomBenh == var_MaNhomBenh).ToList();
                }

                grdView.ItemsSource = lstSource_Filter;
            }
            catch (Exception)
            {

            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reload only when the flag is set, then clear it so the next appearance does not
            // query again.
            if (var_ReLoad == true)
            {
                // The grid is emptied before the new data is fetched.
                grdView.ItemsSource = null;
                LayDuLieu();
                var_ReLoad = false;
            }
            // Runs on every appearance, whether or not data was reloaded.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        private void CreateStyle()
        {
            // Label style for a column: font size 18 scaled by var_FontSizeUnit and rounded by
            // Convert.ToInt32, which rounds halves to even, so a unit of 1.25 gives 22.5, which
            // becomes 22.
            Style styleTenChanDoan = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(18 * PublicValue.var_FontSizeUnit)
                    },
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    },
                    new Setter
                    {
                        Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter
                    {
                        Property = Label.TextProperty,
                        Value = AppResources.TenChanDoan
                    }
                }
            };
            // Registered in the page resources under this key so it can be looked up by name.
            Resources.Add("colTenChanDoan", styleTenChanDoan);

            // Same settings as the diagnosis-name style, with the disease-group name text.
            Style styleTenNhomBenh = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(18 * PublicValue.var_FontSizeUnit)
                    },
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    },
                    new Setter
                    {
                        Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter
                    {
                        Property = Label.TextProperty,
                        Value = AppResources.TenNhomBenh
                    }
                }
            };
            Resources.Add("colTenNhomBenh", styleTenNhomBenh);

            // Same settings again, with the treatment-regimen text.
            Style stylePhatDoDieuTri = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(18 * PublicValue.var_FontSizeUnit)
                    },
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    },
                    new Setter
                    {
                        Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter
                    {
                        Property = Label.TextProperty,
                        Value = AppResources.PhatDoDieuTri
                    }
                }
            };
            Resources.Add("colPhatDoDieuTri", stylePhatDoDieuTri);
        }
    }
}
