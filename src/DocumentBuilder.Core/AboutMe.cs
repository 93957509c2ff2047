/*
 * Exposes the assembly that contains AboutMe, found by reflecting on its type.
 */
using System.Reflection;

namespace DocumentBuilder.Core;

public class AboutMe
{
    public static Assembly Assembly => typeof(AboutMe).GetTypeInfo().Assembly;
}
