/*
 * Lists sign-in networks: a password flag plus networks, each with id, name, type, icon and a
 * features object holding login and logout strings.
 */
using System.Collections.Generic;

namespace MelroLor
{
    public class SocialManifestFeatures
    {
        public string login { get; set; }
        public string logout { get; set; }
    }

	public class SocialManifestNetwork
	{
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string icon { get; set; }

        public SocialManifestFeatures features { get; set; }
    }


    public class SocialManifest
    {   
		public bool password { get; set; }
        public List<SocialManifestNetwork> networks { get; set; }
	}
}
