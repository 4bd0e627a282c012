/*
 * Drives the catalog screens of a logged-in clinic through AppSession: medicines, services,
 * diagnoses and usage instructions, each test starting from AccountTests.LoggedIn. Every test adds
 * records with the Thêm mới toolbar item and the save button. It then checks the rows the grdView
 * grid shows against its group filter and search bar. Finally it reopens one row with Edit,
 * changes it, sets cboTrangThai to 1, and checks that the reloaded row comes back locked. All four
 * tests share Save and Edit, and rows are read as the page's model types through app.Rows.
 */
using System.Linq;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using Xunit;

namespace eClinic.Tests
{
    public class CatalogTests
    {
        /// <summary>
        /// The tests expect a successful save to return to the list page, where the next toolbar
        /// item is then looked up.
        /// </summary>
        static void Save(AppSession app) => app.Find<SimpleButton>("btnLuu").SendClicked();

        /// <summary>Taps the row showing that value, then "Chỉnh sửa".</summary>
        static void Edit<T>(AppSession app, System.Func<T, bool> row)
        {
            // The index is the row's position among the grid's current rows, so it follows any
            // filter or search already applied; the tap selects the row before the edit toolbar
            // item is activated.
            var grid = app.Find<DataGridView>("grdView");
            grid.SendTap(app.Rows<T>().FindIndex(x => row(x)), "");
            app.Toolbar("Chỉnh sửa");
        }

        [Fact]
        public void MedicinesAreListedSearchedAddedEditedAndLocked()
        {
            using var app = AccountTests.LoggedIn();
            app.Tap("lblThuoc");
            app.Page<frm_HangHoa>();
            app.Toolbar("Chỉnh sửa");
            // Editing with no row selected only shows an alert.
            Assert.Contains("Chưa Chọn Dòng Dữ Liệu", app.Text);

            // Each pass starts from the list page that the previous save returned to.
            foreach (var (name, ingredient) in new[] { ("Panadol", "Paracetamol"), ("Amoxicillin 500mg", "Amoxicillin") })
            {
                app.Toolbar("Thêm mới");
                app.Find<TextEdit>("edtTenHH").Text = name;
                app.Find<TextEdit>("edtDvt").Text = "Viên";
                app.Find<TextEdit>("edtHoatChat").Text = ingredient;
                app.Find<TextEdit>("edtCongDung").Text = "Giảm đau";
                app.Find<NumericEdit>("edtGiaGoc").Value = 1000;
                app.Find<NumericEdit>("edtGiaBan").Value = 1500;
                Save(app);
            }
            app.Page<frm_HangHoa>();
            // The second medicine added is listed first, which matches name order.
            Assert.Equal(new[] { "Amoxicillin 500mg", "Panadol" }, app.Rows<HangHoa_Model>().Select(x => x.TenHH));
            Assert.Equal(LayoutOptions.End, app.Find<SearchBar>("sbrTimKiem").HorizontalOptions);
            // The lower-case term matches only Panadol's active ingredient, not its name, so the
            // search also looks in that field, regardless of case.
            app.Find<SearchBar>("sbrTimKiem").Text = "paracet";
            Assert.Equal("Panadol", Assert.Single(app.Rows<HangHoa_Model>()).TenHH);

            // Edit picks Panadol among the searched rows, here the only one, and the form opens
            // filled from the saved record, its price read as the decimal 1500.
            Edit<HangHoa_Model>(app, x => x.TenHH == "Panadol");
            Assert.Equal("Viên", app.Find<TextEdit>("edtDvt").Text);
            Assert.Equal(1500m, app.Find<NumericEdit>("edtGiaBan").Value);
            app.Find<NumericEdit>("edtGiaBan").Value = 2000;
            // Status value 1 locks the record; the reloaded row shows Khoa set and the new price.
            app.Find<ComboBoxEdit>("cboTrangThai").SelectedValue = "1";
            Save(app);
            var panadol = app.Rows<HangHoa_Model>().Single(x => x.TenHH == "Panadol");
            Assert.True(panadol.Khoa);
            Assert.Equal(2000, panadol.GiaBan);
        }

        [Fact]
        public void ServicesAreGroupedFilteredSearchedAddedEditedAndLocked()
        {
            using var app = AccountTests.LoggedIn();
            app.Tap("lblDichVu");
            // Two of the three services go in group CDHA and one in XN, so the grouped list shows
            // both a shared group and a single one.
            foreach (var (name, group) in new[] { ("Siêu âm bụng", "CDHA"), ("Công thức máu", "XN"), ("X-quang ngực", "CDHA") })
            {
                app.Toolbar("Thêm mới");
                app.Find<TextEdit>("edtTenDichVu").Text = name;
                app.Find<NumericEdit>("edtChiPhi").Value = 100000;
                app.Find<ComboBoxEdit>("cboNhomDichVu").SelectedValue = group;
                Save(app);
            }
            app.Page<frm_DichVu>();
            // The grid's single grouped column has a header template; creating it yields a
            // StackLayout whose only label carries the group caption.
            var header = (StackLayout)app.Find<DataGridView>("grdView").Columns.Single(x => x.IsGrouped).HeaderContentTemplate.CreateContent();
            Assert.Equal("Nhóm Dịch Vụ", header.Children.OfType<Label>().Single().Text);
            // Group codes are shown by their names, with CDHA's two rows ahead of XN's one.
            Assert.Equal(new[] { "Chẩn đoán hình ảnh", "Chẩn đoán hình ảnh", "Xét nghiệm" }, app.Rows<DichVu_Model>().Select(x => x.Group));
            var filter = app.Find<ComboBoxEdit>("cboNhomDichVu");
            filter.SelectedValue = "XN";
            Assert.Equal("Công thức máu", Assert.Single(app.Rows<DichVu_Model>()).TenDichVu);
            // An empty filter value shows every group again.
            filter.SelectedValue = "";
            Assert.Equal(3, app.Rows<DichVu_Model>().Count);
            // The term matches in the middle of a name, leaving just X-quang ngực.
            app.Find<SearchBar>("sbrTimKiem").Text = "quang";
            Assert.Equal("X-quang ngực", Assert.Single(app.Rows<DichVu_Model>()).TenDichVu);

            Edit<DichVu_Model>(app, x => x.TenDichVu == "X-quang ngực");
            // The edit form loads the group code back into its combo box.
            Assert.Equal("CDHA", app.Find<ComboBoxEdit>("cboNhomDichVu").SelectedValue);
            app.Find<TextEdit>("edtTenDichVu").Text = "X-quang ngực thẳng";
            app.Find<ComboBoxEdit>("cboTrangThai").SelectedValue = "1";
            Save(app);
            // Because the name changed, the edited row is found by the _DV_ in its code together
            // with the X-quang prefix.
            var service = app.Rows<DichVu_Model>().Single(x => x.MaDichVu.Contains("_DV_") && x.TenDichVu.StartsWith("X-quang"));
            Assert.Equal("X-quang ngực thẳng", service.TenDichVu);
            Assert.True(service.Khoa);
        }

        [Fact]
        public void DiagnosesAreGroupedFilteredSearchedAddedEditedAndLocked()
        {
            using var app = AccountTests.LoggedIn();
            app.Tap("lblChanDoan");
            // One diagnosis goes in each of NOI and NGOAI; the treatment text is built from the
            // name so the edit form can be checked against it.
            foreach (var (name, group) in new[] { ("Viêm họng", "NOI"), ("Gãy tay", "NGOAI") })
            {
                app.Toolbar("Thêm mới");
                app.Find<TextEdit>("edtTenChanDoan").Text = name;
                app.Find<ComboBoxEdit>("cboNhomBenh").SelectedValue = group;
                app.Find<TextEdit>("edtPhatDoDieuTri").Text = "Điều trị " + name;
                Save(app);
            }
            app.Page<frm_ChanDoan>();
            // Group codes are shown by their names, with NGOAI's row first.
            Assert.Equal(new[] { "Bệnh ngoại khoa", "Bệnh nội khoa" }, app.Rows<ChanDoan_Model>().Select(x => x.Group));
            app.Find<ComboBoxEdit>("cboNhomBenh").SelectedValue = "NOI";
            Assert.Equal("Viêm họng", Assert.Single(app.Rows<ChanDoan_Model>()).TenChanDoan);
            // The search keeps the group filter.
            app.Find<SearchBar>("sbrTimKiem").Text = "gãy";
            Assert.Empty(app.Rows<ChanDoan_Model>());
            // Switching the group to NGOAI with a new search term finds Gãy tay.
            app.Find<ComboBoxEdit>("cboNhomBenh").SelectedValue = "NGOAI";
            app.Find<SearchBar>("sbrTimKiem").Text = "tay";
            Assert.Equal("Gãy tay", Assert.Single(app.Rows<ChanDoan_Model>()).TenChanDoan);

            Edit<ChanDoan_Model>(app, x => x.TenChanDoan == "Gãy tay");
            // The form opens with the treatment text saved for that diagnosis.
            Assert.Equal("Điều trị Gãy tay", app.Find<TextEdit>("edtPhatDoDieuTri").Text);
            app.Find<ComboBoxEdit>("cboTrangThai").SelectedValue = "1";
            Save(app);
            // The list keeps its group filter when it reloads.
            Assert.Equal("Gãy tay", Assert.Single(app.Rows<ChanDoan_Model>()).TenChanDoan);
            // Clearing the filter brings both groups back, and the edited row shows as locked.
            app.Find<ComboBoxEdit>("cboNhomBenh").SelectedValue = "";
            Assert.True(app.Rows<ChanDoan_Model>().Single(x => x.TenChanDoan == "Gãy tay").Khoa);
        }

        [Fact]
        public void InstructionsAreListedSearchedAddedEditedAndLocked()
        {
            using var app = AccountTests.LoggedIn();
            app.Tap("lblChiDanDungThuoc");
            foreach (var text in new[] { "Uống sau ăn", "Ngậm dưới lưỡi" })
            {
                // Each instruction is saved with only a name, and each pass starts from the list
                // that the previous save returned to.
                app.Toolbar("Thêm mới");
                app.Find<TextEdit>("edtTenChiDan").Text = text;
                Save(app);
            }
            app.Page<frm_ChiDan>();
            // The instruction added second is listed first, which matches name order.
            Assert.Equal(new[] { "Ngậm dưới lưỡi", "Uống sau ăn" }, app.Rows<ChiDan_Model>().Select(x => x.TenChiDan));
            // A search for part of one name leaves a single row.
            app.Find<SearchBar>("sbrTimKiem").Text = "sau ăn";
            Assert.Single(app.Rows<ChiDan_Model>());

            Edit<ChiDan_Model>(app, x => x.TenChiDan == "Uống sau ăn");
            // The note is saved along with the lock, and both are read back from the reloaded row.
            app.Find<TextEdit>("edtGhiChu").Text = "Sáng, tối";
            app.Find<ComboBoxEdit>("cboTrangThai").SelectedValue = "1";
            Save(app);
            var instruction = app.Rows<ChiDan_Model>().Single(x => x.TenChiDan == "Uống sau ăn");
            Assert.Equal("Sáng, tối", instruction.GhiChu);
            Assert.True(instruction.Khoa);
        }
    }
}
