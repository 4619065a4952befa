/*
 * Holds an Id and Name for a kind, plus two string constants, "note" and "treatment", for
 * comparing kind values.
 */
namespace Torlelia.Dorlavan.Core
{
	public class AppointmentTypeKind
	{
		public AppointmentTypeKind()
		{
		}

        public const string APPOINTMENT_TYPE_KIND_NOTE = "note";
        public const string APPOINTMENT_TYPE_KIND_TREATMENT = "treatment";

        public string Id { get; set; }
        public string Name { get; set; }
    }
}
