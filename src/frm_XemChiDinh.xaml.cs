/*
 * Shows one stored order identified by a code. The constructor records the code in a static field,
 * adds a details button and a print button to the toolbar, and loads the rows at once. LayDuLieu
 * runs a stored procedure through ExecuteDB, deserializes the JSON into ChiDinh_Model rows, binds
 * them to the grid and fills the header labels from the first row. The details button copies that
 * first row's header values into frm_ChiDinhCanLamSang's static fields before opening it, while
 * the print button hands only the code to frm_InChiDinh. OnAppearing reloads only when the static
 * var_ReLoad flag is set.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic {
    public partial class frm_XemChiDinh : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Static, so every instance shares it; each constructor call overwrites it, and both
        /// toolbar handlers and the query read it.
        /// </summary>
        public static string var_MaChiDinh = "";
        
        /// <summary>
        /// Cleared by the constructor and by OnAppearing after a reload; when it is true as the
        /// page appears, the page queries again.
        /// </summary>
        public static bool var_ReLoad = false;
        
        /// <summary>
        /// Null until LayDuLieu runs, and null again if the JSON deserializes to null; it is also
        /// the grid's item source.
        /// </summary>
        private List<ChiDinh_Model> lstSource;

        public frm_XemChiDinh(string pMaChiDinh = "") {
            this.InitializeComponent();
            this.Title = eClinic.Droid.AppResources.XemChiDinh;
            this.CreateStyle();
            var_MaChiDinh = pMaChiDinh;
            var_ReLoad = false;
            ToolbarItem btnChinhSua = new ToolbarItem();
            btnChinhSua.Text = "Xem chi tiết";
            btnChinhSua.IconImageSource = "ChinhSua_48x.png";
            this.ToolbarItems.Add(btnChinhSua);
            btnChinhSua.Clicked += BtnChinhSua_Clicked;
            ToolbarItem btnIn = new ToolbarItem();
            btnIn.Text = "In toa thuốc";
            btnIn.IconImageSource = "In_48x.png";
            this.ToolbarItems.Add(btnIn);
            btnIn.Clicked += BtnIn_Clicked;
            // Called directly in the constructor, so the query and label filling finish before the
            // constructor returns.
            LayDuLieu();
        }

        private async void BtnIn_Clicked(object sender, EventArgs e) {
            try {
                // An empty code opens nothing; any exception raised while navigating is shown as
                // an alert with its full text.
                if (var_MaChiDinh != "") {
                    await Navigation.PushAsync(new frm_InChiDinh(var_MaChiDinh));
                }
            } catch (Exception ex) {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }

        }

        private async void BtnChinhSua_Clicked(object sender, EventArgs e) {
            try {
                // chuyển tham số
                frm_ChiDinhCanLamSang.var_MaChiDinh = var_MaChiDinh;
                // Reading lstSource[0] throws when the load found no rows or lstSource is null;
                // the catch below turns that into an alert instead of opening the form.
                frm_ChiDinhCanLamSang.var_MaKH = lstSource[0].MaKH;
                frm_ChiDinhCanLamSang.var_TenKH = lstSource[0].TenKH;
                frm_ChiDinhCanLamSang.var_MaNV = lstSource[0].MaNV;
                frm_ChiDinhCanLamSang.var_TenNV = lstSource[0].TenNV;
                frm_ChiDinhCanLamSang.var_NgayChiDinh = lstSource[0].NgayChiDinh;

                await Navigation.PushAsync(new frm_ChiDinhCanLamSang(1));
            } catch (Exception ex) {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }

        /// <summary>
        /// Every header label reads lstSource[0]; an empty or null result leaves them as they were.
        /// </summary>
        private void LayDuLieu() {
            // Each value passes through SqlText before it is placed inside the quoted SQL
            // literals.
            string query = "EXECUTE GetChiDinh @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @MaChiDinh='" + SqlText(var_MaChiDinh) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "' ";
            // The result is converted to text, which must be a JSON array of rows for the next
            // line to produce a list.
            var data = ExecuteDB.SelectSQLServer(query, null).ToString();
            lstSource = JsonConvert.DeserializeObject<List<ChiDinh_Model>>(data);
            // The grid is bound before the empty check, so an empty or null result still replaces
            // the grid's previous rows.
            grdView.ItemsSource = lstSource;
            if (lstSource == null || lstSource.Count == 0)
                return;
            // lấy thông tin chỉ định
            lblNgayChiDinh.Text = eClinic.Droid.AppResources.Ngay + ": " + lstSource[0].NgayChiDinh.ToString("dd/MM/yyyy HH:mm:ss");
            // The QR code is replaced, so a reload shows one code.
            grdQRCodeMaKH.Children.Clear();
            grdQRCodeMaKH.Children.Add(PublicFunction.TaoQRCode(lstSource[0].MaChiDinh));
            // Age is the difference of calendar years only: a birth date of 20 Dec 2000 viewed on
            // 5 Jan 2024 shows 24.
            lblTenKH.Text = eClinic.Droid.AppResources.HoVaTen + ": " + lstSource[0].TenKH.ToUpper() + "     " + eClinic.Droid.AppResources.Tuoi + ": " + (DateTime.Now.Year - lstSource[0].NgaySinh.Year).ToString();
            lblDiaChi.Text = eClinic.Droid.AppResources.DiaChi + ": " + lstSource[0].DiaChi;
            lblSoDienThoai.Text = eClinic.Droid.AppResources.SoDienThoai + ": " + lstSource[0].SoDienThoai;
            lblChanDoan.Text = eClinic.Droid.AppResources.ChanDoan + ": " + lstSource[0].ThongTinChanDoan;
            lblTenNV.Text = eClinic.Droid.AppResources.BacSiChiDinh + ": " + lstSource[0].TenNV;
        }

        private static string SqlText(object value) {
            // Null becomes empty text and each single quote is doubled, so a'b becomes a''b and
            // stays inside one quoted literal.
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            if (var_ReLoad == true) {
                grdView.ItemsSource = null;
                LayDuLieu();
                // Reset only after the reload returns, so an exception in LayDuLieu leaves the
                // flag set for the next appearance.
                var_ReLoad = false;
            }
            // Quảng cáo
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        /// <summary>
        /// Registers three Label styles in the page resources under the keys colStt, colTenDichVu
        /// and colThanhTien; each sets black, vertically centered text, a caption and a font size
        /// scaled by var_FontSizeUnit. Convert.ToInt32 rounds halves to even, so a unit of 1.25
        /// gives 25 for base size 20 and 22 for base size 18 (from 22.5). Resources.Add throws on a
        /// key already present, which is why this runs once, from the constructor.
        /// </summary>
        private void CreateStyle() {
            var styleStt = new Style(typeof(Label)) {
                Setters = {
                new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 20) },
                new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.STT },
                }
            };
            Resources.Add("colStt", styleStt);

            var styleTenDichVu = new Style(typeof(Label)) {
                Setters = {
                new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 20) },
                new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.DichVu },
                }
            };
            Resources.Add("colTenDichVu", styleTenDichVu);

            var styleThanhTien = new Style(typeof(Label)) {
                Setters = {
                new Setter { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18) },
                new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.TextProperty, Value = eClinic.Droid.AppResources.ChiPhi },
                }
            };
            Resources.Add("colThanhTien", styleThanhTien);
        }
    }
}
