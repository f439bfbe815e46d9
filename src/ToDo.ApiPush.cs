/*
 * Holds one to-do record as plain settable properties without serialization attributes; Success
 * stays false until it is set.
 */
namespace cynetec
{
    public class ToDo
    {
        private bool _success = false;

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }

        public string Sender { get; set; }
        public string SenderName { get; set; }
        public string FileName { get; set; }
        public string Validation { get; set; }
        public string WorkOrderNumber { get; set; }
    }
}
