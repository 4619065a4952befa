/*
 * Describes a scheduled appointment and derives its display text from StartDate, Length, Patient
 * and AppointmentType. A StartDate of DateTime.MinValue means there is no start, and the time
 * strings then return empty text.
 */
using System;

namespace Torlelia.Dorlavan.Core
{
    public class Appointment
    {
        public string Id { get; set; }
        public Patient Patient { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// The end time is computed on each read, not stored: StartDate 09:30 with Length 45 gives
        /// 10:15, so changing either property moves it.
        /// </summary>
        public DateTime EndDate => StartDate.AddMinutes(Length);
        public string Description { get; set; }
        public int Length { get; set; }
        public string Type { get; set; }
        public string Color { get; set; }
        public string LocationColor { get; set; }
        public string EpisodeId { get; set; }
        public string JournalId { get; set; }
        public AppointmentType AppointmentType { get; set; }

        /// <summary>
        /// For the example above this yields "09:30 - 10:15".
        /// </summary>
        public string ToTimeString => StartDate == DateTime.MinValue ? "" : $"{StartDate.ToString("HH:mm")} - {EndDate.ToString("HH:mm")}";
        public string ToShortTimeString => StartDate == DateTime.MinValue ? "" : $"{StartDate.ToString("HH:mm")}";
        public string ToDateTimeString => StartDate == DateTime.MinValue ? "" : $"{StartDate.ToString("dd MMMM yyyy")}  {ToTimeString}";

        /// <summary>
        /// Unlike the strings above, this one has no MinValue check and uses the H format, so 9:05
        /// is shown without a leading zero.
        /// </summary>
        public string TitleString => $"{StartDate.ToString("H:mm")} {ShortTitleString}";
        /// <summary>
        /// Falls back to Description when there is no patient or its DisplayName is empty.
        /// </summary>
        public string ShortTitleString => string.IsNullOrEmpty(Patient?.DisplayName) ? Description : Patient.DisplayName;
        public string SubTitleString => AppointmentType?.Name;

        public bool ShowNotification { get; set; } = true;
    }
}
