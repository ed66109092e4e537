/*
 * Builds exceptions whose messages name a type member that could not be found. Instances are
 * created only through the static Method and Field factories.
 */
using System;
using System.Linq;

namespace ElteRel.Utils
{
    public class NullMemberException : Exception
    {
        /// <summary>
        /// The constructor is private, so callers must use the factories below and the message
        /// format stays the same.
        /// </summary>
        NullMemberException(string message) : base(message) { }

        /// <summary>
        /// Example: Method(typeof(Foo), "Bar", new[]{typeof(int)}, new[]{typeof(string)}) gives
        /// "Could not find method Foo:&lt;System.String&gt;Bar(System.Int32)". Null or empty arrays
        /// leave the generic part or the parentheses empty.
        /// </summary>
        public static NullMemberException Method(Type type, string methodName, Type[] parameters = null, Type[] generics = null)
        {
            string param = "";
            string func = "";
            if (parameters != null && parameters.Length > 0)
            {
                param = string.Join(", ", parameters.Select(param => param.ToString()));
            }
            if (generics != null && generics.Length > 0)
            {
                func = "<" + string.Join(", ", generics.Select(param => param.ToString())) + ">";
            }

            return new NullMemberException($"Could not find method {type.Name}:{func}{methodName}({param})");
        }
        public static NullMemberException Field(Type type, string fieldName)
        {
            return new NullMemberException($"Could not find field {type.Name}.{fieldName}");
        }
    }
}
