/*
 * Holds assembly-analysis settings (X-axis type, separation key, grouping type and a list of
 * inspection-plan paths) and converts them to and from an XML-style node tree. Serialize writes
 * one element per setting and nests each path as a PathInformation element with one "node" child
 * per path element. Deserialize receives one child node at a time and fills the matching property.
 */
using System.Collections.Generic;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
  /// <summary>
  /// Configuration for AssemblyAnalysis if active, additional nodes besides of the AssemblyPartKeys are in use 
  /// </summary>
  public class AssemblyAnalysisConfig : ISerializable
  {
    public enum AssemblyAnalysisXAxisType
    {
      Separation,
      Assemblies
    }

    public enum AssemblyAnalysisGroupingType
    {
      ByOrder,
      ByAttribute
    }

    /// <summary>
    /// The list is created once and never replaced. Paths returns this same instance, so callers
    /// and Deserialize both edit it in place.
    /// </summary>
    readonly List<PathInformation> _AssemblyAnalysis = new List<PathInformation>();

    /// <summary>
    /// XAxisType is not set here, so it starts at its enum default, Separation.
    /// </summary>
    public AssemblyAnalysisConfig()
    {
      SeparationKey = 4; //by default the part key is used for separation
      GroupingType = AssemblyAnalysisGroupingType.ByAttribute; //by default grouping is attribute based
    }

    public List<PathInformation> Paths
    {
      get { return _AssemblyAnalysis; }
    }

    public ushort SeparationKey { get; set; }
    public AssemblyAnalysisGroupingType GroupingType { get; set; }

    /// <summary>
    /// Defines what is displayed on the X Axis.
    /// </summary>
    public AssemblyAnalysisXAxisType XAxisType { get; set; }

    public void Serialize( IWritableNode node )
    {
      node.WriteEnumElement( "XAxisType", XAxisType );
      node.WriteIntegerElement( "SeparationKey", SeparationKey );
      // An empty list writes no Paths element at all, so reading that output back leaves the list
      // empty as constructed.
      if( !Paths.IsNullOrEmpty() )
      {
        node.PushNode( "Paths" );
        foreach( PathInformation path in Paths )
        {
          node.PushNode( "PathInformation" );
          SerializePath( path, node );
          node.PopNode();
        }
        node.PopNode(); // Paths
      }
      node.WriteEnumElement( "GroupingType", GroupingType );
    }

    /// <summary>
    /// Each element becomes a "node" element whose "type" attribute holds the entity type and whose
    /// text holds the value. DeserializePath reads that same shape back.
    /// </summary>
    private static void SerializePath( PathInformation path, IWritableNode node )
    {
      foreach( PathElement pathElement in path )
      {
        node.PushNode( "node" );
        node.WriteEnumAttribute( "type", pathElement.Type );
        node.WriteString( pathElement.Value );
        node.PopNode();
      }
    }

    /// <summary>
    /// Returns true when the node name is one of the four known elements and false otherwise, so
    /// the caller can treat the node as unhandled.
    /// </summary>
    public bool Deserialize( IReadableNode node )
    {
      switch( node.Name )
      {
        case "XAxisType":
          XAxisType = node.ReadEnumElement<AssemblyAnalysisXAxisType>();
          return true;
        case "SeparationKey":
          SeparationKey = (ushort)node.ReadIntegerElement();
          return true;
        case "Paths":
          // Clearing first means a later Paths element replaces the earlier paths instead of
          // adding to them.
          _AssemblyAnalysis.Clear();
          PathInformation[] pathInformation = node
            .ReadNodes( "PathInformation" )
            .Select( DeserializePath )
            .ToArray();
          _AssemblyAnalysis.AddRange( pathInformation );
          return true;
        case "GroupingType":
          GroupingType = node.ReadEnumElement<AssemblyAnalysisGroupingType>();
          return true;
        default:
          return false;
      }
    }


    private static PathInformation DeserializePath( IReadableNode node )
    {
      return new PathInformation( node.ReadNodes( "node" ).Select( n =>
          new PathElement( n.ReadEnumAttribute<InspectionPlanEntity>( "type" ), n.ReadStringElement() ) )
        .ToArray() );
    }
  }
}
