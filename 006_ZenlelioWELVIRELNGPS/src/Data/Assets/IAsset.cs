/*
 * Anything stored as an asset: a Guid identity and the asset object, which is left untyped.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Assets {
	public interface IAsset {
		Guid Id { get; }
		object Asset { get; }
	}
}
