using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace ElteRel.Utils
{
    public static class PatchUtils
    {
        /// <summary>
        /// An opcode to match, with the operand when one is given: a short branch counts as its
        /// long form, a number against a local is the local's index, numbers compare by value
        /// whatever their type, anything else by Equals.
        /// </summary>
        public class OpcodeMatch(OpCode opcode, object operand = null)
        {
            internal bool Matches(CodeInstruction instruction)
            {
                if (LongForm(instruction.opcode) != LongForm(opcode))
                {
                    return false;
                }
                if (operand == null)
                {
                    return true;
                }
                if (IsNumber(operand) && instruction.operand is LocalBuilder local)
                {
                    return Convert.ToInt32(operand) == local.LocalIndex;
                }
                if (IsNumber(operand) && IsNumber(instruction.operand))
                {
                    return Convert.ToDouble(operand) == Convert.ToDouble(instruction.operand);
                }

                return operand.Equals(instruction.operand);
            }
        }

        /// <summary>
        /// The field, public or not, declared on the type or a base type.
        /// </summary>
        public static FieldInfo Field(Type type, string name)
        {
            return AccessTools.Field(type, name) ?? throw NullMemberException.Field(type, name);
        }

        /// <summary>
        /// The method, public or not, declared on the type or a base type; parameters pick the
        /// overload and generics make it generic.
        /// </summary>
        public static MethodInfo Method(Type type, string name, Type[] parameters = null, Type[] generics = null)
        {
            return AccessTools.Method(type, name, parameters, generics) ?? throw NullMemberException.Method(type, name, parameters, generics);
        }

        /// <summary>
        /// The index of the first run at or after start that matches all of matches in order,
        /// else -1.
        /// </summary>
        public static int LocateCodeSegment(int start, List<CodeInstruction> code, List<OpcodeMatch> matches)
        {
            for (int i = start; i + matches.Count <= code.Count; i++)
            {
                bool found = true;
                for (int j = 0; j < matches.Count && found; j++)
                {
                    found = matches[j].Matches(code[i + j]);
                }
                if (found)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Harmony hands over the short branch forms (brfalse.s), while the patterns name the long
        /// ones (brfalse), so a short branch is compared by its long name.
        /// </summary>
        static string LongForm(OpCode opcode)
        {
            return opcode.OperandType == OperandType.ShortInlineBrTarget ? opcode.Name.Substring(0, opcode.Name.Length - 2) : opcode.Name;
        }

        static bool IsNumber(object value)
        {
            return value is sbyte or byte or short or ushort or int or uint or long or ulong or float or double;
        }
    }
}
