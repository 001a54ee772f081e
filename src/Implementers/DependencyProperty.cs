/*
 * Generates the C# source for one WPF dependency property, optionally attached or read-only, and
 * the Silverlight helpers that emulate WPF metadata features Silverlight lacks. The fluent Set
 * methods and FreezableImplementer's call to ITarget.Prepare fill in the configuration; the many
 * derived flags below read it each time they are evaluated. GetMembers then yields the identifier
 * fields, the initializers, the instance accessor or the attached Get/Set methods, and the
 * callback shims. BuildRegistrationArguments turns the configuration into per-framework metadata
 * arguments. CreateRegistration wraps those arguments in a type-initializer statement, and
 * CreateChangedCallbackShim reads them to decide which coerce, validate and changed calls a shim
 * makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;

using Boilen.Primitives.Members;

using WinFrameworkPropertyMetadataOptions = System.Windows.FrameworkPropertyMetadataOptions;

namespace Boilen.Primitives.Implementers
{
	/// <summary>
	/// Emits members for a dependency property whose value type is T. Most flags here are computed
	/// again on every read, so a setting changed after one member was generated changes the members
	/// generated later.
	/// </summary>
	public abstract class DependencyProperty<T> : ValueAccessor<T>, FreezableImplementer.ITarget, IImplementer
	{
		/// <summary>
		/// Callback and property type names are resolved once through the parent's type repository,
		/// and generated code uses those spellings.
		/// </summary>
		private readonly string changeCallbackName_;
		private readonly string coerceCallbackName_;
		private readonly string validateCallbackName_;
		private readonly string dependencyPropertyTypeName_;
		private readonly string dependencyPropertyKeyTypeName_;
		
		/// <summary>
		/// Null means no explicit target was set; AttachedTargetType then reports UIElement.
		/// </summary>
		private Type attachedTargetType_;

		#region Properties
		
		public override string FieldName
		{
			// Identifier field name is the accessor name followed by MemberKind; an accessor named
			// Width with a MemberKind of Property would give WidthProperty.
			get { return AccessorName + MemberKind; }
		}
		
		public override string FieldTypeName
		{
			get
			{
				return dependencyPropertyTypeName_;
			}
		}

		public override string FieldModifiers
		{
			get
			{
				// Prefixes the property's own accessibility keyword to the static readonly
				// modifiers, giving for example "public static readonly".
				return AccessorImplementer<T>.GetAccessibilityValue(Accessibility) + " " + StandardDependencyPropertyModifiers;
			}
		}

		// attached
		
		/// <summary>
		/// Gets or sets whether the property is attached.
		/// </summary>
		public bool Attached
		{
			get; set;
		}
		
		/// <summary>
		/// Gets or sets the target type of the attached property.
		/// </summary>
		public Type AttachedTargetType
		{
			get
			{
				return attachedTargetType_ ?? typeof(System.Windows.UIElement);
			}
			set
			{
				// Null is accepted and restores the UIElement default. Any other type must derive
				// from DependencyObject, because attached values are stored on the target through
				// GetValue and SetValue.
				Ensure.ArgSatisfies(value == null
					|| typeof(System.Windows.DependencyObject).IsAssignableFrom(value),
					"value", "Target type must derive from DependencyObject: {0}", value);

				attachedTargetType_ = value;
			}
		}

		// read-only
		
		/// <summary>
		/// Gets or sets the accessibility of the dependency property's setter.
		/// </summary>
		public Accessibility SetterAccessibility
		{
			get; set;
		}

		/// <summary>
		/// Returns whether the property is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				// Any setter accessibility other than Public makes the property read-only, which
				// switches field generation to the key-based layout.
				return SetterAccessibility != Accessibility.Public;
			}
		}

		// metadata
		
		public WinFrameworkPropertyMetadataOptions Options
		{
			get; set;
		}
		
		/// <summary>
		/// When set, the Silverlight shim calls this method with the target and the change
		/// arguments instead of writing the emulated invalidation calls.
		/// </summary>
		public string SilverlightOptionsOverride
		{
			get; set;
		}

		public Coerce Coerce
		{
			get; set;
		}
		
		public Validate Validate
		{
			get; set;
		}
		
		public Changed Changed
		{
			get; set;
		}
		
		/// <summary>
		/// Handler names used in place of the default action names when callback strings are built;
		/// a name containing a dot is written without the type prefix.
		/// </summary>
		public string CoerceHandler
		{
			get; set;
		}
		
		public string ValidateHandler
		{
			get; set;
		}
		
		public string ChangedHandler
		{
			get; set;
		}
		
		/// <summary>
		/// Gets or sets whether this dependency property is from an existing property.
		/// </summary>
		internal bool FromExistingProperty
		{
			// A property built from an existing one always needs a Silverlight static initializer.
			get; set;
		}
		
		// generator quick props
		
		protected string StandardDependencyPropertyModifiers
		{
			get
			{
				return "static readonly";
			}
		}
		
		protected string DependencyPropertyKeySuffix
		{
			get
			{
				// Read-only properties are written through a key, so both the key field name and
				// the update name get a Key suffix; writable properties use the identifier
				// directly.
				if (IsReadOnly)
					return "Key";
				return "";
			}
		}

		protected string DependencyPropertyKeyFieldName
		{
			get
			{
				return FieldName + DependencyPropertyKeySuffix;
			}
		}
		
		protected string DependencyPropertyObserveName
		{
			get
			{
				// Qualified identifier used in GetValue calls; a prefix of MyControl and a field
				// named WidthProperty give MyControl.WidthProperty.
				return Parent.TypeNamePrefix + "." + FieldName;
			}
		}
		
		protected string DependencyPropertyUpdateName
		{
			get
			{
				// Name used in SetValue calls. For a read-only property this is the key, such as
				// MyControl.WidthPropertyKey, and in Silverlight builds that name refers to a
				// field typed as DependencyProperty.
				return DependencyPropertyObserveName + DependencyPropertyKeySuffix;
			}
		}

		protected string ShimChangedAction
		{
			get
			{
				// Name of the private static method the metadata's changed callback points at
				// whenever a shim is used.
				return ChangedAction + "Shim";
			}
		}
		
		protected string SilverlightSubpropertyChangedAction
		{
			get
			{
				return GetActionName("SubpropertyChanged") + "_SL";
			}
		}
		
		protected string SilverlightRevertingValueFieldName
		{
			get
			{
				// Per-instance flag that the Silverlight shim raises while it writes the old value
				// back. The nested change notification then returns early instead of running
				// coercion, validation or freezing again.
				return PropertyFieldNamePrefix + AccessorName + "_RevertingDependencyPropertyChange_SL";
			}
		}

		/// <summary>
		/// Set by FreezableImplementer through ITarget.Prepare and forced to false for attached
		/// properties.
		/// </summary>
		internal bool IsParentFreezable
		{
			get; set;
		}
		
		protected bool IsPropertyFreezable
		{
			get
			{
				// Interface-typed values count as freezable because the runtime value may be a
				// Freezable; attached properties never do.
				return !Attached && (
					typeof(System.Windows.Freezable).IsAssignableFrom(Type)
					|| Type.IsInterface);
			}
		}
		
		private bool IsSilverlightPropertyFreezeHelperRequired
		{
			get
			{
				// Types whose namespace starts with System get no SafeFreeze wrapping of their
				// default and no style freeze check.
				return IsPropertyFreezable && !Type.Namespace.StartsWith("System");
			}
		}

		private bool IsSilverlightStyleFreezeHelperRequired
		{
			get
			{
				return IsSilverlightPropertyFreezeHelperRequired && Parent.IsStyleable;
			}
		}

		protected bool IsSilverlightFreezableHelperRequired
		{
			get
			{
				// Subproperty forwarding is needed only when something consumes it, either a
				// changed handler or a freezable parent.
				return IsPropertyFreezable && (Changed != Changed.None || IsParentFreezable);
			}
		}

		protected bool IsSilverlightRevertingValueFieldRequired
		{
			get
			{
				// Attached properties have no owning instance to hold the reverting flag, so
				// revert skips the flag for them.
				return !Attached && (Validate != Validate.None || IsParentFreezable);
			}
		}

		protected bool IsSilverlightMetadataHelperRequired
		{
			get
			{
				// Options are emulated in the shim only when the property can compile for
				// Silverlight.
				return !Condition.Equals(CompilationSymbol.NotSilverlight) && Options != WinFrameworkPropertyMetadataOptions.None;
			}
		}
		
		protected bool IsChangedCallbackShimRequired
		{
			get
			{
				// Static handlers are passed straight to the metadata; Instance, Virtual and
				// Parameterless handlers are instance methods that a static shim has to forward
				// to.
				return Changed != Changed.None && Changed != Changed.Static;
			}
		}

		protected bool IsSilverlightShimRequired
		{
			get
			{
				// Each of these features needs code in a changed callback in Silverlight, because
				// there the shim is the only callback that metadata can carry.
				return IsSilverlightMetadataHelperRequired
					|| IsParentFreezable || IsSilverlightStyleFreezeHelperRequired
					|| IsSilverlightFreezableHelperRequired
					|| Coerce != Coerce.None
					|| Validate != Validate.None;
			}
		}

		protected bool IsSilverlightInitializerRequired
		{
			get
			{
				// Any shim, key, options or derived property needs a static initializer; otherwise
				// one is needed only with a shimmed changed callback or a Silverlight-specific
				// default.
				if (IsSilverlightShimRequired || FromExistingProperty || IsSilverlightFreezableHelperRequired || IsReadOnly || Options != WinFrameworkPropertyMetadataOptions.None)
					return true;

				// Worked cases: with Changed.Static and no Silverlight-specific default, this is
				// true and no initializer is required. With Changed.Instance it is false, so an
				// initializer is required.
				bool noSLDefaultValueDefined =
					(Changed == Changed.None || Changed == Changed.Static)
					&& !DefaultValues.Any(v => v.Key.Equals(CompilationSymbol.Silverlight));

				return !noSLDefaultValueDefined;
			}
		}
		
		protected bool AffectsParent
		{
			get
			{
				// Flags requires every bit of its argument, so either parent option on its own
				// makes this true, and Prepare then imports VisualTreeHelper's namespace.
				return Flags(WinFrameworkPropertyMetadataOptions.AffectsParentMeasure)
					|| Flags(WinFrameworkPropertyMetadataOptions.AffectsParentArrange);
			}
		}

		protected override IEnumerable<FieldMember> Fields
		{
			get
			{
				// Static fields on a generic owner type carry a suppression attribute; other
				// owners get an empty attribute.
				AttributeMember suppression = Parent.Type.IsGenericType
					? AttributeMember.SuppressStaticMembersInGenericTypes
					:  AttributeMember.EmptyAttribute;

				// A read-only property gets a private key field and a public identifier for WPF,
				// and for Silverlight a private key plus an internal identifier both typed as
				// DependencyProperty, since Silverlight has no key type.
				if (IsReadOnly)
				{
					// PUBLIC FIELDS.
					
					var field = new FieldMember(DependencyPropertyKeyFieldName, dependencyPropertyKeyTypeName_)
					{
						Modifiers = "private " + StandardDependencyPropertyModifiers,
						SpaceOutput = true
					};
					// Key fields exist only in WPF builds, combined with the property's own
					// condition, since Silverlight has no DependencyPropertyKey.
					field.Condition = CompilationSymbol.NotSilverlight.Append(Condition);
					yield return field;
					
					var dependencyPropertyField = new FieldMember(FieldName, FieldTypeName)
					{
						Doc = CreateFieldDoc(),
						Modifiers = FieldModifiers,
						SpaceOutput = true
					};
					
					dependencyPropertyField.Condition = CompilationSymbol.NotSilverlight.Append(Condition);
					dependencyPropertyField.Attributes.Add(suppression);
					
					yield return dependencyPropertyField;

					// PRIVATE FIELDS.
					
					var slDependencyPropertyKey = new FieldMember(DependencyPropertyKeyFieldName, FieldTypeName)
					{
						Modifiers = "private " + StandardDependencyPropertyModifiers,
						SpaceOutput = true
					};
					slDependencyPropertyKey.Condition = CompilationSymbol.Silverlight.Append(Condition);

					yield return slDependencyPropertyKey;
					
					// Silverlight's identifier is internal and has no doc, unlike the public
					// documented identifier emitted for WPF.
					var backingDependencyProperty = new FieldMember(FieldName, FieldTypeName)
					{
						Modifiers = "internal " + StandardDependencyPropertyModifiers,
						SpaceOutput = true
					};
					backingDependencyProperty.Condition = CompilationSymbol.Silverlight.Append(Condition);
					yield return backingDependencyProperty;
					// Stops here so the shared writable-property field below is not emitted as
					// well.
					yield break;
				}
				
				var sharedDependencyPropertyField = new FieldMember(FieldName, FieldTypeName)
				{
					Doc = CreateFieldDoc(),
					Modifiers = FieldModifiers,
					SpaceOutput = true
				};
				
				// A writable property gets one documented identifier with no condition, compiled
				// for both frameworks.
				sharedDependencyPropertyField.Condition = CompilationSymbol.None;
				sharedDependencyPropertyField.Attributes.Add(suppression);
				
				yield return sharedDependencyPropertyField;
			}
		}

		protected override AccessorMember Accessor
		{
			get
			{
				// Attached properties expose static Get/Set methods through AttachedAccessors
				// instead of an instance property.
				if (Attached) return null;
				
				// The getter casts the result of GetValue to the property type, and the setter
				// calls SetValue through the update name. Only when SetterAccessibility compares
				// greater than the property's Accessibility does the setter get its own keyword.
				var accessor = new AccessorMember(AccessorName, TypeName)
				{
					Doc = CreateAccessorDoc(),
					Modifiers = AccessorModifiers,
					ObserveMember = CreateAccessorBlock(ObserveAccessorName,
						String.Format("return ({0})this.GetValue({1});", TypeName, DependencyPropertyObserveName)),
					UpdateMember = CreateAccessorBlock(
						(SetterAccessibility > Accessibility ? AccessorImplementer<T>.GetAccessibilityValue(SetterAccessibility) + " " : "")
						+ UpdateAccessorName,
						String.Format("this.SetValue({0}, value);", DependencyPropertyUpdateName))
				};
				
				// BEGIN SILVERLIGHT SHIM
				
				if (IsSilverlightShimRequired)
				{
					// These Silverlight arguments also decide what the shim does, because its
					// coerce, validate and changed calls depend on which handler strings are
					// non-null.
					DependencyPropertyMetadata args = BuildRegistrationArguments(silverlight: true);
					
					// SILVERLIGHT CALLBACK SHIM
					
					MethodMember callbackShim = CreateChangedCallbackShim(args);
					accessor.Helpers.Add(callbackShim);

					// SILVERLIGHT FREEZABLE HELPER HANDLER
					
					if (IsSilverlightFreezableHelperRequired)
					{
						// args.ChangedHandler can be null; the helper then only notifies a
						// freezable parent, if there is one.
						MethodMember handler = CreateSilverlightFreezableHelper(args.ChangedHandler);
						accessor.Helpers.Add(handler);
					}
					
					// SILVERLIGHT CALLBACK FLAG
					
					if (IsSilverlightRevertingValueFieldRequired)
					{
						// The reverting flag is a bool instance field that exists only in
						// Silverlight builds.
						string typeName = Parent.TypeRepository.GetTypeName(typeof(bool));

						FieldMember slCallbackFlagField = new FieldMember(SilverlightRevertingValueFieldName, typeName)
						{
							Condition = CompilationSymbol.Silverlight
						};
						accessor.Helpers.Add(slCallbackFlagField);
					}
				}
				
				// END SILVERLIGHT SHIM
				
				if (IsChangedCallbackShimRequired)
				{
					// The WPF shim is built from non-Silverlight arguments, so it only casts and
					// forwards to the changed handler, while coerce and validate stay in the WPF
					// metadata.
					DependencyPropertyMetadata args = BuildRegistrationArguments(silverlight: false);
					
					MethodMember callbackShim = CreateChangedCallbackShim(args);
					
					// Without a Silverlight shim, one shim serves both frameworks, so its
					// condition is cleared.
					if (!IsSilverlightShimRequired)
						callbackShim.Condition = CompilationSymbol.None;

					accessor.Helpers.Add(callbackShim);

					// Virtual additionally emits a protected virtual method taking the old and new
					// values, which the shim calls.
					if (Changed == Changed.Virtual)
					{
						MethodMember virtualChangedMethod = CreateVirtualChangedMethod();
						accessor.Helpers.Add(virtualChangedMethod);
					}
				}
				
				return accessor;
			}
		}
		
		protected IEnumerable<MethodMember> AttachedAccessors
		{
			get
			{
				// Non-attached properties yield nothing here; their accessor comes from Accessor.
				if (!Attached) yield break;
				
				// GET METHOD
				
				yield return CreateAttachedAccessor(getAccessor: true);
				
				// SET METHOD
				
				yield return CreateAttachedAccessor(getAccessor: false);

				// BEGIN SILVERLIGHT SHIM
				
				if (IsSilverlightShimRequired)
				{
					DependencyPropertyMetadata silverlightArgs = BuildRegistrationArguments(silverlight: true);
					// For attached properties the shim is yielded as a standalone method rather
					// than as an accessor helper.
					yield return CreateChangedCallbackShim(silverlightArgs);
				}
				
				// This check runs only after the Get/Set methods have been yielded, so the error
				// surfaces when enumeration reaches it. Static and None pass; Instance, Virtual
				// and Parameterless fail.
				Ensure.Satisfies(!IsChangedCallbackShimRequired,
					"{0} dependency property changed callbacks are not supported on attached properties.", Changed);
				
				// END SILVERLIGHT SHIM
			}
		}
		#endregion
		
		
		protected DependencyProperty(PartialType parent, string name, string description)
			: base(parent, name, description)
		{
			// Resolved through the parent's repository, which presumably also tracks the
			// namespaces these types need.
			TypeRepository repo = Parent.TypeRepository;
			changeCallbackName_ = repo.GetTypeName(typeof(System.Windows.PropertyChangedCallback));
			coerceCallbackName_ = repo.GetTypeName(typeof(System.Windows.CoerceValueCallback));
			validateCallbackName_ = repo.GetTypeName(typeof(System.Windows.ValidateValueCallback));
			dependencyPropertyTypeName_ = repo.GetTypeName(typeof(System.Windows.DependencyProperty));
			dependencyPropertyKeyTypeName_ = repo.GetTypeName(typeof(System.Windows.DependencyPropertyKey));
		}
		
		public DependencyProperty<T> SetAttached(bool attached)
		{
			Attached = attached;
			return this;
		}

		public DependencyProperty<T> SetAttached(Type targetType)
		{
			AttachedTargetType = targetType;
			// Passing null turns attachment off and resets the target to the UIElement default.
			Attached = targetType != null;
			return this;
		}

		[Category("Read-Only")]
		public DependencyProperty<T> SetReadOnly(bool readOnly)
		{
			// Private makes the property read-only; any non-Public value passed to
			// SetSetterAccessibility has the same effect.
			Accessibility setterAccessibility = readOnly ? Accessibility.Private : Accessibility.Public;
			SetSetterAccessibility(setterAccessibility);
			return this;
		}
		
		[Category("Read-Only")]
		public DependencyProperty<T> SetSetterAccessibility(Accessibility setterAccessibility)
		{
			SetterAccessibility = setterAccessibility;
			return this;
		}
		
		// METADATA
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DependencyProperty<T> SetOptions(WinFrameworkPropertyMetadataOptions options, string slOverride)
		{
			Options = options;
			SilverlightOptionsOverride = slOverride;

			return this;
		}
		
		[DefaultValue(
		"None,AffectsMeasure,AffectsArrange,AffectsRender,AffectsParentMeasure,AffectsParentArrange")]
		public DependencyProperty<T> SetOptions(WinFrameworkPropertyMetadataOptions options)
		{
			// A null override means the shim writes the emulated invalidation calls itself.
			return SetOptions(options, null);
		}
		
		public DependencyProperty<T> SetCoerce(Coerce coerce)
		{
			Coerce = coerce;
			return this;
		}
		
		public virtual DependencyProperty<T> SetValidate(Validate validate)
		{
			Validate = validate;
			return this;
		}
		
		public DependencyProperty<T> SetChanged(Changed changed)
		{
			Changed = changed;
			
			// If the method is required, by default, the member name will match the property.
			if (Changed == Changed.Virtual || Changed == Changed.Instance || Changed == Changed.Parameterless)
			{
				// Instance-style modes get the default handler name On plus ChangedAction. Setting
				// Changed.Static or None through this overload leaves ChangedHandler as it was,
				// and callback building then falls back to ChangedAction.
				ChangedHandler = "On" + ChangedAction;
			}
			return this;
		}
		
		public DependencyProperty<T> SetCoerce(string coerceHandler)
		{
			// Supplying a handler name switches the mode to Custom.
			Coerce = Coerce.Custom;
			CoerceHandler = coerceHandler;
			return this;
		}
		
		public virtual DependencyProperty<T> SetValidate(string validateHandler)
		{
			Validate = Validate.Custom;
			ValidateHandler = validateHandler;
			return this;
		}
		
		public DependencyProperty<T> SetChanged(string changedHandler)
		{
			// A named changed handler is always treated as a static callback.
			Changed = Changed.Static;
			ChangedHandler = changedHandler;
			return this;
		}
		
		protected override IEnumerable<Member> GetMembers()
		{
			// Members come out in this order: fields, then initializers, then the instance
			// accessor, then the attached methods.
			foreach (FieldMember field in Fields)
				yield return field;
			foreach (InitializationMember initializer in Initializers)
				yield return initializer;

			AccessorMember accessor = Accessor;
			if (accessor != null)
			{
				// Attributes are attached only to the instance accessor; attached properties have
				// none, so this method applies them nowhere.
				accessor.AddAttributes(Attributes);
				yield return accessor;
			}

			foreach (MethodMember attached in AttachedAccessors)
				yield return attached;
		}
		
		public override void Prepare()
		{
			base.Prepare();

			if (AffectsParent)
				Parent.TypeRepository.AddNamespace(typeof(System.Windows.Media.VisualTreeHelper));

			if (Attached)
				Parent.TypeRepository.AddNamespace(AttachedTargetType);
		}

		protected virtual Doc CreateFieldDoc()
		{
			// Chooses the word used in the summary and returns text, such as "Identifies the ...
			// attached property."
			string attachedPropertyWord = Attached ? "attached" : "dependency";

			string typeName = Doc.GetDocTypeName(Parent.TypeFullName, false);
			Doc doc = CreateDoc(FieldName)
				.AddSummary("Identifies the <see cref='P:{0}.{1}'/> {2} property.",
					typeName, AccessorName, attachedPropertyWord)
				.AddReturns("The identifier for the <see cref='P:{0}.{1}'/> {2} property.",
					typeName, AccessorName, attachedPropertyWord);
			
			// INCLUDE DOC ELEMENTS?

			if (Attached && Description == null)
				doc
					.UseIncludeTag()
					.UseDocMembers(false);
			
			return doc;
		}

		protected virtual Doc CreateAccessorDoc()
		{
			// Read-only properties are documented with "Gets", writable ones with "Gets or sets".
			string summaryTextFormat = IsReadOnly ? "Gets {0}." : "Gets or sets {0}.";
			return CreateDoc(null)
				.AddSummary(summaryTextFormat, Description)
				.AddExceptions(Guards);
		}
		
		/// <summary>
		/// Builds the metadata used to register the dependency property.
		/// </summary>
		protected DependencyPropertyMetadata BuildRegistrationArguments(bool silverlight)
		{
			var args = new DependencyPropertyMetadata(Parent.TypeRepository, silverlight);
			// The default value is the first metadata argument; the changed, coerce and options
			// arguments are added after it according to their kind.
			string defaultValue = GetDefaultValueForMetadata(silverlight);

			args.AddMetadataArgument(defaultValue, DependencyPropertyMetadataKind.Base);
			
			// A freezable parent brings in the Validation extension.
			if (IsParentFreezable)
				args.UsedExtensions |= Extensions.Validation;
			
			// The Freezable extension is needed whenever a freeze helper runs or the default value
			// was wrapped in SafeFreeze by GetDefaultValueForMetadata.
			if (IsSilverlightStyleFreezeHelperRequired || IsSilverlightFreezableHelperRequired
				|| defaultValue.Contains("SafeFreeze"))
				
				args.UsedExtensions |= Extensions.Freezable;
			
			if (!silverlight)
			{
				// Only WPF has constructor overload methods that take a DP options parameter.
				if (Options != WinFrameworkPropertyMetadataOptions.None)
				{
					args.AddMetadataArgument(Parent.TypeRepository.GetValueString(Options,
						silverlight: false), DependencyPropertyMetadataKind.Framework);
				}
			}

			// In Silverlight mode with a shim, metadata always points at the shim, which then
			// calls coerce, validate and changed itself, because Silverlight's metadata cannot
			// take those callbacks directly.
			var mixedMode = silverlight && IsSilverlightShimRequired;
			// Worked case for WPF with Changed.Instance: mixedMode is false and
			// usedForChangedCallback is true. Metadata points at the shim, and ChangedHandler
			// becomes the bare name OnWidthChanged for the shim to call on the instance.
			var usedForChangedCallback = IsChangedCallbackShimRequired;
			// Worked case for Silverlight with Changed.Static and Validate.Custom: mixedMode is
			// true, metadata points at the shim, and the handler becomes Prefix.Handler for the
			// shim to call as a static method.
			var corePropertyChangedCallback = mixedMode || usedForChangedCallback;
			
			if (corePropertyChangedCallback)
			{
				// METADATA INITIALIZED WITH SHIM
				
				String changedShim = CreateCallbackString("new {0}({2}.{1})",
					changeCallbackName_, ShimChangedAction);
				args.AddMetadataArgument(changedShim, DependencyPropertyMetadataKind.Base);
			}
			
			string changedFormat = null;
			
			if (usedForChangedCallback)
			{
				// The bare name is right here because the shim calls it as an instance method on
				// the target.
				changedFormat = "{1}";
			}
			else if (Changed != Changed.None)
			{
				changedFormat = mixedMode ? "{2}.{1}" : "new {0}({2}.{1})";
			}
			else if (Coerce != Coerce.None)
			{
				// EXPLICIT NULL FOR PROPERTYCHANGEDCALLBACK PARAMETER
				changedFormat = silverlight ? null : "({0})null";
			}
			
			// A null format makes the handler null, which tells the shim to skip the changed call.
			args.ChangedHandler = CreateCallbackString(changedFormat, changeCallbackName_,
				ChangedHandler ?? ChangedAction);
			
			// Without a shim, the handler string itself becomes the metadata argument.
			if (!corePropertyChangedCallback)
				args.AddMetadataArgument(args.ChangedHandler, DependencyPropertyMetadataKind.Base);
			
			string coerceFormat = null;
			
			if (Coerce == Coerce.Custom)
				coerceFormat = silverlight ? "{2}.{1}" : "new {0}({2}.{1})";
			else if (Coerce == Coerce.NonNegative)
			{
				// {3} is the property type name, giving for example CoerceNonNegative<double>, and
				// it needs the DependencyProperties extension.
				coerceFormat = silverlight
					? "DependencyPropertyCallbacks.CoerceNonNegative<{3}>"
					: "new {0}(DependencyPropertyCallbacks.CoerceNonNegative<{3}>)";
				args.UsedExtensions |= Extensions.DependencyProperties;
			}
			
			args.CoerceHandler = CreateCallbackString(coerceFormat, coerceCallbackName_,
				CoerceHandler ?? CoerceAction);
			
			// The Silverlight metadata has no coerce parameter; there the handler is only
			// invoked from the shim.
			if (!silverlight)
				args.AddMetadataArgument(args.CoerceHandler, DependencyPropertyMetadataKind.UI);
			
			string validateFormat = null;
			
			// Validation is not added to the metadata here. It is stored on args, where the
			// Silverlight shim reads it to write its validity check.
			if (Validate == Validate.Custom)
			{
				validateFormat = silverlight ? "{2}.{1}" : "new {0}({2}.{1})";
			}
			else if (Validate == Validate.Enum)
			{
				validateFormat = silverlight
					? "DependencyPropertyCallbacks.IsValidEnum<{3}>"
					: "new {0}(DependencyPropertyCallbacks.IsValidEnum<{3}>)";
			}
			else if (Validate == Validate.NotNull)
			{
				validateFormat = silverlight
					? "DependencyPropertyCallbacks.IsNotNull<{3}>"
					: "new {0}(DependencyPropertyCallbacks.IsNotNull<{3}>)";
			}
			
			args.ValidationHandler = CreateCallbackString(validateFormat,
				validateCallbackName_, ValidateHandler ?? ValidateAction);

			if (!String.IsNullOrEmpty(args.ValidationHandler))
			{
				// Any validation handler brings in the DependencyProperties extension, and
				// Silverlight builds also need Validation because of the guard in the shim.
				args.UsedExtensions |= Extensions.DependencyProperties;
				
				if (silverlight)
					args.UsedExtensions |= Extensions.Validation;
			}
			
			return args;
		}
		
		/// <summary>
		/// Gets the arguments of a registration that come before the metadata: the name, the
		/// property type and the owner type.
		/// </summary>
		protected string[] RegistrationArguments
		{
			get
			{
				// The name goes through EscapeString, followed by typeof expressions for the
				// property type and the owner type.
				return new[] { TypeRepository.EscapeString(AccessorName), "typeof(" + TypeName + ")", "typeof(" + Parent.TypeName + ")" };
			}
		}

		/// <summary>
		/// Creates the type initializer statement that assigns a field from a registration call,
		/// its arguments one to a line and the metadata last.
		/// </summary>
		protected InitializationMember CreateRegistration(string fieldName, string method, IEnumerable<string> arguments, bool silverlight, CompilationSymbol condition)
		{
			// Metadata is built when the initializer is created, not when it is written, so later
			// configuration changes do not reach it.
			DependencyPropertyMetadata metadata = BuildRegistrationArguments(silverlight);
			return new InitializationMember(fieldName, w =>
			{
				w.Write(method);
				using (Enclose.Parenthesis(w))
				using (Enclose.NewLine(w))
				using (Enclose.Indent(w))
				{
					// Each preceding argument ends with a comma, and the metadata is written last
					// to close the argument list.
					foreach (string argument in arguments)
						w.WriteLine(argument + ",");
					metadata.Write(w);
				}
			})
			{
				MemberScope = Parent.TypeNamePrefix,
				ReferencedExtensions = metadata.UsedExtensions,
				Condition = condition
			};
		}

		protected Boolean InitializeDefaultValueInConstructor(String defaultValue)
		{
			// A read-only property whose default starts with new gets default(T) in its metadata
			// instead of that expression.
			return IsReadOnly && defaultValue != null && defaultValue.StartsWith("new ");
		}

		/// <summary>
		/// Returns a value indicating whether all instances on the registration flags specified are set.
		/// </summary>
		/// <param name="option">The suite of flags to check.</param>
		/// <returns>True if all flags in the suite are true, otherwise false.</returns>
		private bool Flags(WinFrameworkPropertyMetadataOptions option)
		{
			// Worked case: with Options equal to AffectsMeasure|AffectsParentMeasure, checking
			// AffectsParentMeasure masks to that same flag and returns true.
			return (Options & option) == option;
		}

		private string GetDefaultValueForMetadata(bool silverlight)
		{
			string result;
			
			// An unconditional default takes precedence over one for a specific framework; if
			// neither exists, result stays null.
			if (!DefaultValues.TryGetValue(CompilationSymbol.None, out result))
			{
				var symbol = silverlight ? CompilationSymbol.Silverlight : CompilationSymbol.NotSilverlight;
				DefaultValues.TryGetValue(symbol, out result);
			}

			string defaultValue;

			// A missing default, or one left to the constructor, becomes default(T).
			if (String.IsNullOrEmpty(result) || InitializeDefaultValueInConstructor(result))
			{
				defaultValue = "default(" + TypeName + ")";
			}
			else
			{
				// Worked cases with TypeName double: "1.5" becomes "(double)1.5", while
				// "double.NaN" is kept unchanged because it starts with the type name. Expressions
				// starting with new are also kept as they are.
				if (result.StartsWith("new ") || result.StartsWith(TypeName))
				{
					defaultValue = result;
				}
				else
				{
					defaultValue = "(" + TypeName + ")" + result;
				}
				
				// In Silverlight, "new SolidColorBrush()" becomes "(new
				// SolidColorBrush()).SafeFreeze()". A value of "null", a value that already calls
				// SafeFreeze, and the default(T) branch are never wrapped.
				if (silverlight && IsSilverlightPropertyFreezeHelperRequired
					&& result != "null" && !result.Contains("SafeFreeze("))
				{
					defaultValue = "(" + defaultValue + ").SafeFreeze()";
				}
			}
			
			return defaultValue;
		}

		/// <summary>
		/// Format placeholders: {0} is the callback type, {1} the handler name, {2} the owner type
		/// prefix and {3} the property type.
		/// </summary>
		private String CreateCallbackString(String format, String callbackTypeName, String actionName)
		{
			// No callback.
			if (format == null) return null;
			
			// A handler name that is already qualified, such as Helpers.CoerceWidth, drops the
			// owner prefix, so "new {0}({2}.{1})" becomes "new {0}({1})".
			if (actionName.Contains('.'))
				format = format.Replace("{2}.", "");

			return String.Format(format, callbackTypeName, actionName, Parent.TypeNamePrefix, TypeName);
		}
		
		private MethodMember CreateVirtualChangedMethod()
		{
			// RangeBase.OnMinimumChanged serves as the template for parameters and XML docs.
			// Minimum is replaced by Value in parameter names and by this property in doc
			// references.
			MethodInfo virtualCallbackMethod = typeof(System.Windows.Controls.Primitives.RangeBase)
				.GetMethod("OnMinimumChanged", BindingFlags.Instance | BindingFlags.NonPublic);
			
			String documentedMember = virtualCallbackMethod.DeclaringType.FullName + ".Minimum";
			
			String typeNamePrefix = Doc.GetDocTypeName(Parent.TypeNamePrefix, true);
			IEnumerable<ParameterMember> parameters = MethodMember.GetParameters(virtualCallbackMethod,
				(name, type, description) =>
			{
				ParameterMember parameter = CreateParameter(name.Replace("Minimum", "Value"), TypeName, description);
				parameter.Doc.AddReplacement(documentedMember, "{0}.{1}", typeNamePrefix, AccessorName);
				return parameter;
			});
			
			XElement docs = XmlDocumentation.GetDocMember(virtualCallbackMethod);
			
			Doc doc = CreateDoc(null)
				.AddReplacement(documentedMember, "{0}.{1}", typeNamePrefix, AccessorName)
				.AddDocElements(XmlDocumentation.FilterElements(docs, "param"));
			
			// A parameterless overload with the same name and no body is added as a helper; the
			// virtual method's body calls it.
			var helperMethod = new MethodMember(ChangedHandler, "void", null);
			
			BlockMember body = new BlockMember(ChangedHandler, w =>
				w.WriteLine("this.{0}();", ChangedHandler));
			
			MethodMember method = new MethodMember(ChangedHandler, "void", body)
				.AddParameters(parameters);
			
			method.Modifiers = "protected virtual";
			method.Doc = doc;
			method.Helpers.Add(helperMethod);
			return method;
		}

		private MethodMember CreateChangedCallbackShim(DependencyPropertyMetadata args)
		{
			// Parameters are copied from PropertyChangedCallback's signature, which is the
			// dependency object followed by the change event arguments.
			var parameters = MethodMember.GetParameters(
				typeof(System.Windows.PropertyChangedCallback).GetMethod("Invoke"),
				(name, type, description) =>
			{
				var parameter = CreateParameter(name, type, "empty description of " + name);
				parameter.Doc = null;
				return parameter;
			}).ToArray();
			
			string objectName = parameters[0].Name;
			string changedArgsName = parameters[1].Name;
			
			// Non-attached shims cast the object into a local named self; attached shims work on
			// the object directly.
			string targetName = Attached ? objectName : "self";
			
			BlockMember body = new BlockMember(ShimChangedAction, w =>
			{
				bool isStatic = !Attached;
				// Coerce and validate are handled in the shim only for Silverlight; in WPF they
				// are registered in the metadata.
				bool handleCoerce = args.Silverlight && args.CoerceHandler != null,
					handleValidate = args.Silverlight && args.ValidationHandler != null,
					callChangedHandler = args.ChangedHandler != null;
				
				bool handleReverting = args.Silverlight && IsSilverlightRevertingValueFieldRequired;
				bool handleStyleFreeze = args.Silverlight && IsSilverlightStyleFreezeHelperRequired;
				bool handleFreezable = args.Silverlight && IsSilverlightFreezableHelperRequired;
				bool notifyParent = args.Silverlight && IsParentFreezable;
				bool invokeOptions = args.Silverlight && IsSilverlightMetadataHelperRequired;
				
				// Raises the reverting flag, restores the old value, and then lowers the flag
				// again, so the re-entrant shim call made by SetValue returns at the revert check.
				Action revert = () =>
				{
					if (!Attached)
						w.WriteLine("{0}.{1} = true;", targetName, SilverlightRevertingValueFieldName);
						
					w.WriteLine("{0}.SetValue({1}, {2}.OldValue);", targetName, DependencyPropertyUpdateName,
						changedArgsName);
					
					if (!Attached)
						w.WriteLine("{0}.{1} = false;", targetName, SilverlightRevertingValueFieldName);
				};
				
				Action writeStaticCast = () =>
				{
					w.WriteLine("{0} {1} = ({0}){2};", Parent.TypeName, targetName, objectName);
				};
				
				Action writeRevertCheck = () =>
				{
					w.WriteLine("if ({0}.{1})", targetName, SilverlightRevertingValueFieldName);
					
					using (Enclose.Indent(w))
						w.WriteLine("return;");
				};
				
				// A frozen owner first has its old value restored, then the shim emits a guard
				// whose condition is false so the set is reported as failing.
				Action writeFreezeCheck = () =>
				{
					w.WriteLine("if ({0}.IsFrozen)", targetName);
					
					using (Enclose.Braces(w))
					{
						revert();
						
						w.WriteLine("{0}.GuardValue(\"this\").Satisfies(false, "
							+ "\"Cannot set a property on object '{{0}}' because it is in a read-only state.\", {0});",
							targetName);
					}
				};
				
				Action writeNewValue = () =>
				{
					w.WriteLine("object value = {0}.NewValue;", changedArgsName);
				};

				// If coercion changes the value, the shim sets the coerced value and returns; that
				// SetValue raises the callback again with the coerced value.
				Action writeSLCoerceHandler = () =>
				{
					w.WriteLine("object coercedValue = {0}({1}, value);", args.CoerceHandler, objectName);
					w.WriteLine("if (!object.Equals(coercedValue, value))");
					
					using (Enclose.Braces(w))
					{
						w.WriteLine("{0}.SetValue({1}, coercedValue);", targetName, DependencyPropertyUpdateName);
						w.WriteLine("return;");
					}
				};
				
				Action writeSLValidationHandler = () =>
				{
					w.WriteLine("bool isValid = {0}(value);", args.ValidationHandler);
					w.WriteLine("if (!isValid)");
					
					using (Enclose.Braces(w))
					{
						revert();
						w.WriteLine("value.GuardParam(\"value\")"
							+ ".Satisfies(false, \"'{{0}}' is not a valid value for property '{0}'.\", value);",
							AccessorName);
					}
				};

				// Freezes only a value that did not come from a local set, such as one supplied by
				// a style. self is used safely here because this applies only to non-attached
				// properties.
				Action writeEvaluatorCheck = () =>
				{
					w.WriteLine("object localValue = self.ReadLocalValue({0});", FieldName);
					w.WriteLine("if (object.ReferenceEquals(localValue, DependencyProperty.UnsetValue))");
					
					using (Enclose.Indent(w))
						w.WriteLine("{0}.NewValue.SafeFreeze();", changedArgsName);
				};

				// Unsubscribes the subproperty handler from the old value and subscribes it to the
				// new one.
				Action writeSubpropertyEvents = () =>
				{
					w.WriteLine("{0}.OldValue.SafeSubpropertyChanged({1}.{2}, false);", changedArgsName, targetName,
						SilverlightSubpropertyChangedAction);
					w.WriteLine("{0}.NewValue.SafeSubpropertyChanged({1}.{2}, true);", changedArgsName, targetName,
						SilverlightSubpropertyChangedAction);
				};

				// Three call shapes: Parameterless calls self.OnWidthChanged(); instance shims
				// pass the typed old and new values; a static handler receives the target and the
				// raw args.
				Action writeChangedHandler = () =>
				{
					if (Changed == Changed.Parameterless)
					{
						w.WriteLine("{0}.{1}();", targetName, args.ChangedHandler);
					}
					else if (IsChangedCallbackShimRequired)
					{
						w.WriteLine("{0}.{1}(({2}){3}.OldValue, ({2}){3}.NewValue);",
							targetName, args.ChangedHandler, TypeName, changedArgsName);
					}
					else
					{
						w.WriteLine("{0}({1}, {2});", args.ChangedHandler, targetName, changedArgsName);
					}
				};
				
				Action writeParentFreezableSubpropertyChanged = () =>
				{
					w.WriteLine("{0}.OnSubpropertyChanged();", targetName);
				};
			
				Action writeSLMetadataOptionsInvocation = () =>
				{
					if (SilverlightOptionsOverride != null)
					{
						w.WriteLine("{0}({1}, {2});", SilverlightOptionsOverride, targetName, changedArgsName);
					}
					else
					{
						WriteSilverlightMetadataOptions(w, targetName);
					}
				};
				
				// The order is essential. The cast precedes every use of self, the revert check
				// precedes the freeze and validation logic, and the value is read before coerce
				// and validate. The third element requests a blank line after the block.
				Pair<Action, Boolean, Boolean>[] orderedActions = new []
				{
					new Pair<Action, Boolean, Boolean>(writeStaticCast, isStatic, false),
					new Pair<Action, Boolean, Boolean>(writeRevertCheck, handleReverting, true),
					new Pair<Action, Boolean, Boolean>(writeFreezeCheck, notifyParent, true),
					new Pair<Action, Boolean, Boolean>(writeNewValue, handleCoerce || handleValidate, false),
					new Pair<Action, Boolean, Boolean>(writeSLCoerceHandler, handleCoerce, true),
					new Pair<Action, Boolean, Boolean>(writeSLValidationHandler, handleValidate, true),
					new Pair<Action, Boolean, Boolean>(writeEvaluatorCheck, handleStyleFreeze, true),
					new Pair<Action, Boolean, Boolean>(writeSubpropertyEvents, handleFreezable, true),
					new Pair<Action, Boolean, Boolean>(writeChangedHandler, callChangedHandler, false),
					new Pair<Action, Boolean, Boolean>(writeParentFreezableSubpropertyChanged, notifyParent, false),
					new Pair<Action, Boolean, Boolean>(writeSLMetadataOptionsInvocation, invokeOptions, false),
				};
				
				// Whether a blank line is written depends only on the previous enabled action.
				Boolean separateLine = false;
				foreach (var orderedAction in orderedActions)
				{
					if (orderedAction.Enable)
					{
						if (separateLine)
							w.WriteLine();
						
						separateLine = orderedAction.Separate;
						orderedAction.Write();
					}
				}
			});
			
			// The shim is private static and compiled for exactly one framework, chosen by the
			// arguments' Silverlight flag.
			return new MethodMember(ShimChangedAction, "void", body)
			{
				Modifiers = "private static",
				Condition = args.Silverlight
					? CompilationSymbol.Silverlight
					: CompilationSymbol.NotSilverlight
			}.AddParameters(parameters);
		}
		
		private MethodMember CreateSilverlightFreezableHelper(string changedHandler)
		{
			// EventHandler's sender and event-args parameters let this method subscribe to
			// subproperty change events.
			var parameters = MethodMember.GetParameters(typeof(EventHandler).GetMethod("Invoke"),
				(name, type, description) =>
			{
				var parameter = CreateParameter(name, type, "empty description of " + name);
				parameter.Doc = null;
				return parameter;
			}).ToArray();
			
			BlockMember body = new BlockMember(SilverlightSubpropertyChangedAction, w =>
			{
				if (Changed == Changed.Parameterless)
				{
					w.WriteLine("this.{0}();", changedHandler);
				}
				else if (IsChangedCallbackShimRequired)
				{
					w.WriteLine("{0} value = this.{1};", TypeName, AccessorName);
					// The value object itself changed rather than being replaced, so it is passed
					// as both old and new value.
					w.WriteLine("this.{0}(value, value);", changedHandler);
				}
				else if (changedHandler != null)
				{
					// Static handlers get null in place of change arguments.
					w.WriteLine("{0}(this, null);", changedHandler);
				}
				
				if (IsParentFreezable)
					w.WriteLine("this.OnSubpropertyChanged();");
			});
			
			return new MethodMember(SilverlightSubpropertyChangedAction, "void", body)
			{
				Modifiers = "private",
				Condition = CompilationSymbol.Silverlight
			}.AddParameters(parameters);
		}

		private void WriteSilverlightMetadataOptions(ICodeWriter writer, string targetName)
		{
			// Each enum value is masked against Options, so every option that is set takes its own
			// case, and options that are not set fall to None.
			foreach (WinFrameworkPropertyMetadataOptions option in Enum.GetValues(typeof(WinFrameworkPropertyMetadataOptions)))
			{
				bool parentTarget = false;
				string methodName = null;

				// NOTE: This is not exhaustive, since some options aren't supported
				// in Silverlight.
				switch (Options & option)
				{
				case WinFrameworkPropertyMetadataOptions.None:
					break;
				case WinFrameworkPropertyMetadataOptions.AffectsParentMeasure:
					// Parent variants write the same invalidation call, but on the visual parent.
					parentTarget = true; goto case WinFrameworkPropertyMetadataOptions.AffectsMeasure;
				case WinFrameworkPropertyMetadataOptions.AffectsMeasure:
					methodName = "InvalidateMeasure";
					break;
				case WinFrameworkPropertyMetadataOptions.AffectsParentArrange:
					parentTarget = true; goto case WinFrameworkPropertyMetadataOptions.AffectsArrange;
				case WinFrameworkPropertyMetadataOptions.AffectsArrange:
					methodName = "InvalidateArrange";
					break;
				case WinFrameworkPropertyMetadataOptions.AffectsRender:
					methodName = "InvalidateRender";
					break;
				
				// WPF only metadata options.
				case WinFrameworkPropertyMetadataOptions.NotDataBindable:
				case WinFrameworkPropertyMetadataOptions.BindsTwoWayByDefault:
				case WinFrameworkPropertyMetadataOptions.Inherits:
				case WinFrameworkPropertyMetadataOptions.Journal:
				case WinFrameworkPropertyMetadataOptions.OverridesInheritanceBehavior:
				case WinFrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender:
					// Flags with no Silverlight equivalent fail generation instead of being
					// silently dropped.
					throw new NotSupportedException(String.Format("{0} metadata flag value is not supported in silverlight.", option));
				default:
					break;
				}

				if (methodName != null)
				{
					// The four leading spaces indent the call under the null check written just
					// above it; a plain non-attached property calls directly on its target.
					string parentOrTargetName = parentTarget ? "    parent" : (Attached ? "    target" : targetName);
					
					if (parentTarget)
					{
						writer.WriteLine("UIElement parent = VisualTreeHelper.GetParent({0}) as UIElement;", targetName);
						writer.WriteLine("if (!object.ReferenceEquals(parent, null))");
					}
					else if (Attached)
					{
						writer.WriteLine("UIElement target = {0} as UIElement;", targetName);
						writer.WriteLine("if (!object.ReferenceEquals(target, null))");
					}

					writer.WriteLine("{0}.{1}();", parentOrTargetName, methodName);
				}
			}
		}

		private MethodMember CreateAttachedAccessor(bool getAccessor)
		{
			string returnType = getAccessor ? TypeName : "void";
			string accessorPrefix = getAccessor ? "Get" : "Set";
			string accessorMethodName = accessorPrefix + AccessorName;
			
			// The getter and a writable setter use the property modifiers; a read-only setter uses
			// SetterAccessibility.
			string memberModifiers = (getAccessor || !IsReadOnly ? AccessorModifiers
					: AccessorImplementer<T>.GetAccessibilityValue(SetterAccessibility)) + " ";
			
			// DockPanel.GetDock/SetDock serve as the template. The Dock parameter becomes value of
			// type T, and the element parameter is retyped to AttachedTargetType.
			Type dockType = typeof(System.Windows.Controls.DockPanel);
			Type dockPropertyType = typeof(System.Windows.Controls.Dock);
			string accessedPropertyName = dockPropertyType.Name;
			MethodInfo dockMethod = dockType.GetMethod(accessorPrefix + accessedPropertyName);
			
			IEnumerable<ParameterMember> parameters = MethodMember.GetParameters(dockMethod,
				(name, type, description) =>
			{
				if (type == dockPropertyType)
				{
					name = "value";
					type = Type;
				}
				else type = AttachedTargetType;
				
				ParameterMember parameter = CreateParameter(name, type, description);
				parameter.Doc.AddReplacement(dockPropertyType.FullName + "\"", "{0}\"", Doc.GetDocTypeName(TypeName, true));
				return parameter;
			});

			// The first parameter is the target element that the value is read from or written to.
			ParameterMember firstParameter = parameters.First();
			string firstParameterName = firstParameter.Name;
			
			string dependencyPropertyName = getAccessor ? DependencyPropertyObserveName : DependencyPropertyUpdateName;
			string body = getAccessor ? "return ({0}){1}.GetValue({2});" : "{1}.SetValue({2}, value);";


			BlockMember accessorMethodBody = new BlockMember(accessorMethodName,
				String.Format(body, TypeName, firstParameterName, dependencyPropertyName));
			// The target parameter is guarded against null in the generated body.
			accessorMethodBody.AddGuards(new[] { Guard.NotNull(CreateDoc(null), firstParameterName, true) });

			XElement docs = XmlDocumentation.GetDocMember(dockMethod);
			Doc doc = CreateDoc(null)
				.AddReplacement(dockType.FullName + "." + accessedPropertyName, "P:{0}.{1}",
					Doc.GetDocTypeName(Parent.TypeFullName, false), AccessorName)
				.AddDocElements(XmlDocumentation.FilterElements(docs, "param"))
				.UseDocMembers(true);
			// A description adds remarks such as "Gets the width." or "Sets the width."
			if (Description != null)
				doc.AddDocElement("remarks", accessorPrefix + "s {0}.", Description);
			
			return new MethodMember(accessorMethodName, returnType, accessorMethodBody)
			{
				Doc = doc,
				Modifiers = memberModifiers + "static"
			}.AddParameters(parameters);
		}

		bool FreezableImplementer.ITarget.Freezable
		{
			get
			{
				return IsPropertyFreezable;
			}
		}
		
		string FreezableImplementer.ITarget.PropertyName
		{
			get
			{
				return AccessorName;
			}
		}

		void FreezableImplementer.ITarget.Prepare(FreezableImplementer implementer)
		{
			// Attached properties will never relate the changes to parent's subproperties.
			IsParentFreezable = !Attached;
		}
	}
}
