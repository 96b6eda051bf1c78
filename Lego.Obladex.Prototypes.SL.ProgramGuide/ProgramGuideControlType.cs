/*
 * Exports, as a shared composition part under the ID "ProgramGuidePlugin", the control type for
 * ProgramGuideControl, with the display name "Program Guide".
 */
#region

using System.ComponentModel.Composition;
using System.Windows.Controls;
using NationalInstruments.GuidedHelpFramework.Interfaces;
#endregion // Using Directives
namespace Lego.Obladex.Prototypes.SL.ProgramGuide
{
	/// <summary>
	/// Summary description for ProgramGuideControlType.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ISimpleControlType))]
    [ExportMetadata("UniqueID", "ProgramGuidePlugin")]
	public sealed class ProgramguideControlType : SimpleControlType<ProgramGuideControl>
	{
		public ProgramguideControlType()
		{
            this.Name = "Program Guide";
		}
	}
}
