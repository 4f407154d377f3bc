namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.PiWeb.MeshModel;

	/// <summary>
	/// Defines class <see cref="MeshModelUpdateStatusHelper"/> that provides static Helpers for collecting a status about mesh models
	/// </summary>
	public static class MeshModelUpdateStatusHelper
	{
		/// <summary>
		/// Checks if new mesh models are only updates of to the old models.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		/// <returns>
		///   <c>true</c> if the new mesh model is only a update of the old mesh models; otherwise, <c>false</c>.
		/// </returns>
		public static bool AreModelsOnlyUpdated(MeshModelPart[] oldValue, MeshModelPart[] newValue)
		{
			// Identical sets of ids are not counted as an update, so this returns false.
			if (!AreModelsDifferent(oldValue, newValue))
			{
				return false;
			}

			if (oldValue == null || newValue == null || oldValue.Length != newValue.Length)
			{
				return false;
			}

			// One shared metadata name among equally many parts is enough to count as an update;
			// the other names may all differ.
			HashSet<string> modelNames = new HashSet<string>(oldValue.Select(m => m.Metadata.Name));

			return newValue.Any(model => modelNames.Contains(model.Metadata.Name));
		}

		/// <summary>
		/// Are the given models are different.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		/// <returns>Returns <c>true</c> if the models are different, otherwise <c>false</c>.</returns>
		public static bool AreModelsDifferent(MeshModelPart[] oldValue, MeshModelPart[] newValue)
		{
			return AreModelsDifferent(oldValue?.Select(p => p.Metadata.Guid).ToArray(), newValue?.Select(p => p.Metadata.Guid).ToArray());
		}

		/// <summary>
		/// Are the given models are different.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		/// <returns>Returns <c>true</c> if the models are different, otherwise <c>false</c>.</returns>
		public static bool AreModelsDifferent(MemoryEfficientCadData oldValue, MeshModelPart[] newValue)
		{
			return AreModelsDifferent(
				oldValue.HasSerializedMesh ? new [] {oldValue.Metadata.Guid} : oldValue.Parts?.Select(p => p.Metadata.Guid).ToArray(),
				newValue?.Select(p => p.Metadata.Guid).ToArray());
		}

		private static bool AreModelsDifferent(Guid[] oldModelIdentifiers, Guid[] newModelIdentifiers)
		{
			// Counts are compared first, so null against an empty array counts as different.
			if (oldModelIdentifiers?.Length != newModelIdentifiers?.Length)
			{
				return true;
			}

			var modelIds = new HashSet<Guid>( oldModelIdentifiers ?? new Guid[0] );

			// Duplicates are ignored. For example, old {A,A} and new {A,B} have the same count and
			// B is missing, so they differ, while new {A,A} against old {A,B} counts as equal.
			return newModelIdentifiers == null || newModelIdentifiers.Any(id => !modelIds.Contains(id));
		}
	}
}
