using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers
{
    /// <summary>
    /// Implements a mutable auto-property in a partial type. The property may also
    /// raise the <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
    /// </summary>
    public class MutableProperty<T> : Property<T>,
        PropertyNameConstants.ITarget, NotifyPropertyChangedInterface.ITarget
    {
        /// <summary>
        /// An unconditional symbol drops all others so that a property required under both an
        /// unconditional and a conditional symbol does not end up wrapped in an #if.
        /// </summary>
        private static readonly Func<CompilationSymbol, bool> conditional = c => !c.IsUnconditional;
        private static readonly Func<CompilationSymbol, string> getSymbol = c => c.ToString();
        internal const string DescriptionFormat = "Gets or sets {0}.";

        /// <summary>
        /// The accessibility value for the property's setter.
        /// </summary>
        public Accessibility SetterAccessibility { get; set; }

        /// <summary>
        /// The equality expression format. Specify <see langword="null"/> to disable
        /// the check.
        /// </summary>
        public string EqualityFormat { get; set; }

        // all conditions where INotifyPropertyChanged should be implemented
        private readonly List<CompilationSymbol> conditionalINotifyPropertyChanged_ = new List<CompilationSymbol>();

        /// <summary>
        /// Initializes a new instance of <see cref="MutableProperty&lt;T&gt;"/>.
        /// </summary>
        /// <param name="parent">The parent type. Cannot be <see langword="null"/>.</param>
        /// <param name="name">The name of the target property. Cannot be <see langword="null"/>.</param>
        /// <param name="description">The description of the target property.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="parent"/> or <paramref name="name"/> is <see langword="null"/>.
        /// </exception>
        public MutableProperty(PartialType parent, string name, string description)
            : base(parent, name, description)
        {
            // default initializers
            EqualityFormat = "EqualityComparer<{0}>.Default.Equals(this.{1}, value)";
        }

        /// <summary>
        /// Configures the accessibility value for the property's setter.
        /// </summary>
        /// <param name="setterAccessibility">The accessibility value for the property's setter.</param>
        /// <returns>The current <see cref="MutableProperty&lt;T&gt;"/>.</returns>
        public MutableProperty<T> SetSetterAccessibility(Accessibility setterAccessibility)
        {
            SetterAccessibility = setterAccessibility;
            return this;
        }

        /// <summary>
        /// Configures the equality expression format. Specify <see langword="null"/> to disable
        /// the check.
        /// </summary>
        /// <param name="equalityFormat">The equality expression format.</param>
        /// <returns>The current <see cref="MutableProperty&lt;T&gt;"/>.</returns>
        [System.ComponentModel.DefaultValue("EqualityComparer<{0}>.Default.Equals(this.{1}, value)")]
        public MutableProperty<T> SetEqualityFormat(string equalityFormat)
        {
            EqualityFormat = equalityFormat;
            return this;
        }

        /// <summary>
        /// Prepares this instance for code generation. Implementations may examine the external
        /// state of the parent type or any of the children, but must not otherwise cause mutations
        /// that would introduce inconsistencies.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            // is the equality check active?
            if (!string.IsNullOrEmpty(EqualityFormat))
            {
                // The default equality expression refers to EqualityComparer, so its namespace
                // must be imported whenever any check is written.
                Parent.TypeRepository.AddNamespace(typeof(EqualityComparer<>));
            }
        }

        #region Initializer

        protected override IEnumerable<InitializationMember> Initializers
        {
            get
            {
                // e.g. private System.String name1_ = "hello, goodbye";
                foreach (CompilationSymbol condition in DefaultValues.Keys)
                {
                    // One field initializer is emitted per compilation condition, each guarded by
                    // its own symbol.
                    string initializer = DefaultValues[condition];
                    yield return new InitializationMember(FieldName, initializer) { Condition = condition };
                }
            }
        }

        #endregion 

        #region Accessor

        /// <summary>
        /// Gets the member on which this member is defined.
        /// </summary>
        protected override AccessorMember Accessor
        {
            get
            {
                // Coerce takes the value by ref so partial implementations can change it before
                // the equality check and assignment.
                MethodMember coerceMethod = new MethodMember(CoerceAction, "void")
                {
                    Parameters = { new ParameterMember("value", "ref " + FieldTypeName) },
                    Attributes = { AttributeMember.SuppressUnusedPartialParameters }
                };
                MethodMember changingMethod = new MethodMember(ChangingAction, "void")
                {
                    Parameters = { new ParameterMember("newValue", FieldTypeName) },
                    Attributes = { AttributeMember.SuppressUnusedPartialParameters }
                };
                MethodMember changedMethod = new MethodMember(ChangedAction, "void")
                {
                    Parameters = { new ParameterMember("oldValue", FieldTypeName) },
                    Attributes = { AttributeMember.SuppressUnusedPartialParameters }
                };

                // does the setter have a reduced accessibility?
                bool isReduced = SetterAccessibility > Accessibility;
                // Accessibility values are ordered so a larger value is more restrictive; only
                // then is a modifier written on the setter, since C# rejects an accessor modifier
                // that is not more restrictive than the property.
                string accessibilityPrefix = isReduced ? AccessorImplementer<T>.GetAccessibilityValue(SetterAccessibility) + " " : "";

                BlockMember update = CreateAccessorBlock(accessibilityPrefix + UpdateAccessorName, WriteAssignmentBody);
                // Coercion runs before the body, so the equality check compares against the
                // coerced value.
                update.PreContent = w => w.WriteLine("this.{0}(ref value);", CoerceAction);
                // Guards are renamed to test "value", the setter's implicit parameter name.
                update.AddGuards(Guard.ChangeValueName(Guards, "value"));

                return new AccessorMember(AccessorName, TypeName)
                {
                    Doc = CreateDoc()
                        .AddSummary(isReduced ? "Gets {0}." : DescriptionFormat, Description),
                    Modifiers = AccessorModifiers,
                    ObserveMember = CreateAccessorBlock(ObserveAccessorName,
                        string.Format("return this.{0};", FieldName)),
                    UpdateMember = update,
                    Helpers = { coerceMethod, changingMethod, changedMethod }
                };
            }
        }

        /// <summary>
        /// Writes the body of the assignment methods.
        /// </summary>
        private void WriteAssignmentBody(ICodeWriter writer)
        {
            if (string.IsNullOrEmpty(EqualityFormat))
            {
                WriteAssignmentInnerBody(writer);
            }
            else
            {
                // equality check
                writer.WriteLine("if (!" + EqualityFormat + ")", TypeName, FieldName);
                using (Enclose.Braces(writer))
                {
                    WriteAssignmentInnerBody(writer);
                }
            }
        }

        /// <summary>
        /// Writes the core body of the assignment methods.
        /// </summary>
        private void WriteAssignmentInnerBody(ICodeWriter writer)
        {
            // Order matters: Changing sees the field still holding the old value, and Changed runs
            // after assignment with the captured old value.
            writer.WriteLine("this.{0}(value);", ChangingAction);
            writer.WriteLine("{0} oldValue = this.{1};", FieldTypeName, FieldName);
            writer.WriteLine("this.{0} = value;", FieldName);
            // Write leaves the line open; every branch below finishes it, either with the #if
            // block or with an explicit WriteLine.
            writer.Write("this.{0}(oldValue);", ChangedAction);
            if (ImplementINotifyPropertyChanged)
            {
                // With several conditional symbols they are joined by " || ", e.g. "DEBUG ||
                // TRACE", so the event is raised when any of them is defined.
                IEnumerable<string> conditions = conditionalINotifyPropertyChanged_.All(conditional) ? conditionalINotifyPropertyChanged_.Select(getSymbol) : new string[0];
                string conditionSymbols = Util.Join(conditions, " || ");
                // An empty join means at least one requesting condition was unconditional, so the
                // raise is written without #if.
                bool isConditional = !string.IsNullOrEmpty(conditionSymbols);

                // The argument names the constant produced by PropertyNameConstants, e.g.
                // "this.OnPropertyChanged(NamePropertyName);" for accessor Name.
                string raisePropertyChanged = string.Format("this.OnPropertyChanged({0}{1});", AccessorName, PropertyNameConstants.NameSuffix);
                if (isConditional)
                {
                    // Preprocessor directives must start their own line, so they are written
                    // without indentation.
                    writer.WriteLineUnindented("#if {0}", conditionSymbols);
                    writer.Write(raisePropertyChanged);
                    writer.WriteLineUnindented("#endif");
                }
                else
                {
                    writer.WriteLine();
                    writer.WriteLine(raisePropertyChanged);
                }
            }
            else
            {
                writer.WriteLine();
            }
        }

        #endregion

        #region HasPropertyNameConstant

        bool PropertyNameConstants.ITarget.ShouldCreateConstant { get { return true; } }
        string PropertyNameConstants.ITarget.PropertyName { get { return AccessorName; } }
        string PropertyNameConstants.ITarget.Accessibility { get { return AccessorImplementer<T>.GetAccessibilityValue(Accessibility); } }

        /// <summary>
        /// Nothing to record: the constant is always wanted, with name and accessibility taken from
        /// this property.
        /// </summary>
        void PropertyNameConstants.ITarget.Prepare(PropertyNameConstants implementer) { }

        #endregion

        #region NotifyPropertyChanged

        /// <summary>
        /// True once any NotifyPropertyChangedInterface has prepared this property as a target,
        /// whatever its condition.
        /// </summary>
        private bool ImplementINotifyPropertyChanged { get { return conditionalINotifyPropertyChanged_.Any(); } }

        bool NotifyPropertyChangedInterface.ITarget.ShouldNotify { get { return true; } }

        void NotifyPropertyChangedInterface.ITarget.Prepare(NotifyPropertyChangedInterface implementer)
        {
            // record that INotifyPropertyChanged should be implemented under this condition
            conditionalINotifyPropertyChanged_.Add(implementer.Condition);
        }

        #endregion
    }
}
