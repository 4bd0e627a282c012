/*
 * Tests prescription templates and holds the grid helpers that the order and prescription tests
 * share. TickDrug sets a drug line's quantity and instruction before ticking it. PickDiagnoses
 * ticks diagnoses by name and confirms the picker. AddTemplate builds a Viêm họng template for
 * ages 10 to 60 with two drugs. The tests cover the picker's empty-choice message, saving without
 * a diagnosis, listing, searching by drug, viewing, editing and deleting.
 */
using System.Linq;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using Xunit;

namespace eClinic.Tests
{
    public class TemplateTests
    {
        /// <summary>On a form with a drug grid: sets a drug's quantity and instruction, then ticks it.</summary>
        internal static void TickDrug(AppSession app, string name, double quantity, string instruction = "SAUAN")
        {
            var grid = app.Find<DataGridView>("grdViewHangHoa");
            int row = app.Rows<DonHang_Model>("grdViewHangHoa").FindIndex(x => x.TenHH == name);
            // Quantity and instruction are set before the tick, so the ticked line carries them;
            // SAUAN is the seeded "Uống sau ăn" instruction.
            grid.SetCellValue(row, "SoLuong", quantity);
            grid.SetCellValue(row, "MaChiDan", instruction);
            grid.SendTap(row, "Chon");
        }

        /// <summary>In the diagnosis picker: ticks these diagnoses and confirms.</summary>
        internal static void PickDiagnoses(AppSession app, params string[] names)
        {
            var grid = app.Find<DataGridView>("grdViewChanDoan");
            foreach (var name in names)
                grid.SendTap(app.Rows<ChanDoan_Model>("grdViewChanDoan").FindIndex(x => x.TenChanDoan == name), "Chon");
            // Confirming closes the picker and writes the ticked names into the calling form's
            // diagnosis box, each followed by "; ".
            app.Find<SimpleButton>("btnXacNhan").SendClicked();
        }

        /// <summary>Adds a template for "Viêm họng", ages 10 to 60, from the template list.</summary>
        internal static void AddTemplate(AppSession app, string name)
        {
            app.Toolbar("Thêm mới");
            app.Find<TextEdit>("edtTenToaThuocMau").Text = name;
            // The range of 10 to 60 takes in the 40-year-old patient that Clinic adds, which the
            // prescription template test relies on.
            app.Find<NumericEdit>("edtTuoiBD").Value = 10;
            app.Find<NumericEdit>("edtTuoiKT").Value = 60;
            app.Icon("CHANDOAN");
            PickDiagnoses(app, "Viêm họng");
            TickDrug(app, "Panadol", 2);
            TickDrug(app, "Amoxicillin", 3);
            app.Find<SimpleButton>("btnLuu").SendClicked();
        }

        [Fact]
        public void TheDiagnosisPickerHandsTheTickedDiagnosisBack()
        {
            using var app = AccountTests.LoggedIn();
            PatientTests.Seed();
            app.Tap("lblToaThuocMau");
            app.Toolbar("Thêm mới");
            app.Icon("CHANDOAN");
            app.Page<frm_ChonChanDoan>();
            // Confirming with nothing ticked shows the missing-diagnosis message and stays on the
            // picker.
            app.Find<SimpleButton>("btnXacNhan").SendClicked();
            Assert.Contains("Chưa Chọn Chẩn Đoán", app.Text);
            PickDiagnoses(app, "Sốt");
            app.Page<frm_ThemToaThuocMau>();
            Assert.Equal("Sốt; ", app.Find<TextEdit>("edtChanDoan").Text);
        }

        [Fact]
        public void TemplatesAreAddedListedViewedEditedAndDeleted()
        {
            using var app = AccountTests.LoggedIn();
            PatientTests.Seed();
            app.Tap("lblToaThuocMau");
            app.Toolbar("Thêm mới");
            app.Find<TextEdit>("edtTenToaThuocMau").Text = "Không thuốc";
            // A template with a name but no diagnosis is refused; the pop returns to the list
            // before a full template is added.
            app.Find<SimpleButton>("btnLuu").SendClicked();
            Assert.Contains("Chưa Chọn Chẩn Đoán", app.Text);
            Application.Current.MainPage.Navigation.PopAsync();
            AddTemplate(app, "Viêm họng người lớn");

            app.Page<frm_ToaThuocMau>();
            var template = Assert.Single(app.Rows<ToaThuocMau_Model>());
            // The summary joins the name, the age range and the diagnosis. The drug summary lists
            // Amoxicillin before Panadol, although Panadol was ticked first.
            Assert.Equal("Viêm họng người lớn (10 - 60 tuổi) - Viêm họng", template.ThongTinToaThuocMau);
            Assert.Equal("Amoxicillin: 3 Viên; Panadol: 2 Viên", template.ThongTinHangHoa);
            app.Find<SearchBar>("sbrTimKiem").Text = "amox";
            Assert.Single(app.Rows<ToaThuocMau_Model>());

            app.Find<DataGridView>("grdView").SendTap(0, "ThongTinToaThuocMau");
            app.Toolbar("Xem chi tiết");
            app.Page<frm_XemToaThuocMau>();
            Assert.Equal("Chẩn Đoán: Viêm họng", app.Find<Label>("lblChanDoan").Text);
            Assert.Contains("Từ 10 đến 60 tuổi", app.Find<Label>("lblThongTinTuoi").Text);
            var lines = app.Find<DXCollectionView>("clView").ItemsSource.Cast<ToaThuocMau_Model>().ToList();
            // Detail lines show quantity and unit, 3 Viên then 2 Viên, each with the instruction
            // TickDrug sets by default.
            Assert.Equal(new[] { "3 Viên", "2 Viên" }, lines.Select(x => x.SoLuongVaDvt));
            Assert.Equal("Uống sau ăn", lines[0].TenChiDan);

            app.Toolbar("Chỉnh sửa");
            app.Page<frm_ThemToaThuocMau>();
            Assert.Equal("Viêm họng; ", app.Find<TextEdit>("edtChanDoan").Text);
            app.Find<NumericEdit>("edtTuoiKT").Value = 70;
            // Tapping the ticked Amoxicillin row unticks it, so one line remains after saving.
            app.Find<DataGridView>("grdViewHangHoa").SendTap(
                app.Rows<DonHang_Model>("grdViewHangHoa").FindIndex(x => x.TenHH == "Amoxicillin"), "Chon");
            app.Find<SimpleButton>("btnLuu").SendClicked();
            app.Page<frm_XemToaThuocMau>();
            Assert.Single(app.Find<DXCollectionView>("clView").ItemsSource.Cast<ToaThuocMau_Model>());
            Assert.Contains("Từ 10 đến 70 tuổi", app.Find<Label>("lblThongTinTuoi").Text);
            Application.Current.MainPage.Navigation.PopAsync();
            app.Toolbar("Thêm mới");
            // A new template form opened after the edit starts with no drug ticked, so the edited
            // ticks are not carried over.
            Assert.DoesNotContain(app.Rows<DonHang_Model>("grdViewHangHoa"), x => x.Chon == true);
            Application.Current.MainPage.Navigation.PopAsync();

            app.Find<DataGridView>("grdView").SendTap(0, "ThongTinToaThuocMau");
            // Queues "y" for the delete confirmation before the click.
            app.Answer("y").Find<SimpleButton>("btnXoa").SendClicked();
            Assert.Empty(app.Rows<ToaThuocMau_Model>());
        }
    }
}
