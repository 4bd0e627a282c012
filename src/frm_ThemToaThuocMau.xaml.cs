/*
 * Creates or edits a prescription template, which holds a set of diagnoses, a name, an age range
 * and drug lines with quantities and instructions. The constructor picks add or edit mode from its
 * argument, loads data through stored-procedure calls whose JSON replies are deserialized into
 * models, and fills the grid and the instruction picker. Diagnoses come from a separate picker
 * page reached by an image tap, and OnAppearing rebuilds their text from the shared static list
 * each time the page shows. Saving serializes the diagnoses and the ticked drug lines, sends both
 * in one call, flags two other pages to reload and closes this page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.DataGrid;
using FFImageLoading;
using FFImageLoading.Forms;
using static Xamarin.Essentials.Permissions;
using DevExpress.XamarinForms.Editors;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_ThemToaThuocMau : ContentPage
    {
        /// <summary>
        /// Full drug list from LayDuLieu; the search filter narrows views of it, and save reads the
        /// Chon and SoLuong values from these objects.
        /// </summary>
        private List<DonHang_Model> lstHangHoa;
        /// <summary>
        /// Public and static, so it outlives the page; add mode sets it to null, while OnAppearing
        /// and save read it.
        /// </summary>
        public static List<ChanDoan_Model> lstChanDoan;
        private List<Lookup_Model> lstChiDan;
        public static DateTime var_NgayTao;
        /// <summary>
        /// Row handle of the last tapped grid row, written by Tap and read by TapConfirmed; being
        /// static, it keeps its value across page instances.
        /// </summary>
        private static int var_DongHienTai = 0;
        /// <summary>
        /// In edit mode the constructor never assigns this, so it must already hold the template
        /// key when the page is built.
        /// </summary>
        public static string var_MaToaThuocMau = "";
        public static string var_strSQL = "", var_strJSON = "";
        /// <summary>
        /// 0 means add and anything above 0 means edit; LayDuLieu and the constructor both branch
        /// on it.
        /// </summary>
        public static int var_DieuKien = 0;

        public frm_ThemToaThuocMau(int pDieuKien = 0)
        {
            InitializeComponent();
            Title = Droid.AppResources.RaToaThuoc;
            sbrTimKiemHangHoa.Placeholder = Droid.AppResources.NhapThongTinCanTim;
            CreateStyle();
            // Case-insensitive search on code or name, e.g. "para" matches "Paracetamol"; blank
            // text restores the whole list.
            sbrTimKiemHangHoa.TextChanged += (s, e) =>
            {
                string var_strTimKiem = (sbrTimKiemHangHoa.Text ?? "").ToUpper();
                if (string.IsNullOrWhiteSpace(var_strTimKiem))
                {
                    grdViewHangHoa.ItemsSource = lstHangHoa;
                    return;
                }
                grdViewHangHoa.ItemsSource = lstHangHoa.Where(x => x.MaHH.ToUpper().Contains(var_strTimKiem) || x.TenHH.ToUpper().Contains(var_strTimKiem));
            };

            grdViewHangHoa.Tap += GrdViewHangHoa_Tap;
            grdViewHangHoa.TapConfirmed += GrdViewHangHoa_TapConfirmed;
            btnLuu.Text = Droid.AppResources.Luu;

            var toolbarItemNgay = new ToolbarItem();
            ToolbarItems.Add(toolbarItemNgay);
            var_DieuKien = pDieuKien;
            // A new template's key is made before LayDuLieu, so its drug list carries no ticks.
            // New template key is the unit code, "_TTM_" and the current time as an OLE
            // Automation date, with ',' turned into '.' so locales that use a decimal comma
            // yield the same form; e.g. 45000.5 gives "<unit>_TTM_45000.5".
            if (var_DieuKien == 0) var_MaToaThuocMau = PublicValue.var_MaDonVi + "_TTM_" + DateTime.Now.ToOADate().ToString().Replace(',', '.');
            LayDuLieu();
            // In edit mode the header fields are read from the first diagnosis row that LayDuLieu
            // loaded.
            if (var_DieuKien > 0) //SỬA
            {
                Title = Droid.AppResources.ChinhSua;
                edtTenToaThuocMau.Text = lstChanDoan[0].TenToaThuocMau;
                edtTuoiBD.Value = lstChanDoan[0].TuoiBD;
                edtTuoiKT.Value = lstChanDoan[0].TuoiKT;
                var_NgayTao = lstChanDoan[0].NgayTao;
            }
            else //THÊM MỚI
            {
                Title = Droid.AppResources.ThemMoi;
                // Clearing the shared list means OnAppearing shows no diagnoses until some are
                // picked.
                lstChanDoan = null;
                var_NgayTao = DateTime.Now;
            }
            // Edit keeps the stored creation time and add uses the current time; the same value is
            // sent as @NgayTao on save.
            toolbarItemNgay.Text = Droid.AppResources.Ngay + ": " + var_NgayTao.ToString("dd/MM/yyyy HH:mm:ss");
            cboChiDan.PlaceholderText = Droid.AppResources.ChonChiDan;//Chọn Chỉ Dẫn
            string strSQL = "EXECUTE GetChiDan @DieuKien=0, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            string strJSON = ExecuteDB.SelectSQLServer(strSQL, null).ToString();
            lstChiDan = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboChiDan.ItemsSource = lstChiDan;
            grdViewHangHoa.Unfocused += GrdViewHangHoa_Unfocused;
        }
        /// <summary>
        /// Turns any value into text, with null giving "", and doubles each single quote so the
        /// value stays inside the quoted SQL literal; e.g. a'b becomes a''b.
        /// </summary>
        private static string SqlText(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }
        private void GrdViewHangHoa_Unfocused(object sender, FocusEventArgs e)
        {

        }
        /// <summary>
        /// Acts on the row recorded by the earlier Tap, not on the row in e. A tap on Chon toggles
        /// the tick, while a tap on the quantity or instruction cell clears it, so an edited row
        /// must be ticked again before save includes it. Any exception is ignored.
        /// </summary>
        private void GrdViewHangHoa_TapConfirmed(object sender, DataGridGestureEventArgs e)
        {
            try
            {
                if (e.FieldName == "Chon")
                {
                    if ((bool)grdViewHangHoa.GetCellValue(var_DongHienTai, "Chon") == false)
                    {
                        grdViewHangHoa.SetCellValue(var_DongHienTai, "Chon", true);
                    }
                    else
                    {
                        grdViewHangHoa.SetCellValue(var_DongHienTai, "Chon", false);
                    }
                }
                if (e.FieldName == "SoLuong" || e.FieldName == "MaChiDan")
                {
                    grdViewHangHoa.SetCellValue(var_DongHienTai, "Chon", false);
                }
            }
            catch
            { }
        }
        /// <summary>
        /// TapConfirmed reads this value to know which row to change.
        /// </summary>
        private void GrdViewHangHoa_Tap(object sender, DataGridGestureEventArgs e)
        {
            var_DongHienTai = e.RowHandle;
        }

        /// <summary>
        /// In edit mode this first loads the template's diagnoses. In both modes it then loads the
        /// unit's drug list for the template key and binds it to the grid, which replaces any
        /// active filter.
        /// </summary>
        private void LayDuLieu()
        {
            if (var_DieuKien > 0)
            {
                //Lấy chẩn đoán
                var_strSQL = "EXECUTE GetToaThuocMau @DieuKien=2, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "', @MaToaThuocMau='" + SqlText(var_MaToaThuocMau) + "'";
                var_strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
                lstChanDoan = JsonConvert.DeserializeObject<List<ChanDoan_Model>>(var_strJSON);                
                // The call returns a row per drug line, so each diagnosis is kept once.
                lstChanDoan = lstChanDoan.GroupBy(x => x.MaChanDoan).Select(x => x.First()).ToList();
            }

            //Lấy hàng hóa
            var_strSQL = "EXECUTE GetHangHoa @DieuKien=3, @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @MaToaThuocMau='" + SqlText(var_MaToaThuocMau) + "', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            string strJSON = ExecuteDB.SelectSQLServer(var_strSQL, null).ToString();
            lstHangHoa = JsonConvert.DeserializeObject<List<DonHang_Model>>(strJSON);
            grdViewHangHoa.ItemsSource = lstHangHoa;
        }
        private void btnLuu_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PublicFunction.CheckNullValue((edtChanDoan.Text)) == "")
                {
                    UserDialogs.Instance.Alert(Droid.AppResources.ChuaChonChanDoan, Droid.AppResources.ThongBao, "OK");
                    return;
                }
                // Only ticked lines with a positive quantity are saved; e.g. ticked rows with
                // quantities 2, 0 and 1 send two lines.
                List<DonHang_Model> var_Line = lstHangHoa.Where(x => x.Chon == true && x.SoLuong > 0.0).ToList();
                if(var_Line.Count == 0)
                    {
                    UserDialogs.Instance.Alert(Droid.AppResources.ChuaChonThuoc, Droid.AppResources.ThongBao, "OK");
                    return;
                }    
                // Form values go into the first diagnosis before the whole list is serialized as
                // @JSONHeader. The casts truncate ages, e.g. 12.7 becomes 12.
                lstChanDoan[0].TenToaThuocMau = edtTenToaThuocMau.Text;
                lstChanDoan[0].TuoiBD = (int)edtTuoiBD.Value;
                lstChanDoan[0].TuoiKT = (int)edtTuoiKT.Value; ;

                string var_strHeader = JsonConvert.SerializeObject(lstChanDoan);
                string var_strLine = JsonConvert.SerializeObject(var_Line);

                // A single call saves both header and lines. The JSON texts go as N'' Unicode
                // literals with their quotes doubled, and the date uses a fixed year-first
                // pattern.
                string var_strSQL = "EXECUTE GetToaThuocMau @DieuKien=5, @MaToaThuocMau='" + SqlText(var_MaToaThuocMau) +
                    "',  @NgayTao='" + var_NgayTao.ToString("yyyy-MM-dd HH:mm:ss") +
                    "', @TaiKhoan='" + SqlText(PublicValue.var_MaDangNhap) +
                    "', @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "',  @JSONHeader=N'" + SqlText(var_strHeader) +
                    "', @JSONLine=N'" + SqlText(var_strLine) + "'";
                ExecuteDB.ExecuteSQLServer(var_strSQL, null);

                // Makes the list and view pages reload when shown again; PopAsync is not awaited,
                // so the alert is raised while the page is closing.
                frm_ToaThuocMau.var_ReLoad = true;
                frm_XemToaThuocMau.var_ReLoad = true;
                Navigation.PopAsync();
                UserDialogs.Instance.Alert(Droid.AppResources.XuLyThanhCong, Droid.AppResources.ThongBao, "OK");

            }
            catch (Exception ex)
            {
                // On failure the full exception text is shown and the page stays open with its
                // inputs.
                UserDialogs.Instance.Alert(Droid.AppResources.Loi + ": " + ex, Droid.AppResources.Loi, "OK");
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebuilt each time the page shows, so diagnoses picked elsewhere appear on return,
            // e.g. "A; B; ". The check at the start of save depends on this text being non-empty.
            edtChanDoan.Text = "";
            if (lstChanDoan != null)
                for (int i = 0; i < lstChanDoan.Count; i++)
                {
                    edtChanDoan.Text += lstChanDoan[i].TenChanDoan + "; ";
                }
            /*Quảng cáo Google*/
            PublicFunction.LayQuangCaoGoogle(DongQuangCao);
        }
        /// <summary>
        /// Each image grows to 1.5 times its size and shrinks back, 100 ms each way, before acting.
        /// Its ClassId, in any case, picks the action; only "CHANDOAN" is handled, which passes the
        /// template key and opens the diagnosis picker with mode 3.
        /// </summary>
        private async void CachedImage_Clicked(object sender, EventArgs e)
        {
            var img = (CachedImage)sender;
            string ChucNang = img.ClassId;
            await img.ScaleTo(1.5, 100, Easing.CubicIn);
            await img.ScaleTo(1, 100, Easing.CubicOut);

            switch (ChucNang.ToUpper())
            {
                case "CHANDOAN":
                    frm_ChonChanDoan.var_MaDonHang = var_MaToaThuocMau;
                    await Application.Current.MainPage.Navigation.PushAsync(new frm_ChonChanDoan(3));
                    break;
            }
        }

        /// <summary>
        /// Adds three header label styles, for product, instruction and quantity, to the page
        /// resources; Resources.Add throws on a duplicate key. The font size is 18 times
        /// var_FontSizeUnit passed to Convert.ToInt32, which rounds half to even: 1.25 gives 22.5,
        /// which becomes 22.
        /// </summary>
        private void CreateStyle()
        {
            var styleColHeader = new Style(typeof(Label))
            {
                Setters = {
                    new Setter{Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter{Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter{Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter{Property = Label.TextProperty, Value = Droid.AppResources.SanPham }
                }
            };
            this.Resources.Add("colThongTinHangHoa", styleColHeader);

            var styleColChiDan = new Style(typeof(Label))
            {
                Setters = {
                    new Setter{Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter{Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter{Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter{ Property = Label.TextProperty, Value = Droid.AppResources.ChiDan }
                }
            };
            this.Resources.Add("colChiDan", styleColChiDan);

            var styleColSoLuong = new Style(typeof(Label))
            {
                Setters = {
                    new Setter{Property = Label.FontSizeProperty, Value = Convert.ToInt32(PublicValue.var_FontSizeUnit * 18)},
                    new Setter{Property = Label.TextColorProperty, Value = Color.Black},
                    new Setter{Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter{Property = Label.TextProperty, Value = Droid.AppResources.SoLuongVietTat }
                }
            };
            this.Resources.Add("colSoLuong", styleColSoLuong);

        }
    }
}
