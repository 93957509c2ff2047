/*
 * Gives static access to the assembly that contains this data layer's types.
 */
using System.Reflection;

namespace DocumentBuilder.Data
{
    public class AboutMe
    {
        public static Assembly Assembly => typeof(AboutMe).GetTypeInfo().Assembly;
    }
}
