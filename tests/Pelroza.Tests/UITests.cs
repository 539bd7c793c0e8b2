/*
 * Checks the UI converter taken from a business access. It turns Emp objects into a DataTable and
 * back, makes blank rows, and reads images, streams and files into bytes. The second test expects
 * failed conversions and reads to return null and record the problem in IsContainError and
 * LastError rather than throw.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using Pelroza.Tests.Biz;
using Xunit;

namespace Pelroza.Tests
{
    public class UITests
    {
        [Fact]
        public void ConvertsBusinessesTablesImagesAndFiles()
        {
            Configer configer = Db.Sqlite();
            Maps.Load(configer, new string[0], "Dept", Maps.Dept, "Emp", Maps.Emp);
            Pelroza.UI.UI ui = configer.CreateBusinessAccess("Emp").UIDataConverter;
            Emp ann = new Emp();
            ann.Id = 1;
            ann.Name = "Ann";
            ann.Salary = 12.5;
            ann.Hired = new DateTime(2001, 2, 3);

            DataTable table = ui.ConverToDataTable(new Business[] { ann });
            Assert.Equal("Ann", table.Rows[0]["Name"]);
            // Six columns are expected for the Emp mapping.
            Assert.Equal(6, table.Columns.Count);
            // With null, a row shaped by the table's schema comes back but is not added. The count
            // stays 1 until Rows.Add.
            DataRow empty = ui.ConverToDataRow(table, null);
            Assert.Equal(1, table.Rows.Count);
            empty["Id"] = 2;
            empty["Name"] = "Bob";
            table.Rows.Add(empty);
            Business[] back = ui.ConverToBizArray(table);
            Assert.Equal(12.5, ((Emp)back[0]).Salary);
            Assert.Equal(new DateTime(2001, 2, 3), ((Emp)back[0]).Hired);
            // ConverToBiz maps a single given row, here the blank row that was filled in and
            // added.
            Assert.Equal("Bob", ((Emp)ui.ConverToBiz(table, table.Rows[1])).Name);

            byte[] png;
            using (Bitmap bitmap = new Bitmap(3, 2))
            {
                MemoryStream stream = new MemoryStream();
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }
            Image image = ui.ConvertToImage(png);
            Assert.Equal(new Size(3, 2), image.Size);
            // ReadImage must produce bytes that ImageConverter turns back into a 3 by 2 image.
            Assert.Equal(new Size(3, 2), ((Image)new ImageConverter().ConvertFrom(ui.ReadImage(image))).Size);
            Assert.Equal(png, ui.ReadStream(new MemoryStream(png)));
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, png);
            Assert.Equal(png, ui.ReadFile(file));
            // IsContainError stays false when every conversion succeeds.
            Assert.False(ui.IsContainError);
        }

        [Fact]
        public void ConversionErrorsGoToLastError()
        {
            Configer configer = Db.Sqlite();
            Maps.Load(configer, new string[0], "Tag", Maps.Tag);
            Pelroza.UI.UI ui = configer.CreateBusinessAccess("Tag").UIDataConverter;
            // Bytes that are not an image give null and set the error flag instead of throwing.
            Assert.Null(ui.ConvertToImage(new byte[] { 1, 2, 3 }));
            Assert.True(ui.IsContainError);
            Assert.NotEqual("", ui.LastError);
            Assert.Null(ui.ReadFile("/nonexistent/file"));
            // The failing path appears in LastError.
            Assert.Contains("/nonexistent/file", ui.LastError);
            GZipStream unsized = new GZipStream(new MemoryStream(), CompressionMode.Decompress);
            Assert.Null(ui.ReadStream(unsized));
            // The test expects ReadStream to have closed the stream even though reading failed.
            Assert.False(unsized.CanRead);
        }
    }
}
