/*
 * Holds string constants: the markers placed before and after merge fields, a marker that starts
 * with an equals sign, names of merge fields that carry values, and friendly IDs of password and
 * profile email and SMS templates.
 */
namespace DocumentBuilder.Core.Configuration
{
    public static class DocumentBuilderConfiguration
    {
        /// <summary>
        /// Two-character opening and closing markers, declared const so they can appear in
        /// attribute arguments and switch cases.
        /// </summary>
        public const string PreDelimiter = "[[";
        public const string PostDelimiter = "]]";

        /// <summary>
        /// As with every const here, the value is inlined into referencing assemblies, so changing
        /// it requires recompiling those callers.
        /// </summary>
        public const string ReplaceIfNull = "=ReplaceIfNull";

    }
    /// <summary>
    /// Each constant's value equals its own name, so nameof on the constant yields the same string.
    /// </summary>
    public static class MergeFieldsWithValueConfiguration
    {
        public const string EmployeeLink = "EmployeeLink";
        public const string EmployeeName = "EmployeeName";
        public const string EmployeeImageUrl = "EmployeeImageUrl";
        public const string SignUpLink = "SignUpLink";
        public const string RequestCarBackLink = "RequestCarBackLink";
        public const string ServiceTermsLink = "ServiceTermsLink";
        public const string ReferenceNumber = "ReferenceNumber";
        public const string MeetCustomerInstruction = "MeetCustomerInstruction";
        public const string NewEntranceName = "NewEntranceName";
        public const string Password = "Password";
        public const string BillingDocumentContent = "BillingDocumentContent";
    }
    /// <summary>
    /// Values drop the TemplateFriendlyID suffix, e.g. ResetPasswordSMSTemplateFriendlyID is
    /// "ResetPasswordSMS".
    /// </summary>
    public static class TemplateNamesConfiguration
    {        
        public const string ChangePasswordEmailTemplateFriendlyID = "ChangePasswordEmail";
        public const string ResetPasswordEmailTemplateFriendlyID = "ResetPasswordEmail";
        public const string ResetPasswordSMSTemplateFriendlyID = "ResetPasswordSMS";
        public const string ProfileCreatedEmailTemplateFriendlyID = "ProfileCreatedEmail";
        public const string ProfileUpdatedEmailTemplateFriendlyID = "ProfileUpdatedEmail";
    }
}
