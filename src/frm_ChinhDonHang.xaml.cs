/*
 * Lets the user edit the item lines of one existing order. It loads the lines through the
 * GetDonHang procedure, binds them to a DevExpress grid, recomputes each line's amount as its
 * quantity is edited, and writes the selected lines back as JSON. The static order fields (order
 * code, table code and name, order date) must be set before the page is constructed, because the
 * constructor reads them to load data and fill the header labels. The grid's edit handlers all act
 * on the row stored by the last tap, and quantity edits decide through Chon which lines are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using Newtonsoft.Json;
using Acr.UserDialogs;
using DevExpress.XamarinForms.CollectionView;
using eClinic.Droid;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ChinhDonHang : ContentPage
    {
        /// <summary>
        /// Full list of order lines. The search box only changes what the grid shows, while saving
        /// reads from this list, so lines hidden by a search are still saved if they are marked
        /// Chon.
        /// </summary>
        private List<DonHang_Model> lstSource;
        public static DateTime var_NgayDonHang;
        public static string var_MaBan = "";
        public static string var_TenBan = "";
        public static string var_MaDonHang = "";
        /// <summary>
        /// Row handle of the last tapped grid row. It is static, so it is shared by every instance
        /// of this page and is not reset when a new page opens.
        /// </summary>
        static int var_DongHienTai = 0;

        /// <summary>
        /// Running count used only by the custom total summary.
        /// </summary>
        int count = 0;
        public frm_ChinhDonHang()
        {
            InitializeComponent();

            this.Title = AppResources.ChinhSua;
            sbrTimKiem.Placeholder = AppResources.NhapThongTinCanTim;

            CreateStyle();
            LayDuLieu();

            // Matches product names regardless of case by upper-casing both sides, so typing "ca"
            // matches a product named "Cafe". An empty or whitespace-only query rebinds the full
            // list.
            sbrTimKiem.TextChanged += (sender, e) =>
            {
                string var_strTimKiem = (sbrTimKiem.Text ?? "").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    grdView.ItemsSource = lstSource;
                    return;
                }
                else
                {
                    grdView.ItemsSource = lstSource.Where(x => x.TenHH.ToUpper().Contains(var_strTimKiem));
                }
            };

            grdView.ShowingEditor += GrdView_ShowingEditor;
            grdView.Tap += GrdView_Tap;
            grdView.ValidateCell += GrdView_ValidateCell;
            // The order date is shown as day/month/year with 24-hour time.
            lblNgayDonHang.Text = AppResources.Ngay + ": " + var_NgayDonHang.ToString("dd/MM/yyyy HH:mm:ss");
            lblTenBan.Text = var_TenBan;

            btnLuu.Text = AppResources.Luu;
        }

        /// <summary>
        /// Builds a custom total for the ThanhTien column. The count is reset when the grid starts
        /// the summary. For each row whose value, cast to bool, is false, the count goes up by one,
        /// and the total shows the running count.
        /// </summary>
        private void GrdView_CalculateCustomSummary(object sender, CustomSummaryEventArgs e)
        {
            if (e.FieldName.ToString() == "ThanhTien" && e.IsTotalSummary)
            {
                if (e.SummaryProcess == CustomSummaryProcess.Start)
                    count = 0;

                if (e.SummaryProcess == CustomSummaryProcess.Calculate)
                {
                    if (!(bool)e.FieldValue)
                        count++;
                    e.TotalValue = count;
                }
            }
        }
        private void CboKho_SelectionChanged(object sender, EventArgs e)
        {
            LayDuLieu();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, so O'Neil
        /// becomes O''Neil. A null input stays null, and string concatenation then turns it into an
        /// empty string.
        /// </summary>
        static string SqlText(string pGiaTri)
        {
            return pGiaTri?.Replace("'", "''");
        }

        void LayDuLieu()
        {
            string var_strSQL = "EXECUTE GetDonHang @DieuKien=6" +
                                                    ", @MaDV='" + SqlText(PublicValue.var_MaDonVi) +
                                                    "', @MaDonHang='" + SqlText(var_MaDonHang) + "'";
            string var_json = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();

            lstSource = JsonConvert.DeserializeObject<List<DonHang_Model>>(var_json);
            lstSource = lstSource.Select(x =>
            {

                // The returned value holds only a file name, which is turned into a path under the
                // product image folder.
                x.HinhDaiDienLocal = PublicValue.var_PathImageSanPham + "/" + x.HinhDaiDienLocal;
                return x;
            }).ToList();

            for (int i = 0; i < lstSource.Count; i++)
            {
                // When a remote image name exists, the download helper gets both the local path
                // and the remote name. Otherwise the row shows a bundled placeholder image.
                if (PublicFunction.CheckNullValue(lstSource[i].HinhDaiDien) != "")
                {
                    PublicFunction.CheckImgCanDownload(lstSource[i].HinhDaiDienLocal, lstSource[i].HinhDaiDien);
                }
                else
                {
                    lstSource[i].HinhDaiDienLocal = "NoImage_NhanVien_64x.png";
                }

                // Drops cached copies of this path so the current file is shown rather than an
                // older cached image.
                FFImageLoading.Forms.CachedImage.InvalidateCache(lstSource[i].HinhDaiDienLocal, FFImageLoading.Cache.CacheType.All, true);
            }


            grdView.ItemsSource = lstSource;
        }

        private void GrdView_Tap(object sender, DataGridGestureEventArgs e)
        {
            // Stored because the editor and validation handlers write to this row rather than to
            // the row in their own event arguments.
            var_DongHienTai = e.RowHandle;
        }

        private void GrdView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            // Opening the quantity editor unselects the line first. Validation selects it again
            // only when the new quantity is accepted with a price above zero.
            if (e.FieldName == "SoLuong")
                grdView.SetCellValue(var_DongHienTai, "Chon", false);
        }

        private void GrdView_ValidateCell(object sender, DataGridValidationEventArgs e)
        {
            try
            {
                if (e.FieldName == "SoLuong")
                {
                    double OldValue = (double)e.OldValue;
                    double NewValue = (double)e.NewValue;
                    // The paid-quantity check runs first, so it takes priority over the zero
                    // check. With 2 already paid, entering 1 restores the old quantity. With 0
                    // paid, entering 0 clears the row, while entering -1 is below 0 and so also
                    // restores the old quantity.
                    if (NewValue < (double)grdView.GetCellValue(var_DongHienTai, "SoLuongDaThanhToan"))
                    {
                        TinhThanhTien(2, NewValue, OldValue);
                    }
                    else if (NewValue <= 0)
                    {
                        TinhThanhTien(0, NewValue, OldValue);
                    }
                    else
                        TinhThanhTien(1, NewValue, OldValue);
                }
            }
            catch (Exception ex)
            {
                // Cast failures, such as a cell that does not hold a boxed double, end up here and
                // are shown to the user with the full exception text.
                UserDialogs.Instance.AlertAsync(ex.ToString(), AppResources.Loi, "OK");
            }
        }

        /// <summary>
        /// pDieuKien picks the outcome: 0 clears the line, 1 accepts the quantity, and 2 puts the
        /// old quantity back. The amount is quantity times GiaBan (3 x 25000 = 75000). It is
        /// computed up front, though only case 1 uses it.
        /// </summary>
        void TinhThanhTien(int pDieuKien, double pSoLuong, double pSoLuongCu)
        {
            double dblThanhTien = pSoLuong * (double)grdView.GetCellValue(var_DongHienTai, "GiaBan");

            switch (pDieuKien)
            {
                case 0:
                    grdView.SetCellValue(var_DongHienTai, "SoLuong", 0);
                    grdView.SetCellValue(var_DongHienTai, "ThanhTien", 0);
                    grdView.SetCellValue(var_DongHienTai, "Chon", false);

                    // A zero quantity drops the line without a message. Only a negative quantity
                    // raises the warning.
                    if (pSoLuong < 0)
                        UserDialogs.Instance.AlertAsync(AppResources.SoLuongKhongHopLe, AppResources.ThongBao, "OK");
                    break;
                case 1:
                    grdView.SetCellValue(var_DongHienTai, "SoLuong", pSoLuong);
                    grdView.SetCellValue(var_DongHienTai, "ThanhTien", dblThanhTien);
                    // A line priced at 0 keeps its quantity and amount but stays unselected, so it
                    // is not saved.
                    if ((double)grdView.GetCellValue(var_DongHienTai, "GiaBan") > 0)
                        grdView.SetCellValue(var_DongHienTai, "Chon", true);
                    break;
                case 2:
                    grdView.SetCellValue(var_DongHienTai, "SoLuong", pSoLuongCu);
                    break;
            }
        }

        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only lines marked Chon are sent. They go as one JSON array in @JSONLine together
                // with @DieuKien=11.
                List<DonHang_Model> ListLine = lstSource.Where(x => x.Chon == true).ToList();

                string jsonLine = JsonConvert.SerializeObject(ListLine);
                // The date is written as yyyy-MM-dd HH:mm:ss, and the JSON literal carries the N
                // prefix so SQL Server reads it as Unicode text.
                string var_strSQL = "EXECUTE GetDonHang @DieuKien=11" +
                                                        ", @MaDonHang='" + SqlText(var_MaDonHang) +
                                                        "', @MaBan='" + SqlText(var_MaBan) +
                                                        "',  @NgayDonHang='" + var_NgayDonHang.ToString("yyyy-MM-dd HH:mm:ss") +
                                                        "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) +
                                                        "', @MaDV='" + SqlText(PublicValue.var_MaDonVi) +
                                                        "', @JSONLine=N'" + SqlText(jsonLine) + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQL, null);
                // PopAsync is not awaited, so the success alert appears while the page is closing.
                // If the database call throws, both steps are skipped and an error alert is shown
                // instead.
                Navigation.PopAsync();
                UserDialogs.Instance.Alert(AppResources.XuLyThanhCong, AppResources.ThongBao, "OK");
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert(AppResources.Loi + ": " + ex.ToString(), AppResources.Loi, "OK");
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebinding here shows the full list whenever the page comes back into view, even if a
            // search had filtered it. The search text stays in the bar.
            grdView.ItemsSource = lstSource;
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }

        /// <summary>
        /// Adds four Label header styles to the page resources under fixed keys. A second call
        /// would fail, because Resources.Add rejects a duplicate key. Font sizes are scaled by
        /// var_FontSizeUnit, and Convert.ToInt32 rounds halves to even, so a unit of 1.25 gives 18
        /// x 1.25 = 22.5, which becomes 22.
        /// </summary>
        void CreateStyle()
        {
            var STYLE_colHinhAnh = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter() { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter() { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter() { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter() { Property = Label.TextProperty, Value = AppResources.Hinh},
                }
            };

            Resources.Add("colHinhAnh", STYLE_colHinhAnh);

            var STYLE_colThongTinHangHoa = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter() { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter() { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter() { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter() { Property = Label.TextProperty, Value = AppResources.SanPham},
                }
            };
            Resources.Add("colThongTinHangHoa", STYLE_colThongTinHangHoa);
            // The quantity header uses a larger factor, 20 instead of 18.
            var STYLE_colSoLuong = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter() { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 20)},
                    new Setter() { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter() { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter() { Property = Label.TextProperty, Value = AppResources.SoLuongVietTat},
                }
            };
            Resources.Add("colSoLuong", STYLE_colSoLuong);
            var STYLE_colThanhTien = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter() { Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter() { Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter() { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter() { Property = Label.TextProperty, Value = AppResources.ThanhTienVietTat},
                }
            };

            Resources.Add("colThanhTien", STYLE_colThanhTien);
        }
    }
}
