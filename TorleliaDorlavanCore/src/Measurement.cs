/*
 * Measurement record whose ToLongString lists the date, the instrument and each entry of Values on
 * its own line.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Torlelia.Dorlavan.Core
{
    public class Measurement
    {
        public Measurement()
        {
        }

        public string EpisodeId { get; set; }
        public DateTime Date { get; set; }
        public string Instrument { get; set; }
        public bool Done { get; set; }
        public List<string> Values { get; set; }

        public string ToLongString()
        {
            var builder = new StringBuilder();

            builder.AppendLine($"Datum: {(Date == DateTime.MinValue ? "-" : Date.ToString("ddd dd MMM yyyy"))}");
            builder.AppendLine($"Instrument: {Instrument}");
            // Values must be set, because a null list makes this loop throw; an empty list leaves
            // just the date and instrument lines.
            foreach (string value in Values)
            {
                builder.AppendLine(value);
            }

            return builder.ToString().Trim();
        }
    }
}
