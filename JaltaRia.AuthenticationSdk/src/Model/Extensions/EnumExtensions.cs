/*
 * Reads the Description attribute of a Platform member through reflection and returns its text,
 * for example "android" for Platform.Android. Returns null when the member has no such attribute.
 */
using System.ComponentModel;

namespace JaltaRia.AuthenticationSdk.Model.Extensions
{
    public static class EnumExtensions
    {
        public static string ToDescription(this Platform value)
        {
            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            if(attributes.Length == 0)
            {
                return null;
            }
            else
            {
                return attributes[0].Description as string;
            }
        }
    }
}
