namespace DocumentBuilder.Core.Configuration;

/// <summary>
/// Friendly IDs of the built-in templates; changing a value breaks lookups of templates already
/// stored under the old ID.
/// </summary>
public static class TemplateNamesConfiguration
{
    public const string ChangePasswordEmailTemplateFriendlyID = "ChangePasswordEmail";
    public const string ResetPasswordEmailTemplateFriendlyID = "ResetPasswordEmail";
    public const string ResetPasswordSMSTemplateFriendlyID = "ResetPasswordSMS";
    public const string ProfileCreatedEmailTemplateFriendlyID = "ProfileCreatedEmail";
    public const string ProfileUpdatedEmailTemplateFriendlyID = "ProfileUpdatedEmail";
}
