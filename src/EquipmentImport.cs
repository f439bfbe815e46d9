namespace cynetec
{
    /// <summary>
    /// The machine line of a printout; MID is the existing machine's ID, 0 when none has the serial.
    /// </summary>
    public class EquipmentImport
    {
        public string Make { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string EquipmentNumber { get; set; }

        public string MeterReading { get; set; }

        public int MID { get; set; }
    }
}
