/*
 * Exposes the assembly that declares AboutMe as a static property.
 */
using System.Reflection;

namespace DocumentBuilder.Core
{
    public class AboutMe
    {
        public static Assembly Assembly { get { return typeof(AboutMe).GetTypeInfo().Assembly; } } 
    }
}
