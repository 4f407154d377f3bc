using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Label;

/// <summary>
/// Basisklasse für Hintergrundstile.
/// </summary>
[EditorProperty(PresenterType = typeof(BackgroundStylePropertyViewModel), EntryType = EditorPropertyEntryType.Property, RefreshEditorOnChange = true)]
public abstract class BackgroundStyle : ElementStyleDefinition<ElementBackgroundStyle>, IExtendedSerializable, IPropertyAdjust
{
    #region Constructor
    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="BackgroundStyle"/> Klasse.
    /// </summary>
    internal BackgroundStyle()
    {
    }
    #endregion

    /// <summary>
    /// Name des Hintergrundstils.
    /// </summary>
    [Browsable(false)]
    public abstract string Name { get; }

    /// <summary>
    /// Serialisiert <see cref="BackgroundStyle"/> Objekte.
    /// </summary>
    /// <param name="node">Serialisierungsobjekt.</param>
    public abstract void Serialize(IWritableNode node);

    /// <summary>
    /// Deserialisiert <see cref="BackgroundStyle"/> Objekte.
    /// </summary>
    /// <param name="node">Serialisierungsobjekt.</param>
    public abstract bool Deserialize(IReadableNode node);

    /// <summary>
    /// Gets the measurement data type relevant for this background block.
    /// </summary>
    [Browsable(false)]
    public virtual MeasurementDataType UpdateRequestMeasurementDataType => MeasurementDataType.None;

    /// <summary>
    /// Gibt die Instanz als <see cref="string"/> zurück.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }
        
    /// <summary>
    /// These are empty hooks. Subclasses override only what they need during deserialization or
    /// when adjusting property-grid descriptors.
    /// </summary>
    public virtual void BeginDeserialization(Version version) { }

    public virtual void EndDeserialization(Version version) { }

    public virtual void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors) { }
}

/// <summary>
/// Basisklasse für Hintergrundstile.
/// </summary>
/// <typeparam name="TDefinition">Type der Definition.</typeparam>
/// <typeparam name="TStyle">Type des Styles.</typeparam>
public abstract class BackgroundStyle<TDefinition, TStyle> :
    BackgroundStyle
    where TDefinition : BackgroundStyle<TDefinition, TStyle>
    where TStyle : ElementBackgroundStyle<TDefinition, TStyle>
{
    #region Constructor
    protected BackgroundStyle()
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// The concrete style type that this definition produces.
    /// </summary>
    protected internal override Type ElementStyleType { get; } = typeof(TStyle);
    #endregion
}
