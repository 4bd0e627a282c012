/*
 * Shows a searchable grid of goods records, loaded by a stored procedure into lstSource and
 * filtered in memory as the user types in the search bar. Tapping a row stores its MaHH, which the
 * edit toolbar button needs before it opens frm_ThemHangHoa in mode 1; the add button opens the
 * same page in mode 0. The static var_ReLoad flag lets other code ask for a reload, which happens
 * the next time this page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Acr.UserDialogs;
using eClinic.Droid;
using Newtonsoft.Json;
namespace eClinic
{
    public partial class frm_HangHoa : ContentPage
    {
        /// <summary>
        /// Full unfiltered list from the last load; every search filters this list, so clearing the
        /// search brings back all rows.
        /// </summary>
        List<HangHoa_Model> lstSource;
        static int var_DongHienTai;
        /// <summary>
        /// Public and static, so any code can set it; OnAppearing reloads once when it is true and
        /// then clears it.
        /// </summary>
        public static bool var_ReLoad;
        /// <summary>
        /// Stays empty until a row is tapped, and the edit button refuses to open while it is
        /// empty.
        /// </summary>
        string var_MaHH = "";
        public frm_HangHoa()
        {
            InitializeComponent();
            CreateStyle();
            //Title
            Title = AppResources.ThuocVaVatTu;
            //SearchBar
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;
            // ---- Toolbar
            ToolbarItem _ChinhSua = new ToolbarItem();
            _ChinhSua.Text = "Chỉnh sửa";
            _ChinhSua.IconImageSource = "ChinhSua_48x.png";
            ToolbarItems.Add(_ChinhSua);
            _ChinhSua.Clicked += BtnChinh_Clicked;

            ToolbarItem _ThemMoi = new ToolbarItem();
            _ThemMoi.Text = "Thêm mới";
            _ThemMoi.IconImageSource = "ThemMoi_48x.png";
            ToolbarItems.Add(_ThemMoi);
            _ThemMoi.Clicked += BtnThem_Clicked;
            // Loading here, before the search handler is attached, fills lstSource before any
            // filtering runs against it.
            LayDuLieu();
            sbrTimKiem.TextChanged += (sender, e) =>
            {
                // Null text becomes an empty string, and everything is uppercased so the match
                // ignores case; typing "para" searches for "PARA".
                string var_strTimKiem = (sbrTimKiem.Text == null?"":sbrTimKiem.Text).ToString().ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    grdView.ItemsSource = lstSource;
                }
                else
                {
                    // Null fields count as empty strings, so records with a missing code, name or
                    // active ingredient can still match on their other fields.
                    grdView.ItemsSource = lstSource.Where(x => (x.MaHH ?? "").ToUpper().Contains(var_strTimKiem) ||
                    (x.TenHH ?? "").ToUpper().Contains(var_strTimKiem) || (x.HoatChat ?? "").ToUpper().Contains(var_strTimKiem));
                }
            };
            grdView.Tap += GrdView_Tap;
        }

        void BtnThem_Clicked(object sender, EventArgs e)
        {
            // Mode 0 with an empty code, the combination used for a new record.
            Navigation.PushAsync(new frm_ThemHangHoa(0, ""));
        }
        //-------------------------
        void BtnChinh_Clicked(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(var_MaHH) == "")
            {
                UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
                return;
            }
            // Mode 1 passes the code of the last tapped row.
            Navigation.PushAsync(new frm_ThemHangHoa(1,var_MaHH));
        }
        //-------------------------
        private void GrdView_Tap(object sender, DevExpress.XamarinForms.DataGrid.DataGridGestureEventArgs e)
        {
            // The row handle belongs to the grid's current view, so after a search it refers to
            // the filtered rows, and the code is read from that same view.
            var_DongHienTai = e.RowHandle;
            var_MaHH = (string)grdView.GetCellValue(var_DongHienTai, "MaHH");
        }
        //-------------------
        private void LayDuLieu()
        {
            // Both values pass through SqlText, which doubles single quotes, so a unit code of
            // ab'c is sent as 'ab''c' and stays one string literal.
            string strSql = "EXECUTE GetHangHoa @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            string result = ExecuteDB.SelectSQLServer(strSql, null).ToString();
            // The query result is expected to be a JSON array whose objects map onto
            // HangHoa_Model.
            lstSource = JsonConvert.DeserializeObject<List<HangHoa_Model>>(result);
            grdView.ItemsSource = lstSource;
        }
        //-------------------
        static string SqlText(object giaTri)
        {
            // Null becomes an empty string; otherwise the value's text is returned with each '
            // replaced by ''.
            return giaTri == null ? "" : giaTri.ToString().Replace("'", "''");
        }
        //--------------------------
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (var_ReLoad)
            {
                // Clearing the source first makes the grid drop its old rows before the new list
                // is bound.
                grdView.ItemsSource = null;
                LayDuLieu();
                // Resetting the flag stops later appearances from reloading until it is set again.
                var_ReLoad = false;
            }
            //Google
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
        /// <summary>
        /// Builds three label styles with identical font size, colour and alignment, differing only
        /// in their text from AppResources. The font size is var_FontSizeUnit times 18 rounded to
        /// an int, so a unit of 1.5 gives 27. Each style goes into the page resources under a fixed
        /// key, and ResourceDictionary.Add throws on a duplicate key, so this can run only once per
        /// page instance.
        /// </summary>
        void CreateStyle()
        {
            //colTenHH
            Style _colTenHH = new Style(typeof(Label));
            _colTenHH.Setters.Add(new Setter
            {
                Property = Label.FontSizeProperty,
                Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)
            });
            _colTenHH.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Color.Black
            });
            _colTenHH.Setters.Add(new Setter
            {
                Property = Label.VerticalTextAlignmentProperty,
                Value = TextAlignment.Center
            });
            _colTenHH.Setters.Add(new Setter
            {
                Property = Label.TextProperty,
                Value = AppResources.ThongTin
            });
            this.Resources.Add("colTenHH", _colTenHH);
            //colHoatChat
            Style _colHoatChat = new Style(typeof(Label));
            _colHoatChat.Setters.Add(new Setter
            {
                Property = Label.FontSizeProperty,
                Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)
            });
            _colHoatChat.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Color.Black
            });
            _colHoatChat.Setters.Add(new Setter
            {
                Property = Label.VerticalTextAlignmentProperty,
                Value = TextAlignment.Center
            });
            _colHoatChat.Setters.Add(new Setter
            {
                Property = Label.TextProperty,
                Value = AppResources.HoatChat
            });
            this.Resources.Add("colHoatChat", _colHoatChat);
            //colCongDung
            Style _colCongDung = new Style(typeof(Label));
            _colCongDung.Setters.Add(new Setter
            {
                Property = Label.FontSizeProperty,
                Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)
            });
            _colCongDung.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Color.Black
            });
            _colCongDung.Setters.Add(new Setter
            {
                Property = Label.VerticalTextAlignmentProperty,
                Value = TextAlignment.Center
            });
            _colCongDung.Setters.Add(new Setter
            {
                Property = Label.TextProperty,
                Value = AppResources.CongDung
            });
            this.Resources.Add("colCongDung", _colCongDung);
        }

    }
}
