namespace Clients.SailPlay.Extensions
{
    using System;
    using System.Runtime.Serialization;

    public static class ParamEnumExtensions
    {
        /// <summary>
        /// Get the parameter name for the enumeration element.
        /// </summary>
        /// <param name="value">The value of the enumeration.</param>
        /// <returns>The name of the parameter.</returns>
        public static string GetParamName(this Enum value)
        {
            // A null value throws NullReferenceException here.
            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                System.Reflection.FieldInfo fieldInfo = type.GetField(name);
                if (fieldInfo != null)
                {
                    if (Attribute.GetCustomAttribute(fieldInfo, typeof(EnumMemberAttribute)) is EnumMemberAttribute attr)
                    {
                        return attr.Value;
                    }
                }
            }

            // Reached when the value is not a single named member, such as a combined flag or a
            // cast integer, or when its field has no EnumMember attribute.
            return null;
        }
    }
}
