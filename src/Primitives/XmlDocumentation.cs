using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Boilen.Primitives {
	/// <summary>Reads the XML documentation files of .NET assemblies.</summary>
	public static class XmlDocumentation {
		private static readonly Dictionary<Assembly, Dictionary<string, XElement>> files_ = new Dictionary<Assembly, Dictionary<string, XElement>>();

		/// <summary>Gets the <c>member</c> element that documents a member, or null.</summary>
		/// <remarks>The file is <c>&lt;assembly name&gt;.xml</c>, beside the assembly's file or in the application's base directory.</remarks>
		public static XElement GetDocMember(MemberInfo member) {
			Ensure.NotNull(member);

			Type type = member as Type ?? member.DeclaringType;
			// A member of a constructed generic type is documented as the member of its definition.
			if (type != member && type.IsGenericType && !type.IsGenericTypeDefinition) {
				const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
				member = type.GetGenericTypeDefinition().GetMembers(all).First(m => m.MetadataToken == member.MetadataToken);
			}
			XElement element;
			GetMembers(type.Assembly).TryGetValue(GetDocId(member), out element);
			return element;
		}

		/// <summary>Gets the text of a type's summary, or null.</summary>
		public static string GetSummary(Type type) {
			var member = GetDocMember(type);
			var summary = member == null ? null : member.Element("summary");
			return summary == null ? null : summary.GetElementValue();
		}

		/// <summary>Gets the child elements whose name is not among <paramref name="names"/>; none for a null element.</summary>
		public static IEnumerable<XElement> FilterElements(XElement element, params string[] names) {
			return element == null ? Enumerable.Empty<XElement>() : FilterElements(element.Elements(), names);
		}

		/// <summary>Gets the elements whose name is not among <paramref name="names"/>.</summary>
		public static IEnumerable<XElement> FilterElements(IEnumerable<XElement> elements, params string[] names) {
			return elements.Where(e => !names.Contains(e.Name.LocalName));
		}

		/// <summary>Gets the name of an element with its attributes, e.g. <c>param name='x'</c>.</summary>
		public static string GetElementName(XElement element) {
			return element.Name.LocalName + String.Concat(element.Attributes().Select(a => " " + a.Name.LocalName + "='" + a.Value + "'"));
		}

		/// <summary>Gets the inner XML of an element, whitespace folded and trimmed, without the kind prefix of <c>cref</c> values.</summary>
		public static string GetElementValue(this XElement element) {
			string value = String.Concat(element.Nodes().Select(n => n.ToString()));
			value = Regex.Replace(value, @"\s+", " ").Trim();
			return Regex.Replace(value, @"cref=""[TPMEF]:", @"cref=""");
		}

		private static Dictionary<string, XElement> GetMembers(Assembly assembly) {
			lock (files_) {
				Dictionary<string, XElement> members;
				if (!files_.TryGetValue(assembly, out members)) {
					members = new Dictionary<string, XElement>();
					string fileName = assembly.GetName().Name + ".xml";
					string path = new[] {
						String.IsNullOrEmpty(assembly.Location) ? null : Path.GetDirectoryName(assembly.Location),
						AppDomain.CurrentDomain.BaseDirectory
					}.Where(d => d != null).Select(d => Path.Combine(d, fileName)).FirstOrDefault(File.Exists);
					if (path != null) {
						foreach (var element in XDocument.Load(path).Descendants("member")) {
							var name = (string)element.Attribute("name");
							if (name != null)
								members[name] = element;
						}
					}
					files_[assembly] = members;
				}
				return members;
			}
		}

		private static string GetDocId(MemberInfo member) {
			var type = member as Type;
			if (type != null)
				return "T:" + GetTypeName(type);

			string prefix = GetTypeName(member.DeclaringType) + ".";
			var method = member as MethodBase;
			if (method != null) {
				string name = method.IsConstructor ? (method.IsStatic ? "#cctor" : "#ctor") : method.Name;
				if (method.IsGenericMethod)
					name += "``" + method.GetGenericArguments().Length;
				return "M:" + prefix + name + GetParameterList(method.GetParameters());
			}
			var property = member as PropertyInfo;
			if (property != null)
				return "P:" + prefix + property.Name + GetParameterList(property.GetIndexParameters());
			return (member is EventInfo ? "E:" : "F:") + prefix + member.Name;
		}

		private static string GetParameterList(ParameterInfo[] parameters) {
			return parameters.Length == 0 ? "" : "(" + String.Join(",", parameters.Select(p => GetParameterTypeName(p.ParameterType))) + ")";
		}

		private static string GetTypeName(Type type) {
			if (type.IsGenericType && !type.IsGenericTypeDefinition)
				type = type.GetGenericTypeDefinition();
			return type.IsNested ? GetTypeName(type.DeclaringType) + "." + type.Name : type.Namespace + "." + type.Name;
		}

		private static string GetParameterTypeName(Type type) {
			if (type.IsByRef)
				return GetParameterTypeName(type.GetElementType()) + "@";
			if (type.IsArray)
				return GetParameterTypeName(type.GetElementType()) + "[]";
			if (type.IsGenericParameter)
				return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition;
			if (!type.IsGenericType)
				return GetTypeName(type);
			string name = GetTypeName(type);
			return name.Substring(0, name.LastIndexOf('`')) + "{" + String.Join(",", type.GetGenericArguments().Select(GetParameterTypeName)) + "}";
		}
	}
}
