/*
 * Shows one record identified by the number in var_SoChungTu. The constructor stores that number,
 * registers label styles for the grid columns, adds edit and print toolbar buttons, and then loads
 * the data. LayDuLieu runs the GetThuChi stored procedure and turns its JSON into ThuChi_Model
 * rows, which are bound to the grid. It also fills the header labels and a QR code from the first
 * row. The static fields link this page to others: the edit page gets the number, var_ReLoad asks
 * for a refresh on the next OnAppearing, and var_MaLoaiChungTu, set by the load, is passed to the
 * print page.
 */
using Android.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using static eClinic.ExecuteDB;
using static eClinic.PublicValue;
using static eClinic.PublicFunction;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using ZXing.QrCode;
using DevExpress.XamarinForms.DataGrid;
using Newtonsoft.Json;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_XemThuChi : ContentPage
    {
        /// <summary>
        /// Static, so one value is shared by every instance and can be read by other pages; the
        /// constructor overwrites it each time a page is built.
        /// </summary>
        public static string var_SoChungTu = "";
        /// <summary>
        /// Taken from the first loaded row and upper-cased; when a load returns no rows it keeps
        /// its earlier value, which the print page then receives.
        /// </summary>
        public static string var_MaLoaiChungTu = "";
        /// <summary>
        /// Cleared in the constructor and after a reload; setting it to true from elsewhere makes
        /// the next OnAppearing run the query again.
        /// </summary>
        public static bool var_ReLoad = false;
        List<ThuChi_Model> lstSource = new List<ThuChi_Model>();
        public frm_XemThuChi(string pSoChungTu = "")
        {
            InitializeComponent();
            this.Title = eClinic.Droid.AppResources.XemThuChi;
            // Resources.Add throws on a duplicate key, so CreateStyle can run only once per page
            // instance.
            CreateStyle();
            // Must be set before LayDuLieu at the end of the constructor, because the query reads
            // it.
            var_SoChungTu = pSoChungTu;
            var_ReLoad = false;
            ToolbarItem ChinhSua = new ToolbarItem
            {
                Text = "Chỉnh sủa",
                IconImageSource = "ChinhSua_48x.png"
            };
            this.ToolbarItems.Add(ChinhSua);
            ChinhSua.Clicked += BtnChinhSua_Clicked;

            ToolbarItem InThuChi = new ToolbarItem
            {
                Text = "In toa thuốc",
                IconImageSource = "In_48x.png"
            };
            this.ToolbarItems.Add(InThuChi);
            InThuChi.Clicked += BtnIn_Clicked;
            LayDuLieu();
        }
        private async void BtnIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An empty number means nothing was loaded, so the print page is not opened.
                if (var_SoChungTu != "")
                {
                    await this.Navigation.PushAsync(new frm_InThuChi(var_SoChungTu, var_MaLoaiChungTu));
                }
            }
            catch (Exception ex)
            {
                // In an async void handler an unhandled exception would escape, so any failure is
                // shown as an alert with the full exception text.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }
        private async void BtnChinhSua_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The edit page reads the number from its own static field, so the field is set
                // before that page is built.
                frm_ThuChi.var_SoChungTu = var_SoChungTu;
                await this.Navigation.PushAsync(new frm_ThuChi(1));
            }
            catch (Exception ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }
        /// <summary>
        /// Doubles single quotes so the value fits inside a quoted SQL literal; for example, O'Neil
        /// becomes O''Neil. Null becomes an empty string through Convert.ToString.
        /// </summary>
        string SqlText(object pValue)
        {
            return Convert.ToString(pValue).Replace("'", "''");
        }
        void LayDuLieu()
        {
            // Each text parameter goes through SqlText before it is placed inside quotes.
            string sql = "EXECUTE GetThuChi @DieuKien=2, @MaDV='" + SqlText(var_MaDonVi) + "',  @SoChungTu='" + SqlText(var_SoChungTu) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "' ";
            // The result is turned into a string and read as a JSON array of rows.
            string strJSON = SelectSQLServer(sql, null).ToString();
            lstSource = JsonConvert.DeserializeObject<List<ThuChi_Model>>(strJSON);
            grdView.ItemsSource = lstSource;
            // The grid is bound before this check, so an empty or null result empties the grid but
            // leaves the header labels as they were.
            if (lstSource == null || lstSource.Count == 0)
                return;

            // Every header field, including the QR code text, comes only from the first row.
            lblNgayChungTu.Text = eClinic.Droid.AppResources.Ngay + ": " + lstSource[0].NgayChungTu.ToString("dd/MM/yyyy HH:mm:ss");
            // The QR code is replaced, so a reload shows one code.
            grdQRCodeMaKH.Children.Clear();
            grdQRCodeMaKH.Children.Add(TaoQRCode(lstSource[0].SoChungTu));
            // Age is the current year minus the birth year, so the birthday itself is ignored: a
            // birth year 34 years back shows 34 all year.
            lblTenKH.Text = eClinic.Droid.AppResources.HoVaTen + ": " + lstSource[0].TenKH.ToUpper() + "     " + eClinic.Droid.AppResources.Tuoi + ": " + (DateTime.Now.Year - lstSource[0].NgaySinh.Year).ToString();
            lblDiaChi.Text = eClinic.Droid.AppResources.DiaChi + ": " + lstSource[0].DiaChi;
            lblSoDienThoai.Text = eClinic.Droid.AppResources.SoDienThoai + ": " + lstSource[0].SoDienThoai;
            lblHinhThucThanhToan.Text = eClinic.Droid.AppResources.HinhThucThanhToan + ": " + lstSource[0].TenHinhThucThanhToan;
            lblSoTien.Text= eClinic.Droid.AppResources.BangChu + ": " + lstSource[0].SoTienBangChu;
            var_MaLoaiChungTu = lstSource[0].MaLoaiChungTu.ToUpper();
            
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The query runs only when another page asked for it, so an ordinary return to this
            // page does not reload.
            if (var_ReLoad)
            {
                grdView.ItemsSource = null;
                LayDuLieu();
                // Reset after loading so that later appearances skip the query until the flag is
                // set again.
                var_ReLoad = false;
            }
            // Runs on every appearance, whether or not a reload happened.
            LayQuangCaoGoogle(DongQuangCao);
        }

        void CreateStyle()
        {
            // Each style's Text setter gives the localized column header. Font size scales with
            // var_FontSizeUnit: a unit of 1.5 gives 30 here and 27 for the other columns.
            Style colStt= new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter{Property=Label.FontSizeProperty,Value=Convert.ToInt32(PublicValue.var_FontSizeUnit*20)},
                    new Setter{Property=Label.TextColorProperty,Value=Color.Black},
                    new Setter{Property=Label.VerticalTextAlignmentProperty,Value=TextAlignment.Center},
                    new Setter{Property=Label.TextProperty,Value=eClinic.Droid.AppResources.STT},
                }
            };
            this.Resources.Add("colStt", colStt);

            Style colTenLoaiThuChi= new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter{Property=Label.FontSizeProperty,Value=Convert.ToInt32(PublicValue.var_FontSizeUnit*18)},
                    new Setter{Property=Label.TextColorProperty,Value=Color.Black},
                    new Setter{Property=Label.VerticalTextAlignmentProperty,Value=TextAlignment.Center},
                    new Setter{Property=Label.TextProperty,Value=eClinic.Droid.AppResources.LoaiThuChi},
                }
            };
            this.Resources.Add("colTenLoaiThuChi", colTenLoaiThuChi);

            Style colGhiChu= new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter{Property=Label.FontSizeProperty,Value=Convert.ToInt32(PublicValue.var_FontSizeUnit*18)},
                    new Setter{Property=Label.TextColorProperty,Value=Color.Black},
                    new Setter{Property=Label.VerticalTextAlignmentProperty,Value=TextAlignment.Center},
                    new Setter{Property=Label.TextProperty,Value=eClinic.Droid.AppResources.GhiChu},
                }
            };
            this.Resources.Add("colGhiChu", colGhiChu);

            Style colSoTien= new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter{Property=Label.FontSizeProperty,Value=Convert.ToInt32(PublicValue.var_FontSizeUnit*18)},
                    new Setter{Property=Label.TextColorProperty,Value=Color.Black},
                    new Setter{Property=Label.VerticalTextAlignmentProperty,Value=TextAlignment.Center},
                    new Setter{Property=Label.TextProperty,Value=eClinic.Droid.AppResources.SoTien},
                }
            };
            this.Resources.Add("colSoTien", colSoTien);

            
        }
    }
}
