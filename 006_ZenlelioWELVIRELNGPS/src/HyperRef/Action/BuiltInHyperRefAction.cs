/*
 * Defines a hyperlink action that, when run, sends one viewer command message through the
 * execution context's messenger. The command depends on the configured action type: toggle
 * fullscreen, close the viewer, save, print or export pages, or configure Gage R&R. The print
 * settings, the optional file name expression and the PDF image compression flag travel with the
 * print messages. The action also compares itself to other actions, rewrites its file name
 * expression for a given version, and writes and reads its settings as XML child elements.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	[I18NDescription("Name", typeof(BuiltInHyperRefAction))]
	[HyperRefConfigurationEditor(typeof(BuiltInHyperRefActionViewModel), typeof(BuiltInHyperRefActionEditor))]
	public class BuiltInHyperRefAction : HyperRefAction
	{
		public BuiltInHyperRefAction()
			: base()
		{
		}

		/// <summary>
		/// Looks up the localized text under the enum member's name, so it always follows Type;
		/// ToString returns the same text.
		/// </summary>
		public override string Description => ResourceHelper.Get<BuiltInHyperRefActionType>(this.Type.ToString());

		public BuiltInHyperRefActionType Type { get; set; }

		public PrintScaleOptions PrintScaleOption { get; set; }

		public bool ShowPrintDialog { get; set; }

		public string Filename { get; set; }

		public bool UseFilename { get; set; }

		/// <summary>
		/// Null means unset. Serialize writes it only when it has a value, so a reload also leaves
		/// it null.
		/// </summary>
		public bool? OpenFileAfterExport { get; set; }

		/// <summary>
		/// Defaults to true, which also applies when the element is missing on load. Only the PDF
		/// cases pass it on; printer and XPS always pass false.
		/// </summary>
		public bool CompressImages { get; set; } = true;

		public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
		{
			// Evaluated against the owner element for every action type, including types that
			// never use a file name. When UseFilename is false, null is passed on instead.
			var filename = UseFilename ? this.EvaluateVariableExpression(context.OwnerElement, this.Filename) : null;

			switch (this.Type)
			{
				case BuiltInHyperRefActionType.ToggleFullscreen:
					context.Messenger.Send(new ToggleFullscreenViewerMessage());
					break;
				case BuiltInHyperRefActionType.CloseViewer:
					context.Messenger.Send(new CloseViewerMessage());
					break;
				case BuiltInHyperRefActionType.SaveReport:
					context.Messenger.Send(new SaveReportMessage(false));
					break;
				case BuiltInHyperRefActionType.SaveReportAs:
					context.Messenger.Send(new SaveReportMessage(true));
					break;
				case BuiltInHyperRefActionType.PrintPage:
					// The fifth argument selects all pages (true) or only the current page
					// (false). The last argument is the image compression flag.
					context.Messenger.Send(new PrintReportMessage(context.Page, PrintMessageTarget.Printer, this.PrintScaleOption, this.ShowPrintDialog, false, filename, this.OpenFileAfterExport, false));
					break;
				case BuiltInHyperRefActionType.PrintPageAsPDF:
					// Only the PDF targets forward CompressImages; the other print cases here pass
					// false.
					context.Messenger.Send(new PrintReportMessage(context.Page, PrintMessageTarget.Pdf, this.PrintScaleOption, this.ShowPrintDialog, false, filename, this.OpenFileAfterExport, this.CompressImages));
					break;
				case BuiltInHyperRefActionType.PrintPageAsXPS:
					context.Messenger.Send(new PrintReportMessage(context.Page, PrintMessageTarget.Xps, this.PrintScaleOption, this.ShowPrintDialog, false, filename, this.OpenFileAfterExport, false));
					break;
				case BuiltInHyperRefActionType.PrintAllPages:
					// Same as PrintPage except that the all-pages argument is true.
					context.Messenger.Send(new PrintReportMessage(context.Page, PrintMessageTarget.Printer, this.PrintScaleOption, this.ShowPrintDialog, true, filename, this.OpenFileAfterExport, false));
					break;
				case BuiltInHyperRefActionType.PrintAllPagesAsPDF:
					context.Messenger.Send(new PrintReportMessage(context.Page, PrintMessageTarget.Pdf, this.PrintScaleOption, this.ShowPrintDialog, true, filename, this.OpenFileAfterExport, this.CompressImages));
					break;
				case BuiltInHyperRefActionType.PrintAllPagesAsXPS:
					context.Messenger.Send(new PrintReportMessage(context.Page, PrintMessageTarget.Xps, this.PrintScaleOption, this.ShowPrintDialog, true, filename, this.OpenFileAfterExport, false));
					break;
				case BuiltInHyperRefActionType.ConfigureGageRandR:
					context.Messenger.Send(new ConfigureGageRandRMessage());
					// Runs after the configuration message has been sent, so the page is asked to
					// update only once that message has been handed off.
					context.Page.RequestUpdate(false);
					break;
			}

			// Every branch sends its message synchronously, so the returned task is already
			// complete. A type with no case sends nothing.
			return Task.FromResult(true);
		}

		public override IEnumerable<string> GetExpressions()
		{
			// Yields Filename even when UseFilename is false or the name is null.
			yield return this.Filename;
		}

		protected override void UpdateExpressions(Version version)
		{
			base.UpdateExpressions(version);
			// The base class updates its own expressions first. The file name expression is then
			// rewritten for the given version.
			this.Filename = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVarConverter.UpdateExpression(this.Filename, version);
		}

		public override string ToString(Element.Element ownerElement)
		{
			return ResourceHelper.Get<BuiltInHyperRefActionType>(this.Type.ToString());
		}

		public override int GetHashCode()
		{
			// Uses only Type. This stays consistent with Equals, because actions that compare
			// equal always share Type.
			return this.Type.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as BuiltInHyperRefAction);
		}

		public bool Equals(BuiltInHyperRefAction other)
		{
			// Compares Type, PrintScaleOption, ShowPrintDialog, CompressImages and the ordinal
			// Description. Filename, UseFilename and OpenFileAfterExport are not compared.
			return other != null &&
				other.Type == this.Type &&
				other.PrintScaleOption == this.PrintScaleOption &&
				other.ShowPrintDialog == this.ShowPrintDialog &&
				other.CompressImages == this.CompressImages &&
				string.Equals(other.Description, this.Description, StringComparison.Ordinal);
		}

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);
			node.WriteEnumElement("Type", this.Type);
			node.WriteEnumElement("PrintScaleOption", this.PrintScaleOption);
			node.WriteBooleanElement("ShowPrintDialog", this.ShowPrintDialog);
			// A null or whitespace name writes no element, so a reload leaves Filename at its
			// default.
			if (!string.IsNullOrWhiteSpace(this.Filename))
			{
				node.WriteStringElement("Filename", this.Filename);
			}
			node.WriteBooleanElement("UseFilename", this.UseFilename);
			node.WriteBooleanElement("CompressImages", this.CompressImages);

			if (OpenFileAfterExport.HasValue)
			{
				node.WriteBooleanElement("OpenFileAfterExport", OpenFileAfterExport.Value);
			}
		}

		public override bool Deserialize(IReadableNode node)
		{
			// The base class gets the first chance at each child node. A true result means the
			// base consumed the node.
			if (base.Deserialize(node))
			{
				return true;
			}

			// Each call handles a single child element, matched by its name. An unknown name
			// returns false so that the caller can deal with it.
			switch (node.Name)
			{
				case "Type":
					this.Type = node.ReadEnumElement<BuiltInHyperRefActionType>();
					return true;
				case "PrintScaleOption":
					this.PrintScaleOption = node.ReadEnumElement<PrintScaleOptions>();
					return true;
				case "ShowPrintDialog":
					this.ShowPrintDialog = node.ReadBooleanElement();
					return true;
				case "Filename":
					this.Filename = node.ReadStringElement();
					return true;
				case "UseFilename":
					this.UseFilename = node.ReadBooleanElement();
					return true;
				case "OpenFileAfterExport":
					this.OpenFileAfterExport = node.ReadBooleanElement();
					return true;
				case "CompressImages":
					this.CompressImages = node.ReadBooleanElement();
					return true;
			}

			return false;
		}
	}
}
