/*
 * An id paired with a display_name, with no logic.
 */
namespace MelroLor
{
    public class Invitation
    {
        public string id { get; set; }
        public string display_name { get; set; }
    }
}
