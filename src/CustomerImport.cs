namespace cynetec
{
    /// <summary>
    /// The customer block of a printout, cut from fixed columns.
    /// </summary>
    public class CustomerImport
    {
        public string Name { get; set; }

        public string Number { get; set; }

        public string Addr1 { get; set; }

        public string Addr2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }
    }
}
