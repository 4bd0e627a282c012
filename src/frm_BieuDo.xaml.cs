/*
 * Shows a revenue report for a chosen date range and report type, fetched as JSON from SQL Server
 * stored procedures and bound to the page as a model. The constructor loads the report types, sets
 * up the date pickers and hooks their change events. Those events only query while var_LayDuLieu
 * is true, and that flag turns true at the end of the first OnAppearing, so the defaults set
 * during construction trigger no queries. The static fields hold the last result and filters, so a
 * later page can show them again without querying.
 */
using DevExpress.XamarinForms.Editors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frm_BieuDo : ContentPage
    {
        /// <summary>
        /// Static, so the last loaded rows outlive this page instance; OnAppearing reuses them when
        /// a new page opens with pLayDuLieu false.
        /// </summary>
        public static List<BaoCaoDoanhSo_Model> lstSource;
        /// <summary>
        /// Index of the last report type used; the constructor selects it, so the first item is
        /// chosen until a load stores another.
        /// </summary>
        public static int var_Loai;
        public static DateTime var_TuNgay;
        public static DateTime var_DenNgay;
        public bool var_LayDuLieu;
        List<Lookup_Model> lstThongSo;
        public string var_strSQL = "";
        public string strJSON = "";
        public frm_BieuDo(bool pLayDuLieu = true)
        {
            InitializeComponent();

            Title = eClinic.Droid.AppResources.BieuDo;
            // A caller that asks for a load gets fresh rows, not the cached ones.
            if (pLayDuLieu) lstSource = null;
            BindingContext = new BaoCaoDoanhSo_Model(lstSource);

            dtpTuNgay.LabelText = eClinic.Droid.AppResources.TuNgay;
            dtpDenNgay.LabelText = eClinic.Droid.AppResources.DenNgay;
            cboLoai.LabelText = eClinic.Droid.AppResources.ChonLoai;

            // Fills the report type combo; its SelectedValue later becomes @LoaiBaoCao.
            var_strSQL = "EXECUTE GetThongSo @DieuKien=3, @MaThongSo='MaLoaiBaoCao', @NgonNgu='" + SqlText(PublicValue.var_NgonNgu) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstThongSo = JsonConvert.DeserializeObject<List<Lookup_Model>>(strJSON);
            cboLoai.ItemsSource = lstThongSo;
            cboLoai.SelectionChanged += CboLoai_SelectionChanged;

            // Both pickers allow dates from three months back to one month ahead.
            dtpTuNgay.MinDate = DateTime.Now.AddMonths(-3);
            dtpTuNgay.MaxDate = DateTime.Now.AddMonths(1);
            // Subtracting Day minus one gives the first of the month: on the 15th, AddDays(-14)
            // lands on the 1st, keeping the current time of day.
            dtpTuNgay.Date = DateTime.Now.AddDays(-DateTime.Now.Day + 1);
            dtpTuNgay.DateChanged += DtpTuNgay_DateChanged;

            dtpDenNgay.MinDate = DateTime.Now.AddMonths(-3);
            dtpDenNgay.MaxDate = DateTime.Now.AddMonths(1);
            // 23.9999 hours is 86399.64 seconds, so the default end sits just before midnight.
            dtpDenNgay.Date = DateTime.Now.Date.AddHours(23.9999);
            dtpDenNgay.DateChanged += DtpDenNgay_DateChanged;

            cboLoai.SelectedIndex = var_Loai;
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted T-SQL literal, for example
        /// O'Brien becomes O''Brien.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private void CboLoai_SelectionChanged(object sender, EventArgs e)
        {
            if (var_LayDuLieu)
            {
                LayDuLieu();
            }
        }

        private void DtpDenNgay_DateChanged(object sender, EventArgs e)
        {
            if (var_LayDuLieu)
            {
                // An end date before the start date marks the end picker and skips the query.
                if (dtpDenNgay.Date < dtpTuNgay.Date)
                {
                    dtpDenNgay.ErrorText = eClinic.Droid.AppResources.LoiTuNgay;
                    dtpDenNgay.HasError = true;
                    return;
                }
                // Both flags are cleared because a valid change on either side settles the range.
                dtpTuNgay.HasError = false;
                dtpDenNgay.HasError = false;
                LayDuLieu();
            }
        }

        private void DtpTuNgay_DateChanged(object sender, EventArgs e)
        {
            if (var_LayDuLieu)
            {
                if (dtpTuNgay.Date > dtpDenNgay.Date)
                {
                    dtpTuNgay.ErrorText = eClinic.Droid.AppResources.LoiDenNgay;
                    dtpTuNgay.HasError = true;
                    return;
                }
                dtpTuNgay.HasError = false;
                dtpDenNgay.HasError = false;
                LayDuLieu();
            }
        }

        private void LayDuLieu()
        {
            // A cleared date leaves the list as it is.
            if (!dtpTuNgay.Date.HasValue || !dtpDenNgay.Date.HasValue) return;
            // The end date is sent as 23:59:59 of its day, unlike the start date, so that the whole
            // final day is included.
            var_strSQL = "EXECUTE GetDoanhSo @DieuKien=2, @NgayBD = '" + dtpTuNgay.Date.Value.ToString("yyyy-MM-dd") + 
                         "',  @NgayKT='" + dtpDenNgay.Date.Value.ToString("yyyy-MM-dd") + " 23:59:59',  @MaDV='" + SqlText(PublicValue.var_MaDonVi) + "', @LoaiBaoCao=" + cboLoai.SelectedValue + 
                         ",  @NgonNgu = '" + SqlText(PublicValue.var_NgonNgu) + "'";
            strJSON = ExecuteDB.SelectSQLServer(var_strSQL).ToString();
            lstSource = JsonConvert.DeserializeObject<List<BaoCaoDoanhSo_Model>>(strJSON);
            // The filters are saved only after a query, so a restored page shows the range that
            // produced the cached rows.
            var_TuNgay = dtpTuNgay.Date.Value;
            var_DenNgay = dtpDenNgay.Date.Value;
            var_Loai = cboLoai.SelectedIndex;
            BindingContext = new BaoCaoDoanhSo_Model(lstSource);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The cache is reused only on the first appearance with a non-empty list. Setting the
            // dates here fires DateChanged while the flag is still false, so no query runs; later
            // appearances always query.
            if (!var_LayDuLieu && lstSource != null && lstSource.Count > 0)
            {
                BindingContext = new BaoCaoDoanhSo_Model(lstSource);

                dtpTuNgay.Date = var_TuNgay;
                dtpDenNgay.Date = var_DenNgay;
            }
            else
            {
                LayDuLieu();
            }
            var_LayDuLieu = true;
        }
    }
}
