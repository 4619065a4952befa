/*
 * Journal entry whose ToLongString renders the date, the description and four values as fixed
 * labelled lines.
 */
using System;
using System.Text;

namespace Torlelia.Dorlavan.Core
{
    public class Journal
    {
        public Journal()
        {
        }

        public string Id { get; set; }
        public string EpisodeId { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }
        public string Value4 { get; set; }
        public string Extra { get; set; }

        public string ToLongString()
        {
            var builder = new StringBuilder();

            // Unlike DorlavanTask, every line is written even when its value is null or empty,
            // which gives lines such as "S: ".
            builder.AppendLine($"Datum: {(Date == DateTime.MinValue ? "-" : Date.ToString("ddd dd MMM yyyy"))}");
            builder.AppendLine($"Journaal: {Description}");
            builder.AppendLine($"S: {Value1}");
            builder.AppendLine($"O: {Value2}");
            builder.AppendLine($"E: {Value3}");
            builder.AppendLine($"P: {Value4}");

            // Trim removes the final newline and, when Value4 is empty, also the trailing space
            // after "P:".
            return builder.ToString().Trim();
        }
    }
}
