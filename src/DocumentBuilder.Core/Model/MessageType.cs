/*
 * Two message kinds; Email is the default value, zero.
 */
namespace DocumentBuilder.Core.Model
{
    public enum MessageType
    {
        Email,
        Sms        
    }
}
