using eClinic.Droid.WebService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace eClinic.Tests
{
    /// <summary>The database service stand-in's reading of the calls, and the server rules the jobs rest on.</summary>
    public class ServiceTests
    {
        [Fact]
        public void ReadsNumbersQuotedAndUnicodeJsonValues()
        {
            var (name, values) = Service1.Parse("EXECUTE GetDonVi @DieuKien = 1, @JSON=N'{\"TenDV\":\"Phòng khám O''Brien, số 1\"}',  @MaDV='', @SoTien=12.5");
            Assert.Equal("GetDonVi", name);
            Assert.Equal(1L, values["DieuKien"]);
            Assert.Equal("{\"TenDV\":\"Phòng khám O'Brien, số 1\"}", values["JSON"]);
            Assert.Equal("", values["MaDV"]);
            Assert.Equal(12.5, values["SoTien"]);
            Assert.Throws<System.FormatException>(() => Service1.Parse("EXECUTE GetDonVi @MaDV='x"));
        }

        [Fact]
        public void AParameterNotSentIsNullAndAnEmptyResultIsAnEmptyArray()
        {
            using var app = new AppSession();
            var service = new Service1();
            Assert.Equal("[]", service.GetData("EXECUTE GetNhanVien @DieuKien=4, @MaNV='khongco'", "", ""));
            service.Execute("EXECUTE GetDonVi @DieuKien=1, @JSON=N'{\"MaDV\":\"DV1\",\"TenDV\":\"A\",\"MaDangNhap\":\"an\",\"TenDangNhap\":\"An\",\"MatKhau\":\"H\"}'", "", "", "");
            // No @MaNV: the whole unit's staff.
            var staff = JArray.Parse(service.GetData("EXECUTE GetNhanVien @DieuKien=0, @MaDV='DV1'", "", ""));
            Assert.Equal("an", (string)Assert.Single(staff)["MaNV"]);
            Assert.Equal("Bác sĩ", (string)staff[0]["TenChucVu"]);
            Assert.Equal("DV000001", (string)JArray.Parse(service.GetData("EXECUTE GetHeThongGhiSo @MaChucNang='DV', @KyHieu='DV'", "", ""))[0]["KetQua"]);
            Assert.Equal("DV000002", (string)JArray.Parse(service.GetData("EXECUTE GetHeThongGhiSo @MaChucNang='DV', @KyHieu='DV'", "", ""))[0]["KetQua"]);
        }

        [Theory]
        [InlineData(0, "Không đồng")]
        [InlineData(15, "Mười lăm đồng")]
        [InlineData(21, "Hai mươi mốt đồng")]
        [InlineData(105, "Một trăm linh năm đồng")]
        [InlineData(1250000, "Một triệu hai trăm năm mươi nghìn đồng")]
        [InlineData(2005030, "Hai triệu không trăm linh năm nghìn không trăm ba mươi đồng")]
        public void AmountsAreWrittenInVietnameseWords(long amount, string words)
        {
            Assert.Equal(words, DocSoTien.Doc(amount));
        }
    }
}
