/*
 * Shows the medication usage instructions for the current unit and language in a DevExpress data
 * grid, with a search bar that filters the rows as text is typed. The rows come from the GetChiDan
 * stored procedure as JSON and are kept in lstSource, which is the unfiltered source for both the
 * grid and the filter. Tapping a row stores its code, and the edit toolbar button needs that code
 * before it opens frm_ThemChiDan. When var_ReLoad is true, the list is fetched again the next time
 * the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml.Internals;
using Xamarin.Forms.Internals;
using System.CodeDom.Compiler;
using FFImageLoading.Forms;
using eClinic.Droid;


namespace eClinic
{
	public partial class frm_ChiDan : ContentPage
	{
		public frm_ChiDan ()
		{
			// This must run first, because the controls used below, such as sbrTimKiem and
			// grdView, are created here.
			InitializeComponent();
			// Tạo các style cho layout
            CreateStyle();
            // Tạo tiêu đề cho trang
            Title = AppResources.ChiDanDungThuoc;
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;
            // Tạo button công cụ
            ToolbarItem tsbChinh = new ToolbarItem();
            tsbChinh.Text = "Chỉnh sửa";
            tsbChinh.IconImageSource = "ChinhSua_48x.png";
            ToolbarItems.Add(tsbChinh);
            tsbChinh.Clicked += BtnChinh_Clicked;
            ToolbarItem btnThem = new ToolbarItem();
            btnThem.Text = "Thêm mới";
            btnThem.IconImageSource = "ThemMoi_48x.png";
            ToolbarItems.Add(btnThem);
            btnThem.Clicked += BtnThem_Clicked;
            // Data is loaded before the filter handler is attached, so lstSource is already filled
            // when filtering starts.
            LayDuLieu();
            sbrTimKiem.TextChanged +=
                (sender, e) =>
                {
                    // Null text becomes empty, and both sides are upper-cased so matching ignores
                    // case; for example "para" matches any code or name containing "PARA".
                    string var_strTimKiem = (sbrTimKiem.Text ?? "").ToUpper();
                    if(string.IsNullOrWhiteSpace(var_strTimKiem))
                    {
                        // Blank or whitespace-only text shows the full list again.
                        grdView.ItemsSource = lstSource;
                    }
                    else
                    {
                        // A row matches on its code, name or note, and a null note is treated as
                        // empty.
                        grdView.ItemsSource = lstSource.Where(x => x.MaChiDan.ToUpper().Contains(var_strTimKiem) || x.TenChiDan.ToUpper().Contains(var_strTimKiem) || (x.GhiChu ?? "").ToUpper().Contains(var_strTimKiem));
                    }
                };
            grdView.Tap += GrdView_Tap;
		}
        private void BtnThem_Clicked(object sender, EventArgs e)
        {
            // The form opens with 0 and an empty code here, while the edit button passes 1 and the
            // selected code.
            Navigation.PushAsync(new frm_ThemChiDan(0, ""));
        }
        private void BtnChinh_Clicked(object sender, EventArgs e)
        {
            // var_MaChiDan stays empty until a row is tapped, so editing without a selection shows
            // an alert and stops.
            if(PublicFunction.CheckNullValue(var_MaChiDan) == "")
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
                return;
            }
            else
            {
                Navigation.PushAsync(new frm_ThemChiDan(1, var_MaChiDan));
            }
        }
        private void GrdView_Tap(object sender, DevExpress.XamarinForms.DataGrid.DataGridGestureEventArgs e)
        {
            var_DongHienTai = e.RowHandle;
            // The code is read from the MaChiDan column of the tapped row, which may be a row of
            // the filtered view.
            var_MaChiDan = (string)grdView.GetCellValue(var_DongHienTai, "MaChiDan");
        }
        List<ChiDan_Model> lstSource;
        string var_MaChiDan = "";
        // Lấy thông tin về chỉ dẫn sử dụng thuốc xuống
        private void LayDuLieu()
        {
            // Single quotes in the unit code and language are doubled so they stay inside the SQL
            // literal, for example A'B becomes A''B, and null values become empty strings.
            string StrSQL = "EXECUTE GetChiDan @DieuKien=0, @MaDV='" + (PublicValue.var_MaDonVi ?? "").Replace("'", "''") + "',  @NgonNgu='" + (PublicValue.var_NgonNgu ?? "").Replace("'", "''") + "'";
            object result = ExecuteDB.SelectSQLServer(StrSQL);
            string jsonString = result.ToString();
            lstSource = JsonConvert.DeserializeObject<List<ChiDan_Model>>(jsonString);
            grdView.ItemsSource = lstSource;
        }
        /// <summary>
        /// Because this is static, the current row is shared by every instance of this page.
        /// </summary>
        static int var_DongHienTai;
        public static bool var_ReLoad;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Nếu có dữ liệu cần load lại 
            if(var_ReLoad == true)
            {
                // Xóa nguồn cũ 
                grdView.ItemsSource = null;
                // Load lại dữ liệu
                LayDuLieu();
                // The flag is cleared so later appearances do not reload again until it is set to
                // true.
                var_ReLoad = false;
            }
            // The ad in DongQuangCao loads on every appearance, whether or not the data was
            // reloaded.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
        // Style cho các thành phần trong collection view
        private void CreateStyle()
        {
            // Font size is 18 scaled by var_FontSizeUnit, and Convert.ToInt32 rounds half to even,
            // so 1.25 gives 22.5, which becomes 22.
            Style lbTenChiDan = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.ChiDanDungThuoc }
                }
            };
            // Adding a key that already exists throws, so these styles can only be created once
            // per page instance.
            Resources.Add("colTenChiDan", lbTenChiDan);
            Style lbGhiChu = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = AppResources.GhiChu }
                }
            };
            Resources.Add("colGhiChu", lbGhiChu);
        }
	}
}
