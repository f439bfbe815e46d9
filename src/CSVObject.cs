using System.Data.SqlClient;
using System.Reflection;

namespace Exchange_ToDo
{
    /// <summary>
    /// One staging row of an import: the order, customer and machine fields with one part. Every
    /// property is a column of the same name in Import_Pelleno, the table usp_DoImport reads.
    /// </summary>
    public class CSVObject
    {
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string DBSWorkOrderNumber { get; set; }
        public string SegmentNumber { get; set; }
        public string EquipmentNumber { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string MeterReading { get; set; }
        public string Year { get; set; }
        public string PartNumber { get; set; }
        public string PartNumberDescription { get; set; }
        public string Quantity { get; set; }
        public string CodeAndDescription { get; set; }
        public string CodeAndDescriptionOriginal { get; set; }
        public string SpecialInstructions { get; set; }
        public string ContractTypeCode { get; set; }
        public string DateActualStart { get; set; }
        public string ScheduledStartDate { get; set; }
        public string LastServiceDate { get; set; }
        public string FamilyCode { get; set; }
        public string FamilyDescription { get; set; }
        public string JobSiteContactName { get; set; }
        public string JobSiteContactPhone { get; set; }
        public string PriorityCode { get; set; }
        public string ReferenceDocNumber { get; set; }
        public string ServiceTech { get; set; }
        public string TechName { get; set; }
        public string Store { get; set; }
        public string StoreDescription { get; set; }
        public string InspectionType { get; set; }

        private static readonly PropertyInfo[] Columns = typeof(CSVObject).GetProperties();

        /// <summary>
        /// Trims every field and empties those that hold nothing but a pair of quotes, so a blank
        /// value reads empty whether or not the fields are quoted.
        /// </summary>
        public void Validate()
        {
            foreach (PropertyInfo column in Columns)
            {
                string value = ((string)column.GetValue(this) ?? string.Empty).Trim();
                column.SetValue(this, value == "\"\"" ? string.Empty : value);
            }
        }

        /// <summary>
        /// The ID of the machine with this serial number, 0 when there is none.
        /// </summary>
        public static int MachineExists(string serial, string connection)
        {
            using (SqlConnection conn = new SqlConnection(connection))
            using (SqlCommand cmd = new SqlCommand("Select ID From Equipment Where SerialNumber = @serial", conn))
            {
                cmd.Parameters.AddWithValue("@serial", serial);
                conn.Open();
                return cmd.ExecuteScalar() is int id ? id : 0;
            }
        }

        /// <summary>
        /// Writes each record as a row of Import_Pelleno on the open connection. Returns an empty
        /// string when all went in, else the error text.
        /// </summary>
        public static string WriteToDB(List<CSVObject> records, SqlConnection connection)
        {
            string names = string.Join(", ", Columns.Select(c => c.Name));
            string values = string.Join(", ", Columns.Select(c => "@" + c.Name));
            try
            {
                foreach (CSVObject record in records)
                {
                    using (SqlCommand cmd = new SqlCommand($"Insert Into Import_Pelleno ({names}) Values ({values})", connection))
                    {
                        foreach (PropertyInfo column in Columns)
                            cmd.Parameters.AddWithValue("@" + column.Name, column.GetValue(record) ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
