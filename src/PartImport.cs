namespace cynetec
{
    /// <summary>
    /// One part line of a printout.
    /// </summary>
    public class PartImport
    {
        public string Number { get; set; }

        public string Description { get; set; }

        public string Qty { get; set; }
    }
}
