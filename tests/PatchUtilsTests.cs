/*
 * Covers PatchUtils' edge cases: LocateCodeSegment gives -1 when no match fits before the list
 * ends, and Field and Method throw NullMemberException with a fixed message for a member Target
 * lacks.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RalreTix.Utils;
using Xunit;
using static RalreTix.Utils.PatchUtils;

namespace Tests;

/// <summary>
/// RalreTix's PatchUtils: what the jobs' transpilers don't reach, a pattern that would run past the end and the lookups' failures.
/// </summary>
public static class PatchUtilsTests
{
    public class Target
    {
#pragma warning disable CS0169 // read only through reflection
        private int hidden;
#pragma warning restore CS0169
    }

    /// <summary>
    /// Six instructions ending in Ldfld, with Target's private field as the real operand Field must
    /// resolve.
    /// </summary>
    private static List<CodeInstruction> Code() =>
    [
        new(OpCodes.Nop),
        new(OpCodes.Ldarg_0),
        new(OpCodes.Ldfld, Field(typeof(Target), "hidden")),
        new(OpCodes.Ldc_I4_0),
        new(OpCodes.Ldarg_0),
        new(OpCodes.Ldfld, Field(typeof(Target), "hidden")),
    ];

    [Collection(HostCollection.Name)]
    public class NotFound
    {
        [Fact]
        public void ReturnsMinusOneWhenThePatternRunsPastTheEnd()
        {
            // Ldfld sits at index 2, followed by Ldc_I4_0, and at 5, the last index, so [Ldfld,
            // Nop] fits nowhere.
            Assert.Equal(-1, LocateCodeSegment(0, Code(), [new(OpCodes.Ldfld), new(OpCodes.Nop)]));
        }
    }

    [Collection(HostCollection.Name)]
    public class MissingMembers
    {
        [Fact]
        public void FieldThrowsNullMemberException()
        {
            var exception = Assert.Throws<NullMemberException>(() => Field(typeof(Target), "missing"));

            Assert.Equal("Could not find field Target.missing", exception.Message);
        }

        [Fact]
        public void MethodThrowsNullMemberException()
        {
            var exception = Assert.Throws<NullMemberException>(() => Method(typeof(Target), "missing"));

            // The method message adds empty parentheses, unlike the field message.
            Assert.Equal("Could not find method Target:missing()", exception.Message);
        }
    }
}
