using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RalreTix.Utils;
using Xunit;
using static RalreTix.Utils.PatchUtils;

namespace Tests;

/// <summary>
/// RalreTix's PatchUtils: the matching rules the transpilers rest on, and the lookups' failures.
/// </summary>
public static class PatchUtilsTests
{
    public class Target
    {
#pragma warning disable CS0169 // read only through reflection
        private int hidden;
        private int other;
#pragma warning restore CS0169
        private static T Make<T>() => default;
    }

    public class Event<T>
    {
        public void Invoke(T arg) { }
    }

    public class PlayerEvent : Event<Target> { }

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
    public class Found
    {
        [Fact]
        public void ReturnsTheIndexOfTheFirstMatchingRun()
        {
            Assert.Equal(1, LocateCodeSegment(0, Code(), [new(OpCodes.Ldarg_0), new(OpCodes.Ldfld, Field(typeof(Target), "hidden"))]));
        }

        [Fact]
        public void AMatchWithoutOperandTakesAnyOperand()
        {
            Assert.Equal(1, LocateCodeSegment(0, Code(), [new(OpCodes.Ldarg_0), new(OpCodes.Ldfld), new(OpCodes.Ldc_I4_0)]));
        }

        [Fact]
        public void FieldAndMethodFindNonPublicInheritedAndGenericMembers()
        {
            Assert.Equal("hidden", Field(typeof(Target), "hidden").Name);
            Assert.Equal(typeof(Event<Target>), Method(typeof(PlayerEvent), "Invoke", [typeof(Target)]).DeclaringType);
            Assert.Equal(typeof(int), Method(typeof(Target), "Make", null, [typeof(int)]).ReturnType);
        }
    }

    [Collection(HostCollection.Name)]
    public class NotFound
    {
        [Fact]
        public void ReturnsMinusOneWhenNoRunMatches()
        {
            Assert.Equal(-1, LocateCodeSegment(0, Code(), [new(OpCodes.Ldarg_0), new(OpCodes.Ldc_I4_0)]));
        }

        [Fact]
        public void ReturnsMinusOneWhenTheOperandDiffers()
        {
            Assert.Equal(-1, LocateCodeSegment(0, Code(), [new(OpCodes.Ldfld, Field(typeof(Target), "other"))]));
        }

        [Fact]
        public void ReturnsMinusOneWhenThePatternRunsPastTheEnd()
        {
            Assert.Equal(-1, LocateCodeSegment(0, Code(), [new(OpCodes.Ldfld), new(OpCodes.Nop)]));
        }
    }

    [Collection(HostCollection.Name)]
    public class StartPastTheMatch
    {
        [Fact]
        public void FindsTheNextRunAfterStart()
        {
            Assert.Equal(4, LocateCodeSegment(2, Code(), [new(OpCodes.Ldarg_0), new(OpCodes.Ldfld)]));
        }

        [Fact]
        public void ReturnsMinusOneWhenNoRunFollowsStart()
        {
            Assert.Equal(-1, LocateCodeSegment(5, Code(), [new(OpCodes.Ldarg_0)]));
        }
    }

    [Collection(HostCollection.Name)]
    public class ShortBranch
    {
        [Fact]
        public void AShortBranchMatchesItsLongForm()
        {
            var label = new Label();
            List<CodeInstruction> code = [new(OpCodes.Ldarg_0), new(OpCodes.Brfalse_S, label), new(OpCodes.Beq_S, label), new(OpCodes.Ble_Un_S, label)];

            Assert.Equal(0, LocateCodeSegment(0, code, [new(OpCodes.Ldarg_0), new(OpCodes.Brfalse), new(OpCodes.Beq), new(OpCodes.Ble_Un)]));
        }

        [Fact]
        public void AShortBranchDoesNotMatchAnotherBranch()
        {
            List<CodeInstruction> code = [new(OpCodes.Brtrue_S, new Label())];

            Assert.Equal(-1, LocateCodeSegment(0, code, [new(OpCodes.Brfalse)]));
        }
    }

    [Collection(HostCollection.Name)]
    public class LocalIndex
    {
        [Fact]
        public void ANumberMatchesTheLocalWithThatIndex()
        {
            ILGenerator generator = new DynamicMethod("locals", typeof(void), Type.EmptyTypes).GetILGenerator();
            for (var i = 0; i < 4; i++)
                generator.DeclareLocal(typeof(int));
            LocalBuilder local = generator.DeclareLocal(typeof(int));
            List<CodeInstruction> code = [new(OpCodes.Ldloc_S, local)];

            Assert.Equal(4, local.LocalIndex);
            Assert.Equal(0, LocateCodeSegment(0, code, [new(OpCodes.Ldloc_S, 4)]));
            Assert.Equal(-1, LocateCodeSegment(0, code, [new(OpCodes.Ldloc_S, 3)]));
        }
    }

    [Collection(HostCollection.Name)]
    public class NumberOfAnotherType
    {
        [Fact]
        public void AnIntMatchesTheSameSbyte()
        {
            List<CodeInstruction> code = [new(OpCodes.Ldc_I4_S, (sbyte)30)];

            Assert.Equal(0, LocateCodeSegment(0, code, [new(OpCodes.Ldc_I4_S, 30)]));
            Assert.Equal(-1, LocateCodeSegment(0, code, [new(OpCodes.Ldc_I4_S, 31)]));
        }

        [Fact]
        public void NumbersCompareByValue()
        {
            List<CodeInstruction> code = [new(OpCodes.Ldc_R4, 10f)];

            Assert.Equal(0, LocateCodeSegment(0, code, [new(OpCodes.Ldc_R4, 10)]));
            Assert.Equal(0, LocateCodeSegment(0, code, [new(OpCodes.Ldc_R4, 10.0)]));
            Assert.Equal(-1, LocateCodeSegment(0, code, [new(OpCodes.Ldc_R4, 2f)]));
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

            Assert.Equal("Could not find method Target:missing()", exception.Message);
        }
    }
}
