using DocumentBuilder.Core.Model;

namespace DocumentBuilder.Core.Configuration
{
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
}
