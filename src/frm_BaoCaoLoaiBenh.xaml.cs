/*
 * Shows a per-diagnosis report for a date range and lets the user filter it by diagnosis name. The
 * constructor sets up the toolbar button, the two date pickers and the search box, then loads data
 * once. LayDuLieu builds an EXECUTE string from the dates, unit code and language, runs it, parses
 * the JSON result into lstSource and binds it to clView. The date handlers reload only when the
 * start date is not after the end date. The search box filters lstSource in memory without another
 * query.
 */
using eClinic.Droid;
using FFImageLoading.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class frm_BaoCaoLoaiBenh : ContentPage
    {
        /// <summary>
        /// Holds the row handle last tapped in the grid; because it is static, every instance of
        /// this page shares one value.
        /// </summary>
        private static int var_DongHienTai = 0;
        public static string var_MaKH = "", var_TenKH = "", var_DiaChi = "", var_SoDienThoai = "";
        public frm_BaoCaoLoaiBenh()
        {
            InitializeComponent();
            this.Title = AppResources.BaoCaoTinhHinhBenh;
            CreateStyle();

            //tạo thanh menu ở đây
            ToolbarItem btnLayDuLieu = new ToolbarItem
            {
                Text = "Lấy dữ liệu",
                IconImageSource = "LayDuLieu_48x.png"
                
            };
            ToolbarItems.Add(btnLayDuLieu);
            btnLayDuLieu.Clicked += BtnLayDuLieu_Clicked;

            dtpTuNgay.LabelText = AppResources.TuNgay;
            dtpDenNgay.LabelText = AppResources.DenNgay;
            // Both pickers allow dates from six months before to one month after the moment the
            // page is built.
            dtpTuNgay.MinDate = DateTime.Now.AddMonths(-6);
            dtpTuNgay.MaxDate = DateTime.Now.AddMonths(1);
            // Defaults to the first day of the current month, keeping the current time of day; for
            // example, on the 15th it calls AddDays(-14).
            dtpTuNgay.Date = DateTime.Now.AddDays(-DateTime.Now.Day+1);
            // Handlers are attached after the default dates are set, so those assignments trigger
            // no reload; the single initial load is the LayDuLieu call below.
            dtpTuNgay.DateChanged += DtpTuNgay_DateChanged;

            dtpDenNgay.MinDate = DateTime.Now.AddMonths(-6);
            dtpDenNgay.MaxDate = DateTime.Now.AddMonths(1);
            // 23.9999 hours is about 23:59:59.6. LayDuLieu sends only the date part, followed by
            // its own 23:59:59.
            dtpDenNgay.Date = DateTime.Now.Date.AddHours(23.9999);
            dtpDenNgay.DateChanged += DtpDenNgay_DateChanged;
            LayDuLieu();

            // Matches by comparing upper-cased text, so the filter ignores case, and a null
            // TenChanDoan counts as empty. Empty or whitespace text restores the full list.
            sbrTimKiem.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                string var_strTimKiem = (sbrTimKiem.Text ?? "").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                    clView.ItemsSource = lstSource;
                else
                    clView.ItemsSource = lstSource.Where(x=>(x.TenChanDoan ?? "").ToUpper().Contains(var_strTimKiem));
            };
        }

        private void ClView_Tap(object sender, DevExpress.XamarinForms.CollectionView.CollectionViewGestureEventArgs e)
        {
        }

        /// <summary>
        /// Holds the full result of the last load; the search filter reads from it and LayDuLieu
        /// replaces it.
        /// </summary>
        List<BaoCaoChanDoan_Model> lstSource = null;
        private void DtpDenNgay_DateChanged(object sender, EventArgs e)
        {
            // An end date before the start date marks the error and skips the reload, so the
            // previous list stays on screen. Equal dates pass.
            if (dtpDenNgay.Date < dtpTuNgay.Date)
            {
                dtpDenNgay.ErrorText = AppResources.LoiDenNgay;
                dtpDenNgay.HasError = true;
                return;
            }

            // Both error flags are cleared because an error left on the start picker ends once the
            // order is valid again.
            dtpTuNgay.HasError = false;
            dtpDenNgay.HasError = false;
            LayDuLieu();
        }

        private void DtpTuNgay_DateChanged(object sender, EventArgs e)
        {
            // Mirrors DtpDenNgay_DateChanged, with the error shown on the start picker instead.
            if (dtpTuNgay.Date > dtpDenNgay.Date)
            {
                dtpTuNgay.ErrorText = AppResources.LoiTuNgay;
                dtpTuNgay.HasError = true;
                return;
            }

            dtpTuNgay.HasError = false;
            dtpDenNgay.HasError = false;
            LayDuLieu();
        }

        private void BtnLayDuLieu_Clicked(object sender, EventArgs e)
        {
            LayDuLieu();
        }
        private void LayDuLieu()
        {
            // A cleared date leaves the list as it is.
            if (!dtpTuNgay.Date.HasValue || !dtpDenNgay.Date.HasValue) return;
            // Single quotes are doubled because these values are placed inside quoted literals in
            // the query text.
            var MaDonVi = Convert.ToString(PublicValue.var_MaDonVi)?.Replace("'", "''");
            var NgonNgu = Convert.ToString(PublicValue.var_NgonNgu)?.Replace("'", "''");
            // NgayBD carries only the date, while NgayKT is sent as 23:59:59 of its day so the
            // range reaches the end of the last day.
            var Query = "EXECUTE GetChanDoan " + $"@DieuKien=4, @NgayBD = '{dtpTuNgay.Date.Value.ToString("yyyy-MM-dd")}',  @NgayKT='{dtpDenNgay.Date.Value.ToString("yyyy-MM-dd")} 23:59:59',  @MaDV='{MaDonVi}', @NgonNgu='{ NgonNgu }'";
            // The ToString() text of the result is parsed as a JSON array of BaoCaoChanDoan_Model
            // rows.
            var Data = ExecuteDB.SelectSQLServer(Query, null);

            lstSource = JsonConvert.DeserializeObject<List<BaoCaoChanDoan_Model>>(Data.ToString());
            // Binding the full list shows every row even if search text is still entered, until
            // that text changes again.
            clView.ItemsSource = lstSource;
        }
        

        private void GrdView_Tap(object sender, DevExpress.XamarinForms.DataGrid.DataGridGestureEventArgs e)
        {
            var_DongHienTai = e.RowHandle;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the ad in DongQuangCao is requested again each time the
            // page returns to view.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
        #region Private
        /// <summary>
        /// Registers four Label styles under fixed keys. They share the configured font size, black
        /// text and vertical centring, and differ only in their text. Resources.Add throws on a
        /// duplicate key, so this runs once, from the constructor.
        /// </summary>
        private void CreateStyle()
        {
            var style = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.SoLuotKham },
                }
            };
            this.Resources.Add("colSoLuotKham", style);

            var style1 = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.TuoiLonNhat },
                }
            };
            this.Resources.Add("colTuoiLonNhat", style1);

            var style2 = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.TuoiNhoNhat },
                }
            };
            this.Resources.Add("colTuoiNhoNhat", style2);

            var style3 = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.TuoiTrungBinh },
                }
            };
            this.Resources.Add("colTuoiTrungBinh", style3);
        }
        #endregion
    }
}
