/*
 * Lists prescription templates from a SQL Server stored procedure in a DevExpress grid, filters
 * them on the device as the user types, and either manages them (mode 0) or picks one for the
 * prescription page (mode 1). Tapping a row copies its code, name and creation date into static
 * fields, which the edit, view and delete handlers then read. In mode 1 the tap also writes the
 * code into frm_RaToaThuoc and closes the page. LayDuLieu builds the query for the current mode,
 * runs it, deserializes the JSON into lstSource and binds it to the grid. Other pages steer this
 * page through static fields: var_MaChanDoan and var_Tuoi filter mode 1, and var_ReLoad makes
 * OnAppearing reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using DevExpress.XamarinForms.DataGrid;
using Newtonsoft.Json;
using Acr.UserDialogs;
using DevExpress.XamarinForms.Editors;

namespace eClinic
{
    public partial class frm_ToaThuocMau : ContentPage
    {
        /// <summary>
        /// Row handle of the last tapped row, used only to read that row's cells.
        /// </summary>
        private static int var_DongHienTai = 0;
        /// <summary>
        /// Page mode: 0 for manage, 1 for pick. It is static, so creating another instance
        /// overwrites it for every instance, and OnAppearing may reset it to 0.
        /// </summary>
        private static int var_DieuKien = 0;
        /// <summary>
        /// Full result of the last load; the search box always filters this list rather than
        /// querying again.
        /// </summary>
        private List<ToaThuocMau_Model> lstSource;

        /// <summary>
        /// Code of the selected template. An empty value means no row is selected, and each
        /// LayDuLieu clears it.
        /// </summary>
        public static string var_MaToaThuocMau = "";
        public static string var_TenToaThuocMau = "";
        /// <summary>
        /// Filters used only by the mode 1 query; they must be set before the page loads.
        /// </summary>
        public static string var_MaChanDoan = "";
        public static DateTime var_NgayTao;
        /// <summary>
        /// When true, the next OnAppearing reloads the grid and then sets it back to false.
        /// </summary>
        public static bool var_ReLoad = false;
        public static int var_Tuoi = 0;
        private string var_strSQL = "";
        private string var_strJSON = "";

        /// <summary>
        /// Form ToaThuocMau.
        /// </summary>
        /// <param name="pDieuKien">Giá trị 0: Xem, Chỉnh, Xóa; Giá trị 1: Chọn ToaThuocMau gán vào Ra Toa Thuốc.</param>
        public frm_ToaThuocMau(int pDieuKien = 0)
        {
            InitializeComponent();

            Title = eClinic.Droid.AppResources.ToaThuocMau;
            CreateStyle();
            sbrTimKiem.Placeholder = eClinic.Droid.AppResources.NhapThongTinCanTim;
            btnXoa.Text = eClinic.Droid.AppResources.Xoa;
            btnChinh.Text = eClinic.Droid.AppResources.Chinh;
            var_DieuKien = pDieuKien;

            // Mode 0 adds the toolbar actions and shows Edit and Delete; mode 1 only allows
            // picking a row by tapping it.
            if (var_DieuKien == 0)
            {
                ToolbarItem btnThemMoi = new ToolbarItem { Text = "Thêm mới", IconImageSource = "ThemMoi_48x.png" };
                this.ToolbarItems.Add(btnThemMoi);
                btnThemMoi.Clicked += BtnThemMoi_Clicked;
                ToolbarItem btnXem = new ToolbarItem { Text = "Xem chi tiết", IconImageSource = "XemChiTiet_48x.png" };
                this.ToolbarItems.Add(btnXem);
                btnXem.Clicked += BtnXem_Clicked;
                ToolbarItem btnLayDuLieu = new ToolbarItem { Text = "Lấy dữ liệu", IconImageSource = "LayDuLieu_48x.png" };
                this.ToolbarItems.Add(btnLayDuLieu);
                btnLayDuLieu.Clicked += BtnLayDuLieu_Clicked;
                btnChinh.IsVisible = true;
                btnXoa.IsVisible = true;
            }
            else
            {
                btnChinh.IsVisible = false;
                btnXoa.IsVisible = false;
            }

            grdView.Tap += GrdView_Tap;

            // Loads data before the search handler is attached, so lstSource already holds the
            // result when typing starts.
            LayDuLieu();

            sbrTimKiem.TextChanged += (sender, e) =>
            {
                // Null text counts as empty, and both sides are upper-cased for a case-insensitive
                // match: "amox" matches "Amoxicillin". Blank or whitespace-only text restores the
                // full list.
                string var_strTimKiem = (sbrTimKiem.Text == null ? "" : sbrTimKiem.Text).ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    grdView.ItemsSource = lstSource;
                    return;
                }
                // A row stays if any of the four fields contains the text. The result is a lazy
                // sequence that the grid evaluates.
                grdView.ItemsSource = lstSource.Where(x => x.MaToaThuocMau.ToUpper().Contains(var_strTimKiem)
                                                        || x.TenToaThuocMau.ToUpper().Contains(var_strTimKiem)
                                                        || x.TenChanDoan.ToUpper().Contains(var_strTimKiem)
                                                        || x.ThongTinHangHoa.ToUpper().Contains(var_strTimKiem));
            };
        }

        /// <summary>
        /// Passes the current code to the edit form through its static field, then opens that form
        /// with argument 1.
        /// </summary>
        private async void BtnChinhSua_Clicked(object sender, EventArgs e)
        {
            try
            {
                frm_ThemToaThuocMau.var_MaToaThuocMau = var_MaToaThuocMau;
                await Navigation.PushAsync(new frm_ThemToaThuocMau(1));
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }
        /// <summary>
        /// Argument 0 opens the form for a new template, with no selection needed.
        /// </summary>
        private async void BtnThemMoi_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new frm_ThemToaThuocMau(0));
        }
        private async void BtnXem_Clicked(object sender, EventArgs e)
        {
            // Viewing needs a tapped row; CheckNullValue returning "" means nothing is selected.
            if (PublicFunction.CheckNullValue(var_MaToaThuocMau) == "")
            {
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonDongDuLieu, eClinic.Droid.AppResources.ThongBao, "OK");
                return;
            }
            await Navigation.PushAsync(new frm_XemToaThuocMau(var_MaToaThuocMau));
        }
        private void BtnLayDuLieu_Clicked(object sender, EventArgs e)
        {
            LayDuLieu();
        }
        private async void btnChinh_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PublicFunction.CheckNullValue(var_MaToaThuocMau) == "")
                {
                    UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonDongDuLieu, eClinic.Droid.AppResources.ThongBao, "OK");
                    return;
                }
                // Both the code and the creation date are assigned before the edit form is
                // created.
                frm_ThemToaThuocMau.var_MaToaThuocMau = var_MaToaThuocMau;
                frm_ThemToaThuocMau.var_NgayTao = var_NgayTao;
                await Navigation.PushAsync(new frm_ThemToaThuocMau(1));
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(eClinic.Droid.AppResources.Loi + ": " + ex.ToString(), eClinic.Droid.AppResources.Loi, "OK");
            }
        }
        private async void btnXoa_Clicked(object sender, EventArgs e)
        {
            if (PublicFunction.CheckNullValue(var_MaToaThuocMau) == "")
            {
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.ChuaChonDongDuLieu, eClinic.Droid.AppResources.ThongBao, "OK");
                return;
            }
            // Deletion happens only after the user confirms. The prompt shows the selected
            // template's name.
            bool var_Xoa = await UserDialogs.Instance.ConfirmAsync(eClinic.Droid.AppResources.BanMuonXoaDuLieuDangChon + ": " + var_TenToaThuocMau + "?", eClinic.Droid.AppResources.XacNhan, eClinic.Droid.AppResources.DongY, eClinic.Droid.AppResources.Huy);
            if (var_Xoa)
            {
                // Condition 3 of the same procedure deletes the template and passes the login
                // account. Every text value goes through SqlText.
                string var_strSQLXoa = "EXECUTE GetToaThuocMau @DieuKien = 3, @MaToaThuocMau = '" + SqlText(var_MaToaThuocMau) + "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQLXoa, null);
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.XuLyThanhCong, eClinic.Droid.AppResources.ThongBao, "OK");
                // Reloading refreshes the grid and also clears the selection.
                LayDuLieu();
            }
        }
        #region Hàm, Sub
        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL string literal: O'Brien becomes
        /// O''Brien. Convert.ToString turns a null object into an empty string.
        /// </summary>
        private static string SqlText(object pGiaTri)
        {
            return Convert.ToString(pGiaTri).Replace("'", "''");
        }
        /// <summary>
        /// Contains no await, so the whole body runs synchronously on the caller's thread. The grid
        /// is filled before the constructor returns.
        /// </summary>
        private async void LayDuLieu()
        {
            var_MaToaThuocMau = "";
            if (var_DieuKien == 0)
            {
                // Mode 0 lists every template for the current unit and language, using condition
                // 0.
                var_strSQL = "EXECUTE GetToaThuocMau @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "' ";
            }
            else
            {
                // Mode 1 uses condition 6 and adds the diagnosis and age. Age is an int, so it is
                // appended without quotes.
                var_strSQL = "EXECUTE GetToaThuocMau @DieuKien=6, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "', @MaChanDoan='" + SqlText(var_MaChanDoan) + "', @TuoiBD=" + var_Tuoi;
            }
            var_strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            // The grid binds to this list. The search handler and the empty check in OnAppearing
            // read it as well.
            lstSource = JsonConvert.DeserializeObject<List<ToaThuocMau_Model>>(var_strJSON);

            grdView.ItemsSource = lstSource;
        }
        private void GrdView_Tap(object sender, DataGridGestureEventArgs e)
        {
            try
            {
                // The row handle comes from the tap, and the cells are read by field name. Any
                // failure here is swallowed by the empty catch.
                var_DongHienTai = e.RowHandle;
                var_MaToaThuocMau = (string)grdView.GetCellValue(var_DongHienTai, "MaToaThuocMau");
                var_TenToaThuocMau = (string)grdView.GetCellValue(var_DongHienTai, "TenToaThuocMau");
                var_NgayTao = Convert.ToDateTime(grdView.GetCellValue(var_DongHienTai, "NgayTao"));

                // In pick mode the code goes straight to the prescription page, and the page
                // closes without awaiting navigation.
                if (var_DieuKien == 1)
                {
                    frm_RaToaThuoc.var_MaToaThuocMau = var_MaToaThuocMau;
                    Navigation.PopAsync();
                }
            }
            catch { }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads the Google ad into DongQuangCao each time the page appears.
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
            if (var_ReLoad == true)
            {
                // The grid source is cleared before the reload, so the grid rebinds to the new
                // list.
                grdView.ItemsSource = null;
                LayDuLieu();
                var_ReLoad = false;
            }

            // In pick mode with no matching template (e.g. none fits the diagnosis and age), the
            // page closes and shows a notice. It then drops back to mode 0 so the check does not
            // fire again.
            if (lstSource.Count == 0 && var_DieuKien == 1)
            {
                Navigation.PopAsync();
                UserDialogs.Instance.Alert(eClinic.Droid.AppResources.KhongTonTaiToaThuocMau, eClinic.Droid.AppResources.ThongBao, "OK");
                var_DieuKien = 0;
            }
        }
        #endregion
        #region Tạo Style

        /// <summary>
        /// Builds three Label styles that differ only in their text: size scaled from the font
        /// unit, black, vertically centred. They are registered in the page Resources under fixed
        /// keys. Adding a key that already exists throws, so this must run once per instance.
        /// </summary>
        private void CreateStyle()
        {
            //Style Dòng 1
            var styleThongTinToaThuocMau = new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        // Font size is the unit times 18, converted to int: a unit of 1.5 gives
                        // 27.
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18d)
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    } ,
                    new Setter {
                        Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter {
                        Property = Label.TextProperty,
                        Value = eClinic.Droid.AppResources.ThongTin
                    }
                }
            };
            // Key for the general-information label text.
            Resources.Add("colThongTinToaThuocMau", styleThongTinToaThuocMau);

            var styleThongTinHangHoa = new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18d)
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    } ,
                    new Setter {
                        Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter {
                        Property = Label.TextProperty,
                        Value = eClinic.Droid.AppResources.ThuocVaVatTu
                    }
                }
            };
            // Key for the drugs-and-supplies label text.
            Resources.Add("colThongTinHangHoa", styleThongTinHangHoa);

            var styleGhiChu = new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18d)
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Color.Black
                    } ,
                    new Setter {
                        Property = Label.VerticalTextAlignmentProperty,
                        Value = TextAlignment.Center
                    },
                    new Setter {
                        Property = Label.TextProperty,
                        Value = eClinic.Droid.AppResources.GhiChu
                    }
                }
            };
            // Key for the notes label text.
            Resources.Add("colGhiChu", styleGhiChu);
        }
        #endregion
    }
}
