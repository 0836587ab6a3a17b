namespace MelroLor
{
    /// <summary>
    /// Error reasons the server sends in errors[].reason.
    /// </summary>
    public static class ServerErrors
    {
        public static class Reasons
        {
            public const string accessTokenInvalid = "accessTokenInvalid";
            public const string conferenceFieldUnavailableForChange = "conferenceFieldUnavailableForChange";
            public const string fieldHasInvalidValue = "fieldHasInvalidValue";
        }
    }
}
