/*
 * Writes text to a file next to the report when the hyper-reference runs. Filename and Content are
 * variable expressions, evaluated against the owner element at run time. The file path is resolved
 * inside the report's folder, and write failures become error notifications rather than
 * exceptions. The two expressions also drive equality, hashing, XML serialization and version
 * upgrades.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	[I18NDescription("Name", typeof(FileOutputHyperRefAction))]
	[I18NCategory("Category", typeof(FileOutputHyperRefAction))]
	[HyperRefConfigurationEditor(typeof(FileOutputHyperRefActionViewModel), typeof(FileOutputHyperRefActionEditor))]
	[HyperRefPosition(2)]
	public class FileOutputHyperRefAction : HyperRefAction
	{
		#region Constructor

		public FileOutputHyperRefAction()
		{
		}

		#endregion

		#region Public Properties

		public override string Description
		{
			get
			{
				return ResourceHelper.Get<FileOutputHyperRefAction>("Name");
			}
		}

		public string Filename { get; set; }

		public string Content { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Always returns a completed task with nothing to wait on. A null evaluated filename, or a
		/// report path with no directory part, means no file is written.
		/// </summary>
		public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
		{
			var filename = this.EvaluateVariableExpression(context.OwnerElement, this.Filename);
			var content = this.EvaluateVariableExpression(context.OwnerElement, this.Content);
			if (filename == null)
			{
				return Task.FromResult(true);
			}

			try
			{
				var folder = Path.GetDirectoryName(context.Report.FileName);
				if (folder != null)
				{
					File.WriteAllText(GetPathInFolder(folder, filename), content);
				}
			}
			catch (Exception e)
			{
				var errorMessage = ResourceHelper.Format<FileOutputHyperRefAction>("HyperRefError_Message", filename, e.GetBaseException().Message);
				Log.Error(errorMessage, e);

				context.Messenger.Send(new NotificationMessage(NotificationMessageType.Error, errorMessage));
			}

			return Task.FromResult(true);
		}

		/// <summary>
		/// Resolves filename against folder and throws when the result lies outside it. For
		/// example, folder C:\Reports with ..\x.txt resolves to C:\x.txt, which lacks the prefix
		/// C:\Reports\ and is refused. The trailing separator added to the prefix makes
		/// C:\ReportsOld\x.txt fail as well. The comparison ignores case.
		/// </summary>
		private static string GetPathInFolder(string folder, string filename)
		{
			var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			var fullPath = Path.GetFullPath(Path.Combine(basePath, filename));
			var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
			if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				throw new UnauthorizedAccessException("The file path must lie inside the report folder.");
			}
			return fullPath;
		}

		/// <summary>
		/// Yields both raw expressions, which may be null.
		/// </summary>
		public override IEnumerable<string> GetExpressions()
		{
			yield return this.Filename;
			yield return this.Content;
		}

		/// <summary>
		/// Rewrites the system-variable syntax in both expressions for the given version after the
		/// base class has updated its own.
		/// </summary>
		protected override void UpdateExpressions(Version version)
		{
			base.UpdateExpressions(version);
			this.Filename = SystemVarConverter.UpdateExpression(this.Filename, version);
			this.Content = SystemVarConverter.UpdateExpression(this.Content, version);
		}

		public override string ToString(Element.Element ownerElement)
		{
			var filename = this.EvaluateVariableExpression(ownerElement, this.Filename);
			try
			{
				// Reduces the evaluated path to its file name for display. If the path is invalid,
				// the unreduced value is kept.
				filename = Path.GetFileName(filename);
			}
			catch
			{
				// do nothing (filename is invalid)
			}
			return ResourceHelper.Format<FileOutputHyperRefAction>("FileOutput", filename);
		}

		#endregion

		#region IEquatable override

		public override int GetHashCode()
		{
			// A null property contributes 1 to the XOR, so equal instances, as defined by Equals
			// below, always produce the same hash.
			return (this.Filename != null ? this.Filename.GetHashCode() : 1) ^ (this.Content != null ? this.Content.GetHashCode() : 1);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as FileOutputHyperRefAction);
		}

		public bool Equals(FileOutputHyperRefAction other)
		{
			return other != null && other.Filename == this.Filename && other.Content == this.Content;
		}

		#endregion

		#region Serializable

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			// Null values are written as empty strings, so after a save and reload a null property
			// comes back as "".
			node.WriteStringElement("Filename", this.Filename ?? "");
			node.WriteStringElement("Content", this.Content ?? "");
		}

		/// <summary>
		/// Handles one node per call. It returns false only for names that neither the base class
		/// nor the two cases here recognize.
		/// </summary>
		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
				case "Filename":
					this.Filename = node.ReadStringElement();
					break;
				case "Content":
					this.Content = node.ReadStringElement();
					break;
				default:
					return false;
			}

			return true;
		}

		#endregion
	}
}
