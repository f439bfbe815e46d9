namespace cynetec
{
    public class ToDo
    {
        private bool _success;

        /// <summary>
        /// False until set.
        /// </summary>
        public bool Success { get { return _success; } set { _success = value; } }
        public string Sender { get; set; }

        public string SenderName { get; set; }

        public string FileName { get; set; }

        public string Validation { get; set; }

        public string WorkOrder { get; set; }
    }
}
