/*
 * Raw data condition that matches by name and MIME type, comparable for equality.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Element.RawData
{
  public interface IRawDataCondition : IEquatable<IRawDataCondition>
  {
    bool IsEmpty { get; }

    bool Matches(string name, string mimetype);
  }
}
