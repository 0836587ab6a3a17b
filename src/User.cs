/*
 * User profile record: identifiers, login and display names, name parts, company and phone fields.
 * Groups are MiniGroup id/display_name pairs and sai_rights is a string list, while is_active and
 * status are ints rather than bools.
 */
using System.Collections.Generic;

namespace MelroLor
{
    public class MiniGroup
    {
        public string id { get; set; }
        public string display_name { get; set; }
    }

    public class User
	{
		public string id { get; set; }
        public string uid { get; set; }
        public string avatar { get; set; }
		public string login_name { get; set; }
		public string email { get; set; }
		public string display_name { get; set; }

        public string first_name { get; set; }

		public string last_name { get; set; }
        public string company { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public List<MiniGroup> groups { get; set; }

        public List<string> sai_rights { get; set; }
        public string work_phone { get; set; }
		public string home_phone { get; set; }
        public string mobile_phone { get; set; }
        public int is_active { get; set; }
        public int status { get; set; }
	}
}
