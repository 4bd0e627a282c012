/*
 * Shows a pickable list of diagnoses that comes from the GetChanDoan stored procedure. The list is
 * shown in a DevExpress grid, which the search bar filters and where tapping the Chon column ticks
 * rows. On confirm, the ticked rows are handed to a static list on another page, then this page is
 * popped. The constructor stores the condition and loads the data at once, so the static order or
 * visit codes must already be set before the page is created. The grid's Tap handler saves the row
 * that the TapConfirmed handler then toggles.
 */
using DevExpress.XamarinForms.DataGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ChonChanDoan : ContentPage
    {
        /// <summary>
        /// Row handle saved by Tap and read by TapConfirmed; because it is static, every instance
        /// shares it.
        /// </summary>
        private static int var_DongHienTaiChanDoan = 0;
        private static int var_DieuKien = 0;
        /// <summary>
        /// Read only when the condition is 1; it is used inside the constructor, so assign it
        /// before creating the page.
        /// </summary>
        public static string var_MaChiDinh = "";
        public static string var_strSQL = "";
        public static string strJSON = "";
        /// <summary>
        /// Read only when the condition is 2, with the same rule: assign it before creating the
        /// page.
        /// </summary>
        public static string var_MaDonHang = "";
        /// <summary>
        /// Full, unfiltered list; search only builds views over it, so ticks stay on the shared
        /// model objects.
        /// </summary>
        List<ChanDoan_Model> lstChanDoan;
        public frm_ChonChanDoan(int pDieuKien = 0)
        {
            InitializeComponent();
            Title = Droid.AppResources.ChonChanDoan;
            sbrTimKiemChanDoan.Placeholder = Droid.AppResources.NhapThongTinCanTim;
            CreateStyle();
            var_DieuKien = pDieuKien;
            lstChanDoan = null;

            sbrTimKiemChanDoan.TextChanged += (sender, e) =>
            {
                // Uppercasing both the search text and the fields makes the substring match
                // case-insensitive; blank text rebinds the full list.
                string var_strTimKiem = (sbrTimKiemChanDoan.Text == null ? "" : sbrTimKiemChanDoan.Text).ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    grdViewChanDoan.ItemsSource = lstChanDoan;
                    return;
                }

                // Example: typing "vi" becomes "VI" and keeps any row whose name, disease-group
                // code or treatment regimen contains it.
                grdViewChanDoan.ItemsSource = lstChanDoan.Where(x =>
                                                                 x.TenChanDoan.ToUpper().Contains(var_strTimKiem) ||
                                                                 x.MaNhomBenh.ToUpper().Contains(var_strTimKiem) ||
                                                                 x.PhatDoDieuTri.ToUpper().Contains(var_strTimKiem)
                                                               );
            };


            grdViewChanDoan.Tap += GrdViewChanDoan_Tap;
            grdViewChanDoan.TapConfirmed += GrdViewChanDoan_TapConfirmed;
            btnXacNhan.Text = Droid.AppResources.XacNhan;
            LayDuLieu();
        }

        private void GrdViewChanDoan_Tap(System.Object sender, DevExpress.XamarinForms.DataGrid.DataGridGestureEventArgs e)
        {
            var_DongHienTaiChanDoan = e.RowHandle;
        }

        private void GrdViewChanDoan_TapConfirmed(System.Object sender, DevExpress.XamarinForms.DataGrid.DataGridGestureEventArgs e)
        {
            try
            {
                // Only taps in the Chon column flip the tick; any failure in reading or casting
                // the cell is swallowed, so that tap changes nothing.
                if (e.FieldName == "Chon")
                {
                    if (!(bool)grdViewChanDoan.GetCellValue(var_DongHienTaiChanDoan, "Chon"))
                    {
                        grdViewChanDoan.SetCellValue(var_DongHienTaiChanDoan, "Chon", true);
                    }
                    else grdViewChanDoan.SetCellValue(var_DongHienTaiChanDoan, "Chon", false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted T-SQL literal, for example
        /// O'Brien becomes O''Brien; null gives empty text.
        /// </summary>
        private static string SqlText(object value)
        {
            string s = Convert.ToString(value);
            return s == null ? "" : s.Replace("'", "''");
        }

        private void LayDuLieu()
        {
            if (var_DieuKien == 1)
            {
                var_strSQL = "EXECUTE GetChanDoan @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi)
                                                                    + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu)
                                                                    + "', @MaChiDinh='" + SqlText(var_MaChiDinh) + "'";
                strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            }
            else if (var_DieuKien == 2)
            {
                var_strSQL = "EXECUTE GetChanDoan @DieuKien=3, @MaDV='" + SqlText(PublicValue.var_MaDonVi)
                                                                    + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu)
                                                                    + "', @MaDonHang='" + SqlText(var_MaDonHang) + "'";
                strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            }
            else
            {
                var_strSQL = "EXECUTE GetChanDoan @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi)
                                                                    + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
                strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            }

            // The server returns a JSON array of rows that maps onto ChanDoan_Model; the grid is
            // then bound to the full list.
            lstChanDoan = JsonConvert.DeserializeObject<List<ChanDoan_Model>>(strJSON);
            grdViewChanDoan.ItemsSource = lstChanDoan;
        }

        private void btnXacNhan_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Reads the full list rather than the grid source, so ticked rows hidden by the
                // current search still count.
                var lstChanDoanDuocChon = lstChanDoan.Where(x => x.Chon).ToList();

                if (lstChanDoanDuocChon.Count == 0)
                {
                    UserDialogs.Instance.Alert(Droid.AppResources.ChuaChonChanDoan, Droid.AppResources.ThongBao, "OK");
                    return;
                }

                // With condition 0 no target list is set, yet the page still pops.
                if (var_DieuKien == 1)
                {
                    frm_ChiDinhCanLamSang.lstChanDoan = lstChanDoanDuocChon;
                }
                else if (var_DieuKien == 2)
                {
                    frm_RaToaThuoc.lstChanDoan = lstChanDoanDuocChon;
                }
                else if (var_DieuKien == 3)
                {
                    // Condition 3 accepts exactly one diagnosis; with more, the user is warned and
                    // the page stays open.
                    if (lstChanDoanDuocChon.Count > 1)
                    {
                        UserDialogs.Instance.Alert("Toa thuốc mẫu chỉ áp dụng cho 1 loại chẩn đoán bệnh. Xin vui lòng chọn 1 chẩn đoán !!!", Droid.AppResources.ThongBao, "OK");
                        return;
                    }
                    frm_ThemToaThuocMau.lstChanDoan = lstChanDoanDuocChon;
                }

                // Called without await, so the handler returns before the pop finishes.
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Shows the full exception text, stack trace included, to the user.
                UserDialogs.Instance.Alert(Droid.AppResources.Loi + ": " + ex.ToString(), Droid.AppResources.Loi, "OK");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads the ad banner into DongQuangCao each time the page appears, not just once.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        /// <summary>
        /// Adds two Label styles to the page resources under the keys colTenChanDoan and
        /// colPhatDoDieuTri, for the XAML to use. The font scales with the unit, for example 1.5 ×
        /// 18 gives 27.
        /// </summary>
        void CreateStyle()
        {
            Style stColTenChanDoan = new Style(typeof(Label))
            {
                Setters = {
                    new Setter{ Property = Label.FontSizeProperty, Value = System.Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter{ Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter{ Property = Label.TextProperty, Value = Droid.AppResources.TenChanDoan},
                }
            };
            Resources.Add("colTenChanDoan", stColTenChanDoan);

            Style stColPhatDoDieuTri = new Style(typeof(Label))
            {
                Setters = {
                    new Setter{ Property = Label.FontSizeProperty, Value = System.Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter{ Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter{ Property = Label.TextProperty, Value = Droid.AppResources.PhatDo},
                }
            };
            Resources.Add("colPhatDoDieuTri", stColPhatDoDieuTri);
        }
    }
}
