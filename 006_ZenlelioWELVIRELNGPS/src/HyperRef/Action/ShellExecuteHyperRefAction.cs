/*
 * Configures a hyperlink action that starts an external program. Application and Arguments hold
 * variable expressions that are evaluated against the owning element only when the action runs or
 * is displayed. ExecuteAsync starts the process in the folder of the current report, and it
 * reports failures as log entries and error notifications instead of throwing them. The two
 * expressions are exposed through GetExpressions, rewritten on version updates, compared for
 * equality, and stored as XML elements after the base class's own data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	[HyperRefConfigurationEditorAttribute(typeof(ShellExecuteHyperRefActionViewModel), typeof(ShellExecuteHyperRefActionEditor))]
	[I18NDescriptionAttribute("Name", typeof(ShellExecuteHyperRefAction))]
	[I18NCategoryAttribute("Category", typeof(ShellExecuteHyperRefAction))]
	[HyperRefPositionAttribute(1)]
	public class ShellExecuteHyperRefAction : HyperRefAction
	{
		public ShellExecuteHyperRefAction()
		{ }

		public override string Description
		{
			get
			{
				return ResourceHelper.Get<ShellExecuteHyperRefAction>("Name");
			}
		}

		#region Properties
		#region Application

		public string Application
		{
			get;
			set;
		}

		#endregion

		#region Arguments

		public string Arguments
		{
			get;
			set;
		}

		#endregion
		#endregion

		#region HyperRefAction interface
		public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
		{
			string application = EvaluateVariableExpression(context.OwnerElement, Application);
			string arguments = EvaluateVariableExpression(context.OwnerElement, Arguments);

			// A null evaluation result means there is nothing to start, so the action completes
			// without starting a process.
			if (application == null)
				return Task.FromResult(true);

			try
			{
				string workingDirectory = Path.GetDirectoryName(context.Report.FileName);

				// When Path.GetDirectoryName yields null, for instance for a null file name or a
				// root path, no process is started and no message is sent.
				if (workingDirectory != null)
				{
					ProcessStartInfo info = new ProcessStartInfo
					{
						WorkingDirectory = workingDirectory,
						FileName = application,
						Arguments = arguments,
					};
					Process.Start(info);
				}
			}
			catch (Exception exception)
			{
				// Any failure, including one from Path.GetDirectoryName or Process.Start, is
				// logged and sent to the messenger if there is one. It is not rethrown, so the
				// returned task completes successfully in every case.
				string message = ResourceHelper.Format<ShellExecuteHyperRefAction>("HyperRefError_Message", application, exception.GetBaseException().Message);
				Log.Error(message, exception);
				context.Messenger?.Send(new NotificationMessage(NotificationMessageType.Error, message, true, false));
			}

			return Task.FromResult(true);
		}

		public override IEnumerable<string> GetExpressions()
		{
			yield return Application;
			yield return Arguments;
		}

		protected override void UpdateExpressions(Version version)
		{
			base.UpdateExpressions(version);

			Application = SystemVarConverter.UpdateExpression(Application, version);
			Arguments = SystemVarConverter.UpdateExpression(Arguments, version);
		}

		public override string ToString(Element.Element ownerElement)
		{
			var app = EvaluateVariableExpression(ownerElement, Application);
			try
			{
				// Only the file name part is displayed, e.g. an evaluated path C:\Tools\viewer.exe
				// becomes viewer.exe. If GetFileName throws, the full evaluated text is kept.
				app = Path.GetFileName(app);
			}
			catch
			{ }
			return ResourceHelper.Format<ShellExecuteHyperRefAction>("ShellExecute", app);
		}
		#endregion

		#region Object interface
		public override int GetHashCode()
		{
			// A null property contributes 1 in place of its hash, which stays consistent with
			// Equals, where two nulls compare equal.
			return (this.Application != null ? this.Application.GetHashCode() : 1) ^ (this.Arguments != null ? this.Arguments.GetHashCode() : 1);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as ShellExecuteHyperRefAction);
		}

		public bool Equals(ShellExecuteHyperRefAction other)
		{
			return (other != null) && (other.Application == this.Application) && (other.Arguments == this.Arguments);
		}
		#endregion

		#region Serialization

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			// Null properties are written as empty strings.
			node.WriteStringElement("Application", Application ?? "");
			node.WriteStringElement("Arguments", Arguments ?? "");
		}

		public override bool Deserialize(IReadableNode node)
		{
			// Called once per child node. Base-class elements are handled first, and returning
			// false for any other name tells the caller this node was not consumed.
			if (base.Deserialize(node))
				return true;

			switch (node.Name)
			{
				case "Application":
					Application = node.ReadStringElement();
					break;

				case "Arguments":
					Arguments = node.ReadStringElement();
					break;

				default:
					return false;
			}

			return true;
		}
		#endregion
	}
}
