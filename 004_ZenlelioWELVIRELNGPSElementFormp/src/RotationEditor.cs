using System.ComponentModel;
using System.Drawing.Design;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Editor of the plot rotation in a property grid: it opens no dialog, so the rotation is edited
	/// as text through <see cref="RotationConverter"/>.
	/// </summary>
	public class RotationEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.None;
		}
	}
}
