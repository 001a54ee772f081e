using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Implements an event and the method that raises it.</summary>
	/// <typeparam name="T">The delegate type of the event.</typeparam>
	public sealed class Event<T> : Implementer<T> {
		internal const string DescriptionFormat = "Occurs when {0}.";

		private readonly EventInfo eventInfo_;

		/// <summary>Initializes a new instance of the <see cref="Event&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="name">The name of the event.</param>
		/// <param name="description">The description of the event.</param>
		public Event(PartialType parent, string name, string description)
			: base(parent, name, description) {
		}

		/// <summary>Initializes a new instance of the <see cref="Event&lt;T&gt;"/> class that implements an existing event, such as an interface's.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="eventInfo">The event to implement; its documentation is copied.</param>
		public Event(PartialType parent, EventInfo eventInfo)
			: base(parent, eventInfo.Name, null) {
			eventInfo_ = eventInfo;
		}

		/// <summary>Gets the name of the method that raises the event, e.g. OnChanged.</summary>
		public string RaiseMethodName { get { return "On" + MemberName; } }

		protected override bool EnsureDescription { get { return eventInfo_ == null && base.EnsureDescription; } }

		protected override IEnumerable<Member> GetMembers() {
			yield return new FieldMember(MemberName, TypeName) {
				Doc = CreateEventDoc(),
				Modifiers = "public event"
			};
			yield return CreateRaiseMethod();
		}

		private Doc CreateEventDoc() {
			Doc doc = CreateDoc();
			if (eventInfo_ == null)
				return doc.AddSummary(DescriptionFormat, Description);

			var docMember = XmlDocumentation.GetDocMember(eventInfo_);
			if (docMember == null)
				doc.InheritFrom = "";
			else
				doc.AddDocElements(docMember.Elements());
			return doc;
		}

		private MethodMember CreateRaiseMethod() {
			ParameterInfo[] invokeParameters = typeof(T).GetMethod("Invoke").GetParameters();
			Type argsType = invokeParameters.Last().ParameterType;
			ConstructorInfo constructor = argsType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
			// A constructor without XML docs gives its parameters no documentation rather than failing.
			ParameterMember[] parameters = MethodMember.GetParameters(constructor, (name, type, description) =>
				description.Length > 0 ? CreateParameter(name, type, description) : new ParameterMember(name, Parent.TypeRepository.GetTypeName(type))).ToArray();
			string argsTypeName = Parent.TypeRepository.GetTypeName(argsType);

			BlockMember body = new BlockMember(RaiseMethodName, w => {
				// The handler is copied so a concurrent unsubscription cannot null it between check and call.
				w.WriteLine("{0} handler = this.{1};", TypeName, MemberName);
				w.WriteLine("if (handler != null)");
				using (Enclose.Braces(w))
					w.WriteLine("handler(this, new {0}({1}));", argsTypeName, Util.Join(parameters, ", ", (i, p) => p.Name));
			});
			return new MethodMember(RaiseMethodName, "void", body) {
				Doc = CreateDoc(RaiseMethodName).AddSummary("Raises the {0} event.", "%see:" + MemberName + "%"),
				Modifiers = Parent.IsSealed ? "private" : "protected"
			}.AddParameters(parameters);
		}
	}
}
