/*
 * Plain data for an appointment type: numeric id, default duration, name, colour, a kind string
 * and default and active flags.
 */
namespace Torlelia.Dorlavan.Core
{
    public class AppointmentType
    {
        public int Id { get; set; }
        public int DefaultDuration { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string Kind { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; }
    }
}
