/*
 * Converts between business objects of one mapped business type and DataTables, and offers byte
 * and image helpers. The constructor looks up the map for the business name, and every conversion
 * reads its fields from that map. The image, stream and file helpers catch exceptions, store the
 * message in LastError and return null. The table conversions catch nothing.
 */
using Pelroza.Mapping;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;

namespace Pelroza.UI
{
    public class UI
    {
        private Configer configer = null;
        private Mapping.Mapping map = null;
        private ImageConverter imgConverter = null;
        /// <summary>
        /// The flag is set only by the LastError setter and is never cleared, so it stays true
        /// after the first error.
        /// </summary>
        private bool isContainError = false;
        private string lastError = "";

        private UI()
        { }

        internal UI(Configer configer, string businessName)
        {
            this.configer = configer;
            map = configer.GetMap(businessName);
        }

        /// <summary>
        /// is it contain an error?
        /// </summary>
        public bool IsContainError
        {
            get
            {
                return this.isContainError;
            }
        }
        
        /// <summary>
        /// Last error
        /// </summary>
        public string LastError
        {
            get
            {
                return this.lastError;
            }
            // Any assignment, even an empty string, marks the UI as containing an error.
            set
            {
                this.isContainError = true;
                this.lastError = value;
            }
        }

        /// <summary>
        /// Adds one column per mapped field, named after its property. Names that already exist are
        /// skipped, so a table that already has some columns does not throw on duplicates.
        /// </summary>
        private void AddDataTableColumns(DataTable dt)
        {
            Field field;
            DataColumn column;
            foreach (KeyValuePair<string, Field> fp in map.Fields)
            {
                field = fp.Value;
                if (!dt.Columns.Contains(field.PropertyName))
                {
                    column = new DataColumn();
                    column.ColumnName = field.PropertyName;
                    dt.Columns.Add(column);
                }
            }
        }
        /// <summary>
        /// convert a biz to DataRow
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="biz"></param>
        /// <returns></returns>
        public DataRow ConverToDataRow(DataTable dt, Business biz)
        {
            // For a null business the new row is returned but never added to the table. Otherwise
            // every mapped property must have a column in dt, or the indexer throws.
            DataRow row = dt.NewRow();
            if (biz == null)
            {
                return row;
            }

            Field field;
            foreach (KeyValuePair<string, Field> fp in map.Fields)
            {
                field = fp.Value;
                row[field.PropertyName] = TypeChecker.GetPropertyValue(biz, field.PropertyName);
            }
            dt.Rows.Add(row);
            return row;
        }

        
        /// <summary>
        /// convert a biz array to DataTable
        /// </summary>
        /// <param name="bizs"></param>
        /// <returns></returns>
        public DataTable ConverToDataTable(Business[] bizs)
        {
            // Columns are added before the null check, so a null array still yields an empty table
            // with the mapped columns.
            DataTable dt = new DataTable();
            AddDataTableColumns(dt);
            if (bizs == null)
            {
                return dt;
            }

            foreach (Business biz in bizs)
            {
                // A null element makes ConverToDataRow return a row that is never added, so null
                // entries leave no row.
                ConverToDataRow(dt, biz);
            }

            return dt;
        }

        /// <summary>
        /// convert datatable to biz array
        /// </summary>
        /// <param name="dt">datatable to convert</param>
        /// <returns>biz array</returns>
        public Business[] ConverToBizArray(DataTable dt)
        {
            // Creates one business per row and keeps the table's row order.
            List<Business> items = new List<Business>();
            foreach (DataRow row in dt.Rows)
            {
                items.Add(ConverToBiz(dt, row));
            }
            return items.ToArray();
        }

        /// <summary>
        /// convert a datarow to biz
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public Business ConverToBiz(DataTable dt, DataRow row)
        {
            // Each row gets a new business object from the configer. Only columns whose names are
            // mapped fields are copied, so extra columns are ignored, and mapped fields without a
            // column keep whatever value the new object starts with.
            Business biz = configer.CreateBusiness(map.BusinessName);
            foreach (DataColumn c in dt.Columns)
            {
                if (map.IsFieldExist(c.ColumnName))
                {
                    TypeChecker.SetPropertyValue(biz, c.ColumnName, row[c.ColumnName]);
                }
            }

            return biz;
        }

        /// <summary>
        /// convert image value to image object
        /// </summary>
        /// <param name="imgValue">img object</param>
        /// <returns></returns>
        public Image ConvertToImage(object imgValue)
        {
            try
            {
                // One ImageConverter is created on first use and then shared with ReadImage.
                if (imgConverter == null)
                {
                    imgConverter = new ImageConverter();
                }
                return (Image)imgConverter.ConvertFrom(imgValue);
            }
            catch (Exception ee)
            {
                LastError = ee.Message;
                return null;
            }
        }
        /// <summary>
        /// read a stream to a byte array
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public byte[] ReadStream(Stream stream)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // ReadBytes reads from the current position, so a stream that is not at its
                    // start yields fewer bytes than Length. The stream must support Length, and it
                    // is closed here, so the caller cannot reuse it.
                    byte[] bytes = reader.ReadBytes((int)stream.Length);
                    stream.Close();
                    return bytes;
                }
            }
            catch (Exception ee)
            {
                LastError = ee.Message;
                return null;
            }
        }
        /// <summary>
        /// read all bytes from a file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public byte[] ReadFile(string filePath)
        {
            try
            {
                // Any read failure, such as a missing file, returns null and sets LastError.
                return File.ReadAllBytes(filePath);
            }
            catch (Exception ee)
            {
                LastError = ee.Message;
                return null;
            }
        }
        /// <summary>
        /// read image to byte array
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public byte[] ReadImage(Image img)
        {
            try
            {
                if (imgConverter == null)
                {
                    imgConverter = new ImageConverter();
                }
                // The same shared converter turns the image into a byte array; on failure this
                // returns null and sets LastError.
                return (byte[])imgConverter.ConvertTo(img, typeof(byte[]));
            }
            catch (Exception ee)
            {
                LastError = ee.Message;
                return null;
            }
        }
    }
}
