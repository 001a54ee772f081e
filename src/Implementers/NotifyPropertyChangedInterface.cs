using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers
{
    /// <summary>
    /// Implements <see cref="INotifyPropertyChanged"/> in a partial class.
    /// </summary>
    /// <remarks>
    /// If the base type does not implement <see cref="INotifyPropertyChanged"/>, the interface
    /// is always implemented. If the base type does implement the interface, this type looks for
    /// additional implementation requirements. If any targets request the implementation of an
    /// <see cref="INotifyPropertyChanged"/> event, the contract is implemented. Otherwise, the
    /// implementer is active only of explicitly requested.
    /// </remarks>
    public sealed class NotifyPropertyChangedInterface : InterfaceImplementer<INotifyPropertyChanged>
    {
        /// <summary>
        /// Whether to inherit the implementation of <see cref="INotifyPropertyChanged"/> from a base
        /// type. (default <see langword="false"/>)
        /// </summary>
        public bool InheritImplementation { get; set; }

        /// <summary>
        /// Initializes a new instance of <see cref="NotifyPropertyChangedInterface"/> in the given
        /// <paramref name="parent"/>.
        /// </summary>
        /// <param name="parent">The parent type. Cannot be <see langword="null"/>.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="parent"/> is <see langword="null"/>.
        /// </exception>
        public NotifyPropertyChangedInterface(PartialType parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Returns members supplied by this implementer.
        /// </summary>
        protected override IEnumerable<Member> InterfaceMembers
        {
            get
            {
                Type baseType = Parent.Type.BaseType;
                // IsAssignableFrom on the direct base type also covers implementations inherited
                // from further up the chain; a type with no base (interfaces, object) yields null
                // here and counts as not implementing.
                bool baseImplements = typeof(INotifyPropertyChanged).IsAssignableFrom(baseType);
                // Members are produced only when neither the base type nor the configuration
                // supplies the event, so the generated class never declares a second
                // PropertyChanged beside an inherited one.
                if (!baseImplements && !InheritImplementation)
                {
                    EventInfo eventInfo = typeof(INotifyPropertyChanged).GetEvent("PropertyChanged");
                    // The event is built from the interface's own EventInfo so its name and
                    // handler type match the contract exactly.
                    Event<PropertyChangedEventHandler> propertyChanged = new Event<PropertyChangedEventHandler>(Parent, eventInfo);
                    // Prepare must run before Members is read; the event's members are only
                    // complete after preparation.
                    propertyChanged.Prepare();
                    foreach (Member member in propertyChanged.Members)
                    {
                        yield return member;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares this instance for code generation. Implementations may examine the external
        /// state of the parent type or any of the children, but must not otherwise cause mutations
        /// that would introduce inconsistencies.
        /// </summary>
        public override void Prepare()
        {
            // Base preparation runs first so Condition and the parent state are settled before
            // they are handed to the property-name constants and the targets.
            base.Prepare();

            // prepare PropertyNameConstants
            RequireImplementer<PropertyNameConstants>(Condition, c => Parent.ImplementPropertyNameConstants(c));

            // prepare targets
            PrepareTargets<ITarget>(t => t.Prepare(this));
        }

        /// <summary>
        /// Configures whether to inherit the implementation of <see cref="INotifyPropertyChanged"/>
        /// from a base type. (default <see langword="false"/>)
        /// </summary>
        /// <param name="inheritImplementation">
        /// Whether to inherit the implementation of <see cref="INotifyPropertyChanged"/>.
        /// </param>
        /// <returns>The current <see cref="NotifyPropertyChangedInterface"/>.</returns>
        public NotifyPropertyChangedInterface SetInheritImplementation(bool inheritImplementation)
        {
            InheritImplementation = inheritImplementation;
            return this;
        }

        #region ITarget

        /// <summary>
        /// Describes a target for <see cref="NotifyPropertyChangedInterface"/>.
        /// </summary>
        public interface ITarget : IImplementer
        {
            /// <summary>
            /// Gets a value indicating whether <see cref="NotifyPropertyChangedInterface"/>.
            /// </summary>
            bool ShouldNotify { get; }

            /// <summary>
            /// Prepares this target for code generation.
            /// </summary>
            /// <param name="implementer">The parent implementer. Cannot be <see langword="null"/>.</param>
            void Prepare(NotifyPropertyChangedInterface implementer);
        }

        #endregion
    }
}
