using System;

namespace Boilen.Primitives {
	/// <summary>A preprocessor condition under which generated code is compiled.</summary>
	/// <remarks>The default value is <see cref="None"/>, the unconditional symbol. Symbols are ordered so
	/// that a symbol comes straight before its else-condition, which gives <c>#if X … #else … #endif</c>.</remarks>
	public struct CompilationSymbol : IEquatable<CompilationSymbol>, IComparable<CompilationSymbol> {
		private readonly string symbol_;
		private readonly bool isElseCondition_;

		/// <summary>Initializes a new <see cref="CompilationSymbol"/>.</summary>
		/// <param name="symbol">The symbol or expression, or null for no condition.</param>
		/// <param name="isElseCondition">Whether the code is compiled when the symbol is not defined.</param>
		public CompilationSymbol(string symbol, bool isElseCondition) {
			symbol_ = String.IsNullOrEmpty(symbol) ? null : symbol;
			isElseCondition_ = symbol_ != null && isElseCondition;
		}

		/// <summary>Gets the unconditional symbol.</summary>
		public static CompilationSymbol None { get { return default(CompilationSymbol); } }

		/// <summary>Gets the symbol of Silverlight code, <see cref="GlobalSettings.SilverlightSymbol"/>.</summary>
		public static CompilationSymbol Silverlight { get { return new CompilationSymbol(GlobalSettings.SilverlightSymbol, false); } }

		/// <summary>Gets the condition of code that is not compiled for Silverlight.</summary>
		public static CompilationSymbol NotSilverlight { get { return new CompilationSymbol(GlobalSettings.SilverlightSymbol, true); } }

		/// <summary>Gets the symbol, or null when unconditional.</summary>
		public string Symbol { get { return symbol_; } }

		/// <summary>Gets a value indicating whether the code is compiled when the symbol is not defined.</summary>
		public bool IsElseCondition { get { return isElseCondition_; } }

		/// <summary>Gets a value indicating whether there is no condition.</summary>
		public bool IsUnconditional { get { return symbol_ == null; } }

		/// <summary>Gets a value indicating whether code under this condition is also compiled under <paramref name="other"/>.</summary>
		public bool Covers(CompilationSymbol other) {
			return IsUnconditional || Equals(other);
		}

		/// <summary>Gets a value indicating whether both conditions can hold at once.</summary>
		public bool Compatible(CompilationSymbol other) {
			return IsUnconditional || other.IsUnconditional || symbol_ != other.symbol_ || isElseCondition_ == other.isElseCondition_;
		}

		/// <summary>Gets the condition under which either of two conditions holds.</summary>
		public static CompilationSymbol Combine(CompilationSymbol a, CompilationSymbol b) {
			if (a.Covers(b))
				return a;
			if (b.Covers(a))
				return b;
			if (a.symbol_ == b.symbol_)
				return None;
			return new CompilationSymbol(a.GetExpression(false) + " || " + b.GetExpression(false), false);
		}

		/// <summary>Gets the condition under which both this and <paramref name="other"/> hold.</summary>
		public CompilationSymbol Append(CompilationSymbol other) {
			if (other.IsUnconditional)
				return this;
			if (IsUnconditional)
				return other;
			return new CompilationSymbol(GetExpression(true) + " && " + other.GetExpression(true), false);
		}

		private string GetExpression(bool operandOfAnd) {
			bool compound = symbol_.Contains(" ");
			string symbol = (compound && (isElseCondition_ || (operandOfAnd && symbol_.Contains("||")))) ? "(" + symbol_ + ")" : symbol_;
			return (isElseCondition_ ? "!" : "") + symbol;
		}

		public bool Equals(CompilationSymbol other) {
			return symbol_ == other.symbol_ && isElseCondition_ == other.isElseCondition_;
		}

		public override bool Equals(object obj) {
			return obj is CompilationSymbol && Equals((CompilationSymbol)obj);
		}

		public override int GetHashCode() {
			return (symbol_ == null ? 0 : symbol_.GetHashCode()) ^ (isElseCondition_ ? 1 : 0);
		}

		public int CompareTo(CompilationSymbol other) {
			if (IsUnconditional || other.IsUnconditional)
				return other.IsUnconditional.CompareTo(IsUnconditional);
			int order = String.CompareOrdinal(symbol_, other.symbol_);
			return order != 0 ? order : isElseCondition_.CompareTo(other.isElseCondition_);
		}

		public override string ToString() {
			return IsUnconditional ? "" : GetExpression(false);
		}
	}
}
