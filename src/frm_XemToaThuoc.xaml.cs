/*
 * Shows one prescription order. The code looks up the order in the database, turns the JSON result
 * into DonHang_Model rows, binds those rows to the collection view, and fills the header labels
 * from the first row. The toolbar buttons open a print page or an edit page, and the edit page
 * receives header values through its own static fields. The static var_MaDonHang and var_ReLoad
 * are shared with other pages: setting var_ReLoad to true makes the next OnAppearing load the data
 * again. The constructor loads the data, so the toolbar handlers work on whatever lstSource held
 * after the last load.
 */
using DevExpress.XamarinForms.CollectionView;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using Acr.UserDialogs;


namespace eClinic
{
    public partial class frm_XemToaThuoc : ContentPage
    {
        /// <summary>
        /// Static, so every instance shares it. The constructor overwrites it, and both toolbar
        /// handlers and the query read it.
        /// </summary>
        public static string var_MaDonHang = "";
        /// <summary>
        /// Cleared in the constructor, so a new page loads only once, from the constructor. Set
        /// elsewhere to true to make OnAppearing load again.
        /// </summary>
        public static bool var_ReLoad = false;
        /// <summary>
        /// The order's rows. It is null or empty when nothing is found, and every header value
        /// comes from index 0.
        /// </summary>
        List<DonHang_Model> lstSource;
        public frm_XemToaThuoc(string pMaDonHang = "")
        {
            InitializeComponent();
            
            Title = eClinic.Droid.AppResources.XemToaThuoc;

            // With the default "", the query searches for an empty code and the print button does
            // nothing.
            var_MaDonHang = pMaDonHang;
            var_ReLoad = false;
            ToolbarItem BtnChinhSua = new ToolbarItem
            {
                Text = "Chỉnh sửa",
                IconImageSource = "ChinhSua_48x.png"
            };
            ToolbarItems.Add(BtnChinhSua);
            BtnChinhSua.Clicked += BtnChinhSua_Clicked;
            ToolbarItem BtnIn = new ToolbarItem
            {
                Text = "In toa thuốc",
                IconImageSource = "In_48x.png"
            };
            ToolbarItems.Add(BtnIn);
            BtnIn.Clicked += BtnIn_Clicked;

            LayDuLieu();
        }
        async void BtnIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An empty code skips navigation, but a null code passes this check.
                if (var_MaDonHang != "")
                {
                    await Navigation.PushAsync(new frm_InToaThuoc(var_MaDonHang));
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }
        async void BtnChinhSua_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The edit page reads these static fields, so they must be set before it is
                // constructed. If lstSource is null or empty, indexing throws and the catch below
                // shows the alert instead.
                frm_RaToaThuoc.var_MaDonHang = var_MaDonHang;
                frm_RaToaThuoc.var_NgayDonHang = lstSource[0].NgayDonHang;
                frm_RaToaThuoc.var_MaKH = lstSource[0].MaKH;
                frm_RaToaThuoc.var_TenKH = lstSource[0].TenKH;
                frm_RaToaThuoc.var_MaNV = lstSource[0].MaNV;
                frm_RaToaThuoc.var_TenNV = lstSource[0].TenNV;

                await Navigation.PushAsync(new frm_RaToaThuoc(1));
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }

        }
        void LayDuLieu()
        {

            // Single quotes in the order code are doubled so the SQL literal stays intact; the
            // unit code and the language are inserted as they are.
            string sql = "EXECUTE GetDonHang @DieuKien=2, @MaDV='" + PublicValue.var_MaDonVi + "',  @MaDonHang='" + (var_MaDonHang ?? "").Replace("'", "''") + "',  @NgonNgu='" + PublicValue.var_NgonNgu + "' ";
            string Json = ExecuteDB.SelectSQLServer(sql).ToString();

            // If the JSON text is "null", lstSource becomes null and the check below returns
            // early.
            lstSource = JsonConvert.DeserializeObject<List<DonHang_Model>>(Json);

            // Bound before the empty check, so an empty result clears the list but keeps the
            // previous header labels.
            clView.ItemsSource = lstSource;
            if (lstSource == null || lstSource.Count == 0)
                return;

            lblNgayDonHang.Text = eClinic.Droid.AppResources.Ngay + ": " + lstSource[0].NgayDonHang.ToString("dd/MM/yyyy HH:mm:ss");

            // Cleared first, so a reload replaces the QR code instead of adding a second one.
            grdQRCodeMaKH.Children.Clear();
            grdQRCodeMaKH.Children.Add(PublicFunction.TaoQRCode(lstSource[0].MaDonHang));
            // Age is only the difference in years: someone born in December 2000 shows 24 in
            // January 2024. A null TenKH throws here.
            lblTenKH.Text = eClinic.Droid.AppResources.HoVaTen + ": " + lstSource[0].TenKH.ToUpper() + "     " + eClinic.Droid.AppResources.Tuoi + ": " + (System.DateTime.Now.Year - lstSource[0].NgaySinh.Year).ToString();
            lblDiaChi.Text = eClinic.Droid.AppResources.DiaChi + ": " + lstSource[0].DiaChi;
            lblSoDienThoai.Text = eClinic.Droid.AppResources.SoDienThoai + ": " + lstSource[0].SoDienThoai;
            lblChanDoan.Text = eClinic.Droid.AppResources.ChanDoan + ": " + lstSource[0].ThongTinChanDoan;
            lblTenNV.Text = eClinic.Droid.AppResources.BacSiKeToa + ": " + lstSource[0].TenNV;

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (var_ReLoad == true)
            {
                // Cleared first so the view drops the old rows before LayDuLieu binds the new
                // list.
                clView.ItemsSource = null;

                LayDuLieu();

                var_ReLoad = false;
            }
            // The ad row is refreshed on every appearance, whether or not a reload happened.
            PublicFunction.LayQuangCaoGoogle(this.DongQuangCao);
        }

        void CreateStyle()
        {
            Style _colStt = new Style(typeof(Label))
            {

                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32((PublicValue.var_FontSizeUnit * 20))},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.STT}
                }
            };
            // Resources.Add throws on a duplicate key, so calling CreateStyle twice on the same
            // page fails here.
            this.Resources.Add("colStt", _colStt);


            // Font sizes scale with var_FontSizeUnit: at 1.5 this column gets 27 while the number
            // column gets 30, after Convert.ToInt32 rounds.
            Style _colThongTinHangHoa = new Style(typeof(Label))
            {

                Setters =
                    {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32((PublicValue.var_FontSizeUnit * 18))},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.SanPham}
                }
            };
            this.Resources.Add("colThongTinHangHoa", _colThongTinHangHoa);


            Style _colChiDan = new Style(typeof(Label))
            {

                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32((PublicValue.var_FontSizeUnit * 18))},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.ChiDan}
                }
            };
            this.Resources.Add("colChiDan", _colChiDan);

            Style _colSoLuong = new Style(typeof(Label))
            {

                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32((PublicValue.var_FontSizeUnit * 18))},
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.SoLuongVietTat}
                }
            };
            this.Resources.Add("colSoLuong", _colSoLuong);
        }
    }
}
