/*
 * Represents a work order as an opt-in Newtonsoft.Json object, holding scheduling and audit dates,
 * readings, instructions, and nested customer, priority, status, equipment, reason and technician
 * objects. Most foreign-key ID properties are computed from the matching nested object on read, so
 * those keys follow whatever object is attached rather than being stored separately.
 */
using System;
using Newtonsoft.Json;

namespace cynetec.RESTObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class WorkOrder
    {
        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        /// <summary>
        /// CustomerID returns the attached Customer's ID, or 0 when Customer is null; PriorityID,
        /// StatusID and EquipmentID follow the same rule with their own nested objects.
        /// </summary>
        [JsonProperty(PropertyName = "CustomerID")]
        public int CustomerID
        {
            get
            {
                return this.Customer != null ? this.Customer.ID : 0;
            }
            set
            {
                value = this.Customer != null ? this.Customer.ID : 0;
            }
        }

        [JsonProperty(PropertyName = "PriorityID")]
        public int PriorityID
        {
            get
            {
                return this.Priority != null ? this.Priority.ID : 0;
            }
            set
            {
                value = this.Priority != null ? this.Priority.ID : 0;
            }
        }

        [JsonProperty(PropertyName = "StatusID")]
        public int StatusID
        {
            get
            {
                return this.Status != null ? this.Status.ID : 0;
            }
            set
            {
                value = this.Status != null ? this.Status.ID : 0;
            }
        }

        [JsonProperty(PropertyName = "EquipmentID")]
        public int EquipmentID
        {
            get
            {
                return this.Equipment != null ? this.Equipment.ID : 0;
            }
            set
            {
                value = this.Equipment != null ? this.Equipment.ID : 0;
            }
        }

        /// <summary>
        /// ReasonID returns null rather than 0 when no Reason is attached, so a work order without
        /// a reason serializes its ReasonID as null.
        /// </summary>
        [JsonProperty(PropertyName = "ReasonID")]
        public int? ReasonID
        {
            get
            {
                return this.Reason != null ? this.Reason.ID : (int?)null;
            }
            set
            {
                value = this.Reason != null ? this.Reason.ID : (int?)null;
            }
        }

        /// <summary>
        /// IncompleteReasonID is a plain stored value with no nested object behind it, so it keeps
        /// whatever is assigned or deserialized.
        /// </summary>
        [JsonProperty(PropertyName = "IncompleteReasonID")]
        public int? IncompleteReasonID { get; set; }

        /// <summary>
        /// TechnicianUserID comes from the Technician user's ID and is 0 when no technician is set;
        /// for example, a Technician with ID 12 yields 12.
        /// </summary>
        [JsonProperty(PropertyName = "TechnicianUserID")]
        public int TechnicianUserID
        {
            get
            {
                return this.Technician != null ? this.Technician.ID : 0;
            }
            set
            {
                value = this.Technician != null ? this.Technician.ID : 0;
            }
        }

        [JsonProperty(PropertyName = "Number")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "MeterReading")]
        public decimal? MeterReading { get; set; }

        [JsonProperty(PropertyName = "Odometer")]
        public decimal? Odometer { get; set; }

        [JsonProperty(PropertyName = "SpecialInstructions")]
        public string SpecialInstructions { get; set; }

        /// <summary>
        /// Scheduled start and end dates are non-nullable, while the actual start, end and approval
        /// dates are nullable and may be null.
        /// </summary>
        [JsonProperty(PropertyName = "ScheduledStartDate")]
        public DateTime ScheduledStartDate { get; set; }

        [JsonProperty(PropertyName = "ScheduledEndDate")]
        public DateTime ScheduledEndDate { get; set; }

        [JsonProperty(PropertyName = "StartDate")]
        public DateTime? StartDate { get; set; }

        [JsonProperty(PropertyName = "EndDate")]
        public DateTime? EndDate { get; set; }

        [JsonProperty(PropertyName = "ApprovedDate")]
        public DateTime? ApprovedDate { get; set; }

        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        /// <summary>
        /// Unlike Template, UpdateDate and UpdateUserID here are non-nullable, so an unset value
        /// becomes DateTime.MinValue and 0 rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int UpdateUserID { get; set; }

        [JsonProperty(PropertyName = "Customer")]
        public Customer Customer { get; set; }

        [JsonProperty(PropertyName = "Priority")]
        public Priority Priority { get; set; }

        [JsonProperty(PropertyName = "Status")]
        public Status Status { get; set; }

        [JsonProperty(PropertyName = "Equipment")]
        public Equipment Equipment { get; set; }

        [JsonProperty(PropertyName = "Reason")]
        public Reason Reason { get; set; }

        /// <summary>
        /// Technician is a User, so only its ID and Number travel with the work order.
        /// </summary>
        [JsonProperty(PropertyName = "Technician")]
        public User Technician { get; set; }
    }
}
