/*
 * Patient record whose computed properties turn the stored name, contact and birth-date fields
 * into display strings. ToString returns DisplayName, so the patient appears by name wherever it
 * is converted to text.
 */
using System;

namespace Torlelia.Dorlavan.Core
{
    public class Patient
	{
		public Patient()
		{
		}

        public override string ToString()
        {
            return DisplayName;
        }

        public string Id { get; set; }

        /// <summary>
        /// Backing value for an explicit display name; null or empty means the getter composes one
        /// from the name parts.
        /// </summary>
        private string _displayName;
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(_displayName))
                    return _displayName;

                // Empty parts are skipped along with their comma: LastName "A", Prefix "b" and
                // FirstName "C" give "A, b, C", and LastName alone gives "A".
                return $"{LastName}{(string.IsNullOrEmpty(Prefix) ? "" : ", " + Prefix)}{(string.IsNullOrEmpty(FirstName) ? "" : ", " + FirstName)}";
            }
            set
            {
                _displayName = value;
            }
        }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Initials { get; set; }
        public string Prefix { get; set; }
        public string Photo { get; set; }
        public string Gender { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Diagnose { get; set; }
        public string Therapist { get; set; }
        public string Remarks { get; set; }
        public string Email { get; set; }
        public string Episode { get; set; }
        public string EpisodeId { get; set; }
        public DateTime BirthDate { get; set; }
        public string Salutation { get; set; }

        /// <summary>
        /// Null parts concatenate as empty and Trim removes the stray newline, so a missing
        /// landline leaves only the mobile number.
        /// </summary>
        public string PhonesDisplay => (Phone + "\n" + MobilePhone).Trim();
        /// <summary>
        /// When every part is empty the result is an empty string, because Trim also removes the
        /// separating space.
        /// </summary>
        public string AddressDisplay => (Address + "\n" + ZipCode + " " + City).Trim();
        public string BirthDateDisplay
        {
            get
            {
                var today = DateTime.Today;
                var age = today.Year - BirthDate.Year;
                // Subtracting years overcounts when this year's birthday is still ahead: for
                // someone born in June, on a day in March the difference is reduced by one.
                if (BirthDate.Date > today.AddYears(-age)) age--;

                return $"{BirthDate.ToString("dd-MM-yyyy")} ({age} jaar)";
            }
        }
    }
}
