/*
 * Resolver that creates Element instances either by generic type argument or by runtime Type.
 */
using System;

using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	public interface IElementResolver : IInstanceResolver
	{
	    T Create<T>()
	        where T : Element;
	    Element Create(Type elementType);
	}
}
