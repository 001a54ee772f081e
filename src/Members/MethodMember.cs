using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Boilen.Primitives.Members {
    /// <summary>A method on a type.</summary>
    public sealed class MethodMember : HelpedMember {
        /// <summary>Contains the parameters of the method.</summary>
        private readonly List<ParameterMember> parameters_ = new List<ParameterMember>();

        /// <summary>Contains dependencies to document on the method's doc comment.</summary>
        private readonly List<Doc> docDependencies_ = new List<Doc>();

        /// <summary>The method's body. Can be null on partial methods.</summary>
        private readonly BlockMember body_;

        /// <summary>Gets the extensions required by the code within this member and its children.</summary>
        /// <value>The extensions required by the code within this member and its children.</value>
        public override Extensions UsedExtensions { get { return base.UsedExtensions | (Body ?? Empty).UsedExtensions | Util.GetUsedExtensions(Parameters); } }

        /// <summary>Initializes a new instance of the <see cref="MethodMember"/> class.</summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="returnType">The type this method returns.</param>
        /// <param name="body">The method body. Pass <c>null</c> to create a partial method declaration only.</param>
        public MethodMember(string name, string returnType, BlockMember body = null) : base(name, returnType, !IsConstructor(body), "public") {
            // A null body makes this a partial method declaration.
            body_ = body;

            SpaceOutput = true;
        }

        /// <summary>Adds to the the parameters that this method takes.</summary>
        /// <param name="parameters">The parameters to add to this method.</param>
        /// <returns><c>This</c></returns>
        public MethodMember AddParameters(IEnumerable<ParameterMember> parameters) {
            parameters_.AddRange(parameters);

            return this;
        }

        public static IEnumerable<ParameterMember> GetParameters(MethodBase existingMethod, Func<string, Type, string, ParameterMember> createParameter) {
            Ensure.NotNull(existingMethod, createParameter);
            var existingParams = existingMethod.GetParameters();

            Dictionary<string, string> documentation;

            try {
                var existingDoc = XmlDocumentation.GetDocMember(existingMethod);
                // A param element without a name attribute, or two with the same name, throws here
                // and sends every parameter down the empty-doc path.
                documentation = existingDoc.Elements("param").ToDictionary(paramDoc => paramDoc.Attribute("name").Value, paramDoc => paramDoc.GetElementValue());
            } catch(Exception e) {
                Debug.WriteLine(string.Format("Could not get documentation for existing method {0}:{1}{2}", existingMethod, Environment.NewLine, e));
                // Every parameter gets an empty doc instead of failing.
                documentation = existingParams.Select(p => p.Name).ToDictionary(n => n, n => "");
            }

            foreach(var parameter in existingParams) {
                var name = parameter.Name;

                string paramDocText;
                // Parameters with no doc entry get an empty string.
                if(!documentation.TryGetValue(name, out paramDocText))
                    paramDocText = "";

                yield return createParameter(name, parameter.ParameterType, paramDocText);
            }
        }

        protected override void WriteDoc(ICodeWriter writer) {
            if(Doc != null) {
                Doc.UpdateSettings(Parameters.Select(p => p.Doc));
                Doc.UpdateSettings(DocDependencies);
            }

            base.WriteDoc(writer);

            if(!IsPartialMethod)
                WriteMemberDocumentation(writer, Parameters);
        }

        protected override void WriteCore(ICodeWriter writer) {
            // Constructors have an empty type, so no space is added before the name.
            string type = Type + (Type.Length > 0 ? " " : "");
            // Partial methods keep only static from the modifiers and add partial, since they
            // allow no access modifier.
            string modifiers = IsPartialMethod ?
                (Modifiers.Contains("static") ? "static " : "") + "partial" :
                Modifiers;

            writer.Write("{0} {1}{2}", modifiers, type, Name);

            using(Enclose.Parenthesis(writer))
                WriteMembers(writer, Parameters, (i, last) => writer.Write(", "));

            if(IsPartialMethod)
                writer.WriteLine(";");
            else {
                writer.WriteLine();
                Body.Write(writer);
            }
        }

        protected override void OnDocChanged() {
            base.OnDocChanged();

            if(Doc != null && Body != null) {
                Doc.AddExceptions(Body.Guards);
            }
        }

        private static bool IsConstructor(BlockMember body) {
            string name = body != null ? body.Name.Trim() : null;

            // A body name starting with '.' or ':' marks a constructor, e.g. ": base(x)"; an
            // all-whitespace name throws on name[0].
            return name != null && (name[0] == '.' || name[0] == ':');
        }

        public IList<ParameterMember> Parameters { get { return parameters_; } }
        public IList<Doc> DocDependencies        { get { return docDependencies_; } }
        public BlockMember Body                  { get { return body_; } }
        public bool IsPartialMethod              { get { return Body == null; } }
    }
}
