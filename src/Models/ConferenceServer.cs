using System.Reflection;

namespace MelroLor.Models
{
    /// <summary>
    /// A conference as the server's JSON carries it: the fields of Conference with its AI
    /// settings (sai), which the client drops where the server's API has no room for them.
    /// </summary>
    public class ConferenceServer : Conference
    {
        public ConferenceServer FillFrom(Conference conference)
        {
            return Copy(conference, this);
        }

        public Conference ConvertToConference()
        {
            return Copy(this, new Conference());
        }

        private static T Copy<T>(Conference from, T to) where T : Conference
        {
            foreach (PropertyInfo property in typeof(Conference).GetProperties())
            {
                property.SetValue(to, property.GetValue(from));
            }
            return to;
        }
    }
}
