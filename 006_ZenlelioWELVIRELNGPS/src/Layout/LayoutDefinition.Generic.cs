using System;

namespace Zenlelio.WELVIREL.NGPS.Layout
{
    /// <summary>Basic class for a layout definition.</summary>
    /// <typeparam name="TLayout">The type of layout associated to this layout definition.</typeparam>
    public abstract partial class LayoutDefinition<TLayout> : LayoutDefinition
    where TLayout : LayoutHandler
    {
        /// <inheritdoc />
        public override Type LayoutType { get; } = typeof(TLayout);
    }
}
