/*
 * Builds a one-line version comment that names changed attributes, reports created parts and
 * characteristics, adds an optional message and prefixes a user name. The two model overloads
 * gather changed keys and creation counts, then hand them to the core overload. The core overload
 * fills one StringBuilder, attribute text first and entity text second. The entity text adds a ",
 * " separator only when the builder already holds text, so that order matters. An empty result
 * returns string.Empty with no user name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ActiveDirectory;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;

public static class VersionInfoCommentGenerator
{
	/// <summary>
	/// Passes zero created counts and empty names, so only the keys from GetChangedAttributeKeys
	/// can appear in the text.
	/// </summary>
	public static string? GetVersionInfoComment(WritableInspectionPlanModel model, string? additionalMessage = null, string? userName = null)
	{
		return GetVersionInfoComment(
			model.Connection,
			model.ServiceInformation?.SecurityEnabled ?? false,
			model.Configuration,
			additionalMessage,
			userName,
			0,
			"",
			0,
			"",
			model.GetChangedAttributeKeys()
		);
	}

	/// <summary>
	/// Keys are gathered in a SortedSet, so each changed key appears once and in ascending order.
	/// That order fixes the order of the descriptions in the comment.
	/// </summary>
	public static string? GetVersionInfoComment(MergingInspectionPlanModel model, bool deep, string? additionalMessage = null, string? userName = null)
	{
		//All changed attributes
		var changedAttributeKeys = new SortedSet<ushort>();

		//Changed entities
		var charsCreated = 0;
		var partsCreated = 0;
		var firstCharName = "";
		var firstPartName = "";
		foreach (var newEntity in model.GetItemsToUpdate())
		{
			// An updated entity with no base entity adds no keys. The deep flag only changes how
			// GetBaseEntity looks the base entity up.
			var oldEntity = model.GetBaseEntity(newEntity.Path, deep);

			//Changed attributes: Compare new attribute with all base attributes
			if (oldEntity != null)
			{
				foreach (var newAttrValue in newEntity.GetAllAttributes())
				{
					// The Contains check skips the comparison for keys already recorded. The
					// static Equals treats two null values as equal.
					if (!changedAttributeKeys.Contains(newAttrValue.Key) && !Equals(newAttrValue.Value, oldEntity[newAttrValue.Key]))
					{
						changedAttributeKeys.Add(newAttrValue.Key);
					}
				}
			}
		}

		// Every added entity whose type is not Char counts as a part. Only the first non-empty
		// name of each kind is kept, and it is shown only when exactly one entity of that kind was
		// created.
		foreach (var newEntity in model.GetItemsToAdd())
		{
			//Changed entities
			if (newEntity.Type == InspectionPlanEntity.Char)
			{
				if (String.IsNullOrEmpty(firstCharName))
				{
					firstCharName = newEntity.Name;
				}

				charsCreated++;
			}
			else
			{
				if (String.IsNullOrEmpty(firstPartName))
				{
					firstPartName = newEntity.Name;
				}

				partsCreated++;
			}
		}

		return GetVersionInfoComment(
			model.Connection,
			model.ServiceInformation?.SecurityEnabled ?? false,
			model.Configuration,
			additionalMessage,
			userName,
			charsCreated,
			firstCharName,
			partsCreated,
			firstPartName,
			changedAttributeKeys.ToArray()
		);
	}

	private static void AddAttributeChangeText(this StringBuilder sb, Configuration configuration, ushort[]? changedKeys)
	{
		// A null or empty array appends nothing.
		if (changedKeys is not { Length: > 0 })
			return;

		var changed = ResourceHelper.Get<VersionInfo>("Changed");
		// A single changed key always uses its own description, even if it belongs to one of the
		// groups below.
		if (changedKeys.Length == 1)
		{
			sb.Append(configuration.GetDefinition(changedKeys.First()).Description)
				.Append(" ").Append(changed);
			return;
		}

		if (changedKeys.Length == 0) return;
		var first = true;
		var combined = new HashSet<ushort>();
		// If any key of a group changed, one resource label stands for the whole group. All group
		// members go into combined so the loop below skips them. For example, keys {2100, 2110, K}
		// give "NominalValue, ToleranceLimits, description of K" followed by the Changed text.
		if (changedKeys.Contains((ushort)2100) ||
			changedKeys.Contains((ushort)2101)) 
		{
			sb.Append(ResourceHelper.Get<VersionInfo>("NominalValue"));
			combined.Add((ushort)2101);
			combined.Add((ushort)2100);
			first = false;
		}

		if (changedKeys.Contains((ushort)8014) ||
		    changedKeys.Contains((ushort)8015))
		{
			if (!first)
				sb.Append(", ");
			sb.Append(ResourceHelper.Get<VersionInfo>("WarningLimits"));
			combined.Add((ushort)8014);
			combined.Add((ushort)8015);
			first = false;
		}

		if (changedKeys.Contains((ushort)2112) ||
			changedKeys.Contains((ushort)2113) ||
			changedKeys.Contains((ushort)2110) ||
			changedKeys.Contains((ushort)2111))
		{
			if (!first)
				sb.Append(", ");
			sb.Append(ResourceHelper.Get<VersionInfo>("ToleranceLimits"));
			combined.Add((ushort)2112);
			combined.Add((ushort)2113);
			combined.Add((ushort)2110);
			combined.Add((ushort)2111);
			first = false;
		}

		// The remaining keys follow in their array order, after the group labels.
		foreach (var changedKey in changedKeys)
		{
			if (combined.Contains(changedKey))
				continue;
			if (!first)
				sb.Append(", ");
			sb.Append(configuration.GetDefinition(changedKey).Description);
			first = false;
		}

		// The Changed word is appended once, after the whole list.
		sb.Append(" ").Append(changed);
	}

	private static void AddEntityChangeText(this StringBuilder sb, int charsCreated = 0, string? firstCharName = null, int partsCreated = 0, string? firstPartName = null)
	{
		// A count of 1 shows the part's name, and a larger count shows the number formatted with
		// N0. Zero or a negative count adds nothing.
		switch (partsCreated)
		{
			case 1:
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}

				sb.Append(ResourceHelper.Format<VersionInfo>("PartCreated", firstPartName));
				break;
			}
			case > 0:
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}

				sb.Append(ResourceHelper.Format<VersionInfo>("PartsCreated", partsCreated.ToString("N0")));
				break;
			}
		}

		switch (charsCreated)
		{
			case 1:
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}

				sb.Append(ResourceHelper.Format<VersionInfo>("CharacteristicCreated", firstCharName));
				break;
			}
			case > 0:
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}

				sb.Append(ResourceHelper.Format<VersionInfo>("CharacteristicsCreated", charsCreated.ToString("N0")));
				break;
			}
		}
	}

	public static string? GetVersionInfoComment(DatabaseConnection connection, bool securityEnabled, Configuration configuration, string? additionalMessage = null, string? userName = null, int charsCreated = 0, string? firstCharName = null, int partsCreated = 0, string? firstPartName = null, ushort[]? changedKeys = null)
	{
		var versionInfoBuilder = new StringBuilder();

		AddAttributeChangeText(versionInfoBuilder, configuration, changedKeys);
		AddEntityChangeText(versionInfoBuilder, charsCreated, firstCharName, partsCreated, firstPartName);

		if (!string.IsNullOrEmpty(additionalMessage))
		{
			// The message goes in parentheses after any generated text, or stands alone when there
			// is none.
			if (versionInfoBuilder.Length > 0)
			{
				versionInfoBuilder.Append(" (").Append(additionalMessage).Append(")");
			}
			else
			{
				versionInfoBuilder.Append(additionalMessage);
			}
		}

		return versionInfoBuilder.Length <= 0 ? string.Empty : AddUsernameToVersionInfoComment(connection, securityEnabled, versionInfoBuilder.ToString(), userName);
	}

	public static string? AddUsernameToVersionInfoComment(DatabaseConnection connection, bool securityEnabled, string? message, string? userName = null)
	{
		// A caller-supplied user name takes precedence and skips the lookup.
		if (string.IsNullOrEmpty(userName))
		{
			userName = GetUsername(connection, securityEnabled);
		}

		// Without a user name the message is returned unchanged. Otherwise the result reads
		// "[name]: message".
		return string.IsNullOrEmpty(userName) ? message : "[" + userName + "]: " + message;
	}

	internal static string? GetUsername(DatabaseConnection connection, bool securityEnabled)
	{
		// The Uri constructor throws if DatabaseUrl is not a valid absolute URI.
		var url = new Uri(connection.DatabaseUrl);

		// The stored credential name is used only with security enabled, an authentication mode
		// other than current-user and a cached credential for the URL; otherwise the directory
		// user name is used.
		return securityEnabled && connection.ClientAuthenticationMode != ClientAuthenticationMode.CurrentUser && CredentialCache.Default.HasCredential(url)
			? CredentialCache.Default.GetUsername(new Uri(connection.DatabaseUrl), connection.ClientAuthenticationMode)
			: ActiveDirectoryHelper.LongUserName.Value;
	}
}
