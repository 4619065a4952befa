/*
 * Plain organisational unit data with an id, a name and a discipline string; the one constant
 * gives the "ggz" discipline value.
 */
namespace Torlelia.Dorlavan.Core
{
    public class SubCompany
    {
        public const string DISCIPLINE_GGZ = "ggz";

        public string Id { get; set; }

        public string Name { get; set; }

        public string Discipline { get; set; }
    }
}
