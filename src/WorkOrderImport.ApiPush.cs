/*
 * Carries one imported work order as plain properties: the dates are DateTime values, and the
 * level, type, interval and technician fields stay as unparsed strings.
 */
using System;

namespace cynetec
{
    public class WorkOrderImport
    {
        public DateTime CreateDate { get; set; }
        public DateTime OpnDt { get; set; }
        public string Number { get; set; }
        public string Segment { get; set; }
        public string InspectionLevel { get; set; }
        public string TechnicianUserID { get; set; }
        public DateTime ScheduledStartDate { get; set; }
        public string InspectionInterval { get; set; }
        public string InspectionType { get; set; }
        public string CodeAndDescriptionOriginal { get; set; }
    }
}
