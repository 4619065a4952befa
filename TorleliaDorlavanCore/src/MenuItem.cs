/*
 * Menu entry holding an id, title and icon name. The string constants are the known ids, and the
 * constructors set nothing, just the id, or all three values.
 */
namespace Torlelia.Dorlavan.Core
{
    public class MenuItem
    {
        public const string MENU_CALENDAR = "calendar";
        public const string MENU_PATIENTLIST = "patientlist";
        public const string MENU_MEDIA = "media";
        public const string MENU_TASKS = "tasks";
        public const string MENU_SETTINGS = "settings";
        public const string MENU_INFO = "info";
        public const string MENU_LOGOFF = "logoff";

        public MenuItem()
        {
        }

        /// <summary>
        /// Title and IconName stay null with this constructor.
        /// </summary>
        public MenuItem(string id)
        {
            Id = id;
        }

        public MenuItem(string id, string title, string iconName)
		{
			Id = id;
			Title = title;
			IconName = iconName;
		}

		public string Id { get; set; }
		public string Title { get; set; }
		public string IconName { get; set; }
	}
}
