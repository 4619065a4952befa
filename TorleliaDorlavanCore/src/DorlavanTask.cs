/*
 * Task record whose ToLongString builds a multi-line text summary of its fields, with Dutch
 * labels.
 */
using System;
using System.Text;

namespace Torlelia.Dorlavan.Core
{
    public class DorlavanTask
	{
		public DorlavanTask()
		{
		}

        public string Id { get; set; }
        public DateTime Date { get; set; }
        public string PatientId { get; set; }
        public string PatientName { get; set; }
        public string Priority { get; set; }
        public string Type { get; set; }
        public string Assigned { get; set; }
        public string Description { get; set; }
        public bool Done { get; set; }

        public string ToLongString()
        {
            var builder = new StringBuilder();

            // The date line is always written, with "-" for DateTime.MinValue; the day and month
            // names follow the current culture.
            builder.AppendLine($"Datum: {(Date == DateTime.MinValue ? "-" : Date.ToString("ddd dd MMM yyyy"))}");
            // Each remaining line appears only when its value is non-empty, so a task with just a
            // date and description gives two lines.
            if (!string.IsNullOrEmpty(Assigned))
            {
                builder.AppendLine($"Toegewezen: {Assigned}");
            }
            if (!string.IsNullOrEmpty(Type))
            {
                builder.AppendLine($"Type: {Type}");
            }
            if (!string.IsNullOrEmpty(PatientName))
            {
                builder.AppendLine($"Patiënt: {PatientName}");
            }
            if (!string.IsNullOrEmpty(Description))
            {
                builder.AppendLine($"Beschrijving: {Description}");
            }

            // Trim drops the newline that AppendLine leaves after the last line; Id, Priority and
            // Done are never printed.
            return builder.ToString().Trim();
        }
    }
}
