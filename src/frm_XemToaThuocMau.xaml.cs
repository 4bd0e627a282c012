/*
 * Shows one sample prescription. The constructor and any later appearance with the reload flag set
 * run a stored-procedure query, deserialize the JSON rows into a list bound to the collection
 * view, and fill the header labels and QR code from the first row. The code and reload flag are
 * public static, so all instances share them and code outside the page can set them. The edit
 * button copies the code into the edit page's static field before pushing that page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using DevExpress.XamarinForms.CollectionView;
using Newtonsoft.Json;
using FFImageLoading.Cache;
using FFImageLoading;
using FFImageLoading.Forms;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_XemToaThuocMau : ContentPage
    {
        /// <summary>
        /// Rows from the most recent load; row 0 supplies every header value.
        /// </summary>
        private List<ToaThuocMau_Model> lstSource;
        /// <summary>
        /// Shared by all instances, so constructing another of these pages overwrites the code this
        /// one reloads with.
        /// </summary>
        public static string var_MaToaThuocMau = "";
        /// <summary>
        /// When true, the next OnAppearing reloads the data and resets it to false.
        /// </summary>
        public static bool var_ReLoad = false;
        public frm_XemToaThuocMau(string pMaToaThuocMau = "")
        {
            InitializeComponent();
            Title = eClinic.Droid.AppResources.XemToaThuoc;

            var_MaToaThuocMau = pMaToaThuocMau;
            // Cleared because the constructor already loads once, so the first OnAppearing does
            // not query again.
            var_ReLoad = false;

            var _btnChinhSua = new ToolbarItem
            {
                Text = "Chỉnh sửa",
                IconImageSource = "ChinhSua_48x.png",
            };
            this.ToolbarItems.Add(_btnChinhSua);

            _btnChinhSua.Clicked += new EventHandler(BtnChinhSua_Clicked);

            LayDuLieu();
        }


        /// <summary>
        /// Does nothing when no code is set. Any exception is shown with its full text in an alert.
        /// </summary>
        private async void BtnIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (var_MaToaThuocMau != "")
                {
                    await Navigation.PushAsync(new frm_InToaThuoc(var_MaToaThuocMau));
                }

            }
            catch (Exception ex)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }

        private async void BtnChinhSua_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Set before the push because the edit page's constructor is given only the number
                // 2, not the code.
                frm_ThemToaThuocMau.var_MaToaThuocMau = var_MaToaThuocMau;
                await Navigation.PushAsync(new frm_ThemToaThuocMau(2));
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi);
            }
        }

        /// <summary>
        /// Turns null into an empty string and doubles single quotes, so it's becomes it''s and
        /// stays inside the quoted SQL literal.
        /// </summary>
        private static string SqlText(object value)
        {
            return (value == null ? "" : value.ToString()).Replace("'", "''");
        }

        private void LayDuLieu()
        {
            // Each value is concatenated into the EXECUTE text as a quoted literal, so each one
            // passes through SqlText first.
            string sSQL = "EXECUTE GetToaThuocMau @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', "
                                          + " @MaToaThuocMau='" + SqlText(var_MaToaThuocMau) + "', "
                                          + " @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "' ";
            // The returned object's string form is parsed as a JSON array of rows.
            var jsondata = ExecuteDB.SelectSQLServer(sSQL, null).ToString();
            lstSource = JsonConvert.DeserializeObject<List<ToaThuocMau_Model>>(jsondata);
            clView.ItemsSource = lstSource;

            // An empty result leaves the header labels and QR code holding whatever an earlier
            // load put there.
            if (lstSource == null || lstSource.Count == 0)
                return;

            // Day first with a 24-hour clock, for example 07/11/2023 14:05:09 style output.
            lblNgayTao.Text = eClinic.Droid.AppResources.Ngay + ": " + lstSource[0].NgayTao.ToString("dd/MM/yyyy HH:mm:ss");

            // Clearing first keeps repeated loads from stacking several QR codes in the grid.
            grdQRCodeMaKH.Children.Clear();
            grdQRCodeMaKH.Children.Add(PublicFunction.TaoQRCode(lstSource[0].MaToaThuocMau));
            lblTenToaThuocMau.Text = eClinic.Droid.AppResources.ToaThuocMau + ": " + lstSource[0].TenToaThuocMau;
            lblThongTinTuoi.Text = eClinic.Droid.AppResources.Tuoi + ": " + lstSource[0].ThongTinTuoi;
            lblChanDoan.Text = eClinic.Droid.AppResources.ChanDoan + ": " + lstSource[0].TenChanDoan;
            lblGhiChu.Text = eClinic.Droid.AppResources.GhiChu + ": " + lstSource[0].GhiChu;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (var_ReLoad)
            {
                // The list is detached before the reload repopulates it.
                clView.ItemsSource = null;
                LayDuLieu();

                var_ReLoad = false;
            }

            // The ad loads on every appearance, whether or not data was reloaded.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }


        /// <summary>
        /// Builds four Label styles whose Text setters supply column headings. Each font size is
        /// the scale unit times 20 or 18, rounded by Convert.ToInt32 to even, so a unit of 1.25
        /// gives 25 and 22 (22.5 rounds down). Resources.Add throws on a duplicate key, so a second
        /// call on the same page would fail at colStt.
        /// </summary>
        private void CreateStyle()
        {
            var STT = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value =  Convert.ToInt32(PublicValue.var_FontSizeUnit*20) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.STT }
                }
            };
            Resources.Add("colStt", STT);

            var ThongTinHangHoa = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value =  Convert.ToInt32(PublicValue.var_FontSizeUnit*18) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.SanPham }
                }
            };
            Resources.Add("colThongTinHangHoa", ThongTinHangHoa);

            var ChiDan = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value =  Convert.ToInt32(PublicValue.var_FontSizeUnit*18) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.ChiDan }
                }
            };
            Resources.Add("colChiDan", ChiDan);

            var SoLuong = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value =  Convert.ToInt32(PublicValue.var_FontSizeUnit*18) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.SoLuongVietTat }
                }
            };
            Resources.Add("colSoLuong", SoLuong);
        }
    }
}
