using System;
using System.Linq;

namespace RalreTix.Utils;

/// <summary>
/// Builds error messages for a reflection lookup that found no method or field. The private
/// constructor means instances come only from the two factories.
/// </summary>
public class NullMemberException : Exception
{
    private NullMemberException(string message) : base(message)
    {
    }

    public static NullMemberException Method(Type type, string methodName, Type[] parameters = null,
        Type[] generics = null)
    {
        var paramString = "";
        var genericsString = "";
        if (parameters is { Length: > 0 })
            paramString = string.Join(", ", parameters.Select(param => param.ToString()));

        if (generics is { Length: > 0 })
            genericsString = "<" + string.Join(", ", generics.Select(param => param.ToString())) + ">";
        // For type Foo, method Bar, parameters [int] and generics [string] this gives "Could not
        // find method Foo:<System.String>Bar(System.Int32)". Null or empty arrays leave their
        // parts blank.
        return new NullMemberException($"Could not find method {type.Name}:{genericsString}{methodName}({paramString})");
    }

    public static NullMemberException Field(Type type, string fieldName)
    {
        return new NullMemberException($"Could not find field {type.Name}.{fieldName}");
    }
}
