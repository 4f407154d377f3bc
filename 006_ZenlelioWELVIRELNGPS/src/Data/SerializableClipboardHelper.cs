/*
 * Copies styles, colors, enum values, numbers, text and ISerializable objects to and from the
 * clipboard through ClipboardSecure. Writing goes through a Container from StoreMultipleObjects:
 * each Add puts one or more formats on a shared DataObject, and Dispose publishes that DataObject
 * in one step, so several values can share one clipboard entry. The Store overloads are shortcuts
 * that wrap a single Add in such a container. Readers look up a custom format named after a type's
 * full name, fall back to plain text for colors and numbers, and return null or default when the
 * data is missing or anything throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using FontStyle = Zenlelio.WELVIREL.NGPS.Element.FontStyle;

namespace Zenlelio.WELVIREL.NGPS.Data;

public static class SerializableClipboardHelper
{
  /// <summary>
  /// Format names are built from type full names, so a writer and a reader agree on a key only when
  /// they use the same type. Text is the standard Unicode text format instead.
  /// </summary>
  public static class Formats
  {
    public static string Create(Type type)
    {
      // GetDataFormat registers the name when it is new and returns a format whose Name is the
      // given string, so the result is the type's full name.
      return DataFormats.GetDataFormat(type.FullName!).Name;
    }

    public static readonly string BorderStyle = Create(typeof(BorderStyle));
    public static readonly string BrushStyle = Create(typeof(BrushStyle));
    public static readonly string Color = Create(typeof(Color));
    public static readonly string DoubleArray = Create(typeof(double[]));
    /// <summary>
    /// All enum types share this one format. The stored text carries the concrete enum type's full
    /// name as a prefix, which AddEnum writes and GetEnum checks.
    /// </summary>
    public static readonly string Enum = Create(typeof(Enum));
    public static readonly string FontStyle = Create(typeof(FontStyle));
    public static readonly string PenStyle = Create(typeof(PenStyle));
    public static readonly string Text = DataFormats.UnicodeText;
    public static readonly string Bool = Create(typeof(bool));
  }

  /// <summary>
  /// Collects several values for one clipboard entry. Nothing reaches the clipboard until Dispose,
  /// and values added after Dispose are lost.
  /// </summary>
  public interface IContainer : IDisposable
  {
    void Add(Color color);
    void Add(BorderStyle borderStyle);
    void Add(PenStyle penStyle);
    void Add(FontStyle fontStyle);
    void Add(BrushStyle brushStyle);

    void AddEnum(Type enumType, string enumName);
    void AddEnum<TEnum>(TEnum enumValue)
      where TEnum : struct;

    void Add(string text);
    void Add(bool state);

    void Add<T>(T obj)
      where T : ISerializable;

    void AddEnumeration<T>(IEnumerable<T> enumeration)
      where T : ISerializable;

    /// <summary>
    /// Stores the given string as is under the format named after T, without serializing it.
    /// </summary>
    void Add<T>(string data);
    void Add(double[] values, int columns);
    void Add(double value);
  }

  /// <summary>
  /// Uses the resolver when one is given. Otherwise it calls the type's parameterless constructor,
  /// so a type without one needs a resolver.
  /// </summary>
  private static T CreateInstance<T>(Type type, IInstanceResolver instanceResolver = null)
  {
    if (instanceResolver != null)
    {
      return (T)instanceResolver.Resolve(type);
    }

    return (T)Activator.CreateInstance(type)!;
  }

  /// <summary>
  /// The concrete type comes from the root's "type" attribute that Container.Serialize writes, so a
  /// derived object stored under a base-type format is recreated as the derived type. When iterate
  /// is true the node drives deserialization, and when it is false the object's own Deserialize
  /// reads the node.
  /// </summary>
  private static T Deserialize<T>(string data, bool iterate = true, IInstanceResolver instanceResolver = null)
    where T : ISerializable
  {
    IReadableNode node = Deserializer.CreateXmlStreamDeserializer(data);
    T obj = CreateInstance<T>(node.ReadTypeInfo("type"), instanceResolver);
    if (iterate)
    {
      node.Deserialize(obj);
    }
    else
    {
      obj.Deserialize(node);
    }

    return obj;
  }

  /// <summary>
  /// This is an iterator, so even creating the deserializer is deferred until the caller
  /// enumerates. Parse errors therefore surface during that enumeration, not inside GetEnumeration.
  /// </summary>
  private static IEnumerable<T> DeserializeEnumeration<T>(string data, IInstanceResolver instanceResolver = null)
    where T : ISerializable
  {
    IReadableNode node = Deserializer.CreateXmlStreamDeserializer(data);
    foreach (IReadableNode entry in node.ReadNodes())
    {
      T obj = CreateInstance<T>(entry.ReadTypeInfo("type"), instanceResolver);
      entry.Deserialize(obj);
      yield return obj;
    }
  }

  /// <summary>
  /// Reads back what SerializeResource wrote. The caller names the type, because no type attribute
  /// is stored.
  /// </summary>
  private static T DeserializeResource<T>(string data)
  {
    return Deserializer.CreateXmlStreamDeserializer(data).ReadResource<T>();
  }

  public static BorderStyle GetBorderStyle()
  {
    // The style getters return default when the format is missing or unreadable.
    return GetSerializableResourceFormat<BorderStyle>(Formats.BorderStyle);
  }

  public static BrushStyle GetBrushStyle()
  {
    return GetSerializableResourceFormat<BrushStyle>(Formats.BrushStyle);
  }

  /// <summary>
  /// Prefers the custom Color format, which holds bare AARRGGBB hex, so "#" is prepended:
  /// "FFFF0000" becomes "#FFFF0000", opaque red. Otherwise it tries text such as "#FF0000" or a
  /// color name.
  /// </summary>
  public static Color? GetColor()
  {
    try
    {
      var obj = ClipboardSecure.GetDataObject();
      if (obj != null)
      {
        if (obj.GetDataPresent(Formats.Color))
        {
          return (Color)ColorConverter.ConvertFromString("#" + obj.GetData(Formats.Color));
        }

        // Text that is not a color makes ConvertFromString throw, and the catch turns that into
        // null.
        if (obj.GetDataPresent(DataFormats.UnicodeText))
        {
          var value = ColorConverter.ConvertFromString((string)obj.GetData(DataFormats.Text)!);
          if (value is Color color)
          {
            return color;
          }
        }
      }
    }
    catch (Exception)
    {
    }

    return null;
  }

  /// <summary>
  /// Gets the first double from the clipboard or <c>null</c> if none was found.
  /// </summary>
  public static double? GetDouble()
  {
    var values = GetDoubleArray();
    if (values != null && values.Length != 0)
    {
      return values[0];
    }

    return null;
  }

  /// <summary>
  /// Returns values in row-major order with no column count. The custom format is parsed with
  /// invariant culture and text with the current UI culture, matching how Add(double[], int) writes
  /// them. A single unparsable entry makes the whole result null.
  /// </summary>
  public static double[] GetDoubleArray()
  {
    try
    {
      var dataObject = ClipboardSecure.GetDataObject();
      if (dataObject != null)
      {
        if (dataObject.GetDataPresent(Formats.DoubleArray))
        {
          // For example, "1.5:2:3" gives [1.5, 2, 3].
          var data = ((string)dataObject.GetData(Formats.DoubleArray)!).Split(':');
          return data.Select(entry => double.Parse(entry, CultureInfo.InvariantCulture)).ToArray();
        }

        if (dataObject.GetDataPresent(Formats.Text))
        {
          // Text is split on every line break and tab, so a pasted table becomes one flat
          // row-major array; trailing line breaks and tabs are dropped before splitting.
          var data = ((string)dataObject.GetData(Formats.Text)!).TrimEnd('\r', '\n', '\t').Split(new[] { "\r\n", "\r", "\n", "\t" }, StringSplitOptions.None);

          // For "1\t2\r\n3\t4\r\n" this gives [1, 2, 3, 4]. An empty cell between two tabs yields
          // an empty entry, which fails to parse, so the method returns null.
          return data.Select(entry => double.Parse(entry, CultureInfo.CurrentUICulture)).ToArray();
        }
      }
    }
    catch (Exception)
    {
    }

    return null;
  }

  /// <summary>
  /// Returns the text after the first ':' only when the prefix equals enumType.FullName; for
  /// example, "Ns.Shade:Dark" with type Ns.Shade gives "Dark". The name is not checked against the
  /// enum's members.
  /// </summary>
  public static string GetEnum(Type enumType)
  {
    const char separator = ':';
    try
    {
      var dataObject = ClipboardSecure.GetDataObject();
      if ((dataObject != null) && dataObject.GetDataPresent(Formats.Enum))
      {
        var data = ((string)dataObject.GetData(Formats.Enum)!);
        var index = data.IndexOf(separator);
        if ((index > -1) && (data.Substring(0, index) == enumType.FullName))
        {
          return data.Substring(index + 1);
        }
      }
    }
    catch (Exception)
    {
    }

    return null;
  }

  /// <summary>
  /// Uses the same prefix check as GetEnum(Type), then Enum.TryParse converts the name. A name that
  /// does not parse gives null.
  /// </summary>
  public static TEnum? GetEnum<TEnum>() where TEnum : struct
  {
    const char separator = ':';
    try
    {
      var dataObject = ClipboardSecure.GetDataObject();
      if ((dataObject != null) && dataObject.GetDataPresent(Formats.Enum))
      {
        var data = ((string)dataObject.GetData(Formats.Enum)!);
        var index = data.IndexOf(separator);
        if ((index > -1) && (data.Substring(0, index) == typeof(TEnum).FullName)
                         && Enum.TryParse(data.Substring(index + 1), out TEnum result))
        {
          return result;
        }
      }
    }
    catch (Exception)
    {
    }

    return null;
  }

  public static FontStyle GetFontStyle()
  {
    return GetSerializableResourceFormat<FontStyle>(Formats.FontStyle);
  }

  public static PenStyle GetPenStyle()
  {
    return GetSerializableResourceFormat<PenStyle>(Formats.PenStyle);
  }

  /// <summary>
  /// Shared reader for the style formats that SerializeResource writes. It returns default(T) when
  /// the format is absent or deserialization throws.
  /// </summary>
  private static T GetSerializableResourceFormat<T>(string format)
  {
    try
    {
      var obj = ClipboardSecure.GetDataObject();
      if ((obj != null) && obj.GetDataPresent(format))
      {
        return DeserializeResource<T>((string)obj.GetData(format)!);
      }
    }
    catch (Exception)
    {
    }

    return default(T);
  }

  /// <summary>
  /// Returns null when reading the clipboard throws.
  /// </summary>
  public static string GetText()
  {
    try
    {
      return ClipboardSecure.GetText();
    }
    catch (Exception)
    {
    }

    return null;
  }

  /// <summary>
  /// Gets a boolean from the clipboard or <c>null</c> if none was found
  /// </summary>
  /// <returns>
  /// A boolean or <c>null</c>
  /// </returns>
  public static bool? GetBool()
  {
    try
    {
      if (ClipboardSecure.ContainsData(Formats.Bool))
      {
        var data = ClipboardSecure.GetData(Formats.Bool);
        // Container.Add(bool) stores "1" or "0", and any other content yields null. Null data
        // makes ToString throw, which also ends in null.
        return data.ToString() switch
        {
          "1" => true,
          "0" => false,
          _ => null
        };
      }
    }
    catch (Exception)
    {
    }

    return null;
  }

  /// <summary>
  /// The format is keyed by T, the static type used when storing, not by the runtime type. Data
  /// stored with Store&lt;Base&gt;(derived) must be read with Get&lt;Base&gt;(). No resolver is
  /// passed, so the stored type needs a parameterless constructor.
  /// </summary>
  public static T Get<T>(bool iterate = true)
    where T : ISerializable
  {
    try
    {
      var obj = ClipboardSecure.GetDataObject();
      if (obj != null)
      {
        var format = Formats.Create(typeof(T));
        if (obj.GetDataPresent(format))
        {
          return Deserialize<T>((string)obj.GetData(format)!, iterate);
        }
      }
    }
    catch (Exception)
    {
    }

    return default(T);
  }

  /// <summary>
  /// Returns null rather than an empty sequence when the format is absent. The key is the format of
  /// IEnumerable&lt;T&gt;, matching AddEnumeration.
  /// </summary>
  public static IEnumerable<T> GetEnumeration<T>(IInstanceResolver instanceResolver = null)
    where T : ISerializable
  {
    try
    {
      var dataObject = ClipboardSecure.GetDataObject();
      if (dataObject != null)
      {
        var format = Formats.Create(typeof(IEnumerable<T>));
        if (dataObject.GetDataPresent(format))
        {
          return DeserializeEnumeration<T>((string)dataObject.GetData(format)!, instanceResolver);
        }
      }
    }
    catch (Exception)
    {
    }

    return null;
  }

  /// <summary>
  /// Returns the raw string stored under T's format, the counterpart of Store&lt;T&gt;(string).
  /// </summary>
  public static string GetData<T>()
  {
    try
    {
      var obj = ClipboardSecure.GetDataObject();
      if (obj != null)
      {
        var format = Formats.Create(typeof(T));
        if (obj.GetDataPresent(format))
        {
          return (string)obj.GetData(format)!;
        }
      }
    }
    catch (Exception)
    {
    }

    return null;
  }

  /// <summary>
  /// True when at least one of the given formats is present. With no formats, or when the check
  /// throws, it is false.
  /// </summary>
  public static bool HasDataForFormats(params string[] formats)
  {
    try
    {
      return formats.Any(ClipboardSecure.ContainsData);
    }
    catch (Exception)
    {
    }

    return false;
  }

  public static bool HasDataFor<T>()
  {
    return HasDataForFormats(Formats.Create(typeof(T)));
  }

  public static bool HasEnumerationDataFor<T>()
  {
    return HasDataForFormats(Formats.Create(typeof(IEnumerable<T>)));
  }

  public static bool HasEnum(Type enumType)
  {
    try
    {
      var dataObject = ClipboardSecure.GetDataObject();
      if ((dataObject != null) && dataObject.GetDataPresent(Formats.Enum))
      {
        // Checks only the type prefix and the colon, not whether the name after it is a valid
        // member.
        return dataObject.GetData(Formats.Enum).ToString()!.StartsWith(enumType.FullName + ":");
      }
    }
    catch (Exception)
    {
    }

    return false;
  }

  /// <summary>
  /// The check receives whatever ClipboardSecure.GetText returns. If reading or the check throws,
  /// the result is false.
  /// </summary>
  public static bool TextSatifies(Func<string, bool> checkFunc)
  {
    try
    {
      return checkFunc.Invoke(ClipboardSecure.GetText());
    }
    catch (Exception)
    {
    }

    return false;
  }

  public static bool TextMatches(Regex regex)
  {
    try
    {
      // If reading the text or matching throws, the catch makes the result false.
      return regex.IsMatch(ClipboardSecure.GetText());
    }
    catch (Exception)
    {
    }

    return false;
  }

  /// <summary>
  /// Checks if the clipboard contains double values (e.g. double[] format or skewed separated by tab or new line)
  /// </summary>
  /// <returns></returns>
  public static bool HasDoubleValues()
  {
    try
    {
      // if the data is serialized, it is ok
      if (HasDataForFormats(Formats.DoubleArray))
      {
        return true;
      }

      // check if the text has double values
      var data = ClipboardSecure.GetText().Split(new[] { "\r\n", "\r", "\n", "\t" }, StringSplitOptions.None);
      return data.Select(entry => double.Parse(entry, CultureInfo.CurrentUICulture)).Any();
    }
    catch (Exception)
    {
    }

    return false;
  }

  /// <summary>
  /// Each Store overload creates a container, adds one value and disposes it, which replaces the
  /// whole clipboard content.
  /// </summary>
  public static void Store(Color color)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(color);
    }
  }

  public static void Store(BorderStyle borderStyle)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(borderStyle);
    }
  }

  public static void Store(PenStyle penStyle)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(penStyle);
    }
  }

  public static void Store(FontStyle fontStyle)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(fontStyle);
    }
  }

  public static void Store(BrushStyle brushStyle)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(brushStyle);
    }
  }

  public static void StoreEnum(Type enumType, string enumName)
  {
    using (var container = StoreMultipleObjects())
    {
      container.AddEnum(enumType, enumName);
    }
  }

  public static void StoreEnum<TEnum>(TEnum enumValue)
    where TEnum : struct
  {
    using (var container = StoreMultipleObjects())
    {
      container.AddEnum(enumValue);
    }
  }

  public static void Store(string text)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(text);
    }
  }

  public static void Store(bool state)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(state);
    }
  }

  public static void Store<T>(T obj)
    where T : ISerializable
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(obj);
    }
  }

  public static void StoreEnumeration<T>(IEnumerable<T> enumeration)
    where T : ISerializable
  {
    using (var container = StoreMultipleObjects())
    {
      container.AddEnumeration(enumeration);
    }
  }

  public static void Store<T>(string data)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add<T>(data);
    }
  }

  public static void Store(double[] values, int columns)
  {
    using (var container = StoreMultipleObjects())
    {
      container.Add(values, columns);
    }
  }

  public static void Store(double value)
  {
    // Stored as a one-element, one-column table, so the text is the value followed by a line
    // break.
    Store(new[] { value }, 1);
  }

  /// <summary>
  /// The caller must dispose the container, because only Dispose puts the collected formats on the
  /// clipboard. A later Add for the same format replaces the earlier one, so adding two colors
  /// keeps the second.
  /// </summary>
  public static IContainer StoreMultipleObjects()
  {
    return new Container();
  }

  private class Container : IContainer
  {
    /// <summary>
    /// Accumulates formats until Dispose, then is set to null so a second Dispose does nothing.
    /// </summary>
    private DataObject _DataObject = new DataObject();

    /// <summary>
    /// Writes a Root node whose "type" attribute names the runtime type, which Deserialize reads to
    /// choose the class to create.
    /// </summary>
    private static string Serialize<T>(T obj)
      where T : ISerializable
    {
      var memoryStream = new MemoryStream();
      using (var serializer = Serializer.CreateXmlStreamSerializer(memoryStream))
      {
        serializer.PushNode("Root");
        serializer.WriteStringAttribute("type", String2Type.TypeToString(obj.GetType()));
        obj.Serialize(serializer);
        serializer.PopNode();
      }

      // The stream is rewound and read only after the serializer's using block has ended.
      memoryStream.Position = 0;
      return new StreamReader(memoryStream).ReadToEnd();
    }

    /// <summary>
    /// Writes one Item child per element, each with its own "type" attribute, so a list of mixed
    /// subtypes comes back through DeserializeEnumeration.
    /// </summary>
    private static string Serialize<T>(IEnumerable<T> enumeration)
      where T : ISerializable
    {
      var memoryStream = new MemoryStream();
      using (var serializer = Serializer.CreateXmlStreamSerializer(memoryStream))
      {
        serializer.PushNode("Root");
        foreach (var element in enumeration)
        {
          serializer.PushNode("Item");
          serializer.WriteStringAttribute("type", String2Type.TypeToString(element.GetType()));
          element.Serialize(serializer);
          serializer.PopNode();
        }

        serializer.PopNode();
      }

      memoryStream.Position = 0;
      return new StreamReader(memoryStream).ReadToEnd();
    }

    /// <summary>
    /// Writes no type attribute, so the reader must supply the type to ReadResource&lt;T&gt;.
    /// </summary>
    private static string SerializeResource<T>(T obj)
    {
      var memoryStream = new MemoryStream();
      using (var serializer = Serializer.CreateXmlStreamSerializer(memoryStream))
      {
        serializer.PushNode("Root");
        serializer.WriteResource(obj);
        serializer.PopNode();
      }

      memoryStream.Position = 0;
      return new StreamReader(memoryStream).ReadToEnd();
    }

    /// <summary>
    /// Also puts the border's pen, and through it the pen's color, on the data object, so one
    /// copied border can be pasted as a pen style or a color too.
    /// </summary>
    private static void SetBorderStyle(BorderStyle borderStyle, DataObject dataObject)
    {
      SetPenStyle(borderStyle.Pen, dataObject);
      dataObject.SetData(Formats.BorderStyle, SerializeResource(borderStyle), false);
    }

    private static void SetBrushStyle(BrushStyle brushStyle, DataObject dataObject)
    {
      // Also stores the brush's first color in the color and text formats.
      SetColor(brushStyle.FirstColor, dataObject);
      dataObject.SetData(Formats.BrushStyle, SerializeResource(brushStyle), false);
    }

    /// <summary>
    /// Writes the color twice, as "#AARRGGBB" text and as bare AARRGGBB under the Color format;
    /// opaque red gives text "#FFFF0000" and data "FFFF0000". GetColor adds the "#" back.
    /// </summary>
    private static void SetColor(Color color, DataObject dataObject)
    {
      var value = $"{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
      dataObject.SetText("#" + value);
      dataObject.SetData(Formats.Color, value);
    }

    private static void SetFontStyle(FontStyle fontStyle, DataObject dataObject)
    {
      SetColor(fontStyle.Color, dataObject);
      // Also stores the font family name under a format named after FontFamily, next to the color
      // and the full font style.
      dataObject.SetData(Formats.Create(typeof(FontFamily)), fontStyle.Typeface.FontFamily.ToString(), false);
      dataObject.SetData(Formats.FontStyle, SerializeResource(fontStyle), false);
    }

    private static void SetPenStyle(PenStyle penStyle, DataObject dataObject)
    {
      SetColor(penStyle.Color, dataObject);
      dataObject.SetData(Formats.PenStyle, SerializeResource(penStyle), false);
    }

    /// <summary>
    /// Each Add swallows its own exceptions, so a failing value is simply left out while the others
    /// in the container are still published.
    /// </summary>
    public void Add(Color color)
    {
      try
      {
        SetColor(color, _DataObject);
      }
      catch (Exception)
      {
      }
    }

    public void Add(BorderStyle borderStyle)
    {
      try
      {
        SetBorderStyle(borderStyle, _DataObject);
      }
      catch (Exception)
      {
      }
    }

    public void Add(PenStyle penStyle)
    {
      try
      {
        SetPenStyle(penStyle, _DataObject);
      }
      catch (Exception)
      {
      }
    }

    public void Add(FontStyle fontStyle)
    {
      try
      {
        SetFontStyle(fontStyle, _DataObject);
      }
      catch (Exception)
      {
      }
    }

    public void Add(BrushStyle brushStyle)
    {
      try
      {
        SetBrushStyle(brushStyle, _DataObject);
      }
      catch (Exception)
      {
      }
    }

    public void AddEnum(Type enumType, string enumName)
    {
      try
      {
        // Stored as "FullTypeName:MemberName", the form that GetEnum and HasEnum split at the
        // first ':'.
        _DataObject.SetData(Formats.Enum, enumType.FullName + ":" + enumName, false);
      }
      catch (Exception)
      {
      }
    }

    public void AddEnum<TEnum>(TEnum enumValue) where TEnum : struct
    {
      try
      {
        // The interpolation uses the enum's ToString, normally the member name, which
        // Enum.TryParse in GetEnum<TEnum> reads back.
        _DataObject.SetData(Formats.Enum, $"{typeof(TEnum).FullName}:{enumValue}", false);
      }
      catch (Exception)
      {
      }
    }

    public void Add(string text)
    {
      try
      {
        // SetText replaces any text set earlier in this container, such as the "#AARRGGBB" text
        // from a color.
        _DataObject.SetText(text);
      }
      catch (Exception)
      {
      }
    }

    public void Add(bool state)
    {
      try
      {
        _DataObject.SetData(Formats.Bool, state ? "1" : "0");
      }
      catch (Exception)
      {
      }
    }

    public void Add<T>(T obj)
      where T : ISerializable
    {
      try
      {
        // The key is the static type T, while the runtime type goes into the "type" attribute, so
        // Get<T> must use the same T.
        _DataObject.SetData(Formats.Create(typeof(T)), Serialize(obj), false);
      }
      catch (Exception)
      {
      }
    }

    public void AddEnumeration<T>(IEnumerable<T> enumeration)
      where T : ISerializable
    {
      try
      {
        _DataObject.SetData(Formats.Create(typeof(IEnumerable<T>)), Serialize(enumeration), false);
      }
      catch (Exception)
      {
      }
    }

    public void Add<T>(string data)
    {
      try
      {
        _DataObject.SetData(Formats.Create(typeof(T)), data, false);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// The text form is a table with `columns` cells per row, tab-separated, each row ended by
    /// CRLF, in the current UI culture. The custom form joins invariant-culture values with ':'.
    /// For example, [1, 2, 3] with columns 2 gives text "1\t2\r\n3\t" and data "1:2:3". With
    /// columns 0 and any value, the modulo throws, the catch swallows it, and neither format is
    /// set.
    /// </summary>
    public void Add(double[] values, int columns)
    {
      try
      {
        var stringBuilder = new StringBuilder();
        // Add separators for a table and also additional tabs for the missing cells for xlsx not being able to handle it otherwise
        for (int i = 0; i < values.Length; i++)
        {
          stringBuilder.Append(values[i].ToString(CultureInfo.CurrentUICulture));
          stringBuilder.Append((i + 1) % columns == 0 ? "\r\n" : "\t");
        }
        _DataObject.SetText(stringBuilder.ToString());

        // The builder is reused for the second format, so it must be cleared first.
        stringBuilder.Clear();
        for (var i = 0; i < values.Length; i++)
        {
          if (i > 0)
          {
            stringBuilder.Append(':');
          }
          stringBuilder.Append(values[i].ToString(CultureInfo.InvariantCulture));
        }
        _DataObject.SetData(Formats.DoubleArray, stringBuilder.ToString());
      }
      catch (Exception)
      {
      }
    }

    public void Add(double value)
    {
      // Adds the value as a single-column array to this container's collected data.
      Add(new[] { value }, 1);
    }

    public void Dispose()
    {
      // Publishes the collected data object in a single call, then drops it so a repeated Dispose
      // publishes nothing.
      if (_DataObject != null)
      {
        ClipboardSecure.SetDataObject(_DataObject, true);
        _DataObject = null!;
      }
    }
  }
}
