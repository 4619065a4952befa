namespace Torlelia.Dorlavan.Core
{
    /// <summary>
    /// DataItem voor verschillende doeleinden
    /// </summary>
	public class SimpleDataItem : IHeaderItem
	{
		public SimpleDataItem()
		{
		}

        /// <summary>
        /// De basis data. Dit object wordt niet gebruikt door de adapter, dus om het object goed te kunnen gebruiken
        /// moet het iets zijn wat terugkomt in een property met een binding naar dit object. Dit object wordt gebruikt
        /// bijvoorbeeld bij het aanroepen van method calls uit de adapter.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// De header text. Als het hoofd van een 'group' gebruikt te worden dit gewoon invullen. Hierdoor kan heel simpel een
        /// grouped list gebouwd worden met een kop.
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// De text waarde van de datavalue. Deze wordt bijvoorbeeld gebruikt voor de Spinneritem type text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Een sub-tekstwaarde welke gebruikt wordt in de Spinneritem type text.
        /// </summary>
        public string SubText { get; set; }
    }
}
