namespace MelroLor
{
    /// <summary>
    /// Invitation template of GET api/v4/templates/messages/{type}/{id}. The body may be html and
    /// holds the placeholders {topic}, {url}, {id} and {pin}.
    /// </summary>
    public class InvitationTemplate
    {
        public string type { get; set; }
        public string id { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
    }

    /// <summary>
    /// Makes the invitation text written into a meeting's body: from the server's template when
    /// one is set, else from the add-in's own.
    /// </summary>
    public class AppointmentInvitation
    {
        private InvitationTemplate serverTemplate;

        public void SetServerInvitationTemplate(InvitationTemplate template)
        {
            serverTemplate = template;
        }

        public string GetInvitationText(Models.Conference conference)
        {
            if (string.IsNullOrEmpty(serverTemplate?.body))
            {
                return conference.InvitationTemplate();
            }
            return serverTemplate.body
                .Replace("{topic}", conference.topic)
                .Replace("{url}", conference.url)
                .Replace("{id}", conference.id)
                .Replace("{pin}", conference.pin_enabled ? conference.pin : "");
        }
    }
}
