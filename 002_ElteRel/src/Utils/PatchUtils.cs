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
        /// long form, and the operand compares by Equals.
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
        /// The method, public or not, declared on the type or a base type.
        /// </summary>
        public static MethodInfo Method(Type type, string name)
        {
            return AccessTools.Method(type, name) ?? throw NullMemberException.Method(type, name);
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
    }
}
