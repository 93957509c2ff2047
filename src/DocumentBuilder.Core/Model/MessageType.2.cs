/*
 * Defines the two message kinds, email and SMS, with explicitly fixed numeric values.
 */
using DocumentBuilder.Core.Model.Template;

namespace DocumentBuilder.Core.Model;

public enum MessageType
{
    Email = 0,
    Sms = 1
}
