// Stand-in for MonoMod (MonoMod.Cil, MonoMod.RuntimeDetour.HookGen), written on Harmony: an IL manipulator edits a
// method's instructions inside a Harmony transpiler, and an On hook runs through a Harmony prefix.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using MonoMod.Cil;

namespace MonoMod.Cil {
	public enum MoveType { Before, After }

	public class ILLabel {
		internal Label label;
	}

	/// <summary>
	/// Only Method is public here, unlike MonoMod's ILContext, which also exposes the method body
	/// and its instruction list.
	/// </summary>
	public class ILContext {
		public delegate void Manipulator(ILContext il);

		internal readonly List<CodeInstruction> instrs;
		internal readonly ILGenerator generator;

		public MethodBase Method { get; }

		internal ILContext(List<CodeInstruction> instrs, ILGenerator generator, MethodBase method) {
			this.instrs = instrs;
			this.generator = generator;
			Method = method;
		}
	}

	// Index is the position of the next instruction; emitted instructions go in before it.
	public class ILCursor {
		private static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
			.Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

		private readonly ILContext context;

		public int Index { get; set; }

		public ILCursor(ILContext context) {
			this.context = context;
		}

		public ILCursor Goto(int index, MoveType moveType = MoveType.Before) {
			Index = moveType == MoveType.After ? index + 1 : index;
			return this;
		}

		public bool TryGotoNext(params Func<CodeInstruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);

		// Looks from the cursor on for instructions matching the predicates in a row.
		public bool TryGotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates) {
			for (int i = Index; i + predicates.Length <= context.instrs.Count; i++) {
				if (predicates.Select((match, offset) => match(context.instrs[i + offset])).All(matched => matched)) {
					Index = moveType == MoveType.After ? i + predicates.Length : i;
					return true;
				}
			}
			return false;
		}

		// A Mono.Cecil opcode is turned into the System.Reflection.Emit opcode of the same value.
		public ILCursor Emit(Mono.Cecil.Cil.OpCode cecilOpCode, object operand = null) {
			OpCode opCode = opCodes[cecilOpCode.Value];
			CodeInstruction instruction = operand switch {
				ILLabel label => new CodeInstruction(opCode, label.label),
				int index when opCode == OpCodes.Ldloc => CodeInstruction.LoadLocal(index),
				int index when opCode == OpCodes.Ldarg => CodeInstruction.LoadArgument(index),
				_ => new CodeInstruction(opCode, operand)
			};
			return Insert(instruction);
		}

		public ILCursor EmitDelegate<T>(T callback) where T : Delegate => Insert(CodeInstruction.CallClosure(callback));

		private ILCursor Insert(CodeInstruction instruction) {
			context.instrs.Insert(Index++, instruction);
			return this;
		}

		public ILLabel DefineLabel() => new ILLabel { label = context.generator.DefineLabel() };

		// Branches to the label go to the instruction after the cursor.
		public ILCursor MarkLabel(ILLabel label) {
			context.instrs[Index].labels.Add(label.label);
			return this;
		}

		public ILLabel MarkLabel() {
			ILLabel label = DefineLabel();
			MarkLabel(label);
			return label;
		}
	}

	/// <summary>
	/// These matchers work on Harmony's CodeInstruction, unlike MonoMod's, which match Mono.Cecil
	/// instructions.
	/// </summary>
	public static class ILPatternMatchingExt {
		private static bool Is(CodeInstruction instr, params OpCode[] opCodes) => opCodes.Contains(instr.opcode);

		private static int? VariableIndex(CodeInstruction instr, OpCode[] shortForms, params OpCode[] withOperand) {
			int shortForm = Array.IndexOf(shortForms, instr.opcode);
			if (shortForm >= 0) return shortForm;
			if (!Is(instr, withOperand)) return null;
			return instr.operand is LocalVariableInfo local ? local.LocalIndex : Convert.ToInt32(instr.operand);
		}

		private static bool MatchVariable(CodeInstruction instr, out int index, OpCode[] shortForms, params OpCode[] withOperand) {
			int? found = VariableIndex(instr, shortForms, withOperand);
			index = found ?? 0;
			return found.HasValue;
		}

		public static bool MatchLdloc(this CodeInstruction instr, out int index) =>
			MatchVariable(instr, out index, new[] { OpCodes.Ldloc_0, OpCodes.Ldloc_1, OpCodes.Ldloc_2, OpCodes.Ldloc_3 }, OpCodes.Ldloc_S, OpCodes.Ldloc);

		public static bool MatchStloc(this CodeInstruction instr, out int index) =>
			MatchVariable(instr, out index, new[] { OpCodes.Stloc_0, OpCodes.Stloc_1, OpCodes.Stloc_2, OpCodes.Stloc_3 }, OpCodes.Stloc_S, OpCodes.Stloc);

		public static bool MatchLdarg(this CodeInstruction instr, out int index) =>
			MatchVariable(instr, out index, new[] { OpCodes.Ldarg_0, OpCodes.Ldarg_1, OpCodes.Ldarg_2, OpCodes.Ldarg_3 }, OpCodes.Ldarg_S, OpCodes.Ldarg);

		private static bool MatchBranch(CodeInstruction instr, out ILLabel label, params OpCode[] opCodes) {
			label = Is(instr, opCodes) ? new ILLabel { label = (Label)instr.operand } : null;
			return label != null;
		}

		public static bool MatchBrfalse(this CodeInstruction instr, out ILLabel label) => MatchBranch(instr, out label, OpCodes.Brfalse, OpCodes.Brfalse_S);

		public static bool MatchBrtrue(this CodeInstruction instr, out ILLabel label) => MatchBranch(instr, out label, OpCodes.Brtrue, OpCodes.Brtrue_S);

		public static bool MatchLdcI4(this CodeInstruction instr, int value) => instr.LoadsConstant(value);

		public static bool MatchConvR4(this CodeInstruction instr) => Is(instr, OpCodes.Conv_R4);

		public static bool MatchLdstr(this CodeInstruction instr, string value) => Is(instr, OpCodes.Ldstr) && (string)instr.operand == value;

		public static bool MatchInitobj<T>(this CodeInstruction instr) => Is(instr, OpCodes.Initobj) && (Type)instr.operand == typeof(T);

		private static bool MatchMember(CodeInstruction instr, Type type, string name, params OpCode[] opCodes) =>
			Is(instr, opCodes) && instr.operand is MemberInfo member && member.DeclaringType == type && member.Name == name;

		public static bool MatchLdsfld(this CodeInstruction instr, Type type, string name) => MatchMember(instr, type, name, OpCodes.Ldsfld);

		public static bool MatchLdfld(this CodeInstruction instr, Type type, string name) => MatchMember(instr, type, name, OpCodes.Ldfld);

		public static bool MatchLdfld<T>(this CodeInstruction instr, string name) => instr.MatchLdfld(typeof(T), name);

		public static bool MatchLdfld(this CodeInstruction instr, FieldInfo field) => Is(instr, OpCodes.Ldfld) && Equals(instr.operand, field);

		public static bool MatchCallOrCallvirt(this CodeInstruction instr, Type type, string name) => MatchMember(instr, type, name, OpCodes.Call, OpCodes.Callvirt);

		public static bool MatchCallOrCallvirt<T>(this CodeInstruction instr, string name) => instr.MatchCallOrCallvirt(typeof(T), name);
	}
}

namespace MonoMod.RuntimeDetour.HookGen {
	public static class HookEndpointManager {
		private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
		private static readonly Dictionary<MethodBase, List<Delegate>> manipulators = new Dictionary<MethodBase, List<Delegate>>();
		private static readonly Dictionary<MethodBase, Delegate> hooks = new Dictionary<MethodBase, Delegate>();
		private static bool callingOrig;

		// The method is patched again with every manipulator added, and the transpiler runs them all in order.
		public static void Modify(MethodBase method, Delegate callback) {
			if (!manipulators.TryGetValue(method, out List<Delegate> list)) manipulators[method] = list = new List<Delegate>();
			list.Add(callback);
			harmony.Unpatch(method, HarmonyPatchType.Transpiler, harmony.Id);
			harmony.Patch(method, transpiler: new HarmonyMethod(typeof(HookEndpointManager), nameof(Transpiler)));
		}

		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original) {
			ILContext context = new ILContext(instructions.ToList(), generator, original);
			foreach (Delegate manipulator in manipulators[original]) manipulator.DynamicInvoke(context);
			return context.instrs;
		}

		// An On hook of an instance method without arguments: the hook gets orig, which runs the method's own body.
		public static void Add(MethodBase method, Delegate hook) {
			// A second hook on the same method replaces the first here, unlike MonoMod, which
			// chains every hook added.
			hooks[method] = hook;
			harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
		}

		private static bool Prefix(object __instance, MethodBase __originalMethod) {
			if (callingOrig) {
				callingOrig = false;
				return true;
			}
			Delegate hook = hooks[__originalMethod];
			Action<object> callOrig = self => {
				callingOrig = true;
				__originalMethod.Invoke(self, null);
			};
			Type origType = hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
			hook.DynamicInvoke(Delegate.CreateDelegate(origType, callOrig.Target, callOrig.Method), __instance);
			return false;
		}
	}
}
