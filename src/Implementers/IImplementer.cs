using System.Collections.Generic;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Generates the members of one feature of a partial type.</summary>
	public interface IImplementer {
		/// <summary>Gets the name of the implementer, first letter lowered.</summary>
		string Name { get; }

		/// <summary>Gets the name of the implemented type as generated code writes it.</summary>
		string TypeName { get; }

		/// <summary>Gets or sets the condition under which the members are compiled.</summary>
		CompilationSymbol Condition { get; set; }

		/// <summary>Gets the generated members; read after <see cref="Prepare"/>.</summary>
		IEnumerable<Member> Members { get; }

		/// <summary>Prepares the implementer once every implementer of the type has been added.</summary>
		void Prepare();
	}
}
