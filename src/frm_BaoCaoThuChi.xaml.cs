/*
 * Shows a receipts-and-spending report for a chosen date range in a grid and opens a detail page
 * for a tapped row. The constructor builds header styles, adds two toolbar buttons, sets the
 * pickers to the first of this month through today and loads data at once. Any valid date change,
 * or the load button, reloads through LayDuLieu. Tapping a row stores its NgayChungTu, which the
 * view button checks before handing the range to frm_QuanLyThuChi through that page's static
 * fields and pushing it.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using eClinic.Droid;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace eClinic
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class frm_BaoCaoThuChi : ContentPage
	{
		private List<BaoCaoThuChi_Model> lstSource;
		/// <summary>
		/// Static, so this and var_NgayChungTu outlive the page instance and are seen by any later
		/// instance.
		/// </summary>
		private static int var_DongHienTai = 0;
		public static string var_MaKH = "";
		public static string var_TenKH = "";
		public static string var_DiaChi = "";
		public static string var_SoDienThoai = "";
		/// <summary>
		/// Null until a row is tapped, and reset to null by a tap with a negative row handle; a
		/// value left from an earlier instance still passes the check in BtnXem_Clicked.
		/// </summary>
		public static DateTime? var_NgayChungTu = null;

		public frm_BaoCaoThuChi()
		{
			InitializeComponent();

			Title = AppResources.BaoCaoThuChi;

			CreateStyle();

			ToolbarItem btnXem = new ToolbarItem { Text = "Xem chi tiết", IconImageSource = "XemChiTiet_48x.png" };
			ToolbarItems.Add(btnXem);
			btnXem.Clicked += BtnXem_Clicked;

			ToolbarItem btnLayDuLieu = new ToolbarItem { Text = "Lấy dữ liệu", IconImageSource = "LayDuLieu_48x.png" };
			ToolbarItems.Add(btnLayDuLieu);
			btnLayDuLieu.Clicked += BtnLayDuLieu_Clicked;

			dtpTuNgay.LabelText = AppResources.TuNgay;
			dtpDenNgay.LabelText = AppResources.DenNgay;

			grdView.Tap += GrdView_Tap;

			// Both pickers accept dates from six months before to one month after the moment the
			// page is built.
			dtpTuNgay.MinDate = DateTime.Now.AddMonths(-6);
			dtpTuNgay.MaxDate = DateTime.Now.AddMonths(1);
			// Subtracting the day number and adding one lands on the 1st: on the 17th,
			// AddDays(-16) gives the 1st, keeping the current time of day.
			dtpTuNgay.Date = DateTime.Now.AddDays(-DateTime.Now.Day + 1);
			// The handler is attached after Date is set, so the initial assignment does not load
			// data; the single LayDuLieu call at the end does.
			dtpTuNgay.DateChanged += DtpTuNgay_DateChanged;

			dtpDenNgay.MinDate = DateTime.Now.AddMonths(-6);
			dtpDenNgay.MaxDate = DateTime.Now.AddMonths(1);
			// 23.9999 hours is 23:59:59.64, so the end of today is covered almost to midnight.
			dtpDenNgay.Date = DateTime.Now.Date.AddHours(23.9999);
			dtpDenNgay.DateChanged += DtpDenNgay_DateChanged;

			LayDuLieu();
		}

		private async void BtnXem_Clicked(object sender, System.EventArgs e)
		{
			// An empty string from CheckNullValue is taken to mean no row has been tapped yet.
			if (PublicFunction.CheckNullValue(var_NgayChungTu) == "")
			{
				UserDialogs.Instance.Alert(AppResources.ChuaChonDongDuLieu, AppResources.ThongBao, "OK");
				return;
			}

			// frm_QuanLyThuChi is built with no arguments, so the range must be placed in its
			// static fields before construction.
			frm_QuanLyThuChi.var_TuNgay = dtpTuNgay.Date;
			frm_QuanLyThuChi.var_DenNgay = dtpDenNgay.Date;

			await Navigation.PushAsync(new frm_QuanLyThuChi());
		}

		private void DtpDenNgay_DateChanged(object sender, System.EventArgs e)
		{
			// On an invalid range only the end picker shows the error and the grid keeps its old
			// rows; a valid range clears both pickers because the earlier error may sit on either
			// one.
			if (dtpDenNgay.Date < dtpTuNgay.Date)
			{
				dtpDenNgay.ErrorText = AppResources.LoiDenNgay;
				dtpDenNgay.HasError = true;
			}
			else
			{
				dtpTuNgay.HasError = false;
				dtpDenNgay.HasError = false;

				LayDuLieu();
			}
		}

		private void DtpTuNgay_DateChanged(object sender, System.EventArgs e)
		{
			if (dtpTuNgay.Date > dtpDenNgay.Date)
			{
				dtpTuNgay.ErrorText = AppResources.LoiTuNgay;
				dtpTuNgay.HasError = true;
			}
			else
			{
				dtpTuNgay.HasError = false;
				dtpDenNgay.HasError = false;

				LayDuLieu();
			}
		}

		private void BtnLayDuLieu_Clicked(object sender, System.EventArgs e)
		{
			LayDuLieu();
		}

		private void LayDuLieu()
		{
			// A cleared date leaves the list as it is.
			if (!dtpTuNgay.Date.HasValue || !dtpDenNgay.Date.HasValue) return;
			// The query is built by string concatenation; only the unit and language values have
			// single quotes doubled, while the two dates are formatted here so they never contain
			// a quote. The end date is sent as 23:59:59 of its day so the last day is included up
			// to its final moment.
			string proc = "EXECUTE GetThuChi @DieuKien=5, " +
				 "@NgayBD = '" + dtpTuNgay.Date.Value.ToString("yyyy-MM-dd") + "', " +
				 " @NgayKT='" + dtpDenNgay.Date.Value.ToString("yyyy-MM-dd") + " 23:59:59', " +
				 " @MaDV='" + (PublicValue.var_MaDonVi + "").Replace("'", "''") + "', @NgonNgu='" + (PublicValue.var_NgonNgu + "").Replace("'", "''") + "'";

			// The new list replaces the grid's source entirely, so previous rows are dropped on
			// each load.
			string json = ExecuteDB.SelectSQLServer(proc, null).ToString();
			lstSource = JsonConvert.DeserializeObject<List<BaoCaoThuChi_Model>>(json);

			grdView.ItemsSource = lstSource;
		}

		private void GrdView_Tap(object sender, DataGridGestureEventArgs e)
		{
			try
			{
				// Only a non-negative handle is read as a data row. If reading or converting the
				// cell throws, the exception is swallowed and var_NgayChungTu keeps its previous
				// value.
				var_DongHienTai = e.RowHandle;
				if (var_DongHienTai >= 0)
				{
					var_NgayChungTu = Convert.ToDateTime(grdView.GetCellValue(var_DongHienTai, "NgayChungTu").ToString());
				}
				else
				{
					var_NgayChungTu = null;
				}
			}
			catch
			{

			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Runs on every appearance, including the return from the detail page.
			PublicFunction.LayQuangCaoGoogle(DongQuangCao);
		}

		/// <summary>
		/// The four styles differ only in header text; Resources.Add rejects a repeated key, so
		/// this runs once, from the constructor.
		/// </summary>
		private void CreateStyle()
		{
			var headerLabelStyle = new Xamarin.Forms.Style(typeof(Label))
			{
				Setters = {
				new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
				new Setter { Property = Label.TextColorProperty, Value = Color.Black },
				new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				new Setter { Property = Label.TextProperty, Value = AppResources.Ngay }
			}
			};
			Resources.Add("colNgay", headerLabelStyle);

			var headerLabelStyle2 = new Xamarin.Forms.Style(typeof(Label))
			{
				Setters = {
				new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
				new Setter { Property = Label.TextColorProperty, Value = Color.Black },
				new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				new Setter { Property = Label.TextProperty, Value = AppResources.TienThu }
			}
			};
			Resources.Add("colSoTienThu", headerLabelStyle2);

			var headerLabelStyle3 = new Xamarin.Forms.Style(typeof(Label))
			{
				Setters = {
				new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
				new Setter { Property = Label.TextColorProperty, Value = Color.Black },
				new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				new Setter { Property = Label.TextProperty, Value = AppResources.TienChi }
			}
			};
			Resources.Add("colSoTienChi", headerLabelStyle3);

			var headerLabelStyle4 = new Xamarin.Forms.Style(typeof(Label))
			{
				Setters = {
				new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSize) },
				new Setter { Property = Label.TextColorProperty, Value = Color.Black },
				new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				new Setter { Property = Label.TextProperty, Value = AppResources.ChenhLech }
			}
			};
			Resources.Add("colLoiNhuan", headerLabelStyle4);
		}
	}
}
